using System.Collections.Generic;
using System.IO;
using AndroidHost;

namespace Gemini.Tests.App
{
    /// <summary>
    /// Gemini started on the Android host and used by typed commands, as a person would. A session runs in a
    /// load context of its own (Instrument.IsolatedScenario), as each start of the app runs in a process of its own.
    /// </summary>
    public static class GeminiApp
    {
        public const string Home = "activity Gemini.Activities.HomeActivity";

        /// <summary>
        /// Starts Gemini on the data folder and runs the commands: "?text" waits for the text on the screen and fails
        /// when it does not come, "home" goes back to the home screen (past the screens opened over it, such as device
        /// select and sign-in at the start), any other line is a host command. Returns the screen ("screen") and what
        /// the host printed ("output") once the screen shows waitFor; "+command|text" runs the command again, a few seconds
        /// apart, until the screen shows the text (a tap that the screen does not take yet).
        /// </summary>
        public static Dictionary<string, string> Session(string data, string[] commands, string waitFor)
        {
            var output = new StringWriter();
            using (Host host = Host.Start(typeof(global::Gemini.App).Assembly, data, TextWriter.Synchronized(output)))
            {
                host.WaitFor(Home);
                foreach (string command in commands)
                {
                    if (command.StartsWith("?") && !host.WaitFor(command.Substring(1)))
                        throw new System.Exception("The screen did not show " + command.Substring(1) + ":\n" + host.Screen() + "\n" + output);
                    else if (command.StartsWith("?"))
                        continue;
                    else if (command.StartsWith("+"))
                        Until(host, command.Substring(1).Split('|'), output);
                    else if (command == "home")
                        ToHome(host);
                    else
                        host.Execute(command);
                }
                host.WaitFor(waitFor);
                return new Dictionary<string, string> { { "screen", host.Screen() }, { "output", output.ToString() } };
            }
        }

        /// <summary>
        /// The carrier that appears at pairing starts the app's reconnect to it (RogueDeviceSupportService.TryReconnect),
        /// which ends within its 15 s wait and then announces the connection again, putting the screens open then back
        /// to their start; a session waits it out before it goes on.
        /// </summary>
        public const string ReconnectEnds = "wait 16000";

        /// <summary>Device select opens at the start; the carrier's name scanned pairs it, and device select closes; then the commands.</summary>
        public static string[] ScanAndPair(string carrier, params string[] then)
        {
            var commands = new List<string> { "?activity Gemini.Activities.RogueSelectActivity", "click Scan to Connect", "scan " + carrier, "?activity Gemini.Activities.LoginActivity",
                ReconnectEnds, "home" };
            commands.AddRange(then);
            return commands.ToArray();
        }

        /// <summary>The Miteto address the app's preference "mitetoUrl" holds, written before a start.</summary>
        public static void SetMitetoUrl(string data, string url)
        {
            string folder = Path.Combine(data, "shared_prefs");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "gemini_preferences.json"), "{\"mitetoUrl\":\"" + url + "\"}");
        }

        private static void Until(Host host, string[] commandAndText, StringWriter output)
        {
            for (int i = 0; i < 5; i++)
            {
                host.Execute(commandAndText[0]);
                if (host.WaitFor(commandAndText[1], 3000))
                    return;
            }
            throw new System.Exception("The screen did not show " + commandAndText[1] + ":\n" + host.Screen() + "\n" + output);
        }

        private static void ToHome(Host host)
        {
            for (int i = 0; i < 5 && !host.Screen().StartsWith(Home); i++)
            {
                host.Execute("back");
                host.Execute("wait 300");
            }
        }
    }
}
