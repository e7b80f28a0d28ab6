using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// The tests' start: the program is started as its Main does (GTK, then the Linux client's
    /// start, with a new HOME) on the first thread, which the program takes as its GTK thread; the
    /// xunit console runs the tests on another thread while GTK runs. Tests reach the program's
    /// windows and managers through Invoke, on the GTK thread, as the program's own handlers do.
    /// Arguments are the xunit console's (for example -class Tests.FirstStartTests).
    /// </summary>
    public static class TestProgram
    {
        public static string Home { get; private set; }

        public static int Main(string[] args)
        {
            Home = Path.Combine(Path.GetTempPath(), "client-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            // Mono reads the start's HOME for the special folders; the XDG folders lead them into the new one.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
            Gtk.Application.Init();
            // The unregistered edition's registration prompt opens once the main window shows: the
            // tests close it as its user does (Escape) and begin behind it.
            GLib.Timeout.Add(100, () =>
            {
                var prompt = Gtk.Window.ListToplevels().OfType<Client.Windows.RegistrationOptionWindow>().FirstOrDefault();
                prompt?.Respond(Gtk.ResponseType.DeleteEvent);
                return prompt == null;
            });
            new Client.LinuxClient().Initialize();

            var exitCode = 1;
            var runner = new Thread(() =>
            {
                try
                {
                    var runnerArgs = new[] { typeof(TestProgram).Assembly.Location, "-noappdomain" }.Concat(args).ToArray();
                    exitCode = Xunit.ConsoleClient.Program.Main(runnerArgs);
                }
                finally
                {
                    Gtk.Application.Invoke(delegate { Gtk.Application.Quit(); });
                }
            });
            runner.Start();
            Gtk.Application.Run();

            // The runner's result is final here: the process ends without the runtime's shutdown,
            // in which the native web views' finalizers may crash it.
            Console.Out.Flush();
            Console.Error.Flush();
            _exit(exitCode);
            return exitCode;
        }

        [DllImport("libc")]
        private static extern void _exit(int status);

        public static void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Invoke<T>(Func<T> function)
        {
            if (Thread.CurrentThread.ManagedThreadId == 1)
            {
                return function();
            }

            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Gtk.Application.Invoke(delegate
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                done.Wait();
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }
    }
}
