using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Dorlavio.Tests
{
    /// <summary>
    /// Runs window code as the program does: on an STA thread that pumps messages, with the
    /// test answering the dialogs and message boxes it opens.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// The one STA thread that runs window code. Mono's WindowsFormsSynchronizationContext posts
        /// to a control made once, on the first window thread, so every test's windows must live
        /// on that same thread or their BackgroundWorkers never complete.
        /// </summary>
        static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() =>
            {
                // As Program.Main makes the window thread's context.
                WindowThreadContext.Install();
                foreach (Action work in Work.GetConsumingEnumerable())
                    work();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Runs body on the window thread and rethrows what it threw.
        /// </summary>
        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                            form.Dispose();
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
                throw new Exception("UI thread: " + error.Message, error);
        }

        /// <summary>
        /// Pumps messages until the condition holds or timeoutMs passed; returns the condition.
        /// </summary>
        public static bool Pump(Func<bool> until, int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        /// <summary>
        /// The open form of type T (or whose type is named typeName), else null.
        /// </summary>
        public static T Find<T>(string typeName = null) where T : Form
        {
            return Application.OpenForms.Cast<Form>().OfType<T>()
                .FirstOrDefault(f => f.Visible && (typeName == null || f.GetType().Name == typeName));
        }

        /// <summary>
        /// Each time a form of type T (or named typeName) is shown on this thread, answer is
        /// called with it from the message loop, so modal dialogs and message boxes can be
        /// answered. Returns
        /// the timer; dispose it to stop answering.
        /// </summary>
        public static System.Windows.Forms.Timer Answer<T>(Action<T> answer, string typeName = null) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            Form last = null;
            timer.Tick += (s, e) =>
            {
                T form = Find<T>(typeName);
                if (form == null || form == last)
                    return;
                last = form;
                answer(form);
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Answers the next file dialog with path, typed into its file name box, and Open.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerFileDialog(string path)
        {
            return Answer<Form>(dialog =>
            {
                dialog.Controls.Cast<Control>().OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = path;
                dialog.Controls.Cast<Control>().OfType<Button>().First(b => b.Text == "Open").PerformClick();
            }, "DialogForm");
        }

        /// <summary>
        /// A private field of the program's object, such as a form's control.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Closes message boxes as they appear, with the given result, and records their texts.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerMessageBoxes(DialogResult result, System.Collections.Generic.List<string> texts = null)
        {
            return Answer<Form>(box =>
            {
                // Mono's message box draws its text, which it keeps in the field msgbox_text.
                texts?.Add(box.Text + ": " + box.GetType().GetField("msgbox_text",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(box));
                box.DialogResult = result;
                box.Close();
            }, "MessageBoxForm");
        }
    }
}
