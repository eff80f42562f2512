using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

// Answers a modal dialog from a timer, which ticks inside the dialog's own message loop.
static class Modal
{
    public static void Answer<T>(Action<T> answer) where T : Form
    {
        Answer(f => f is T, f => answer((T)f));
    }

    // Clicks the message box's button whose text (without '&') is given; returns its message.
    public static void AnswerMessageBox(string button, Action<string> message = null)
    {
        Answer(f => f.GetType().Name == "MessageBoxForm", box =>
        {
            message?.Invoke((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
            box.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        });
    }

    // Answers the first visible open form that fits, once.
    static void Answer(Func<Form, bool> fits, Action<Form> answer)
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && fits(f));
            if (form == null)
                return;
            timer.Dispose();
            answer(form);
        };
        timer.Start();
    }

    public static T Find<T>(Control form, string name) where T : Control
    {
        return (T)form.Controls.Find(name, true).Single();
    }
}
