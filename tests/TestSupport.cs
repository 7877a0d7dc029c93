using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BriveTec
{
    /// <summary>
    /// Waiting, and the entries that the programs write to the event log.
    /// </summary>
    internal static class TestSupport
    {
        internal static void WaitFor(Func<bool> condition, string what)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20))
                {
                    throw new TimeoutException("Waited in vain for " + what);
                }
                Thread.Sleep(100);
            }
        }

        internal static int EntryCount()
        {
            return EventLog.Exists("Application") ? new EventLog("Application").Entries.Count : 0;
        }

        /// <summary>
        /// The entries written since the log held the given count. Mono's log keeps an entry a
        /// file, and one being written, or written by two programs at once, can't be read: it is
        /// passed over.
        /// </summary>
        internal static EventLogEntry[] EntriesSince(int count)
        {
            var entries = new List<EventLogEntry>();
            var log = new EventLog("Application");
            for (int index = count, total = EntryCount(); index < total; index++)
            {
                try
                {
                    entries.Add(log.Entries[index]);
                }
                catch (Exception)
                {
                }
            }
            return entries.ToArray();
        }

        /// <summary>
        /// The messages of the entries written by the source since the log held the given count.
        /// </summary>
        internal static string[] EntriesSince(int count, string source)
        {
            return EntriesSince(count).Where(entry => entry.Source == source).Select(entry => entry.Message).ToArray();
        }

        /// <summary>
        /// Waits for LicenseChanger to write that it was started with the switches.
        /// </summary>
        internal static void WaitForLicenseChanger(int count, string switches)
        {
            WaitFor(() => EntriesSince(count, "LicenseChanger").Any(m => m.EndsWith("LicenseChanger.exe " + switches)), "LicenseChanger " + switches);
        }

        /// <summary>
        /// Runs the test in an application domain of its own, as an agent runs in a process of
        /// its own: an agent that ends leaves Windows Forms messages behind for the next one.
        /// </summary>
        internal static void InOwnDomain(CrossAppDomainDelegate test)
        {
            AppDomain domain = AppDomain.CreateDomain("Agent", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(test);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        internal static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        internal static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }

    /// <summary>
    /// The gateway service, started and stopped the way the service manager does it.
    /// </summary>
    internal sealed class RunningGateway : IDisposable
    {
        internal readonly Facilate Service = new Facilate();

        internal RunningGateway()
        {
            TestSupport.Call(Service, "OnStart", new object[] { new string[0] });
        }

        public void Dispose()
        {
            TestSupport.Call(Service, "OnStop");
            Service.Dispose();
        }
    }

    /// <summary>
    /// An agent window running on a thread of its own, as its Program runs it.
    /// </summary>
    internal sealed class RunningAgent : IDisposable
    {
        private readonly Thread thread;
        private Agent window;
        private bool loaded;

        internal RunningAgent()
        {
            thread = new Thread(() =>
            {
                window = new Agent();
                window.Load += (sender, e) => loaded = true;
                Application.Run(window);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            TestSupport.WaitFor(() => loaded, "the agent window");
        }

        internal Agent Window
        {
            get { return window; }
        }

        internal bool Ended
        {
            get { return !thread.IsAlive; }
        }

        /// <summary>
        /// Runs the function on the window's thread.
        /// </summary>
        internal T OnWindow<T>(Func<T> function)
        {
            return (T)window.Invoke(function);
        }

        /// <summary>
        /// The screen shown in the window, once the window is visible.
        /// </summary>
        internal Form Screen()
        {
            return OnWindow(() => window.Visible ? window.Controls.OfType<Form>().SingleOrDefault() : null);
        }

        internal T WaitForScreen<T>() where T : Form
        {
            TestSupport.WaitFor(() => Screen() is T, typeof(T).Name);
            return (T)Screen();
        }

        /// <summary>
        /// Clicks the named button of the screen, as a message to the window's thread.
        /// </summary>
        internal void Click(Form screen, string button)
        {
            window.BeginInvoke(new Action(((Button)screen.Controls.Find(button, true)[0]).PerformClick));
        }

        public void Dispose()
        {
            if (thread.IsAlive && window.IsHandleCreated)
            {
                window.BeginInvoke(new Action(window.TerminateApplication));
                thread.Join(10000);
            }
        }
    }
}
