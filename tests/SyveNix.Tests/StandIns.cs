/*
 * Shared test infrastructure. It locates the solution root, creates one certificate folder per
 * process by running a script, and points XDG_CONFIG_HOME into that folder. It also runs commands
 * that must succeed and starts Python server scripts that report their port. UI adds reflection
 * access to private members, a wait that pumps messages for up to fifteen seconds, and a timer
 * that acts on a form once it opens, which lets tests reach modal dialogs. Server keeps every
 * output line for later searches and kills its process on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

// Windows Forms under Mono does not take forms on several threads at once, so tests run in turn.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SyveNix.Tests
{
    /// <summary>
    /// Starts the stand-in servers of stubs/ and makes the throwaway CA, trusted only in a private
    /// Mono store that this test process is pointed at.
    /// </summary>
    public static class StandIns
    {
        public static readonly string Root = FindRoot();
        private static string _certs;

        /// <summary>
        /// Walks up from the base directory until SyveNix.sln is found. If it never is, Parent
        /// becomes null and the loop throws NullReferenceException.
        /// </summary>
        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "SyveNix.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static string Certs
        {
            get
            {
                // The lock makes the first caller create the folder while others wait, so the
                // script runs once per process.
                lock (Root)
                {
                    if (_certs == null)
                    {
                        // The process id in the name keeps separate test runs in separate folders.
                        string dir = Path.Combine(Path.GetTempPath(), "syvenix-tests-" + Process.GetCurrentProcess().Id);
                        Run("bash", Path.Combine(Root, "stubs", "certs.sh") + " " + dir);
                        // Set only after the script succeeds. Because Run throws on failure,
                        // _certs stays null and a later access tries again.
                        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "home", ".config"));
                        _certs = dir;
                    }
                    return _certs;
                }
            }
        }

        public static void Run(string file, string args)
        {
            // Waits for the process and throws with the command line on any nonzero exit code.
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception(file + " " + args + " failed");
            }
        }

        public static Server Start(string script, string args)
        {
            return new Server(Path.Combine(Root, "stubs", script), args);
        }
    }

    /// <summary>Helpers for driving forms: private parts, waiting while the messages are pumped.</summary>
    public static class UI
    {
        /// <summary>
        /// Walks the base types because a non-public instance lookup does not return private fields
        /// declared on base classes. The first match wins, and MissingFieldException is thrown if
        /// no type declares the field.
        /// </summary>
        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Unlike Field, this looks only on the runtime type; a method found nowhere leaves
        /// GetMethod null, so the Invoke throws.
        /// </summary>
        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// DoEvents lets timers and posted UI work run between checks. done is evaluated once more
        /// at the end, so a condition met at the deadline still counts.
        /// </summary>
        public static bool WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 15000)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }

        /// <summary>
        /// Runs the action when a form of type T opens, from a timer that keeps ticking in the
        /// modal loop of a dialog.
        /// </summary>
        public static void WhenOpen<T>(Action<T> action, Func<T, bool> which = null) where T : System.Windows.Forms.Form
        {
            // A Windows Forms timer ticks from the message loop, including a dialog's modal loop,
            // so the action runs while ShowDialog blocks the test.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (o, e) =>
            {
                foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms)
                    if (f is T && f.Visible && (which == null || which((T)f)))
                    {
                        // Disposing before the action stops further ticks, so the action runs at
                        // most once; if no matching form opens, the timer keeps ticking.
                        timer.Dispose();
                        action((T)f);
                        return;
                    }
            };
            timer.Start();
        }
    }

    /// <summary>A stand-in server process; its output lines are kept in Lines.</summary>
    public class Server : IDisposable
    {
        private readonly Process _process;
        public readonly List<string> Lines = new List<string>();
        public readonly int Port;

        public Server(string script, string args)
        {
            // Port 0 lets the script choose its port. -u turns off output buffering so lines
            // arrive as they are printed.
            _process = Process.Start(new ProcessStartInfo("python3", "-u " + script + " --port 0 " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the first line, which must read like "PORT 8123" and yields 8123.
            string first = _process.StandardOutput.ReadLine();
            Port = int.Parse(first.Substring("PORT ".Length));
            // A background thread keeps draining output so the pipe never fills. It locks Lines
            // because Received reads the list at the same time.
            new Thread(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null)
                    lock (Lines) Lines.Add(line);
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Polls 20 times with 100 ms pauses, so it gives up after about two seconds.
        /// </summary>
        public bool Received(string text)
        {
            for (int i = 0; i < 20; i++)
            {
                lock (Lines)
                    if (Lines.Exists(l => l.Contains(text))) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            // Kills the process only if it is still running.
            if (!_process.HasExited) _process.Kill();
        }
    }
}
