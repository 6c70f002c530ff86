/*
 * Controls a video-conferencing endpoint through its XML-over-HTTP interface: commands are XML
 * documents POSTed to /putxml, and status is read by GET requests to /getxml?location=... on the
 * same host and port. Every public command first reads Ready, which rebuilds the HttpClient with
 * Basic credentials. The command then either posts a template through PostXmlCommand, which raises
 * CommandComplete when the request ends, or fetches and parses status while blocking. Camera moves
 * load Pan, Tilt and Zoom into camState, shift one axis by PTZ_STEP and post the whole position
 * back. Call state is cached in _inCall, set right away by DialNumber and Hangup, and polled again
 * from the device once the cache is more than 3 seconds old.
 */
using System;
using System.Xml;
using System.Net.Http;
using System.Collections.Generic;
using System.Text;

namespace CiscoTelepresencePlugin
{
    public class CiscoHttp7_3 : ICiscoTelepresenceDevice
    {
        /// <summary>
        /// HttpClient subclass that logs its disposal and exposes whether Dispose has run.
        /// </summary>
        private class mHttpClient : HttpClient
        {
            bool _IsDisposed = false;

            public bool IsDisposed
            {
                get
                {
                    return _IsDisposed;
                }
            }

            /// <summary>
            /// Logs, sets the flag that IsDisposed reports, then lets the base class release the
            /// handler.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                System.Console.WriteLine("Disposing HTTPClient: " + disposing.ToString());
                _IsDisposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Creates a separate object with the same settings and its own HTTP client, so that
        /// disconnecting the clone leaves this one's requests alone.
        /// </summary>
        public ICiscoTelepresenceDevice Clone() 
        {
            return new CiscoHttp7_3(_hostname, _username, _password, _port, _https);
        }

        /// <summary>
        /// Each instance, clones included, has its own client, which InitializeClient replaces.
        /// </summary>
        private HttpClient _client;

        // Cisco specific http stuff
        string _hostname;
        /// <summary>
        /// Together with _hostname, these are the values Clone passes on, so a clone talks to the
        /// same device with the same credentials.
        /// </summary>
        string _username;
        string _password;
        /// <summary>
        /// Resolved by the constructor, so it is never 0 or negative here.
        /// </summary>
        int _port;
        bool _https;
        string _protocol;
        private bool _inCall = false;
        /// <summary>
        /// Keys are the child element names under the device's Position status, with integer
        /// values. ParseCallXmlState also clears it, so a call-state poll makes the next camera
        /// move fetch fresh state.
        /// </summary>
        private Dictionary<string, int> camState = new Dictionary<string, int>();
        /// <summary>
        /// MinValue makes the first read of InCall poll the device.
        /// </summary>
        private DateTime _lastInCallCheck = DateTime.MinValue;
        /// <summary>
        /// Prefix on every console line, naming the transport in use.
        /// </summary>
        string LOGMSG;
        /// <summary>
        /// Created only for HTTPS; InitializeClient dereferences it only when _https is set.
        /// </summary>
        CertificateValidation certValidator;

        #region _CISCO COMMANDS_
        // Move the PTZ camera.
        private const string MOVE_CAM = "<Command>"
            + "<Camera>"
                + "<PositionSet >"
                    + "<CameraId>{0}</CameraId>"
                    + "<Pan>{1}</Pan>"
                    + "<Tilt>{2}</Tilt>"
                    + "<Zoom>{3}</Zoom>"
                + "</PositionSet>"
            + "</Camera>"
        + "</Command>";

        // Volume increase by 5 steps (~10%).
        private const string VOLUME_UP = "<Command>"
            + "<Audio>"
                + "<Volume>"
                    + "<Increase >"
                        + "<Steps>5</Steps>"
                    + "</Increase>"
                + "</Volume>"
            + "</Audio>"
        + "</Command>";

        // Volume decrease by 5 steps (~10%).
        private const string VOLUME_DOWN = "<Command>"
            + "<Audio>"
                + "<Volume>"
                    + "<Decrease >"
                        + "<Steps>5</Steps>"
                    + "</Decrease>"
                + "</Volume>"
            + "</Audio>"
        + "</Command>";

