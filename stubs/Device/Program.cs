// Stand-in for the phone (not a real device): starts the app's MainLauncher activity on the
// Android stand-in, reads one command a line, waits until the app has settled, and prints the
// screen. The app's own console output (its log) goes to standard error.
//   dotnet run --project stubs/Device -- [--data DIR] [--route URL] [--server [DATA.json]]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;

namespace Device
{
    static class Program
    {
        const string STR_HELP = "commands: screen | tap ID | type ID TEXT | pick ID N | switch ID | scroll ID | menu ID | menu home | back | press TEXT | wait SECONDS | quit";

        static int Main(string[] args)
        {
            string str_data = "device-data", str_route = null, str_server_data = null;
            bool boo_server = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data") str_data = args[++i];
                else if (args[i] == "--route") str_route = args[++i];
                else if (args[i] == "--server")
                {
                    boo_server = true;
                    if (i + 1 < args.Length && !args[i + 1].StartsWith("--")) str_server_data = args[++i];
                }
                else { Console.Error.WriteLine("usage: Device [--data DIR] [--route URL] [--server [DATA.json]]"); return 2; }
            }

            var screen = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            Console.SetOut(Console.Error);

            OGDServer.Server server = null;
            if (boo_server)
            {
                server = OGDServer.Server.Start(0, str_server_data ?? OGDServer.Server.DefaultDataFile);
                str_route = server.BaseUrl;
                screen.WriteLine("Membership site and version service replacement at " + str_route);
            }
            if (str_route != null) LocalRoute.Register(str_route);

            screen.WriteLine(STR_HELP);
            Host.Launch(Assembly.Load("Mobile.Droid"), str_data);
            Settle(screen);

            string str_line;
            while ((str_line = Console.In.ReadLine()) != null)
            {
                str_line = str_line.Trim();
                if (str_line == "") continue;
                screen.WriteLine("> " + str_line);
                if (str_line == "quit") break;
                try
                {
                    Execute(str_line);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
                {
                    screen.WriteLine("! " + e.Message + "\n" + STR_HELP);
                }
                Settle(screen);
            }
            server?.Stop();
            return 0;
        }

        static void Settle(StreamWriter screen)
        {
            if (!Host.WaitIdle(1000, 120000)) screen.WriteLine("(still busy)");
            screen.Write(Host.Screen());
        }

        static void Execute(string str_line)
        {
            string[] parts = str_line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string str_arg = parts.Length > 1 ? parts[1] : null;
            switch (parts[0])
            {
                case "screen": break;
                case "tap": Host.Tap(str_arg); break;
                case "type": Host.TypeText(str_arg, parts.Length > 2 ? parts[2] : ""); break;
                case "pick": Host.Pick(str_arg, int.Parse(parts[2])); break;
                case "switch": Host.Toggle(str_arg); break;
                case "scroll": Host.Scroll(str_arg); break;
                case "menu": Host.Menu(str_arg); break;
                case "back": Host.Back(); break;
                case "press": Host.Press(str_line.Substring(5).Trim()); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(str_arg))); break;
                default: throw new ArgumentException("Unknown command " + parts[0]);
            }
        }
    }
}
