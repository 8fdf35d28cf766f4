using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.StandIn;
using AndroidHost;
using Welrazo.Helpers;
using Xamarin.Forms;
using Xunit;

namespace Welrazo.Tests
{
    /// <summary>
    /// The steps the tests drive the host with: command lines, the screen as the host prints it,
    /// waits on what it shows (each bounded), and starts on a fresh or the process's data folder.
    /// </summary>
    internal static class HostSteps
    {
        // How long a wait lets the app run before the test fails.
        private static readonly TimeSpan Bound = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Runs the command lines, each until the main loop settles. A tap, hold or slide waits until
        /// its target shows, and typing until an entry does: on a page still opening either would be lost.
        /// </summary>
        public static void Do(params string[] lines)
        {
            foreach (var line in lines)
            {
                var space = line.IndexOf(' ');
                var argument = line.Substring(space + 1);
                Func<PagePrinter, bool> step = space < 0 ? null : line.Substring(0, space) switch
                {
                    "tap" => printer => printer.Tap(argument),
                    "hold" => printer => printer.Hold(argument),
                    "slide" => printer => printer.Slide(argument),
                    "type" => printer => printer.Type(argument),
                    _ => null,
                };
                if (step != null)
                {
                    Until(() => Program.RunOnMainLoop(() => step(PagePrinter.Read())));
                }
                else
                {
                    Program.Execute(line);
                }
                Program.Settle();
            }
        }

        /// <summary>
        /// What the host prints for the command: what the app printed, then the screen.
        /// </summary>
        public static string Run(string command) => Printed(() =>
        {
            Do(command);
            Program.RunOnMainLoop(PagePrinter.Print);
        });

        /// <summary>
        /// The screen as the host prints it: dialogs and notifications on top, then the page.
        /// </summary>
        public static string Screen() => Printed(() => Program.RunOnMainLoop(PagePrinter.Print));

        public static bool Shows(string text) => Screen().Contains(text);

        /// <summary>
        /// What the app and the host print while the action runs.
        /// </summary>
        public static string Printed(Action action)
        {
            var output = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(output);
            }
            return printed.ToString();
        }

        /// <summary>
        /// Lets the app run until the condition holds (on the test's thread; 30 s at most).
        /// </summary>
        public static void Until(Func<bool> condition)
        {
            for (var clock = Stopwatch.StartNew(); !condition(); Thread.Sleep(100))
            {
                Assert.True(clock.Elapsed < Bound, "Not reached:\n" + Screen());
            }
        }

        /// <summary>
        /// Runs the command, then lets the app run until the screen shows (or, with shows false, no
        /// longer shows) the text; gives the last print.
        /// </summary>
        public static string Until(string command, string text, bool shows = true)
        {
            var printed = Run(command);
            for (var clock = Stopwatch.StartNew(); printed.Contains(text) != shows; printed = Run("wait 0.1"))
            {
                Assert.True(clock.Elapsed < Bound, $"{command}: {text}\n{printed}");
            }
            return printed;
        }

        /// <summary>
        /// Taps the target until the screen shows the text, none when it shows already: a tap on a
        /// dialog still opening is lost.
        /// </summary>
        public static void TapUntil(string target, string text)
        {
            Until(() =>
            {
                if (!Shows(text))
                {
                    Do("tap " + target, "wait 0.4");
                }
                return Shows(text);
            });
        }

        /// <summary>
        /// Taps the button (X by default) until no dialog shows the text: a tap while it opens is
        /// lost, and each dialog of a kind is closed.
        /// </summary>
        public static void Close(string shown, string button = "X") => Until(() =>
        {
            if (Shows(shown))
            {
                Do("tap " + button, "wait 0.4");
            }
            return !Shows(shown);
        });

        /// <summary>
        /// Starts the program on the data folder, with the file or link when one is given, and lets
        /// it settle.
        /// </summary>
        public static string StartOn(string dataFolder, string fileOrLink = null)
        {
            if (Application.Current != null)
            {
                // The rate prompt of a tenth start is modal: it is answered "Do not show again"
                // beforehand, as a user answers it once, so that it blocks no test's taps.
                StaticValues.Settings.RateAppReminderLaunchCounter = 11;
            }
            Program.Start(dataFolder, fileOrLink);
            Program.Settle();
            return dataFolder;
        }

        /// <summary>
        /// Starts on the process's data folder (the stand-in keeps the preferences and database of
        /// the first one), a new one on the process's first start.
        /// </summary>
        public static string StartOnProcessFolder(string fileOrLink = null) => StartOn(Application.Current != null ? Host.DataFolder : NewFolder(), fileOrLink);

        /// <summary>
        /// Starts on a new data folder. The app makes its schema and default settings once per
        /// process; a later new folder gets them as a first start would.
        /// </summary>
        public static string StartOnFreshFolder()
        {
            var dataFolder = NewFolder();
            if (Application.Current != null)
            {
                Host.DataFolder = dataFolder;
                new GlobalSettings();
                new Welrazo.Database.DatabaseManager();
            }
            return StartOn(dataFolder);
        }

        private static string NewFolder() => Path.Combine(Path.GetTempPath(), "welrazo-" + Guid.NewGuid().ToString("N"));
    }
}