        // Mute microphone.
        private const string MUTE = "<Command>"
            + "<Audio>"
                + "<Microphones>"
                    + "<Mute >"
                    + "</Mute>"
                + "</Microphones>"
            + "</Audio>"
        + "</Command>";

        // Unmute microphone.
        private const string UNMUTE = "<Command>"
            + "<Audio>"
                + "<Microphones>"
                    + "<Unmute >"
                    + "</Unmute>"
                + "</Microphones>"
            + "</Audio>"
        + "</Command>";

        // Dial number.
        private const string DIAL = "<Command>"
            + "<Dial >"
                + "<Number>{0}</Number>"
            + "</Dial>"
        + "</Command>";

        // Activate call preset
        private const string ACTIVATE_PRESET = "<Command>"
            + "<Preset>"
                + "<Activate >"
                    + "<PresetId>{0}</PresetId>"
                + "</Activate>"
            + "</Preset>"
        + "</Command>";

        // Start presentation.
        private const string START_PRESENT = "<Command>"
            + "<Presentation>"
                + "<Start >"
                + "</Start>"
            + "</Presentation>"
        + "</Command>";

        // Stop presentation.
        private const string STOP_PRESENT = "<Command>"
            + "<Presentation>"
                + "<Stop >"
                + "</Stop>"
            + "</Presentation>"
        + "</Command>";

        // Hangup all calls.
        private const string DISCONNECT_CALLS = "<Command>"
            + "<Call>"
                + "<DisconnectAll >"
                + "</DisconnectAll>"
            + "</Call>"
        + "</Command>";

        // GetMeetings commands
        private const string GET_MEETINGS = "<Command>"
            + "<Bookings>"
                + "<List>"
                + "</List>"
            + "</Bookings>"
        + "</Command>";

        // PTZ camera added/subtracted value per command.
        private const int PTZ_STEP = 25;

        // Last PTZ update timestamp.
        private DateTime _ptz_last_update;        
        #endregion

        /// <summary>
        /// Resolves the port and scheme before InitializeClient runs, because that method reads the
        /// credentials and certValidator.
        /// </summary>
        public CiscoHttp7_3(string hostname, string username, string password, int port = 80, bool https = false)
        {
            _hostname = hostname;
            _username = username;
            _password = password;
            _https = https;

            if (https)
                certValidator = new CertificateValidation(hostname);

            _protocol = https ? "https://" : "http://";
            LOGMSG = https ? "CISCO::HTTPS: " : "CISCO::HTTP: ";

            // Any port other than 80 is kept as given. A zero, negative or 80 value falls back to
            // the scheme default. Examples: (8443, https) gives 8443; (80, https) gives 443; (0,
            // http) gives 80.
            if (port > 0 && port != 80)
                _port = port;
            else
            {
                if (https)
                    _port = 443;
                else
                    _port = 80;
            }

            InitializeClient();
        }

        // Class destructor.
        ~CiscoHttp7_3()
        {
            // Exceptions are caught because an exception escaping a finalizer ends the process.
            try
            {
                // Disposes this instance's client.
                _client.Dispose();
            }
            catch (Exception e)
            {
                System.Console.WriteLine(LOGMSG + "Couldn't properly dispose due to exception: " + e.Message);
            }
        }

        /// <summary>
        /// Replaces _client with a newly configured one. Ready, and so every command, calls it, so
        /// the settings below apply to each request.
        /// </summary>
        private void InitializeClient()
        {
            // Prepare basic authentication credentials.
            string _credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Format("{0}:{1}", _username, _password)));

            // WebRequestHandler is the .NET Framework handler that exposes
            // ServerCertificateValidationCallback, which HTTPS needs here.
            WebRequestHandler httpHandler = new WebRequestHandler();

            if (_https)
                httpHandler.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(certValidator.CertValidationHandler);

            // Init the client.
            _client = new HttpClient(httpHandler);

