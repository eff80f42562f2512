using System;
using CalveRio.EPIBuilder.Livescan;
using EPIBUILDER;

// ImageSet <settings key> <capture list>: loads the settings saved under the key, applies the
// capture list (abbreviations such as "RS,LS,TTS"), starts an image set and prints what it
// would capture.
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: ImageSet <settings key> <capture list>");
            return 2;
        }
        var settings = new LivescanSettings();
        settings.LoadSettings(args[0]);
        settings.SetDriverExtraData(args[1]);
        Console.WriteLine("default {0}, quality checking {1}, attempts {2}-{3}, timeout {4}s",
            ImageTypes.Info(settings.ImageTypeDefault).Abbrev, settings.DoQualityChecking,
            settings.MinAttempts, settings.MaxAttempts, settings.Timeout.TotalSeconds);

        var images = new FingerprintImages(settings);
        if (!images.StartImageSet(500))
        {
            Console.WriteLine("cancelled");
            return 1;
        }
        EPIFingerImageType type;
        while (images.GetNextImageType(out type))
        {
            ImageTypeInfo info = ImageTypes.Info(type);
            Console.WriteLine("{0,-4} {1} ({2} finger(s)): {3}", info.Abbrev, info.Name,
                images.NumFingersForImage(type), CaptureTypes.Info(info.CaptureType).PromptPlaceFingers);
        }
        return 0;
    }
}
