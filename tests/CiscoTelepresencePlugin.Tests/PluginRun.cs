using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using HubStandIn;
using Intel.CFC.Plugin;

namespace CiscoTelepresencePlugin.Tests
{
    /// <summary>
    /// The plugin as the hub runs it: its settings file beside it, loaded by the hub stand-in, against
    /// the codec stand-in. Settings are given as "Name=value" over telnet v9 defaults. Each run loads
    /// its own copy of the plugin from a folder of its own: a plugin watches its settings file for as
    /// long as the process lives, so runs must not share one.
    /// </summary>
    public sealed class PluginRun : IDisposable
    {
        public readonly CodecFixture Codec;
        public readonly string Folder;
        public readonly Hub Hub;
        public readonly List<string> Log = new List<string>(), Toasts = new List<string>();

        public PluginRun(params string[] settings) : this(new CodecFixture(9), NewFolder(), settings) { }

        public PluginRun(CodecFixture codec, string folder, params string[] settings)
        {
            Codec = codec;
            Folder = folder;
            if (codec != null)
                WriteSettings(folder, codec, settings);
            Hub = new Hub(NewPlugin(folder));
            Hub.Plugin.MessageLogged += (message, e) => { lock (Log) Log.Add(message); };
            Hub.Plugin.HubToastShown += (text, image, seconds) => { lock (Toasts) Toasts.Add(text); };
            Hub.Plugin.Load();
        }

        public string SettingsFile => Path.Combine(Folder, "CiscoTelepresencePluginSettings.xml");

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "plugin-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            File.Copy(typeof(Buttons).Assembly.Location, Path.Combine(folder, "CiscoTelepresencePlugin.dll"));
            return folder;
        }

        public static CFCPlugin NewPlugin(string folder)
        {
            Type type = Assembly.LoadFile(Path.Combine(folder, "CiscoTelepresencePlugin.dll")).GetType("CiscoTelepresencePlugin.CiscoTelepresencePlugin");
            return (CFCPlugin)Activator.CreateInstance(type);
        }

        public static void WriteSettings(string folder, CodecFixture codec, params string[] settings)
        {
            var values = new Dictionary<string, string> { ["Protocol"] = "TELNETV9FW", ["Hostname"] = "localhost", ["Port"] = codec.TelnetPort.ToString(),
                ["Username"] = "admin", ["Password"] = "secret", ["NewMeetingCheckInterval"] = "1" };
            foreach (string setting in settings)
                values[setting.Split('=')[0]] = setting.Substring(setting.IndexOf('=') + 1);
            // The plugin watches the file and reads it on every change: retry while it reads.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    File.WriteAllText(Path.Combine(folder, "CiscoTelepresencePluginSettings.xml"),
                        "<MySettings>" + string.Concat(values.Select(v => "<" + v.Key + ">" + v.Value + "</" + v.Key + ">")) + "</MySettings>");
                    return;
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public bool Logged(string text)
        {
            lock (Log) return Log.Any(l => l.Contains(text));
        }

        public string[] TopRow(string user)
        {
            return Hub.Screen(user).UIElements.Take(3).Select(e => e.Text).ToArray();
        }

        public void Dispose()
        {
            Hub.Plugin.UnLoad();
            Codec?.Dispose();
        }
    }
}