            /// Configure client properties.
            // Set default request headers.
            _client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", _credentials);
            // Adds "Connection: close" to every request, so no connection is reused between
            // commands.
            _client.DefaultRequestHeaders.ConnectionClose = true;
            // ServicePointManager is process-wide, so this limit also applies to other HTTP users
            // in the same process.
            System.Net.ServicePointManager.DefaultConnectionLimit = 10;
        }

        // Get PTZ camera state.
        private void GetCameraState()
        {
            // An empty camState means nothing has been parsed yet, so MaxValue forces a fetch.
            // Otherwise the age is measured from the last parse or successful move. Example: a
            // move that succeeded 4 s ago gives 4, the fetch is skipped, and the next move builds
            // on the cached values.
            double seconds_since_last_ptz = camState.Count == 0 ? double.MaxValue : (DateTime.Now - _ptz_last_update).TotalSeconds;

            // Gather state only if last PTZ command was older than 10 seconds (in case of multiple commands in a row).
            if (seconds_since_last_ptz >= 10)
            {
                var location = string.Format("{0}:{1}/getxml?location=/Status/Camera", _protocol + _hostname, _port);

                try
                {
                    // .Result blocks the calling thread until the response and body arrive. A
                    // network failure surfaces as an AggregateException caught below.
                    HttpResponseMessage response = _client.GetAsync(location).Result;
                    string result = response.Content.ReadAsStringAsync().Result;

                    System.Console.WriteLine(LOGMSG + "The PTZ camera state was fetched successfully!");
                    response.Dispose();
                    // Parse XML state.
                    ParseCamXmlState(result);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(LOGMSG + "The PTZ camera state could not be fetched: " + e.Message);
                }
            }
        }

        // Send Post request with embedded XML.
        private async void PostXmlCommand(string command, string commandName)
        {
            // Every command goes to the same endpoint; only the XML body differs.
            string location = string.Format("{0}:{1}/putxml", _protocol + _hostname, _port);
            StringContent sc = new StringContent(command, Encoding.UTF8, "text/xml");

            try
            {
                HttpRequestMessage request = new HttpRequestMessage();
                request.RequestUri = new Uri(location);
                request.Method = HttpMethod.Post;
                request.Content = sc;                

                (await _client.SendAsync(request)).EnsureSuccessStatusCode().Dispose();
                // Because this method is async void, the public command that called it has already
                // returned by this point; it cannot observe the outcome except through
                // CommandComplete.
                request.Dispose();

                // If it was a MoveCamera command, mark PTZ update has freshly happened.
                if(commandName.Contains("MoveCamera"))
                    _ptz_last_update = System.DateTime.Now;

                // If it was a Dial Number command or Hangup command, mark call poll as having freshly happened.
                if(commandName == "DialNumber" || commandName == "Hangup")
                    _lastInCallCheck = System.DateTime.Now;

                // If it was a dial number command, mark call started.
                if(commandName == "DialNumber")
                    InCall = true;

                // If it was a hangup command, mark call ended.
                if(commandName == "Hangup")
                    InCall = false;

                // Both the success and failure paths fall through to the CommandComplete raise
                // below, so listeners hear about every posted command.
                System.Console.WriteLine(LOGMSG + string.Format("The HTTP POST request for the {0} command succeeded!", commandName));
            }
            catch (Exception e)
            {
                System.Console.WriteLine(LOGMSG + string.Format("The HTTP POST request for the {0} command failed: ", commandName) + e.Message);
            }

            OnCommandComplete(new CommandEventArgs(commandName));
        }

