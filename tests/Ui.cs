/*
 * Gives every test one STA thread with a message loop, where all WinForms objects are created and
 * touched. Host starts that thread on first use; Run and Post marshal work onto it through a
 * hidden form. WaitFor polls a condition there, and Field and Call reach private members by
 * reflection. Parallel test runs are turned off so tests never share the thread at once.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>One user-interface thread with a message loop, shared by all tests.</summary>
    static class Ui
    {
        /// <summary>
        /// A hidden form on the loop thread, whose Invoke carries work onto that thread.
        /// </summary>
        static Form host;

        static Form Host
        {
            get
            {
                // The lock keeps two first callers from starting two threads.
                lock (typeof(Ui))
                {
                    if (host != null)
                        return host;
                    var ready = new ManualResetEventSlim();
                    Form form = null;
                    var thread = new Thread(() =>
                    {
                        form = new Form();
                        // Reading Handle creates the handle on this thread. Invoke needs it, and
                        // it binds the form to the loop thread.
                        IntPtr handle = form.Handle;
                        ready.Set();
                        // A loop with no main form runs until the process ends; the thread is
                        // background so it does not keep the process alive.
                        Application.Run();
                    });
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    // Host is not returned before the handle exists.
                    ready.Wait();
                    return host = form;
                }
            }
        }

        public static T Run<T>(Func<T> f)
        {
            // Blocks until f finishes on the UI thread; an exception from f is rethrown here.
            return (T)Host.Invoke(f);
        }

        public static void Run(Action a)
        {
            Host.Invoke(a);
        }

        /// <summary>Runs without waiting, for actions that open a modal dialog.</summary>
        public static void Post(Action a)
        {
            // Returns at once, so the test thread can go on to answer the dialog, for example with
            // Rig.Answer.
            Host.BeginInvoke(a);
        }

        public static void WaitFor(Func<bool> condition, string what, int ms = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The condition runs on the UI thread every 20 ms. After ms milliseconds, 15 seconds
            // by default, a TimeoutException naming what is thrown.
            while (!Run(condition))
            {
                if (sw.ElapsedMilliseconds > ms)
                    throw new TimeoutException(what);
                Thread.Sleep(20);
            }
        }

        public static object Field(object o, string name)
        {
            // Private fields declared only on a base type are not found, and a missing name throws
            // NullReferenceException.
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }
    }
}
