/*
 * Drives FingerprintImages through its image-set workflow against the stub fingerprint engine,
 * which scores an image by its brightness contrast. Settings writes quality settings into the
 * registry-backed config store, loads them back and sets the capture list. Strips builds images
 * whose contrast, and so whose quality, is chosen per vertical strip. Dialogs are answered by
 * handlers registered with Modal before the call that opens them. Dispose deletes the current-user
 * key that Settings writes, so each test starts with no saved settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CalveRio.EPIBuilder.Livescan;
using EPIBUILDER;
using Microsoft.Win32;
using Xunit;

// Image sets, quality checks and the skip dialog.
public class FingerprintImagesTests : IDisposable
{
    const string Key = LivescanSettingsTests.Key;

    public void Dispose()
    {
        Registry.CurrentUser.DeleteSubKeyTree(LivescanSettingsTests.Profiles + Key, false);
    }

    // Settings loaded from the config store, with quality checking on when thresholds are given
    // (one per attempt), and the capture list; prompt asks for missing fingers.
    static LivescanSettings Settings(string list, bool prompt = false, params int[] minQualities)
    {
        var config = new EPIConfigClass { BaseKey = @"Profiles\Plug-ins" };
        config.SetIntValue(Key, "DoSequenceChecking", minQualities.Length > 0 ? 1 : 0);
        // NumQuality is kept at 1 or more, so settings without thresholds still name one attempt.
        config.SetIntValue(Key, "NumQuality", Math.Max(1, minQualities.Length));
        for (int i = 0; i < minQualities.Length; i++)
            config.SetIntValue(Key, "ImageQuality" + i, minQualities[i]);
        var settings = new LivescanSettings();
        settings.LoadSettings(Key);
        // List is the comma-separated capture list, such as "RS,LS", and Old is left null.
        settings.SetDriverExtraData(new GAFieldClass().Add("List", list).Add("Old", null).Add("Prompt", prompt));
        return settings;
    }

    // A checkered image whose vertical strips have the given contrasts (0-128).
    internal static Bitmap Strips(params int[] contrasts)
    {
        var bitmap = new Bitmap(30 * contrasts.Length, 40);
        for (int x = 0; x < bitmap.Width; x++)
            for (int y = 0; y < bitmap.Height; y++)
            {
                // Cells of 3 by 3 pixels alternate between 128 - a and 128 + a, capped at 255, so
                // the mean stays near 128 and the spread stays near a. With the stub's scale of sd
                // * 100 / 128, a contrast of 64 scores about 50 and a contrast of 10 scores about
                // 8. Each strip is 30 pixels wide, so strip i starts at x = 30i.
                int a = contrasts[x / 30], v = ((x / 3 + y / 3) % 2 == 0) ? 128 - a : Math.Min(255, 128 + a);
                bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
            }
        return bitmap;
    }

    static FingerprintImage Image(EPIFingerImageType type, Bitmap bitmap)
    {
        // Each image gets a fresh info object, which the set then fills with status and sub-image
        // data.
        return new FingerprintImage(type, ImageUtilsTests.ToGAImage(bitmap), new EPIFingerImageInfoClass());
    }

    [Fact]
    public void MissingFingersDialogSetsStatusesOrCancelsTheSet()
    {
        var settings = Settings("RIS,RS,LS", true);
        var images = new FingerprintImages(settings);
        // The handler is registered before StartImageSet, which opens the dialog. Choosing index 1
        // in comboMissing1 is read back below as status 1 for the right index.
        Modal.Answer<MissingFingersForm>(form =>
        {
            Modal.Find<ComboBox>(form, "comboMissing1").SelectedIndex = 1;
            Modal.Find<Button>(form, "btnOK").PerformClick();
        });
        Assert.True(images.StartImageSet(500));
        Assert.Equal(1, settings.MissingFingers[EPIFinger.RightIndex]);
        // With the index finger missing, the right slap has three fingers left to capture.
        Assert.Equal(3, images.NumFingersForImage(EPIFingerImageType.FingerRightFourSlap));

        // The right index's flat has no finger left: it is recorded empty and passed over.
        EPIFingerImageType type;
        Assert.True(images.GetNextImageType(out type));
        Assert.Equal(EPIFingerImageType.FingerRightFourSlap, type);
        // Only the empty record counts toward Count. It sits at index 1, and indexes 0 and 2 give
        // null.
        Assert.Equal(1, images.Count);
        Assert.Null(images.GetImageOrData(0));
        var info = (EPIFingerImageInfo)images.GetImageOrData(1);
        Assert.Equal(EPIImageStatus.EPI_IMG_EMPTY, info.ImageStatus);
        Assert.Equal(EPIFingerImageType.FingerRightFlatIndex, info.ImageType);
        Assert.Null(images.GetImageOrData(2));

        Modal.Answer<MissingFingersForm>(form => Modal.Find<Button>(form, "btnCancel").PerformClick());
        // Cancelling the dialog makes StartImageSet return false.
        Assert.False(new FingerprintImages(Settings("RS", true)).StartImageSet(500));
    }

    [Fact]
    public void QualityIsJudgedByTheThresholdOfEachAttempt()
    {
        var images = new FingerprintImages(Settings("RIS", false, 90, 10));
        images.StartImageSet(500);
        // Strips(64) scores about 50, which is under the first attempt's threshold of 90 and over
        // the second's threshold of 10.
        var image = Image(EPIFingerImageType.FingerRightFlatIndex, Strips(64));

        // Attempt 0 uses the threshold of 90, so the image is rejected and the reason is written
        // both to the error fields and to the image info.
        Assert.False(images.CheckImageQuality(image, 0));
        Assert.Equal("Impression quality not up to enrollment standards.", images.ErrorText1);
        Assert.Equal((int)EPIErrNum.EPI_ERR_FPQUALITY, images.ErrorCode);
        Assert.Equal(EPIImageStatus.EPI_IMG_FEEDBACK_REJECT, image.Info.ImageStatus);
        Assert.Equal(EPIImageInfo.EPI_INFO_LOWQUALITY, image.Info.ExtraInfo);

        // Attempt 1 uses the threshold of 10, so the image is accepted, the error text is cleared
        // and the image is marked accepted.
        Assert.True(images.CheckImageQuality(image, 1));
        Assert.Null(images.ErrorText1);
        Assert.Equal(EPIImageStatus.EPI_IMG_FEEDBACK_ACCEPT, image.Info.ImageStatus);
        // The quality picture takes the image's own size, which is 30 by 40 for a single strip.
        Assert.Equal(new Size(30, 40), images.CreateQualityImage(image).Size);

        // With quality checking off, everything is accepted.
        var withoutChecks = new FingerprintImages(Settings("RIS"));
        withoutChecks.StartImageSet(500);
        // Strips(0) is flat grey and scores 0, yet it is still accepted because checking is off.
        Assert.True(withoutChecks.CheckImageQuality(Image(EPIFingerImageType.FingerRightFlatIndex, Strips(0)), 0));
    }

    [Fact]
    public void FingerQualitiesOfTheRightSlapAndTheThumbsAreReordered()
    {
        var images = new FingerprintImages(Settings("RS,LS,TTS", false, 10));
        images.StartImageSet(500);

        // The strips run 20, 40, 60, 80 from left to right, so the engine's per-finger qualities
        // rise in image order. Since the right slap reports them falling, its order has been
        // reversed.
        images.CheckImageQuality(Image(EPIFingerImageType.FingerRightFourSlap, Strips(20, 40, 60, 80)), 0);
        int[] right = images.FingerQualities;
        Assert.True(right[0] > right[1] && right[1] > right[2] && right[2] > right[3]);

        images.CheckImageQuality(Image(EPIFingerImageType.FingerLeftFourSlap, Strips(20, 40, 60, 80)), 0);
        // The left slap gives the same numbers in image order, which is the reverse of the right
        // slap's list.
        Assert.Equal(right.AsEnumerable().Reverse().ToArray(), images.FingerQualities);

        images.CheckImageQuality(Image(EPIFingerImageType.TwoThumbSlap, Strips(20, 80)), 0);
        // The thumb strips are 20 then 80, yet the first quality is the higher one, so this pair
        // is reversed as well.
        Assert.True(images.FingerQualities[0] > images.FingerQualities[1]);
    }

    [Theory]
    [InlineData("Yes", true, 1)]
    [InlineData("No", false, 0)]
    public void RejectedImageIsKeptOnlyWhenTheOperatorSaysYes(string answer, bool accepted, int count)
    {
        var images = new FingerprintImages(Settings("RS", false, 90));
        images.StartImageSet(500);
        // A contrast of 10 scores about 8, far below 90, so the check rejects the image and the
        // operator is asked.
        var image = Image(EPIFingerImageType.FingerRightFourSlap, Strips(10, 10, 10, 10));
        images.CheckImageQuality(image, 0);

        var messages = new List<string>();
        // The message box is answered with the given button, and its text is collected.
        Modal.AnswerMessageBox(answer, messages.Add);
        Assert.Equal(accepted, images.PromptAcceptImage(image));
        Assert.Equal(count, images.Count);
        Assert.StartsWith("Hit Accept to accept Impression", Assert.Single(messages));
        if (accepted)
        {
            Assert.Same(image.Image, images.GetImageOrData(0));
            var sub = (EPIFingerSubImageInfoClass)image.Info.SubImages.Item(3).Data;
            Assert.Equal(EPIFinger.RightLittle, sub.Finger);
            // The fourth sub-image is the right little finger, taken from the last strip: x is 90
            // (3 * 30), the width is 30 and the height is the full 40, as the engine cut it.
            Assert.Equal(new Rectangle(90, 0, 30, 40), sub.BoundingRect);
        }
    }

    [Fact]
    public void SkipRecordsTheReasonForEachFingerOrCancels()
    {
        var settings = Settings("RS,LS");
        var images = new FingerprintImages(settings);
        images.StartImageSet(500);

        // Cancelling the skip dialog adds nothing.
        Modal.Answer<SkipImageForm>(form => Modal.Find<Button>(form, "btnCancel").PerformClick());
        Assert.False(images.PromptSkipImage(EPIFingerImageType.FingerLeftFourSlap, 1));
        Assert.Equal(0, images.Count);

        Modal.Answer<SkipImageForm>(form =>
        {
            // Reason index 2 becomes the status of each finger in the skipped slap. The thumb is
            // not part of a four-finger slap, so it keeps 0.
            Modal.Find<ListBox>(form, "listReason").SelectedIndex = 2;
            Modal.Find<Button>(form, "btnOK").PerformClick();
        });
        Assert.True(images.PromptSkipImage(EPIFingerImageType.FingerRightFourSlap, 3));
        var info = (EPIFingerImageInfo)images.GetImageOrData(1);
        Assert.Equal(EPIImageStatus.EPI_IMG_EMPTY, info.ImageStatus);
        // The attempt count passed to PromptSkipImage, here 3, is stored on the empty record.
        Assert.Equal(3, info.CaptureAttempts);
        Assert.Equal(2, info.FingerInfo.get_FingerStatus(EPIFinger.RightRing));
        Assert.Equal(0, info.FingerInfo.get_FingerStatus(EPIFinger.RightThumb));
        // Once the slap is skipped, it has no fingers left to capture.
        Assert.Equal(0, images.NumFingersForImage(EPIFingerImageType.FingerRightFourSlap));

        Modal.Answer<SkipImageForm>(form => Modal.Find<Button>(form, "btnOK").PerformClick());
        // Pressing OK with no reason chosen still skips the image, here a palm.
        Assert.True(images.PromptSkipImage(EPIFingerImageType.PalmRightHalf, 1));
        Assert.Equal(EPIImageStatus.EPI_IMG_EMPTY, ((EPIFingerImageInfo)images.GetImageOrData(3)).ImageStatus);
    }
}
