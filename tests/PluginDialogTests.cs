/*
 * Drives the capture dialog that CaptureUI shows, using a plug-in prepared by BehindLicence with
 * hWnd 0, so capture runs through the form rather than a host window. A timer ticking inside the
 * dialog's message loop finds the visible CaptureForm and lets each test press buttons once they
 * become enabled. After CaptureUI returns, the helper reads items from GetImage until the EOF
 * error. The resulting list holds the images in its first half and their info objects in its
 * second, which Info depends on. Cancel and device failures come out as exceptions from CaptureUI
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CalveRio.EPIBuilder.EPICapi3digIDIWS;
using CalveRio.EPIBuilder.Livescan;
using EPIBUILDER;
using Xunit;

// Dialog capture (CaptureUI and its CaptureForm), from the state InitDevice leaves with hWnd 0.
public class PluginDialogTests : PluginTestBase
{
    // Runs CaptureUI for the list; step is called on the form every 100 ms, with the number of
    // earlier calls, until it returns true. Returns what the host then gets from GetImage.
    List<object> CaptureUI(string list, Func<CaptureForm, int, bool> step, Action<EPIConfig, string> configure = null, string device = Device2)
    {
        // Settings are loaded from whatever configure wrote before the driver is returned, so
        // configured values apply to this capture.
        IEPICaptureDriver driver = BehindLicence(device, 0, new HostCallback(Events), configure);
        // The extra data string picks the impression types to capture, in order.
        driver.DriverExtraData = list;
        int calls = 0;
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // Only a visible form is stepped, so ticks before the dialog appears do nothing and do
            // not count as calls.
            CaptureForm form = Application.OpenForms.OfType<CaptureForm>().FirstOrDefault(f => f.Visible);
            if (form != null && step(form, calls++))
                timer.Dispose();
        };
        timer.Start();
        try
        {
            // Blocks in the modal dialog while the timer drives it from inside.
            driver.CaptureUI(0, 0, "Capture", false);
        }
        finally
        {
            // Also disposed here for runs where step never returns true, such as the device error
            // test, whose step always returns false.
            timer.Dispose();
        }
        var items = new List<object>();
        try
        {
            // Reading past the last item throws EOF, which ends the loop; any other error
            // propagates.
            for (int i = 0; ; i++)
                items.Add(driver.GetImage(0, i));
        }
        catch (COMException ex) when (ex.ErrorCode == (int)EpiCapError.epiCapErrorEOF) { }
        return items;
    }

    static bool Click(CaptureForm form, string button)
    {
        var b = Modal.Find<Button>(form, button);
        // A disabled button returns false, so a step can wait for it on a later tick.
        if (!b.Enabled)
            return false;
        b.PerformClick();
        return true;
    }

    static string State(CaptureForm form)
    {
        return Modal.Find<Label>(form, "labelState").Text;
    }

    static EPIFingerImageInfo Info(List<object> items, int i)
    {
        // Images come first and their info after, so info i sits at half the count plus i; with
        // two types, Info(items, 1) is items[3].
        return (EPIFingerImageInfo)items[items.Count / 2 + i];
    }

    [Fact]
    public void TwoTypesCapturedAndAcceptedComeBackInOrder()
    {
        int accepted = 0;
        string hand = null;
        var items = CaptureUI("RS,LS", (form, n) =>
        {
            string shown = Modal.Find<Label>(form, "labelImageType").Text;
            // The label is read before the click, so hand records the type shown for the first
            // acceptance only.
            if (Click(form, "btnAccept") && accepted++ == 0)
                hand = shown;
            return accepted == 2;
        });
        Assert.Equal("Right Four Finger Slap", hand);
        // Two images plus their two info objects.
        Assert.Equal(4, items.Count);
        Assert.IsAssignableFrom<IGAImage>(items[0]);
        Assert.Equal(EPIFingerImageType.FingerRightFourSlap, Info(items, 0).ImageType);
        Assert.Equal(EPIFingerImageType.FingerLeftFourSlap, Info(items, 1).ImageType);
        Assert.Equal(1, Info(items, 1).CaptureAttempts);
        Assert.Contains("epievEndFingerCapture " + EPIFingerImageType.FingerLeftFourSlap, Events);
    }

    [Fact]
    public void RetakeThroughDenyThenAutoAdvance()
    {
        bool denied = false;
        // Deny is clicked once and then the step stops. With AutoAdvance and MinAttempts 2, the
        // second attempt is accepted without a click, and the dialog closes on its own.
        var items = CaptureUI("RIS", (form, n) => denied = denied || Click(form, "btnDeny"),
            (config, key) => { config.SetIntValue(key, "AutoAdvance", 1); config.SetIntValue(key, "MinAttempts", 2); });
        Assert.Equal(2, Info(items, 0).CaptureAttempts);
        Assert.Equal(EPIImageStatus.epiisOK, Info(items, 0).ImageStatus);
    }

    [Fact]
    public void RejectedImageIsKeptAfterThePrompt()
    {
        var messages = new List<string>();
        Color shown = Color.Empty;
        var items = CaptureUI("RIS", (form, n) =>
        {
            // Waits until an image is ready to accept.
            if (!Modal.Find<Button>(form, "btnAccept").Enabled)
                return false;
            // The quality picture drawn over the print is the print in its frame: its pixels show.
            shown = ((Bitmap)Modal.Find<PictureBox>(form, "picImage").Image).GetPixel(32, 24);
            // ImageQuality0 of 100 makes the quality check fail; the Yes answer queued here keeps
            // the rejected image.
            Modal.AnswerMessageBox("Yes", messages.Add);
            return Click(form, "btnAccept");
        }, (config, key) => { config.SetIntValue(key, "DoSequenceChecking", 1); config.SetIntValue(key, "ImageQuality0", 100); });
        Assert.Single(messages);
        Assert.Equal(Color.FromArgb(40, 40, 40), shown);
        Assert.NotNull(items[0]);
        // The status records the rejection even though the image is returned.
        Assert.Equal(EPIImageStatus.EPI_IMG_FEEDBACK_REJECT, Info(items, 0).ImageStatus);
    }

    [Fact]
    public void SkipRecordsAnEmptyImage()
    {
        var items = CaptureUI("RS", (form, n) =>
        {
            if (!Modal.Find<Button>(form, "btnSkip").Enabled)
                return false;
            // Queued before the click, so the skip form that opens is confirmed with OK.
            Modal.Answer<SkipImageForm>(skip => Modal.Find<Button>(skip, "btnOK").PerformClick());
            return Click(form, "btnSkip");
        });
        // A skipped impression yields an empty field set in place of an image.
        Assert.Equal(0, ((IGAFieldSet)items[0]).Count);
        Assert.Equal(EPIImageStatus.EPI_IMG_EMPTY, Info(items, 0).ImageStatus);
        // The test expects the skip to record status 1 for the right index.
        Assert.Equal(1, Info(items, 0).FingerInfo.get_FingerStatus(EPIFinger.RightIndex));
    }

    [Fact]
    public void CancelIsTheCancelledCode()
    {
        // Cancel makes CaptureUI throw the dialog-cancelled COM error.
        var error = Assert.Throws<COMException>(() => CaptureUI("RS", (form, n) => Click(form, "btnCancel")));
        Assert.Equal((int)EpiCapError.epiCapErrorPluginDlgCancelled, error.ErrorCode);
    }

    [Fact]
    public void DeviceErrorAbortsWithTheError()
    {
        // An unknown device name makes CaptureUI throw. The message starts with the general
        // capture prefix followed by the device error.
        var error = Assert.Throws<Exception>(() => CaptureUI("RS", (form, n) => false, null, "no such device"));
        Assert.StartsWith("An error occurred during image capture\n\nUnable to find device '{0}'", error.Message);
    }

    [Fact]
    public void TimeoutEndsTheAttempt()
    {
        // With the platen variable cleared, no print arrives, so the one-second timeout set by
        // configure ends the attempt.
        Environment.SetEnvironmentVariable("LSCAN_PLATEN", null);
        string state = null;
        Assert.Throws<COMException>(() => CaptureUI("RS", (form, n) =>
        {
            // Waits until the state label shows the timeout text.
            if (State(form) != LivescanRes.ErrTimeout)
                return false;
            state = State(form);
            // Cancelling then makes CaptureUI throw, which the outer Assert.Throws expects.
            return Click(form, "btnCancel");
        }, (config, key) => config.SetIntValue(key, "CaptureTimeout", 1)));
        Assert.Equal("Impression request timed out, please try again!", state);
    }
}
