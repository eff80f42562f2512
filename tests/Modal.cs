using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

// Answers a modal dialog from a timer, which ticks inside the dialog's own message loop.
static class Modal
{
    public static void Answer<T>(Action<T> answer) where T : Form
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
            if (form == null)
                return;
            timer.Dispose();
            answer(form);
        };
        timer.Start();
    }

    // Clicks the message box's button whose text (without '&') is given; returns its message.
    public static void AnswerMessageBox(string button, Action<string> message = null)
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm");
            if (box == null)
                return;
            timer.Dispose();
            message?.Invoke((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        };
        timer.Start();
    }

    public static T Find<T>(Control form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }
}
