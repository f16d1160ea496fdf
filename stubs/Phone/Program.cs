// Stand-in for the phone: starts the app's launcher activity on the Android stand-in, shows the screen after each
// step and reads one command a line. An argument hands in a file to open (as another app would, with ACTION_VIEW).
using System;
using System.IO;
using Android.Content;
using Android.StandIn;

namespace Phone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Intent intent = null;
            if (args.Length > 0)
            {
                intent = new Intent(Intent.ActionView) { Data = Android.Net.Uri.Parse(new Uri(Path.GetFullPath(args[0])).AbsoluteUri) };
            }
            Console.WriteLine("commands: tap <id> [n] | hold <id> <n> | type <id> <text> | menu <id or title> | drawer [n] | back | wait <s> | pinch <id> <factor> | leave | return | rotate | quit");
            var screen = new Screen();
            Host.Start(intent);
            while (true)
            {
                // the units answer in the background: what they post within a moment is shown with this step
                var settle = System.Diagnostics.Stopwatch.StartNew();
                do
                {
                    Host.RunUntilIdle();
                }
                while (settle.ElapsedMilliseconds < 2000 && Host.WaitForPost(500));
                Console.Write(screen.Print());
                if (Host.CurrentActivity == null)
                {
                    return;
                }
                Console.Write("> ");
                string line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                {
                    // the user leaves the app: the activity is finished (paused, stopped, destroyed), as on a phone
                    Host.CurrentActivity.Finish();
                    Host.RunUntilIdle();
                    return;
                }
                try
                {
                    screen.Do(line);
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidCastException || e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
                {
                    Console.WriteLine("?? " + e.Message);
                }
            }
        }
    }
}
