using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TalroTia;

namespace Tests
{
    /// <summary>
    /// Shows the settings window, created as Program creates it, on one UI thread that serves the
    /// whole run (Mono's WinForms posts async continuations to the first UI thread), and answers
    /// the dialogs it opens from a timer on that thread.
    /// </summary>
    class WindowHost : IDisposable
    {
        static Control ui;
        public SmtpRelayConfig Form { get; private set; }

        public WindowHost()
        {
            OnUiThread(() =>
            {
                Form = new SmtpRelayConfig();
                Form.Show();
            });
        }

        public static void OnUiThread(Action action)
        {
            if (ui == null)
            {
                var ready = new ManualResetEvent(false);
                var thread = new Thread(() =>
                {
                    ui = new Control();
                    ui.CreateControl();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
            }
            ui.Invoke(action);
        }

        public void Do(Action action) => Form.Invoke(action);

        public T Get<T>(Func<T> func) => (T)Form.Invoke(func);

        public T Find<T>(string name) where T : Control => Get(() => (T)Form.Controls.Find(name, true).Single());

        public void Click(string name) => Do(() => Find<Button>(name).PerformClick());

        public static IEnumerable<Form> OpenForms() => Application.OpenForms.Cast<Form>().ToArray();

        /// <summary>Closes the windows the form opened beside itself.</summary>
        public void CloseAll(Func<Form, bool> which) => Do(() => OpenForms().Where(which).ToList().ForEach(f => f.Close()));

        /// <summary>Waits up to 20 seconds for the condition, checked on the UI thread.</summary>
        public bool WaitUntil(Func<bool> condition)
        {
            return DataFolder.WaitFor(() => Get(condition) ? "" : null) != null;
        }

        /// <summary>
        /// When a dialog with this title opens, types the input into its text box, if given, and
        /// clicks the button.
        /// </summary>
        public void Answer(string title, string button, string input = null)
        {
            Do(() => AnswerOn(title, button, input));
        }

        /// <summary>The text of each dialog answered so far.</summary>
        public static List<string> Answered = new List<string>();

        /// <summary>As Answer, on the current UI thread; untilStopped answers every such dialog until the timer is disposed.</summary>
        public static System.Windows.Forms.Timer AnswerOn(string title, string button, string input = null, bool untilStopped = false)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = OpenForms().FirstOrDefault(f => f.Text == title && f.Visible);
                Button target = dialog == null ? null : All(dialog).OfType<Button>().FirstOrDefault(b => b.Text == button);
                if (target != null)
                {
                    if (!untilStopped)
                    {
                        timer.Dispose();
                    }
                    // A message box keeps its text in a field of Mono's MessageBoxForm.
                    Answered.Add(dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog) as string ?? title);
                    if (input != null)
                    {
                        All(dialog).OfType<TextBox>().First().Text = input;
                    }
                    target.PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        static IEnumerable<Control> All(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public void Dispose()
        {
            Do(() => Form.Close());
        }
    }

    /// <summary>
    /// The window in a process of its own, for the jobs that end the program.
    /// </summary>
    static class WindowDriver
    {
        /// <summary>Arguments: the name of a button to click ("-" for none), then pairs of a dialog title and the button that answers it.</summary>
        [STAThread]
        static void Main(string[] args)
        {
            var form = new SmtpRelayConfig();
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                WindowHost.AnswerOn(args[i], args[i + 1]);
            }
            if (args[0] != "-")
            {
                form.Shown += (s, e) => ((Button)form.Controls.Find(args[0], true).Single()).PerformClick();
            }
            Application.Run(form);
        }
    }
}
