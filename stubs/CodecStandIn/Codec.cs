// Stand-in for the meeting room's video codec (a device, not rebuilt): the state that the plugin's
// commands change, its status tree and its command handler, for firmware 7 or 9. Listeners.cs serves
// them over telnet, HTTP and HTTPS.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CodecStandIn
{
    public class Codec
    {
        public readonly int Firmware;
        public readonly string Username;
        public readonly string Password;
        readonly string _bookingsFile;
        readonly string[] _presets;
        readonly DateTime _started = DateTime.UtcNow;
        readonly TextWriter _log;
        int _lastCallId;

        // The state that commands change; CallNumber is null when no call is up.
        public string CallNumber { get; private set; }
        public int CallId { get; private set; }
        public bool MicrophoneMuted { get; private set; }
        public bool Presenting { get; private set; }
        public int Volume { get; private set; } = 50;
        public int Pan { get; set; } = 1000;
        public int Tilt { get; set; } = 500;
        public int Zoom { get; set; } = 2000;
        public int LastPreset { get; private set; }
        public List<string> Received { get; } = new List<string>();

        public Codec(int firmware, string username, string password, string bookingsFile, string[] presets, TextWriter log)
        {
            Firmware = firmware;
            Username = username;
            Password = password;
            _bookingsFile = bookingsFile;
            _presets = presets;
            _log = log;
        }

        public void Log(string line)
        {
            lock (_log) _log.WriteLine(line);
        }

        /// <summary>
        /// The status tree, made anew from the state on every query.
        /// </summary>
        public XElement Status()
        {
            var position = new XElement("Position", new XElement("Pan", Pan), new XElement("Tilt", Tilt), new XElement("Zoom", Zoom));
            var camera = new XElement("Camera", new XAttribute("item", 1), position);
            return new XElement("Status",
                new XElement("Audio", new XElement("Volume", Volume), new XElement("Microphones", new XElement("Mute", MicrophoneMuted ? "On" : "Off"))),
                CallNumber == null ? null : new XElement("Call", new XAttribute("item", CallId), new XElement("Status", "Connected"), new XElement("RemoteNumber", CallNumber)),
                Firmware == 7 ? camera : new XElement("Cameras", camera),
                new XElement("Conference", new XElement("Presentation", new XElement("Mode", Presenting ? "Sending" : "Off"))),
                Firmware == 7 ? _presets.Select((name, i) => new XElement("Preset", new XAttribute("item", i + 1), new XElement("Defined", name == "" ? "False" : "True"), new XElement("Description", name))) : null,
                new XElement("SystemUnit", new XElement("State", new XElement("NumberOfActiveCalls", CallNumber == null ? 0 : 1), new XElement("NumberOfInProgressCalls", 0))));
        }

        /// <summary>
        /// The branches of the status tree along a path such as Camera 1 or SystemUnit State; a number
        /// picks the item of that number.
        /// </summary>
        public XElement Status(IList<string> path)
        {
            Log("status: " + string.Join(" ", path));
            lock (Received) return Select(Status(), path, 0);
        }

        static XElement Select(XElement node, IList<string> path, int at)
        {
            if (at == path.Count)
                return new XElement(node);
            var copy = new XElement(node.Name, node.Attributes());
            bool numbered = at + 1 < path.Count && path[at + 1].All(char.IsDigit);
            foreach (var child in node.Elements())
                if (string.Equals(child.Name.LocalName, path[at], StringComparison.OrdinalIgnoreCase)
                    && (!numbered || (string)child.Attribute("item") == path[at + 1]))
                    copy.Add(Select(child, path, numbered ? at + 2 : at + 1));
            return copy;
        }

        /// <summary>
        /// Runs one command, such as Dial with Number, and returns its result element.
        /// </summary>
        public XElement Execute(IList<string> path, IList<KeyValuePair<string, string>> args)
        {
            string command = string.Join(" ", path) + string.Concat(args.Select(a => " " + a.Key + ": " + a.Value));
            Log("command: " + command);
            Func<string, string> arg = key => args.Where(a => a.Key.Equals(key, StringComparison.OrdinalIgnoreCase)).Select(a => a.Value).FirstOrDefault();
            var result = new XElement(path.Last() + "Result", new XAttribute("status", "OK"));
            lock (Received)
            {
                Received.Add(command);
                switch (string.Join(" ", path).ToLowerInvariant())
                {
                    // Here a dial succeeds at once, and the call shows as Connected on the next
                    // status query, with NumberOfInProgressCalls always 0. A real codec first
                    // passes the call through dialling and connecting states, and it can fail to
                    // reach the far end.
                    case "dial":
                        CallNumber = arg("Number");
                        CallId = ++_lastCallId;
                        result.Add(new XElement("CallId", CallId));
                        Log("state: in a call with " + CallNumber + " (CallId " + CallId + ")");
                        break;
                    case "call disconnectall":
                    case "call disconnect":
                        if (CallNumber != null && (arg("CallId") == null || arg("CallId") == CallId.ToString()))
                        {
                            Log("state: call with " + CallNumber + " ended");
                            CallNumber = null;
                        }
                        break;
                    case "audio microphones mute":
                    case "audio microphones unmute":
                        MicrophoneMuted = path.Last().Equals("Mute", StringComparison.OrdinalIgnoreCase);
                        Log("state: microphone " + (MicrophoneMuted ? "muted" : "unmuted"));
                        break;
                    case "audio volume increase":
                    case "audio volume decrease":
                        int steps = int.Parse(arg("Steps") ?? "1") * (path.Last().Equals("Increase", StringComparison.OrdinalIgnoreCase) ? 1 : -1);
                        Volume = Math.Max(0, Math.Min(100, Volume + steps));
                        Log("state: volume " + Volume);
                        break;
                    case "presentation start":
                    case "presentation stop":
                        Presenting = path.Last().Equals("Start", StringComparison.OrdinalIgnoreCase);
                        Log("state: presentation " + (Presenting ? "on" : "off"));
                        break;
                    case "camera positionset":
                        Pan = int.Parse(arg("Pan") ?? Pan.ToString());
                        Tilt = int.Parse(arg("Tilt") ?? Tilt.ToString());
                        Zoom = int.Parse(arg("Zoom") ?? Zoom.ToString());
                        Log("state: camera 1 at pan " + Pan + ", tilt " + Tilt + ", zoom " + Zoom);
                        break;
                    case "preset activate":
                    case "camera preset activate":
                        LastPreset = int.Parse(arg("PresetId"));
                        Log("state: preset " + LastPreset + " activated");
                        break;
                    case "camera preset list":
                        result.Add(_presets.Select((name, i) => name == "" ? null : new XElement("Preset", new XAttribute("item", i + 1),
                            new XElement("PresetId", i + 1), new XElement("Name", name), new XElement("CameraId", 1))));
                        break;
                    case "bookings list":
                        result = new XElement(Firmware == 7 ? "Bookings" : "BookingsListResult", new XAttribute("status", "OK"), Bookings());
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The bookings file, read again on every listing: one booking a line, as
        /// Id;Title;start in minutes from the stand-in's start;length in minutes;dial number (may be
        /// empty). Lines starting with # are comments.
        /// </summary>
        IEnumerable<XElement> Bookings()
        {
            int item = 0;
            foreach (string line in File.ReadAllLines(_bookingsFile).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                string[] f = line.Split(';');
                DateTime start = _started.AddMinutes(double.Parse(f[2], CultureInfo.InvariantCulture));
                DateTime end = start.AddMinutes(double.Parse(f[3], CultureInfo.InvariantCulture));
                string number = f.Length > 4 ? f[4].Trim() : "";
                yield return new XElement("Booking", new XAttribute("item", ++item),
                    new XElement("Id", f[0]), new XElement("Title", f[1]), new XElement("BookingStatus", "OK"),
                    new XElement("Time", new XElement("StartTime", start.ToString("yyyy-MM-ddTHH:mm:ssZ")), new XElement("StartTimeBuffer", 300),
                        new XElement("EndTime", end.ToString("yyyy-MM-ddTHH:mm:ssZ")), new XElement("EndTimeBuffer", 0)),
                    new XElement("DialInfo", number == "" ? null : new XElement("Calls", new XElement("Call", new XAttribute("item", 1),
                        new XElement("Number", number), new XElement("Protocol", "SIP"), new XElement("CallType", "Video")))));
            }
        }
    }
}