        // Converts the input XML to read-able format and captures state.
        private void ParseCamXmlState(string inputXml)
        {
            // Called only by GetCameraState after a successful GET.
            var doc = new XmlDocument();

            try
            {
                // Load input string as XML.
                doc.LoadXml(inputXml);
                // Clear pre-existing state dictionary.
                camState.Clear();

                // Takes only the first Position element. If none exists, the indexer yields null
                // and the HasChildNodes access throws into the catch, leaving camState empty.
                XmlNode positionNode = doc.GetElementsByTagName("Position")[0];

                // Check for child nodes to make sure XML is valid.
                if (positionNode.HasChildNodes)
                {
                    // Capture state.
                    for (int index = 0; index < positionNode.ChildNodes.Count; index++)
                        camState.Add(positionNode.ChildNodes[index].Name, Convert.ToInt32(positionNode.ChildNodes[index].InnerText));

                    // Restarts the 10-second window in GetCameraState, so quick repeated moves
                    // reuse this parse.
                    _ptz_last_update = DateTime.Now;
                    System.Console.WriteLine(LOGMSG + "The PTZ state was successfully parsed.");
                }
                else
                    System.Console.WriteLine(LOGMSG + "Failed to parse PTZ state due to XML issue!");
            }
            catch (Exception e)
            {
                System.Console.WriteLine(LOGMSG + "Failed to parse PTZ state: " + e.Message);
            }
        }

        // Current call status.
        public bool InCall
        {
            // Reading this property can block on a network poll and can rebuild _client through
            // Ready.
            get
            {
                // Don't actively poll this until an action is needed so that we don't bombard the device with bulk status checks.
                // We also keep track with ourselves until we poll status to make sure the status updates almost instantly for UX reasons.
                if((System.DateTime.Now - _lastInCallCheck).TotalSeconds > 3)
                {
                    // Example: after a successful DialNumber at time t, reads before t+3 s return
                    // the optimistic true without contacting the device.
                    System.Console.WriteLine(LOGMSG + "Force Checking Call Status.");
                    InCallForceCheck();
                }

                return _inCall;
            }
            set
            {
                // Writes the cache only; it does not touch _lastInCallCheck, so the 3-second
                // window depends on the caller.
                if (value != _inCall) 
                {                    
                    _inCall = value;
                }
            }
        }

