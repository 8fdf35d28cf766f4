// The start program that does Android's part: it launches the app's MainLauncher activity with the
// file or link given on the command line, runs the main loop, prints the visible page and takes
// typed commands (tap, hold, type, slide, key, pick, back, wait, quit) from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace AndroidHost
{
    internal static class Program
    {
        private static Thread _mainThread;

        private static int Main(string[] args)
        {
            string dataFolder = null;
            string fileOrLink = null;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFolder = args[++i];
                }
                else
                {
                    fileOrLink = args[i];
                }
            }

            Start(dataFolder, fileOrLink);
            Settle();
            RunOnMainLoop(PagePrinter.Print);
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                Console.WriteLine("> " + line.Trim());
                try
                {
                    Execute(line.Trim());
                }
                catch (Exception e)
                {
                    Console.WriteLine("[error] " + e.Message);
                }
                Settle();
                RunOnMainLoop(PagePrinter.Print);
            }
            Looper.MainLooper.Quit();
            return 0;
        }

        /// <summary>
        /// Sets the data folder (the stand-in's default when none is given), starts the main loop
        /// once per process and launches the MainLauncher activity on it, with a View intent for
        /// the file (as a file Uri) or link, as Android does for the launcher icon or a shared file.
        /// </summary>
        internal static void Start(string dataFolder, string fileOrLink)
        {
            Host.DataFolder = dataFolder ?? Host.DataFolder;
            if (_mainThread == null)
            {
                _mainThread = new Thread(() =>
                {
                    Looper.PrepareMainLooper();
                    Looper.Loop();
                }) { IsBackground = true, Name = "main" };
                _mainThread.Start();
            }
            RunOnMainLoop(() =>
            {
                var launcher = Assembly.Load("Welrazo.Droid").GetTypes()
                    .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                var intent = new Intent(Application.Context, launcher);
                if (fileOrLink != null)
                {
                    intent.Action = Intent.ActionView;
                    intent.SetData(File.Exists(fileOrLink)
                        ? Android.Net.Uri.FromFile(new Java.IO.File(Path.GetFullPath(fileOrLink)))
                        : Android.Net.Uri.Parse(fileOrLink));
                }
                Application.Context.StartActivity(intent);
                return true;
            });
        }

        /// <summary>
        /// Runs one command line; all but wait run on the main loop, and wait lets it run.
        /// </summary>
        internal static void Execute(string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture)));
                    break;
                case "tap":
                    RunOnMainLoop(() => PagePrinter.Read().Tap(argument));
                    break;
                case "hold":
                    RunOnMainLoop(() => PagePrinter.Read().Hold(argument));
                    break;
                case "type":
                    RunOnMainLoop(() => PagePrinter.Read().Type(argument));
                    break;
                case "slide":
                    RunOnMainLoop(() => PagePrinter.Read().Slide(argument));
                    break;
                case "key":
                    RunOnMainLoop(() =>
                    {
                        var keyCode = (Keycode)Enum.Parse(typeof(Keycode), argument, true);
                        // The focused entry takes Enter, as Android's focused view does before the activity.
                        if (keyCode == Keycode.Enter && PagePrinter.Complete())
                        {
                            return true;
                        }
                        Activity.Foreground.OnKeyDown(keyCode, new KeyEvent(KeyEventActions.Down, keyCode));
                        return Activity.Foreground.OnKeyUp(keyCode, new KeyEvent(KeyEventActions.Up, keyCode));
                    });
                    break;
                case "pick":
                    Host.AnswerDocumentRequest(argument.Length == 0 ? null : argument);
                    break;
                case "back":
                    RunOnMainLoop(() =>
                    {
                        Activity.Foreground.OnBackPressed();
                        return true;
                    });
                    break;
                default:
                    Console.WriteLine("[unknown command] " + line);
                    break;
            }
        }

        /// <summary>
        /// Lets the main loop run what the last step queued on it (a few rounds at most, as
        /// animations keep queueing frames).
        /// </summary>
        internal static void Settle()
        {
            for (var i = 0; i < 20 && !RunOnMainLoop(() => Looper.MainLooper.IsIdle); i++)
            {
            }
        }

        /// <summary>
        /// Runs the function on the main loop after what is already queued there, and waits for it.
        /// </summary>
        internal static T RunOnMainLoop<T>(Func<T> function)
        {
            var result = new TaskCompletionSource<T>();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }
    }
}
