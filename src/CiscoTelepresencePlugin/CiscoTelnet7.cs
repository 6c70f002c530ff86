/*
 * Controls a video-conferencing endpoint over a telnet session by sending text commands and
 * reading the replies. Most commands first go through Ready, which opens a new client and logs in
 * again with the host, port and credentials kept in _settings whenever the session is down; they
 * then send a formatted command string and raise CommandComplete. Call state is cached in _inCall
 * and refreshed by InCallForceCheck once more than three seconds have passed since
 * _lastInCallCheck. Camera position is cached in _ptz for ten seconds by getCameraPTZ; the
 * MoveCamera methods change that cached value by one step and send it back through moveCamera.
 * Queries first switch the output mode: terminal replies are parsed with regular expressions, and
 * XML replies are cut down to the XmlDoc element and loaded into XmlDocument.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Xml;
using IntelUtils;

namespace CiscoTelepresencePlugin
{
    public class CiscoTelnet7 : ICiscoTelepresenceDevice
    {
        /// <summary>
        /// Prefix for every console line written by LogMsg, which adds one more space before the
        /// message.
        /// </summary>
        public const string LOGMSG = "CISCO::TELNET: ";

        /// <summary>
        /// Public, but Ready replaces it with a new instance after a dropped session, so a
        /// reference taken from outside can go stale after a reconnect.
        /// </summary>
        public TelnetClient telnetClient;

        /// <summary>
        /// Cached camera position. It is null until the first getCameraPTZ query, and the
        /// MoveCamera methods change it in place.
        /// </summary>
        public CiscoTelnet7.PanTiltZoomParam _ptz { get; set; }
        /// <summary>
        /// getCameraPTZ treats the cache as stale ten seconds after this time. SetPreset sets it to
        /// MinValue to force the next query.
        /// </summary>
        public DateTime _ptz_last_update { get; set; }
        /// <summary>
        /// Backing value for InCall. Reading it directly skips the three-second refresh done by the
        /// InCall getter.
        /// </summary>
        public bool _inCall { get; set;}
        /// <summary>
        /// Reflects whichever client telnetClient currently holds, which Ready may replace.
        /// </summary>
        public bool isConnected { get { return telnetClient.isConnected; } }
        /// <summary>
        /// Values above 1 turn on the extra timing and PTZ logs. The value is copied to each
        /// TelnetClient when that client is created.
        /// </summary>
        public int VerboseDebug { get; set; }

        /// <summary>
        /// Reading InCall can cause network traffic. For example, a read five seconds after the
        /// last check sends a call-status query before returning, while a read within three seconds
        /// returns the cached value.
        /// </summary>
        public bool InCall
        {
            get
            {
                TimeSpan span = DateTime.Now - _lastInCallCheck;
                if (VerboseDebug > 1) LogMsg("TimeSpanInSeconds: " + span.TotalSeconds);
                if (span.TotalSeconds > 3)
                {
                    LogMsg("Force Checking Call Status...");
                    InCallForceCheck();
                }
                return _inCall;
            }
            set
            {
                // The timestamp moves only when the value changes, so callers that set InCall also
                // set _lastInCallCheck themselves to restart the three-second window.
                if (value != _inCall)
                {
                    _inCall = value;
                    _lastInCallCheck = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Checks only isConnected. When the session is down, it builds a new client from _settings
        /// and logs in; any exception makes it return false, and a Login that returns without
        /// throwing counts as success.
        /// </summary>
        public bool Ready
        {
            get
            {
                if (!isConnected)
                {
                    try
                    {
                        LogMsg("TelnetClient is not connected, attempting to connect and log in...");
                        // The port comes back from _settings, where the constructor stored it as a
                        // string.
                        telnetClient = new TelnetClient(_settings["hostname"], Convert.ToInt32(_settings["port"]), 100);
                        telnetClient.Debug = this.VerboseDebug;
                        telnetClient.Login(_settings["username"], _settings["password"], 300);
                    }
                    catch (Exception ex)
                    {
                        LogMsg("Failed to Connect and Login because of an exception:  " + ex.Message);
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Command templates filled by string.Format. They are public instance fields, so a caller
        /// can change the command text for one device object.
        /// </summary>
        public string DIAL_COMMAND = "xcommand Dial Number: \"{0}\"";
        public string SET_XML_OUT = "xpreferences outputmode xml";
        public string SET_TERMINAL_OUT = "xpreferences outputmode terminal";
        public string GET_PRESETS = "xstatus preset";
        public string HANGUP_COMMAND = "xcommand Call DisconnectAll";
        public string SET_MUTE = "xcommand Audio Microphones {0}";
        public string SET_PRESENT = "xcommand Presentation {0}";
        public string SET_PRESET = "xcommand Preset Activate PresetId: {0}";
        public string VOLUME_DOWN = "xcommand Audio Volume Decrease Steps: {0}";
        public string VOLUME_UP = "xcommand Audio Volume Increase Steps: {0}";
        public string GET_CALL_STATUS = "xstatus Call";
        public string GET_BOOKINGS = "xcommand Bookings List";
        public string GET_CAMERA_STATUS = "xstatus Camera {0}";
        public string SET_CAMERA_PTZ = "xcommand Camera PositionSet CameraId: {0} Pan: {1} Tilt: {2} Zoom: {3}";
        public string SET_CAMERA_AUTOFOCUS = "xcommand Camera TriggerAutofocus CameraId: {0}";

        /// <summary>
        /// Each MoveCamera call shifts pan or tilt by these amounts, and each volume call sends
        /// VOLUME_STEP steps.
        /// </summary>
        public int TILT_STEP = 25;
        public int PAN_STEP = 25;
        public int ZOOM_STEP = 25;
        public int VOLUME_STEP = 5;

        /// <summary>
        /// Starts at MinValue, so the first read of InCall always forces a status query.
        /// </summary>
        public DateTime _lastInCallCheck = DateTime.MinValue;
        /// <summary>
        /// Connection settings kept as strings so that Ready can reconnect and Clone can open a
        /// second connection.
        /// </summary>
        protected Dictionary<string, string> _settings = new Dictionary<string, string>();

        /// <summary>
        /// Raised near the end of most commands with the command name, whether the command
        /// succeeded or not.
        /// </summary>
        public event EventHandler CommandComplete;
        /// <summary>
        /// Passes this object as the sender and does nothing when there are no subscribers.
        /// </summary>
        public void OnCommandComplete(CommandEventArgs e)
        {
            if (CommandComplete != null)
            {
                CommandComplete(this, e);
            }
        }

        /// <summary>
        /// Connects and logs in right away without a try block, so connection or login exceptions
        /// reach the caller. A port of zero or less is stored as 23 for later reconnects, while the
        /// first client is opened with the port argument itself.
        /// </summary>
        public CiscoTelnet7(string hostname, string username, string password, int port = 23)
        {
            _settings["hostname"] = hostname;
            _settings["username"] = username;
            _settings["password"] = password;
            _settings["port"] = (port > 0 ? port : 23).ToString();

            telnetClient = new TelnetClient(hostname, port, 100);
            telnetClient.Debug = this.VerboseDebug;

            telnetClient.Login(username, password, 300);
        }
        /// <summary>
        /// The finalizer closes a connected client and logs any exception instead of throwing it.
        /// </summary>
        ~CiscoTelnet7()
        {
            try
            {
                if (isConnected)
                {
                    telnetClient.Close();
                }
            }
            catch (Exception ex)
            {
                LogMsg("Couldn't properly dispose due to exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens a fresh connection from the stored settings. Event subscribers, the PTZ and call
        /// caches, and VerboseDebug are not carried over.
        /// </summary>
        public virtual ICiscoTelepresenceDevice Clone()
        {
            return new CiscoTelnet7(
                _settings["hostname"],
                _settings["username"],
                _settings["password"],
                Convert.ToInt32(_settings["port"]));
        }

        /// <summary>
        /// Raises CommandComplete on every path. It refuses to dial when the device isn't ready or
        /// is already in a call. A failed status check only logs a warning, and dialing goes ahead.
        /// </summary>
        public virtual void DialNumber(string dialString)
        {
            if (!Ready)
            {
                LogMsg("DialNumber command couldn't start because TelnetClient is not ready");
                OnCommandComplete(new CommandEventArgs("DialNumber"));
                return;
            }

            try
            {
                // Forcing the check here stamps _lastInCallCheck, so the InCall read below returns
                // this fresh result rather than a value up to three seconds old.
                InCallForceCheck();

                if (InCall)
                {
                    LogMsg("Cisco device is already in a call, aborting DialNumber");
                    OnCommandComplete(new CommandEventArgs("DialNumber"));
                    return;
                }
            }
            catch (Exception ex)
            {
                LogMsg("Warning, Unable to get call status due to exception: " + ex.Message);
            }

            try
            {
                telnetClient.Send(string.Format(DIAL_COMMAND, dialString));

                // Only a reply that findPrompt accepts as OK marks the device as in a call;
                // otherwise InCall keeps its previous value.
                if (telnetClient.findPrompt("OK"))
                {
                    InCall = true;
                    _lastInCallCheck = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                LogMsg("DialNumber command failed due to exception:  " + ex.Message);
            }
            LogMsg("Dial \"" + dialString + "\" Complete");

            OnCommandComplete(new CommandEventArgs("DialNumber"));
        }

        /// <summary>
        /// Never returns null. If the XML can't be turned into a CTPMeetings, the exception is
        /// logged and an empty collection is returned.
        /// </summary>
        public virtual CTPMeetings GetMeetings()
        {
            CTPMeetings meetings = null;
            try
            {
                meetings = new CTPMeetings(GetMeetingsXML());
            }
            catch (Exception ex)
            {
                LogMsg("Unable to GetMeetingsXML, Output doesn't appear to be XML, exception:" + ex.Message);
            }

            return meetings ?? new CTPMeetings();
        }

        /// <summary>
        /// Returns null, not an empty list, when the device isn't ready, the reply isn't XML, or an
        /// exception occurs. CommandComplete is raised in every case.
        /// </summary>
        public virtual List<string> GetPresets()
        {
            List<string> presetsList = null;

            LogMsg("GetPresets command called");

            if (!Ready)
            {
                LogMsg("GetPresets command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    // Switches to XML output and reads away that command's reply, so the next Read
                    // holds only the preset status.
                    telnetClient.Send(SET_XML_OUT);
                    telnetClient.Read();

                    telnetClient.Send(GET_PRESETS);
                    string xml = telnetClient.Read().Trim();

                    // The reply is parsed only when findPrompt finds the XmlDoc marker in it.
                    if (telnetClient.findPrompt("<XmlDoc", xml))
                    {
                        // With Multiline, the pattern removes every full line before the root
                        // element. For example, "xstatus preset\n<XmlDoc ..." becomes "<XmlDoc
                        // ...".
                        xml = Regex.Replace(xml, @"^(.*\n)*<XmlDoc", "<XmlDoc", RegexOptions.Multiline);

                        presetsList = ParsePresets(xml);
                    }
                    else
                    {
                        LogMsg("Output doesn't appear to be XML, aborting" +
                            "\n*****Console Output*****\n" +
                            xml +
                            "\n************************");
                    }
                }
                catch (Exception ex)
                {
                    LogMsg("GetPresets command failed due to exception:  " + ex.Message);
                }

                LogMsg("GetPresets Complete");
            }

            OnCommandComplete(new CommandEventArgs("GetPresets"));

            return presetsList;
        }

        /// <summary>
        /// Raises CommandComplete whether or not the hangup was confirmed.
        /// </summary>
        public virtual void Hangup()
        {
            LogMsg("Hangup command called");

            if (!Ready)
            {
                LogMsg("Hangup command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    // Reads pending output first, so the OK check below looks at the reply to the
                    // hangup rather than leftover text from earlier commands such as SetMute.
                    telnetClient.Read();
                    telnetClient.Send(HANGUP_COMMAND);

                    // Only a confirmed OK clears the call flag and restarts the three-second
                    // window.
                    if (telnetClient.findPrompt("OK", telnetClient.Read()))
                    {
                        InCall = false;
                        _lastInCallCheck = DateTime.Now;
                    }
                }
                catch (Exception ex)
                {
                    LogMsg("Hangup command failed due to exception:  " + ex.Message);
                }

                LogMsg("Hangup Complete");
            }

            OnCommandComplete(new CommandEventArgs("Hangup"));
        }

        /// <summary>
        /// Closes without checking isConnected. The next command that calls Ready opens a new
        /// session.
        /// </summary>
        public virtual void Disconnect()
        {
            telnetClient.Close();
        }

        /// <summary>
        /// Reads the position (from cache when it is under ten seconds old), lowers tilt by
        /// TILT_STEP and clamps it at -65535. For example, -65530 becomes -65555 and is then
        /// clamped to -65535. If getCameraPTZ throws because the device isn't ready or the reply
        /// couldn't be parsed, the error is logged and no move is sent.
        /// </summary>
        public virtual void MoveCameraDown(int camera = 1)
        {
            try
            {
                getCameraPTZ(camera);

                _ptz.Tilt -= TILT_STEP;
                if (_ptz.Tilt < -65535) _ptz.Tilt = -65535;

                moveCamera(_ptz, camera);
            }
            catch (Exception ex)
            {
                LogMsg("MoveCameraDown failed due to exception: " + ex.Message);
            }

            OnCommandComplete(new CommandEventArgs("MoveCameraDown"));
        }

        /// <summary>
        /// Same flow as MoveCameraDown, but pan decreases and is clamped at -65535.
        /// </summary>
        public virtual void MoveCameraLeft(int camera = 1)
        {
            try
            {
                getCameraPTZ(camera);

                _ptz.Pan -= PAN_STEP;
                if (_ptz.Pan < -65535) _ptz.Pan = -65535;

                moveCamera(_ptz, camera);
            }
            catch (Exception ex)
            {
                LogMsg("MoveCameraLeft failed due to exception: " + ex.Message);
            }

            OnCommandComplete(new CommandEventArgs("MoveCameraLeft"));
        }

        /// <summary>
        /// Same flow as MoveCameraDown, but pan increases and is clamped at 65535.
        /// </summary>
        public virtual void MoveCameraRight(int camera = 1)
        {
            try
            {
                getCameraPTZ(camera);

                _ptz.Pan += PAN_STEP;
                if (_ptz.Pan > 65535) _ptz.Pan = 65535;

                moveCamera(_ptz, camera);
            }
            catch (Exception ex)
            {
                LogMsg("MoveCameraRight failed due to exception: " + ex.Message);
            }

            OnCommandComplete(new CommandEventArgs("MoveCameraRight"));
        }

        /// <summary>
        /// Same flow as MoveCameraDown, but tilt increases and is clamped at 65535.
        /// </summary>
        public virtual void MoveCameraUp(int camera = 1)
        {
            try
            {
                getCameraPTZ(camera);

                _ptz.Tilt += TILT_STEP;
                if (_ptz.Tilt > 65535) _ptz.Tilt = 65535;

                moveCamera(_ptz, camera);
            }
            catch (Exception ex)
            {
                LogMsg("MoveCameraUp failed due to exception: " + ex.Message);
            }

            OnCommandComplete(new CommandEventArgs("MoveCameraUp"));
        }

        /// <summary>
        /// Sends Mute or UnMute without reading the reply. Hangup reads pending output before it
        /// sends its own command.
        /// </summary>
        public virtual void SetMute(bool setMute)
        {
            LogMsg("SetMute command called");

            if (!Ready)
            {
                LogMsg("SetMute command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    string statusString = (setMute ? "Mute" : "UnMute");
                    telnetClient.Send(string.Format(SET_MUTE, statusString));
                }
                catch (Exception ex)
                {
                    LogMsg("SetMute command failed due to exception:  " + ex.Message);
                }

                LogMsg("SetMute Complete");
            }

            OnCommandComplete(new CommandEventArgs("SetMute"));
        }

        /// <summary>
        /// true sends Start and false sends Stop. The reply is not read.
        /// </summary>
        public virtual void SetPresent(bool on)
        {
            LogMsg("SetPresent command called");

            if (!Ready)
            {
                LogMsg("SetPresent command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    string turnString = (on ? "Start" : "Stop");
                    telnetClient.Send(string.Format(SET_PRESENT, turnString));
                }
                catch (Exception ex)
                {
                    LogMsg("SetPresent command failed due to exception:  " + ex.Message);
                }

                LogMsg("SetPresent Complete");
            }

            OnCommandComplete(new CommandEventArgs("SetPresent"));
        }

        /// <summary>
        /// Selecting a preset moves the camera, so the PTZ cache is invalidated below even when the
        /// command couldn't be sent.
        /// </summary>
        public virtual void SetPreset(int presetId)
        {
            LogMsg("SetPreset command called");

            if (!Ready)
            {
                LogMsg("SetPreset command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    telnetClient.Send(string.Format(SET_PRESET, presetId.ToString()));
                }
                catch (Exception ex)
                {
                    LogMsg("SetPreset command failed due to exception:  " + ex.Message);
                }

                LogMsg("SetPreset Complete");
            }

            _ptz_last_update = DateTime.MinValue; // Signal that the cache is invalid

            OnCommandComplete(new CommandEventArgs("SetPreset"));
        }

        /// <summary>
        /// Lowers the volume by VOLUME_STEP device steps per call, without reading the reply.
        /// </summary>
        public virtual void VolumeDown()
        {
            LogMsg("VolumeDown command called");

            if (!Ready)
            {
                LogMsg("VolumeDown command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    telnetClient.Send(string.Format(VOLUME_DOWN, VOLUME_STEP.ToString()));
                }
                catch (Exception ex)
                {
                    LogMsg("VolumeDown command failed due to exception:  " + ex.Message);
                }

                LogMsg("VolumeDown Complete");
            }

            OnCommandComplete(new CommandEventArgs("VolumeDown"));
        }

        /// <summary>
        /// Raises the volume by VOLUME_STEP device steps per call, without reading the reply.
        /// </summary>
        public virtual void VolumeUp()
        {
            LogMsg("VolumeUp command called");

            if (!Ready)
            {
                LogMsg("VolumeUp command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    telnetClient.Send(string.Format(VOLUME_UP, VOLUME_STEP.ToString()));
                }
                catch (Exception ex)
                {
                    LogMsg("VolumeUp command failed due to exception:  " + ex.Message);
                }

                LogMsg("VolumeUp Complete");
            }

            OnCommandComplete(new CommandEventArgs("VolumeUp"));
        }

        /// <summary>
        /// If the device isn't ready, it returns without changing the cached state or its
        /// timestamp, so the next InCall read tries again.
        /// </summary>
        public virtual void InCallForceCheck()
        {
            if (!Ready)
            {
                LogMsg("DialNumber command couldn't start because TelnetClient is not ready");
                return;
            }

            try
            {
                // Terminal mode is needed because the check below looks for plain "Status: " text.
                // The empty line and the Read clear the mode-change reply before the status query.
                telnetClient.Send(SET_TERMINAL_OUT);
                telnetClient.Send("");
                telnetClient.Read();

                telnetClient.Send(GET_CALL_STATUS);

                // InCall becomes whatever findPrompt reports for "Status: " in the status reply.
                // The next line stamps the time even when the value is unchanged, because the
                // setter only stamps on a change.
                InCall = telnetClient.findPrompt("Status: ", telnetClient.Read());
                _lastInCallCheck = DateTime.Now;
            }
            catch (Exception ex)
            {
                LogMsg("Warning, Unable to get call status due to exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Parses the bookings list from terminal output and returns an empty collection, not null,
        /// when the device isn't ready. If an exception stops the loop partway, the meetings
        /// already added are still returned.
        /// </summary>
        public virtual CTPMeetings GetMeetingsTerminal()
        {
            CTPMeetings meetings = new CTPMeetings();

            LogMsg("GetMeetings command called");

            if (!Ready)
            {
                LogMsg("GetMeetings command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    telnetClient.Send(SET_TERMINAL_OUT);
                    telnetClient.Read();

                    telnetClient.Send(GET_BOOKINGS);
                    // Collects output until the "** end" marker that closes the bookings listing.
                    string txt = telnetClient.getTextToPrompt("** end", 20);

                    // Matches the text between two fields of one booking. It includes whitespace,
                    // so it can span line breaks.
                    string anyText = @"[\s\w.*:""?@-]+";

                    // TotalRows sets how many bookings are looked for. For example, "TotalRows: 3"
                    // makes the loop try Booking 1, Booking 2 and Booking 3.
                    Match MatchResults = Regex.Match(txt, @"ResultInfo TotalRows:\s*([0-9]{1,})", RegexOptions.IgnoreCase);
                    int results = 0;
                    if (MatchResults.Groups.Count == 2)
                    {
                        results = Convert.ToInt32(MatchResults.Groups[1].Value);
                        LogMsg("Results:  " + results);
                    }
                    else
                    {
                        LogMsg("Results:  Couldn't find results, defaulting to zero");
                    }

                    // Loop through each meeting
                    for (int i = 1; i <= results; i++)
                    {
                        // The space that follows the index in each field pattern keeps "Booking 1"
                        // from matching lines of "Booking 10".
                        string bookingIndex = "Booking " + i.ToString();
                        // Six groups, in order: Id, Title, StartTime, StartTimeBuffer, EndTime and
                        // EndTimeBuffer. The fields must appear in this order with only anyText
                        // characters between them, and a booking that doesn't match is skipped.
                        Match matchRes = Regex.Match(txt,
                            bookingIndex + @" Id:\s*""(.+)""" + anyText + // Id
                            bookingIndex + @" Title:\s*""(.*)""" + anyText + // Title
                            bookingIndex + @" Time StartTime:\s*""(.+)""" + anyText + // StartTime
                            bookingIndex + @" Time StartTimeBuffer:\s*([0-9]{1,})" + anyText + // StartTimeBuffer
                            bookingIndex + @" Time EndTime:\s*""(.+)""" + anyText + // EndTime
                            bookingIndex + @" Time EndTimeBuffer:\s*([0-9]{1,})", // EndTimeBuffer
                            RegexOptions.IgnoreCase);

                        LogMsg("Groups: " + matchRes.Groups.Count);

                        if (matchRes.Success)
                        {
                            CTPMeetings.Meeting newMeeting = new CTPMeetings.Meeting();

                            newMeeting.Order = i;
                            newMeeting.Id = matchRes.Groups[1].Value.Trim();
                            newMeeting.Title = matchRes.Groups[2].Value.Trim();

                            // An empty title falls back to the organizer email, and then to
                            // "Meeting".
                            if (newMeeting.Title == string.Empty)
                            {
                                Match organizerMatch = Regex.Match(txt, bookingIndex + @" Organizer Email:\s*""(.*)""");
                                if (organizerMatch.Success)
                                {
                                    newMeeting.Title = organizerMatch.Groups[1].Value.Trim();
                                }
                                else
                                {
                                    newMeeting.Title = "Meeting";
                                }
                            }

                            DateTime tmpTime = DateTime.MinValue;
                            // If parsing fails, TryParse leaves DateTime.MinValue, which is still
                            // passed through ToLocalTime.
                            DateTime.TryParse(matchRes.Groups[3].Value.Trim(), out tmpTime);

                            newMeeting.StartTime = tmpTime.ToLocalTime();
                            // The group holds only digits, so the conversion fails only on
                            // overflow, and that exception is caught by the outer handler.
                            newMeeting.StartTimeBuffer = Convert.ToInt32(matchRes.Groups[4].Value.Trim());

                            tmpTime = DateTime.MinValue;
                            DateTime.TryParse(matchRes.Groups[5].Value.Trim(), out tmpTime);

                            newMeeting.EndTime = tmpTime.ToLocalTime();
                            newMeeting.EndTimeBuffer = Convert.ToInt32(matchRes.Groups[6].Value.Trim());

                            // Regex.Match returns the first call number listed for this booking,
                            // with call indexes of one or two digits.
                            Match DialInfoMatch = Regex.Match(txt, bookingIndex + @" DialInfo Calls Call [0-9]{1,2} Number:\s*""(.+)""", RegexOptions.IgnoreCase);
                            if (DialInfoMatch.Success)
                            {
                                newMeeting.DialInfo = DialInfoMatch.Groups[1].Value.Trim();
                                LogMsg(newMeeting.Title + " (" + i.ToString() + ") Dial Info: " + newMeeting.DialInfo);
                            }
                            else
                            {
                                LogMsg(newMeeting.Title + " (" + i.ToString() + ") doesn't have dial info");
                            }

                            meetings.Add(newMeeting);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMsg("GetMeetings command failed due to exception:  " + ex.Message);
                }

                LogMsg("GetMeetings Complete");
            }

            OnCommandComplete(new CommandEventArgs("GetMeetings"));

            return meetings;
        }

        /// <summary>
        /// Returns an empty string when the device isn't ready or an exception occurs. It does not
        /// raise CommandComplete.
        /// </summary>
        public virtual string GetMeetingsXML()
        {
            string xml = string.Empty;

            LogMsg("GetMeetings command called");

            if (!Ready)
            {
                LogMsg("GetMeetings command couldn't start because TelnetClient is not ready");
            }
            else
            {
                try
                {
                    telnetClient.Send(SET_XML_OUT);
                    telnetClient.Read();

                    telnetClient.Send(GET_BOOKINGS);
                    // Collects output until the closing XmlDoc marker.
                    xml = telnetClient.getTextToPrompt("</XmlDoc", 20);

                    // Removes the echoed lines before the root element, and the next line drops
                    // any text after the closing tag, so LoadXml sees a single root.
                    xml = Regex.Replace(xml, @"^(.*\n)*<XmlDoc", "<XmlDoc", RegexOptions.Multiline);
                    xml = Regex.Replace(xml, @"</XmlDoc>.*(.*[\n\s\w])*", "</XmlDoc>");
                }
                catch (Exception ex)
                {
                    LogMsg("GetMeetings command failed due to exception:  " + ex.Message);
                }

                LogMsg("GetMeetings Complete");
            }

            return xml;
        }

        /// <summary>
        /// The XPath returns the Description of every Preset under Status whose Defined child is
        /// "True". LoadXml throws on malformed input, and GetPresets catches that.
        /// </summary>
        public virtual List<string> ParsePresets(string strXML)
        {
            List<string> presetsList = new List<string>();

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(strXML);
            presetsList.Clear();

            foreach (XmlNode result in xDoc.SelectNodes("//Status/Preset[Defined='True']/Description"))
            {
                presetsList.Add(result.InnerText);
            }

            return presetsList;
        }

        /// <summary>
        /// Returns at once while the cache is under ten seconds old, which spares one query per
        /// button press. Unlike most commands it throws when the device isn't ready, and the
        /// MoveCamera methods catch and log that.
        /// </summary>
        public virtual void getCameraPTZ(int camera = 1)
        {
            LogMsg("getCameraPTZ command called");

            // Cache the PTZ info for 10 seconds so we don't need to query on each button press
            if (_ptz == null || (DateTime.Now - _ptz_last_update).TotalSeconds >= 10)
            {
                if (!Ready)
                {
                    LogMsg("getCameraPTZ command couldn't start because TelnetClient is not ready");
                    throw new Exception("getCameraPTZ command couldn't start because TelnetClient is not ready");
                }

                // Terminal mode is used because the regex below looks for "Tilt: " and "Zoom: "
                // text.
                telnetClient.Send(SET_TERMINAL_OUT);
                telnetClient.Read();

                telnetClient.Send(string.Format(GET_CAMERA_STATUS, camera.ToString()));

                Match res;
                try
                {
                    // The first space-prefixed number, which may be negative, is taken as pan,
                    // followed by Tilt and Zoom. Groups 2 and 4 capture whitespace, which is why
                    // groups 1, 3 and 5 are read below.
                    res = Regex.Match(telnetClient.Read(), @" (-?[0-9]+)(\s+).+ Tilt: (-?[0-9]+)(\s+).+ Zoom: (-?[0-9]+)");
                }
                catch (Exception ex)
                {
                    throw new Exception("getCameraPTZ had an exception (regex): " + ex.Message);
                }

                if (VerboseDebug > 1) Console.Write("PTZ Matches:");
                int i = 0;
                foreach (Group group in res.Groups)
                {
                    Console.Write("\t" + i.ToString() + ":" + group.Value);
                    i++;
                }
                Console.Write("\n");

                // When the reply didn't match, these groups are empty and Convert.ToInt32 throws,
                // so _ptz and its timestamp keep their old values.
                _ptz = new PanTiltZoomParam(
                    Convert.ToInt32(res.Groups[1].Value),
                    Convert.ToInt32(res.Groups[3].Value),
                    Convert.ToInt32(res.Groups[5].Value));

                _ptz_last_update = DateTime.Now;

                if (VerboseDebug > 1) LogMsg("getCameraPTZ match value: " + _ptz.ToString());
                if (VerboseDebug > 1) LogMsg("getCameraPTZ Complete");

            }
        }

        /// <summary>
        /// Sends the absolute position and then an autofocus trigger, without reading either reply.
        /// </summary>
        public virtual void moveCamera(PanTiltZoomParam position, int camera = 1)
        {
            LogMsg("moveCamera command called");

            if (!Ready)
            {
                LogMsg("moveCamera command couldn't start because TelnetClient is not ready");
                return;
            }

            try
            {
                if (VerboseDebug > 1) LogMsg("moveCamera to position: " + position.ToString());

                telnetClient.Send(string.Format(SET_CAMERA_PTZ,
                    camera.ToString(),
                    position.Pan.ToString(),
                    position.Tilt.ToString(),
                    position.Zoom.ToString()));

                telnetClient.Send(string.Format(SET_CAMERA_AUTOFOCUS, camera.ToString()));
            }
            catch (Exception ex)
            {
                LogMsg("moveCamera command failed due to exception:  " + ex.Message);
            }

            // Stamps the cache even when sending failed, so the stepped _ptz values are trusted
            // for another ten seconds.
            _ptz_last_update = DateTime.Now;

            LogMsg("moveCamera Complete");
        }

        /// <summary>
        /// Writes to the console only.
        /// </summary>
        protected void LogMsg(string msg)
        {
            Console.WriteLine(LOGMSG + " " + msg);
        }

        /// <summary>
        /// Mutable holder; the MoveCamera methods change the cached instance in place.
        /// </summary>
        public class PanTiltZoomParam
        {
            public int Pan { get; set; }

            public int Tilt { get; set; }

            public int Zoom { get; set; }

            public PanTiltZoomParam(int pan, int tilt, int zoom)
            {
                Pan = pan;
                Tilt = tilt;
                Zoom = zoom;
            }

            /// <summary>
            /// Produces text such as "Pan: 10 Tilt: -5 Zoom: 0".
            /// </summary>
            public override string ToString()
            {
                return "Pan: " + this.Pan.ToString() + " Tilt: " + this.Tilt.ToString() + " Zoom: " + this.Zoom.ToString();
            }
        }
    }
}
