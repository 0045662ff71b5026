using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts DownloadForm from a command line as Program.Main does, on a thread of its own with
    /// its own message loop, clicks downloadButton once the window shows, and records what the
    /// job worker reports until the run ends.
    /// </summary>
    public class FormRunner
    {
        public readonly List<string> Statuses = new List<string>();
        public readonly List<int> Codes = new List<int>();
        public object Result;
        public Exception Error;
        public bool Completed;
        public bool Closed;
        public DownloadForm Form;
        /// <summary>Called on the form's thread after each report, with its code.</summary>
        public Action<FormRunner, int> OnProgress;

        /// <summary>Clicks one of the form's buttons, as a user does.</summary>
        public void Click(string button)
        {
            typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Field<Button>(Form, button), new object[] { EventArgs.Empty });
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        public static object Call(object target, string name, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Mono's WinForms delivers the workers' reports to the thread that made the first control,
        /// so every form of the tests is made and run on this one thread, as in the program.
        /// </summary>
        private static readonly BlockingCollection<Action> uiQueue = StartUiThread();

        private static BlockingCollection<Action> StartUiThread()
        {
            BlockingCollection<Action> queue = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action action in queue.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return queue;
        }

        private static T OnUiThread<T>(Func<T> work, int timeoutSeconds)
        {
            T result = default(T);
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            uiQueue.Add(() =>
            {
                try
                {
                    result = work();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            if (!done.WaitOne(TimeSpan.FromSeconds(timeoutSeconds)))
            {
                throw new TimeoutException("The form's thread did not answer");
            }
            if (error != null)
            {
                throw error;
            }
            return result;
        }

        public static DownloadForm Create(params string[] args)
        {
            return OnUiThread(() => new DownloadForm(args), 30);
        }

        public static FormRunner Run(string[] args, int timeoutSeconds = 60, Action<FormRunner, int> onProgress = null, Action<DownloadForm> beforeClick = null)
        {
            FormRunner runner = new FormRunner();
            runner.OnProgress = onProgress;
            return OnUiThread(() =>
            {
                runner.Loop(args, timeoutSeconds, beforeClick);
                return runner;
            }, timeoutSeconds + 30);
        }

        private void Loop(string[] args, int timeoutSeconds, Action<DownloadForm> beforeClick)
        {
            Form = new DownloadForm(args);
            BackgroundWorker worker = Field<BackgroundWorker>(Form, "jobWorker");
            Label status = Field<Label>(Form, "StatusLabel");
            worker.ProgressChanged += (s, e) =>
            {
                Codes.Add(e.ProgressPercentage);
                Statuses.Add(status.Text);
                if (OnProgress != null)
                {
                    OnProgress(this, e.ProgressPercentage);
                }
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                Completed = true;
                Error = e.Error;
                if (e.Error == null)
                {
                    Result = e.Result;
                }
                if (!Form.IsDisposed)
                {
                    Form.BeginInvoke(new Action(() => { if (!Form.IsDisposed) { Form.Close(); } }));
                }
            };
            Form.FormClosed += (s, e) => Closed = true;
            Form.Shown += (s, e) =>
            {
                if (beforeClick != null)
                {
                    beforeClick(Form);
                }
                Click("downloadButton");
            };
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = timeoutSeconds * 1000;
            timer.Tick += (s, e) => { timer.Stop(); Form.Close(); };
            timer.Start();
            Application.Run(Form);
            timer.Dispose();
        }
    }
}