        /// <summary>
        /// Polls the device's call counts into _inCall. It stamps _lastInCallCheck only on success,
        /// so after a failure the next InCall read polls again.
        /// </summary>
        private void InCallForceCheck()
        {
            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "DialNumber command couldn't start because HTTP Client is not ready.");
            }
            else
            {
                // Reads the /Status/SystemUnit/State subtree, which ParseCallXmlState expects to
                // hold the call counters.
                var location = string.Format("{0}:{1}/getxml?location=/Status/SystemUnit/State", _protocol + _hostname, _port);

                try
                {
                    HttpResponseMessage response = _client.GetAsync(location).Result;
                    string result = response.Content.ReadAsStringAsync().Result;
                    response.Dispose();

                    System.Console.WriteLine(LOGMSG + "The call state was fetched successfully!");

                    // Parse XML state.
                    ParseCallXmlState(result);

                    // Mark the call state as being freshly polled so we don't keep doing this automatically.
                    _lastInCallCheck = System.DateTime.Now;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(LOGMSG + "Warning, Unable to get call status due to exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Counts both active and in-progress calls, so a call that is still ringing also blocks
        /// DialNumber.
        /// </summary>
        private void ParseCallXmlState(string inputXml)
        {
            var doc = new XmlDocument();

            try
            {
                // Load input string as XML.
                doc.LoadXml(inputXml);
                // Clear pre-existing state cache.
                camState.Clear();

                // A missing State element, or a missing counter child below, gives null and throws
                // into the catch, leaving _inCall as it was.
                XmlNode state = doc.GetElementsByTagName("State")[0];

                if (state.HasChildNodes)
                {
                    int numActive     = Convert.ToInt32(state["NumberOfActiveCalls"].InnerText);
                    int numInProgress = Convert.ToInt32(state["NumberOfInProgressCalls"].InnerText);

                    // Example: 0 active and 1 in progress gives true; 0 and 0 gives false.
                    _inCall = (numActive > 0 || numInProgress > 0);
                    System.Console.WriteLine(LOGMSG + "Call state successfully parsed!");
                }
                else
                    System.Console.WriteLine(LOGMSG + "Failed to parse call state due to XML issue!");
            }
            catch (Exception e)
            {
                System.Console.WriteLine(LOGMSG + "Failed to parse call state: " + e.Message);
            }
        }

        // Check device ready.
        public bool Ready
        {
            // Every read of Ready builds a new HttpClient and replaces this instance's one, so
            // each command gets a fresh client; true means only that construction did not throw,
            // not that the device answered.
            get
            {
                try
                {
                    InitializeClient();
                    return true;
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(LOGMSG + "Failed to initialize because of an exception:  " + e.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Raised by PostXmlCommand after each post, by DialNumber when it refuses to dial, and by
        /// GetPresets in all cases.
        /// </summary>
        public event EventHandler CommandComplete;

        // Cisco command implementations.
        public void DialNumber(string dialString)
        {
            System.Console.WriteLine(LOGMSG + "DialNumber command called");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "DialNumber command couldn't start because HTTP Client is not ready.");
            }
            else
            {
                // Polls first so the InCall check below sees current device state. On success it
                // also stamps the time, so the getter returns the fresh value without a second
                // request.
                InCallForceCheck();

                // Do not allow to start another call if one is already established.
                if (InCall)
                {
                    System.Console.WriteLine(LOGMSG + "Cisco device is already in a call, aborting DialNumber");
                    OnCommandComplete(new CommandEventArgs("DialNumber"));
                }
                else
                {
                    // The dial string is put into the Number element as given, with no XML
                    // escaping.
                    string command = string.Format(DIAL, dialString);
                    System.Console.WriteLine(command);
                    PostXmlCommand(command, "DialNumber");
                }
            }
        }

        public void Disconnect()
        {
            // Cancels and disposes this instance's client; later commands still work because each one
            // reinitializes through Ready.
            _client.CancelPendingRequests();
            _client.Dispose();
        }

        /// <summary>
        /// Every "Command" substring in the response becomes "XmlDoc", element text included,
        /// before CTPMeetings reads it. A null response from GetMeetingsXmlDoc makes Replace throw,
        /// which ends in an empty CTPMeetings.
        /// </summary>
        public CTPMeetings GetMeetings()
        {
            try
            {
                return new CTPMeetings(GetMeetingsXmlDoc().Replace("Command", "XmlDoc"));
            }
            catch(Exception e)
            {                
                System.Console.WriteLine(LOGMSG + "Unable to load GetMeetings: " + e.Message);
            }

            return new CTPMeetings();
        }

        /// <summary>
        /// Returns the raw response body, or null if the client could not be built or the request
        /// threw. The HTTP status is not checked, so an error page is returned as text.
        /// </summary>
        private string GetMeetingsXmlDoc()
        {
            string result = null;
            string location = string.Format("{0}:{1}/putxml", _protocol + _hostname, _port);
            StringContent sc = new StringContent(GET_MEETINGS, Encoding.UTF8, "text/xml");

            // Rebuilds the client, as every other command does, so the meetings can be fetched
            // after Disconnect.
            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "GetMeetings command couldn't start because HTTP Client is not initialized.");
                return result;
            }

            try
            {
                HttpRequestMessage request = new HttpRequestMessage();
                request.RequestUri = new Uri(location);
                request.Method = HttpMethod.Post;
                request.Content = sc;

                // Blocks on both the send and the body read; no CommandComplete is raised for
                // meetings.
                result = _client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;                                

                System.Console.WriteLine(LOGMSG + "The meetings were successfully parsed!");
            }
            catch (Exception e)
            {
                System.Console.WriteLine(LOGMSG + "The meetings could not be parsed: " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list when the client cannot be built or the request fails.
        /// CommandComplete fires in every case, even without a request.
        /// </summary>
        public List<string> GetPresets()
        {
            System.Console.WriteLine(LOGMSG + "GetPresets command called");
            var _presets = new List<string>();

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "GetPresets command couldn't start because HTTP Client is not initialized!");
            }
            else
            {
                var location = string.Format("{0}:{1}/getxml?location=/Status/Preset", _protocol + _hostname, _port);

                try
                {
                    // Send Post request on separate thread and get the response.
                    HttpResponseMessage response = _client.GetAsync(location).Result;
                    string result = response.Content.ReadAsStringAsync().Result;

                    // Parse Presets
                    _presets = ParsePresetXmlState(result);
                    response.Dispose();

                    System.Console.WriteLine(LOGMSG + "GetPresets command completed.");
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(LOGMSG + "GetPresets command failed: " + e.Message);
                }
            }

            OnCommandComplete(new CommandEventArgs("GetPresets"));

            return _presets;
        }

        // Converts the input XML to read-able format.
        private List<string> ParsePresetXmlState(string inputXml)
        {
            List<string> _presets = new List<string>();
            XmlDocument doc = new XmlDocument();

            try
            {
                // Load input string as XML.
                doc.LoadXml(inputXml);
                // Clear preset state cache.
                _presets.Clear();

                // GetElementsByTagName searches the whole document, so Preset elements at any
                // depth are included.
                XmlNodeList allPresets = doc.GetElementsByTagName("Preset");

                // Parse all presets.
                for (int p = 0; p < allPresets.Count; p++)
                {
                    XmlNode preset = allPresets[p];

                    // Ignore empty presets.
                    if (preset["Defined"].InnerText != "True")
                        continue;
                    else
                        _presets.Add(preset["Description"].InnerText);
                }

                System.Console.WriteLine(LOGMSG + "The presets were parsed successfully!");
            }
            catch (Exception e)
            {
                System.Console.WriteLine(LOGMSG + "The presets could not be parsed: " + e.Message);
            }

            return _presets;
        }

        /// <summary>
        /// On success, PostXmlCommand sets InCall to false and stamps the check time, so reads in
        /// the next 3 seconds report no call without polling.
        /// </summary>
        public void Hangup()
        {
            System.Console.WriteLine(LOGMSG + "Hangup command called");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "Hangup command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                PostXmlCommand(DISCONNECT_CALLS, "Hangup");
            }
        }

        /// <summary>
        /// Tilt goes down by PTZ_STEP and is clamped at -65535; Pan and Zoom are sent back
        /// unchanged. Example: Tilt 100 becomes 75, and a second press within 10 s becomes 50 from
        /// the cache.
        /// </summary>
        public void MoveCameraDown(int camera = 1)
        {
            System.Console.WriteLine(LOGMSG + "MoveCameraDown command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "MoveCameraDown command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                GetCameraState();

                // camState holds "Pan", "Tilt" and "Zoom" only after a fetch and parse succeeded;
                // when they failed the dictionary is empty and the move is skipped.
                if (camState.Count == 0)
                {
                    System.Console.WriteLine(LOGMSG + "Unable to parse camera state");
                    return;
                }

                // camState is changed before the post, so if the post fails the cache is ahead of
                // the device until the next fetch.
                camState["Tilt"] -= PTZ_STEP;

                if (camState["Tilt"] < -65535)
                    camState["Tilt"] = -65535;

                // Build command.
                string command = string.Format(MOVE_CAM, camera, camState["Pan"].ToString(), camState["Tilt"].ToString(), camState["Zoom"].ToString());

                // Send command to device.
                PostXmlCommand(command, "MoveCameraDown");
            }
        }

        /// <summary>
        /// Same flow as MoveCameraDown on the Pan axis, clamped at -65535. Example: Pan -65530
        /// becomes -65535 rather than -65555.
        /// </summary>
        public void MoveCameraLeft(int camera = 1)
        {
            System.Console.WriteLine(LOGMSG + "MoveCameraLeft command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "MoveCameraLeft command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                GetCameraState();

                if (camState.Count == 0)
                {
                    System.Console.WriteLine(LOGMSG + "Unable to parse camera state");
                    return;
                }

                camState["Pan"] -= PTZ_STEP;

                if (camState["Pan"] < -65535)
                    camState["Pan"] = -65535;

                // Build command.
                string command = string.Format(MOVE_CAM, camera, camState["Pan"].ToString(), camState["Tilt"].ToString(), camState["Zoom"].ToString());

                // Send command to device.
                PostXmlCommand(command, "MoveCameraLeft");
            }
        }

        /// <summary>
        /// Pan goes up by PTZ_STEP and is clamped at 65535. Example: Pan 65520 becomes 65535.
        /// </summary>
        public void MoveCameraRight(int camera = 1)
        {
            System.Console.WriteLine(LOGMSG + "MoveCameraRight command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "MoveCameraRight command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                GetCameraState();

                if (camState.Count == 0)
                {
                    System.Console.WriteLine(LOGMSG + "Unable to parse camera state");
                    return;
                }

                camState["Pan"] += PTZ_STEP;

                if (camState["Pan"] > 65535)
                    camState["Pan"] = 65535;

                // Build command.
                string command = string.Format(MOVE_CAM, camera, camState["Pan"].ToString(), camState["Tilt"].ToString(), camState["Zoom"].ToString());

                // Send command to device.
                PostXmlCommand(command, "MoveCameraRight");
            }
        }

        /// <summary>
        /// Tilt goes up by PTZ_STEP and is clamped at 65535; the camera argument only fills
        /// CameraId, and the cached state is shared by all cameras.
        /// </summary>
        public void MoveCameraUp(int camera = 1)
        {
            System.Console.WriteLine(LOGMSG + "MoveCameraUp command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "MoveCameraUp command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                GetCameraState();

                if (camState.Count == 0)
                {
                    System.Console.WriteLine(LOGMSG + "Unable to parse camera state");
                    return;
                }

                camState["Tilt"] += PTZ_STEP;

                if (camState["Tilt"] > 65535)
                    camState["Tilt"] = 65535;

                // Build command.
                string command = string.Format(MOVE_CAM, camera, camState["Pan"].ToString(), camState["Tilt"].ToString(), camState["Zoom"].ToString());

                // Send command to device.
                PostXmlCommand(command, "MoveCameraUp");
            }
        }

        /// <summary>
        /// Runs handlers on the caller's thread. From PostXmlCommand, that is wherever the awaited
        /// send resumed, so it may run after the command method has returned.
        /// </summary>
        public void OnCommandComplete(CommandEventArgs e)
        {
            if (CommandComplete != null)
            {
                CommandComplete(this, e);
            }
        }

        /// <summary>
        /// true posts the microphone Mute command, false posts Unmute; the event name is "SetMute"
        /// either way.
        /// </summary>
        public void SetMute(bool setMute)
        {
            System.Console.WriteLine(LOGMSG + "SetMute command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "SetMute command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                var command = setMute ? MUTE : UNMUTE;
                PostXmlCommand(command, "SetMute");
            }
        }

        /// <summary>
        /// true starts presentation sharing and false stops it, both reported as "SetPresent".
        /// </summary>
        public void SetPresent(bool set)
        {
            System.Console.WriteLine(LOGMSG + "SetPresent command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "SetPresent command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                var command = set ? START_PRESENT : STOP_PRESENT;
                PostXmlCommand(command, "SetPresent");
            }
        }

        /// <summary>
        /// The id is formatted into PresetId without a range check; GetPresets returns
        /// descriptions, not ids.
        /// </summary>
        public void SetPreset(int presetId)
        {
            System.Console.WriteLine(LOGMSG + "SetPreset command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "SetPreset command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                var command = string.Format(ACTIVATE_PRESET, presetId);
                PostXmlCommand(command, "SetPreset");
            }
        }

        /// <summary>
        /// Posts a fixed 5-step decrease and does not read back the resulting level.
        /// </summary>
        public void VolumeDown()
        {
            System.Console.WriteLine(LOGMSG + "VolumeDown command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "VolumeDown command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                PostXmlCommand(VOLUME_DOWN, "VolumeDown");
            }
        }

        /// <summary>
        /// Posts a fixed 5-step increase; repeated calls each add another 5 steps.
        /// </summary>
        public void VolumeUp()
        {
            System.Console.WriteLine(LOGMSG + "VolumeUp command called.");

            if (!Ready)
            {
                System.Console.WriteLine(LOGMSG + "VolumeUp command couldn't start because HTTP Client is not initialized.");
            }
            else
            {
                PostXmlCommand(VOLUME_UP, "VolumeUp");
            }
        }
    }
}
