// Stand-in for the hub program (a host program, not rebuilt): loads the plugin, calls Load, and lets
// people connect, see their screens and press buttons through commands read one a line. It prints
// each screen update, hub text, toast and log message. Like the real hub, a windowed program, it
// gives the plugin no console.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Intel.CFC.Plugin;

namespace HubStandIn
{
    public static class Program
    {
        static readonly TextWriter Out = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };

        public static void Main(string[] args)
        {
            Console.SetOut(TextWriter.Null);
            string path = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CiscoTelepresencePlugin.dll"));
            Type type = Assembly.LoadFrom(path).GetTypes().First(t => typeof(CFCPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            var hub = new Hub((CFCPlugin)Activator.CreateInstance(type));
            CFCPlugin plugin = hub.Plugin;
            plugin.MessageLogged += (message, e) => Print("log: " + message + (e != null ? " (" + e.Message + ")" : ""));
            plugin.UIUpdated += () => Print("screen updated");
            plugin.HubTextUpdated += () => Print("hub text: " + plugin.GetHubText());
            plugin.HubToastShown += (text, image, seconds) => Print("toast (" + seconds + " s): " + text);

            Print("loading " + path);
            plugin.Load();
            Print("loaded \"" + plugin.GetPluginInfo().Name + "\"; commands: connect NAME, ui NAME, press NAME N, present NAME on|off, disconnect NAME, hub, quit");
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    switch (words.FirstOrDefault())
                    {
                        case null:
                            break;
                        case "connect":
                            hub.Connect(words[1]);
                            break;
                        case "ui":
                            PluginUIElementGroup group = hub.Screen(words[1]);
                            Print(group.GroupName + " | " + group.Description + " | indicator " + group.IndicatorCount);
                            for (int i = 0; i < group.UIElements.Count; i++)
                                Print(string.Format("  [{0,2}] {1,-28} {2}", i, group.UIElements[i].Text.Replace("\n", " "), group.UIElements[i].Id));
                            break;
                        case "press":
                            hub.Press(words[1], int.Parse(words[2]));
                            break;
                        case "present":
                            hub.Present(words[1], words[2] == "on");
                            break;
                        case "disconnect":
                            hub.Disconnect(words[1]);
                            break;
                        case "hub":
                            Print("hub text: " + plugin.GetHubText());
                            break;
                        default:
                            Print("unknown command: " + line);
                            break;
                    }
                }
                catch (Exception ex) { Print("error: " + ex.Message); }
            }
            plugin.UnLoad();
            Print("unloaded");
        }

        static void Print(string line)
        {
            lock (Out) Out.WriteLine(line);
        }
    }
}
