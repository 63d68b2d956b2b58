/*
 * Gives tests one background STA thread running a Windows Forms message loop, created on first use
 * of Control, and marshals work onto it. Run posts an action and waits at most three seconds, so
 * an action that opens a modal box hands control back to the test while the box stays open. Host,
 * Get and the message box helpers all go through Run, while WaitFor polls from the test thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace XRemoting.Tests
{
    /// <summary>
    /// A Windows Forms message loop for the add-ins, as the Excel host runs them, with the host's commands.
    /// </summary>
    public static class UiThread
    {
        private static Control ui;

        public static Control Control
        {
            get
            {
                if (ui != null) return ui;
                // The event holds the caller until the control's handle exists, since BeginInvoke
                // needs one.
                ManualResetEvent ready = new ManualResetEvent(false);
                Thread thread = new Thread(delegate ()
                {
                    ui = new Control();
                    ui.CreateControl();
                    ready.Set();
                    while (true) Application.Run();
                }) { IsBackground = true };
                // Windows Forms requires a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.WaitOne();
                return ui;
            }
        }

        /// <summary>
        /// Runs the action on the loop; one that opens a modal window is left running after a while.
        /// </summary>
        public static void Run(Action action)
        {
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Control.BeginInvoke(new MethodInvoker(delegate
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            }));
            // After three seconds the wait gives up without error. A modal window keeps pumping
            // messages, so actions posted later still run.
            done.WaitOne(3000);
            if (error != null) throw new Exception("UI action failed", error);
        }

        public static void Host(string command)
        {
            Run(() => ExcelHost.Program.Execute(command));
        }

        public static T Get<T>(Func<T> read)
        {
            // Stays at the default if the read has not finished within Run's wait.
            T value = default(T);
            Run(() => value = read());
            return value;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
                if (condition()) return true;
            return false;
        }

        public static bool NoMessageBox()
        {
            return Get(() => !Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"));
        }

        /// <summary>
        /// The texts of the open message boxes, which it closes.
        /// </summary>
        public static string[] CloseMessageBoxes()
        {
            // ToList copies the forms first, because clicking closes them and changes OpenForms.
            return Get(() => Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList().Select(f =>
            {
                // The text is built from the form's private string fields, joined with spaces.
                string text = string.Join(" ", f.GetType().GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Where(x => x.FieldType == typeof(string)).Select(x => (string)x.GetValue(f)));
                f.Controls.OfType<Button>().First().PerformClick();
                return text;
            }).ToArray());
        }
    }
}
