/*
 * Checks LivescanSettings in four ways: default values when the config store holds nothing, values
 * written through EPIConfig and read back by LoadSettings, a save-then-load round trip, and driver
 * extra data given as a comma list or as a field set. It also runs the settings dialog modally
 * through Modal. Every test uses the same device key under the current user's profiles, and
 * Dispose deletes that subtree so no test sees another's values. The dialog tests rely on the
 * Modal answer being queued before ShowDialog blocks, because the answer runs from a timer inside
 * the dialog's message loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CalveRio.EPIBuilder.Livescan;
using EPIBUILDER;
using Microsoft.Win32;
using Xunit;

// Settings through the host's config store, and the settings dialog.
public class LivescanSettingsTests : IDisposable
{
    /// <summary>
    /// Short plug-in name and device name joined by ';', the same form BehindLicence builds in
    /// PluginTests.
    /// </summary>
    internal const string Key = "EPICAPUI_I3LiveScan;Test device";
    /// <summary>
    /// Relative to HKEY_CURRENT_USER. With Key appended, it names the subtree that saved settings
    /// create; Dispose and the cancel test both look at it directly.
    /// </summary>
    internal const string Profiles = @"Software\CalveRio Systems\EPIBUILDER\6\Profiles\Plug-ins\";

    public void Dispose()
    {
        // Passing false makes a missing key harmless, so tests that never saved anything still
        // dispose without error.
        Registry.CurrentUser.DeleteSubKeyTree(Profiles + Key, false);
    }

    static EPIConfig Config()
    {
        // BaseKey matches the tail of Profiles, so values set through this store land under the
        // key LoadSettings reads.
        return new EPIConfigClass { BaseKey = @"Profiles\Plug-ins" };
    }

    [Fact]
    public void DefaultsWhenNothingIsSavedAndSaveThenLoadGivesThemBack()
    {
        // Nothing is stored yet, so every value checked below is a built-in default: one image
        // type, no timeout, the default minimum quality even at index 5, and status lists starting
        // with Present and Missing.
        var settings = new LivescanSettings();
        settings.LoadSettings(Key);
        Assert.Equal(EPIFingerImageType.FingerRightFlatIndex, settings.ImageTypeDefault);
        Assert.Equal(new[] { EPIFingerImageType.FingerRightFlatIndex }, settings.ImageTypeList.ToArray());
        Assert.False(settings.HasTimeout);
        Assert.Equal(LivescanSettings.MinQualityDefault, settings.GetQualityThreshold(5).MinQuality);
        Assert.Equal(new[] { "Present", "Missing" }, settings.FingerStatusList.Take(2).Select(s => s.Name));

        // Values are written straight to the store and then loaded and saved, so the second
        // instance sees only what SaveSettings wrote back.
        var config = Config();
        config.SetStringValue(Key, "FingerCapture", "LS");
        config.SetIntValue(Key, "CaptureTimeout", 7);
        // NumQuality is 2 but only ImageQuality1 is set, so index 0 is expected to keep 50 and
        // index 1 to take 20.
        config.SetIntValue(Key, "NumQuality", 2);
        config.SetIntValue(Key, "ImageQuality1", 20);
        // A single missing-status code replaces the default finger list, which then holds only
        // Here.
        config.SetIntValue(Key, "NumMissingStatusCodes", 1);
        config.SetStringValue(Key, "MissingStatus0", "Here");
        config.SetIntValue(Key, "MissingStatusScanned0", 1);
        settings.LoadSettings(Key);
        settings.SaveSettings(Key);

        var again = new LivescanSettings();
        again.LoadSettings(Key);
        // The stored FingerCapture value LS comes back as the default image type.
        Assert.Equal(EPIFingerImageType.FingerLeftFourSlap, again.ImageTypeDefault);
        Assert.Equal(TimeSpan.FromSeconds(7), again.Timeout);
        Assert.Equal(new[] { 50, 20 }, again.QualityThresholds.Select(q => q.MinQuality));
        // Index 9 lies past the two thresholds, and the test expects the last one's 20.
        Assert.Equal(20, again.GetQualityThreshold(9).MinQuality);
        Assert.Equal("Here", Assert.Single(again.FingerStatusList).Name);
        // The palm list is not affected by the finger status codes and keeps its two entries.
        Assert.Equal(2, again.PalmStatusList.Count);
    }

    [Fact]
    public void DriverExtraDataTakesACaptureListOrAFieldSet()
    {
        var settings = new LivescanSettings();
        settings.LoadSettings(Key);
        // A string is read as a comma list of type codes. Lower case is accepted and the empty
        // item after the trailing comma is skipped, giving three types in order.
        settings.SetDriverExtraData("rs,LS,TTS,");
        Assert.Equal(new[] { EPIFingerImageType.FingerRightFourSlap, EPIFingerImageType.FingerLeftFourSlap, EPIFingerImageType.TwoThumbSlap },
            settings.ImageTypeList.ToArray());
        // One unknown code rejects the whole string with an ArgumentException.
        Assert.Equal("Incompatible impression type. Proper impression types are: {0}",
            Assert.Throws<ArgumentException>(() => settings.SetDriverExtraData("RS,XX")).Message);
        // An int is refused as well.
        Assert.Throws<ArgumentException>(() => settings.SetDriverExtraData(42));

        // An 8x8 bitmap turned into an image object, to be stored as the old image for one type.
        var old = ImageUtilsTests.ToGAImage(new System.Drawing.Bitmap(8, 8));
        var missing = new GAFieldClass();
        // Ten unnamed entries, one per finger position. Only entry 1 is non-zero, and the test
        // expects it to appear under RightIndex with value 2.
        for (int i = 0; i < 10; i++)
            missing.Add(null, i == 1 ? 2 : 0);
        // Named parts: List gives the types, Old maps type codes to earlier images, Statuses'
        // names become the finger status list, and Missing holds per-finger codes.
        var data = new GAFieldClass()
            .Add("List", "RTS,RS")
            .Add("Old", new GAFieldClass().Add("LTS", old))
            .Add("Prompt", true)
            .Add("Palms", false)
            .Add("Statuses", new GAFieldClass().Add("Present", true).Add("Amputated", false).Add("Bandaged", false))
            .Add("Missing", missing);
        settings.SetDriverExtraData(data);

        Assert.Equal(new[] { EPIFingerImageType.FingerRightFlatThumb, EPIFingerImageType.FingerRightFourSlap }, settings.ImageTypeList.ToArray());
        // Assert.Same shows the old image is kept by reference under the type that LTS names.
        Assert.Same(old, settings.OldImages[EPIFingerImageType.FingerLeftFlatThumb]);
        Assert.True(settings.PromptMissingFingers);
        Assert.Equal(new[] { "Present", "Amputated", "Bandaged" }, settings.FingerStatusList.Select(s => s.Name));
        Assert.Equal(2, settings.MissingFingers[EPIFinger.RightIndex]);
        // Only the code stored for the finger, 2, counts as its missing status; 0 does not.
        Assert.True(settings.IsMissingStatus(EPIFinger.RightIndex, 2));
        Assert.False(settings.IsMissingStatus(EPIFinger.RightIndex, 0));

        // An unknown code under Old fails the whole set, even when List is null.
        Assert.Throws<ArgumentException>(() => settings.SetDriverExtraData(new GAFieldClass().Add("List", null).Add("Old", new GAFieldClass().Add("XX", old))));
    }

    // Runs the settings dialog; answer fills and closes it.
    static void ShowDialog(Action<ConfigFormLivescan> answer)
    {
        // The answer must be queued first, because ShowDialog blocks until the form closes.
        Modal.Answer(answer);
        new LivescanSettings().ShowDialog(Key, "Settings", null);
    }

    [Fact]
    public void DialogSavesTheNewValuesOnOk()
    {
        string caption = null;
        ShowDialog(form =>
        {
            caption = form.Text;
            // The combo's items are expected in enum order, so the enum value serves as the index.
            Modal.Find<ComboBox>(form, "comboImageType").SelectedIndex = (int)EPIFingerImageType.FingerLeftFourSlap;
            Modal.Find<CheckBox>(form, "checkAutoAdvance").Checked = true;
            Modal.Find<TextBox>(form, "textMinAttempts").Text = "2";
            Modal.Find<TextBox>(form, "textMaxAttempts").Text = "4";
            Modal.Find<TextBox>(form, "textTimeout").Text = "30";
            Modal.Find<CheckBox>(form, "checkQuality").Checked = true;
            // Index 1 is expected to load back as epiqmOther.
            Modal.Find<ComboBox>(form, "comboQualityMethod").SelectedIndex = 1;
            var grid = Modal.Find<DataGridView>(form, "gridThresholds");
            // The first row's first cell sets the index 0 minimum to 60. The added row gives index
            // 1 a minimum of 40 and, in its third column, the 20 read back as MaxDupMatch.
            grid.Rows[0].Cells[0].Value = "60";
            grid.Rows.Add("40", "30", "20");
            Modal.Find<CheckBox>(form, "checkPromptMissing").Checked = true;
            // OK validates, saves and closes the form, which lets ShowDialog return.
            Modal.Find<Button>(form, "btnOK").PerformClick();
        });

        Assert.Equal("Settings", caption);
        var settings = new LivescanSettings();
        settings.LoadSettings(Key);
        Assert.Equal(EPIFingerImageType.FingerLeftFourSlap, settings.ImageTypeDefault);
        Assert.True(settings.AutoAdvance);
        Assert.Equal(2, settings.MinAttempts);
        Assert.Equal(4, settings.MaxAttempts);
        Assert.Equal(TimeSpan.FromSeconds(30), settings.Timeout);
        Assert.True(settings.DoQualityChecking);
        Assert.Equal(EPIQualityMethod.epiqmOther, settings.QualityMethod);
        Assert.Equal(new[] { 60, 40 }, settings.QualityThresholds.Select(q => q.MinQuality));
        Assert.Equal(20, settings.GetQualityThreshold(1).MaxDupMatch);
        Assert.True(settings.PromptMissingFingers);
    }

    /// <summary>
    /// Each case fails one check on OK: text that is not a number, a minimum above the maximum, or
    /// a maximum over 99.
    /// </summary>
    [Theory]
    [InlineData("abc", "4", "Please enter a valid integer.")]
    [InlineData("5", "4", "Attempts for impression Right Index Slap can only be set between 0 and 4.")]
    [InlineData("1", "500", "Please enter a valid integer between 0 and 99")]
    public void DialogRefusesBadInputAndCancelSavesNothing(string min, string max, string error)
    {
        var messages = new List<string>();
        bool stayedOpen = false;
        ShowDialog(form =>
        {
            Modal.Find<TextBox>(form, "textMinAttempts").Text = min;
            Modal.Find<TextBox>(form, "textMaxAttempts").Text = max;
            // Queued before OK, so the validation's message box is answered and its text captured.
            Modal.AnswerMessageBox("OK", messages.Add);
            Modal.Find<Button>(form, "btnOK").PerformClick();
            // Read straight after the click; a failed check leaves the form visible.
            stayedOpen = form.Visible;
            Modal.Find<Button>(form, "btnCancel").PerformClick();
        });
        Assert.True(stayedOpen);
        Assert.Equal(new[] { error }, messages);
        // Cancel after a failed OK leaves no key at all.
        Assert.Null(Registry.CurrentUser.OpenSubKey(Profiles + Key));
    }
}
