using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net;

namespace CiscoTelepresencePlugin
{
	public class CiscoHttp9_1 : ICiscoTelepresenceDevice
	{
		/// <summary>
		/// Each instance, clones included, has its own client. Each InitializeClient call replaces
		/// it, including its auth header and cookie.
		/// </summary>
		private HttpClient _client;
		private string _hostname;
		private string _username;
		private string _password;
		private int _port;
		private bool _https;
		private string _protocol;
		private string _cookie;
		public string LOGMSG;

		private DateTime _ptz_last_update;
		private bool _inCall;

		public int Debug { get; set; }

		CertificateValidation certValidator;

		public ICiscoTelepresenceDevice Clone()
		{
			// The clone reuses the resolved port, so a default of 80 or 443 resolves to the same
			// value again.
			return new CiscoHttp9_1(_hostname, _username, _password, _port, _https);
		}

		#region 9.1 xCommand

		/// <summary>
		/// Placeholders are camera id, pan, tilt and zoom, in that order.
		/// </summary>
		public string MOVE_CAM = "<Command><Camera><PositionSet command=\"True\"><CameraId>{0}</CameraId>" +
			"<Pan>{1}</Pan><Tilt>{2}</Tilt><Zoom>{3}</Zoom></PositionSet></Camera></Command>";
		public string VOLUME_UP = "<Command><Audio><Volume><Increase command=\"True\">" +
			"<Steps>{0}</Steps></Increase></Volume></Audio></Command>";
		public string VOLUME_DOWN = "<Command><Audio><Volume><Decrease command=\"True\">" +
			"<Steps>{0}</Steps></Decrease></Volume></Audio></Command>";
		public string VOLUME_MUTE = "<Command><Audio><Volume><Mute command=\"True\"></Mute></Volume></Audio></Command>";
		public string VOLUME_UNMUTE = "<Command><Audio><Volume><Unmute command=\"True\"></Unmute></Volume></Audio></Command>";
		public string VOLUME_TOGGLE_MUTE = "<Command><Audio><Volume><ToggleMute command=\"True\"></ToggleMute></Volume></Audio></Command>";
		public string MUTE = "<Command><Audio><Microphones><Mute command=\"True\"></Mute></Microphones></Audio></Command>";
		public string UNMUTE = "<Command><Audio><Microphones><Unmute command=\"True\"></Unmute></Microphones></Audio></Command>";
		public string TOGGLE_MUTE = "<Command><Audio><Microphones><ToggleMute command=\"True\"></ToggleMute></Microphones></Audio></Command>";
		public string DIAL = "<Command><Dial command=\"True\"><Number>{0}</Number></Dial></Command>";
		public string ACTIVATE_PRESET = "<Command><Camera><Preset><Activate command=\"True\"><PresetId>{0}</PresetId>" +
			"</Activate></Preset></Camera></Command>";
		public string REMOVE_PRESET = "<Command><Camera><Preset><Remove command=\"True\"><PresetId>{0}</PresetId>" +
			"</Remove></Preset></Camera></Command>";
		/// <summary>
		/// Placeholders are preset id then camera id.
		/// </summary>
		public string STORE_PRESET = "<Command><Camera><Preset><Store command=\"True\"><PresetId>{0}</PresetId>" +
			"<CameraId>{1}</CameraId></Store></Preset></Camera></Command>";
		public string LIST_PRESET = "<Command><Camera><Preset><List command=\"True\"></List></Preset></Camera></Command>";
		public string START_PRESENT = "<Command><Presentation><Start command=\"True\"></Start></Presentation></Command>";
		public string STOP_PRESENT = "<Command><Presentation><Stop command=\"True\"></Stop></Presentation></Command>";
		public string GET_MEETINGS = "<Command><Bookings><List command =\"True\"></List></Bookings></Command>";
		public string DISCONNECT_CALL = "<Command><Call><Disconnect command=\"True\"><CallId>{0}</CallId></Disconnect></Call></Command>";
		/// <summary>
		/// This variant has no CallId element. The other form names one call to disconnect.
		/// </summary>
		public string _DISCONNECT_CALL = "<Command><Call><Disconnect command=\"True\"></Disconnect></Call></Command>";

		#endregion

		#region Private xConfig
		Dictionary<string, int> camState = new Dictionary<string, int>() { };
		#endregion

		#region Constructor
		public CiscoHttp9_1(string hostname, string username, string password, int port = 80, bool https = false)
		{
			_hostname = hostname;
			_username = username;
			_password = password;
			_https = https;
			_protocol = https ? "https://" : "http://";
			if (https)
			{
				this.certValidator = new CertificateValidation(hostname);
			}
			LOGMSG = https ? "CISCO::HTTPS: " : "CISCO::HTTP: ";
			// A port of 0 or less, or exactly 80, falls back to the scheme default. https with
			// port 80 gives 443, and http with port 0 gives 80. Any other positive port is kept.
			if (port > 0 && port != 80)
			{
				_port = port;
			}
			else
			{
				_port = https ? 443 : 80;
			}
			InitializeClient();
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Disposes this instance's client. Errors are ignored because a finalizer must not throw.
		/// </summary>
		~CiscoHttp9_1()
		{
			try {
				_client.Dispose();
			}
			catch
			{

			}
		}

		private void startSession()
		{
			///don't need this for 9.1
		}

		private void endSession()
		{
			var url = string.Format(@"{0}:{1}/xmlapi/session/end", _protocol+_hostname, _port);
			var request = new HttpRequestMessage();
			request.RequestUri = new Uri(url);
			request.Method = HttpMethod.Post;
			// The request is sent without waiting for a response.
			_client.SendAsync(request).Dispose();
			request.Dispose();

		}

		private void InitializeClient()
		{
			var auth_user = String.Format("{0}:{1}", this._username, this._password);
			var auth = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth_user));
			WebRequestHandler handler = new WebRequestHandler();
			
			///the https connection uses the certificate validation handler
			///for the SSL connection to proceed.
			if (this._https)
			{
				// On https the handler defers server certificate checks to the validator built in
				// the constructor. That validator exists only when https is true.
				handler.ServerCertificateValidationCallback += this.certValidator.CertValidationHandler;
			}
			_client = new HttpClient(handler);
			_client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",auth);
			// Each request asks the server to close the connection after the response.
			_client.DefaultRequestHeaders.ConnectionClose = true;

			// This setting is process-wide and affects every ServicePoint created afterwards, not
			// only this device.
			ServicePointManager.DefaultConnectionLimit = 10;
		}

		private void AuthenticateSession()
		{
			///https://<UnitIP-Address>/xmlapi/session/begin
			///endpoint for beginning the new session
			var url = string.Format("{0}:{1}/xmlapi/session/begin", _protocol+_hostname, _port);
			try
			{
				///post new messages for authentication
				var request = new HttpRequestMessage();
				request.RequestUri = new Uri(url);
				request.Method = HttpMethod.Post;
				///POST method performed to generate the session ID
				var response = _client.SendAsync(request).Result;

				IEnumerable<string> cookies;
				if (response.Headers.TryGetValues("Set-Cookie",out cookies))
				{
					// Only the first Set-Cookie header is used.
					_cookie = cookies.First();
				}
				///parse cookie value
				_cookie = _cookie.Split(new char[] { ';' })[0];
				///cannot have ";path=/" at the end of the cookie
				if (_client.DefaultRequestHeaders.TryAddWithoutValidation("Cookie", _cookie))
					LogMsg(LOGMSG + "Successfully added cookie to header");
				else
					LogMsg(LOGMSG + "Failed to add cookie to header");
				response.Dispose();
				request.Dispose();
				LogMsg(LOGMSG + string.Format("The HTTP POST request for authenticating session succeeded!"));
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + string.Format("The HTTP POST request for authenticating session failed: ")+e.Message);
			}

		}

		private void GetCameraState()
		{
			// The state is refetched only when the cache is empty or at least 10 s old. With an
			// empty cache the elapsed time counts as double.MaxValue, so it always fetches. A
			// cache stamped 4 s ago is reused without a request.
			if ((camState.Count == 0 ? double.MaxValue : (DateTime.Now - _ptz_last_update).TotalSeconds) >= 10)
			{
				///https://<UnitIP-Address>/getxml?location=/Status/Cameras
				var url = string.Format("{0}:{1}/getxml?location=/Status/Cameras", _protocol+_hostname, _port);
				try
				{
					///create request
					var request = new HttpRequestMessage();
					request.RequestUri = new Uri(url);
					request.Method = HttpMethod.Get;
					///get response
					var response = _client.SendAsync(request).Result;
					var responseString = response.Content.ReadAsStringAsync().Result;
                    LogMsg(LOGMSG + "The PTZ camera state was fetched successfully!");
					response.Dispose();
					///parse the xml document
					ParseCamXmlState(responseString);
				}
				catch(Exception e)
				{
					LogMsg(LOGMSG + "The PTZ camera state could not be fetched: "+e.Message);
				}            
			}
		}

		private void ParseCamXmlState(string inputXml)
		{
			var retState = new XmlDocument();
			try
			{
				retState.LoadXml(inputXml);
				camState.Clear();
				var allPosition = retState.GetElementsByTagName("Position");
				///for models where CamPosition is not supported
				///or when the camera is inactive
				XmlNode nodePosition = allPosition[0];
				// A Position element with no children leaves the fallback zeros in place. The
				// timestamp is not updated in that case, so the next GetCameraState fetches again.
				if (nodePosition.HasChildNodes)
				{
					for (var i = 0; i < nodePosition.ChildNodes.Count; i++)
					{
						// Each child element name, such as Pan, Tilt or Zoom, becomes a key. A
						// duplicate name throws and falls into the zero fallback, which starts
						// from the entries already added.
						camState.Add(nodePosition.ChildNodes[i].Name, Convert.ToInt32(nodePosition.ChildNodes[i].InnerText));
					}
					_ptz_last_update = DateTime.Now;
					LogMsg(LOGMSG + "The PTZ state was successfully parsed.");
				}
				else
				{
					LogMsg(LOGMSG + "Failed to parse PTZ state due to XML issue!");
					LogMsg(inputXml);
					// Zero values are stored so the move methods can still index Pan, Tilt and
					// Zoom.
					camState.Add("Pan", 0);
					camState.Add("Tilt", 0);
					camState.Add("Zoom", 0);
				}
			}
			catch(Exception e)
			{
				LogMsg(LOGMSG + "Failed to parse PTZ state: " + e.Message);
				LogMsg(inputXml);
				camState.Add("Pan", 0);
				camState.Add("Tilt", 0);
				camState.Add("Zoom", 0);
			}
		}

		/// <summary>
		/// This is async void, so callers return before the request finishes and cannot observe its
		/// exceptions. CommandComplete is raised after both success and failure, so listeners are
		/// always notified once per call.
		/// </summary>
		private async void PostXmlCommand(string command, string commandName)
		{
			var url = string.Format("{0}:{1}/putxml", _protocol+_hostname, _port);
			var content = new StringContent(command, Encoding.UTF8, "text/xml");
			try
			{
				var request = new HttpRequestMessage();
				request.RequestUri = new Uri(url);
				request.Method = HttpMethod.Post;
				// The body is sent as UTF-8 text/xml to /putxml, which all commands share.
				request.Content = content;
				HttpResponseMessage response = await _client.SendAsync(request);
				// An error status, such as refused credentials, is a failure like a lost connection.
				response.EnsureSuccessStatusCode();
				response.Dispose();
				request.Dispose();

				// Stamping the PTZ time after a move keeps the cache fresh. Presses within the
				// next 10 s therefore build on the cached Pan/Tilt/Zoom instead of refetching.
				if (commandName.Contains("MoveCamera"))
				{
					this._ptz_last_update = DateTime.Now;
				}
				// Stamping the check time after a dial or hangup makes the InCall getter return
				// the state set here for the next 3 s instead of polling the device.
				if (commandName == "DialNumber" || commandName == "Hangup")
				{
					_lastInCallCheck = DateTime.Now;
				}
				if (commandName == "DialNumber")
				{
					this.InCall = true;
				}
				if (commandName == "Hangup")
				{
					this.InCall = false;
				}

				LogMsg(LOGMSG + string.Format("The HTTP POST request for the {0} command succeeded!", commandName));
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + string.Format("The HTTP POST request for the {0} command failed: ",commandName)+e.Message);
			}
			OnCommandComplete(new CommandEventArgs(commandName));
		}
		#endregion

		
		#region Public Methods

		DateTime _lastInCallCheck = DateTime.MinValue;
		public bool InCall
		{ 
			get
			{
				// The call state is polled again only when the last check is more than 3 s old.
				// Otherwise the cached _inCall is returned.
				if ((DateTime.Now - _lastInCallCheck).TotalSeconds > 3)
				{
					LogMsg(LOGMSG + "Force Checking Call Status.");
					this.InCallForceCheck();
				}
				return this._inCall;
			}
			set
			{
				if (value != _inCall)
				{
					_inCall = value;
				}
			}
		}

		private void InCallForceCheck()
		{
			// Ready rebuilds the client before polling.
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "DialNumber command couldn't start because HTTP Client is not ready.");
				return;
			}

			var url = string.Format("{0}:{1}/getxml?location=/Status/SystemUnit/State", _protocol+_hostname, _port);
			try
			{
				///create request
				var request = new HttpRequestMessage();
				request.RequestUri = new Uri(url);
				request.Method = HttpMethod.Get;
				///get response
				var response = _client.SendAsync(request).Result;
				var responseString = response.Content.ReadAsStringAsync().Result;
				response.Dispose();
				LogMsg(LOGMSG + "The call state was fetched successfully!");
				///parse the xml document
				ParseCallXmlState(responseString);
				// The check time advances only after a response was read, so a failed poll is
				// retried on the next InCall read.
				_lastInCallCheck = DateTime.Now;
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + "Warning, Unable to get call status due to exception: " + e.Message);
			}
		}

		private void ParseCallXmlState(string inputXml)
		{
			var retState = new XmlDocument();
			try
			{
				///load XML into XML Document
				retState.LoadXml(inputXml);
				///clear old XML state
				camState.Clear();
				///for each XML element with Call State
				var allState = retState.GetElementsByTagName("State");
				XmlNode nodeState = allState[0];
				if (nodeState.HasChildNodes)
				{
					/// get values for how many active calls there are
					int numActive = Convert.ToInt32(nodeState["NumberOfActiveCalls"].InnerText);
					int numInProgress = Convert.ToInt32(nodeState["NumberOfInProgressCalls"].InnerText);
					///set a software check of call status
					_inCall = numActive > 0 ? true : numInProgress > 0 ? true : false;
					LogMsg(LOGMSG + "Call state successfully parsed!");
				}
				else
				{
					LogMsg(LOGMSG + "Failed to parse call state due to XML issue!");
				}
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + "Failed to parse call state: " + e.Message);
			}
		}

		/// <summary>
		/// Readiness means that rebuilding the client did not throw. Every check creates a new
		/// client, so any session cookie added earlier is dropped.
		/// </summary>
		public bool Ready 
		{ 
			get 
			{
				try
				{
					InitializeClient();
					return true;
				}
				catch (Exception e)
				{
					LogMsg(LOGMSG + "Failed to initialize because of an exception:  "+e.Message);
					return false;
				}
			}

		}

		public void DialNumber(string dialString)
		{
			///check if the device is in a call, if not make post dial command
			LogMsg(LOGMSG + "DialNumber command called");
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "DialNumber command couldn't start because HTTP Client is not ready.");
				return;
			}
			InCallForceCheck();
			if (this.InCall)
			{
				LogMsg(LOGMSG + "Cisco device is already in a call, aborting DialNumber");
				// CommandComplete is still raised when the dial is skipped, so listeners waiting
				// on DialNumber are not left hanging.
				OnCommandComplete(new CommandEventArgs("DialNumber"));
				return;
			}
			// The dial string is inserted into the XML as is.
			var content = string.Format(DIAL, dialString);
			PostXmlCommand(content, "DialNumber");
		}

		public void Disconnect()
		{
			// After this, requests through this client fail until Ready or a new instance rebuilds
			// it.
			_client.CancelPendingRequests();
			_client.Dispose();
		}

		public CTPMeetings GetMeetings()
		{
			try
			{
				// The root and result elements are renamed to the names CTPMeetings reads. A
				// failure here returns an empty CTPMeetings.
				var meetingInfo = GetMeetingsXmlDoc().Replace("Command", "XmlDoc").Replace
					("BookingsListResult", "Bookings");
				return new CTPMeetings(meetingInfo);
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + "Unable to load GetMeetings: "+e.Message);
			}
			return new CTPMeetings();
		}

		private string GetMeetingsXmlDoc()
		{
			var url = string.Format("{0}:{1}/putxml", _protocol+_hostname, _port);
			var content = new StringContent(GET_MEETINGS, Encoding.UTF8, "text/xml");
			// This stays null when the request fails, and the caller's Replace then throws into
			// its catch block.
			string meetingResponse = null;
			// Rebuilds the client, as every other command does, so the meetings can be fetched
			// after Disconnect.
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "GetMeetings command couldn't start because HTTP Client is not initialized.");
				return meetingResponse;
			}
			try
			{
				var request = new HttpRequestMessage();
				request.RequestUri = new Uri(url);
				request.Method = HttpMethod.Post;
				request.Content = content;
				var response = _client.SendAsync(request).Result;
				meetingResponse = response.Content.ReadAsStringAsync().Result;
				LogMsg(LOGMSG + "The meetings were successfully parsed!");
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + "The meetings could not be parsed: "+e.Message);
			}
			return meetingResponse;
		}

		public List<string> GetPresets()
		{
			LogMsg(LOGMSG + "GetPresets command called");
			var url = string.Format("{0}:{1}/putxml", _protocol+_hostname, _port);
			List<string> presetList = new List<string>();
			var content = new StringContent(LIST_PRESET, Encoding.UTF8, "text/xml");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "GetPresets command couldn't start because HTTP Client is not initialized!");
				// CommandComplete is raised on the early return too, and the empty list is
				// returned.
				OnCommandComplete(new CommandEventArgs("GetPresets"));
				return presetList;
			}
			///create a new httprequest
			var request = new HttpRequestMessage();
			request.RequestUri = new Uri(url);
			request.Method = HttpMethod.Post;
			request.Content = content;
			try
			{
				///post new presets get command
				var response = _client.SendAsync(request).Result;
				presetList = Ciscov9Common.ParsePresetXmlState(response.Content.ReadAsStringAsync().Result);
				response.Dispose();
				LogMsg(LOGMSG + "GetPresets command completed.");
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + "GetPresets command failed: " + e.Message);
			}
			OnCommandComplete(new CommandEventArgs("GetPresets"));
			return presetList;
		}

		public void Hangup()
		{
			///get the call ids then add the disconnect command
			LogMsg(LOGMSG + "Hangup command called");

			var url = string.Format("{0}:{1}/getxml?location=/Status/Call", _protocol+_hostname, _port);
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "Hangup command couldn't start because HTTP Client is not initialized.");
				return;
			}
			try
			{		
				var httpRequest = new HttpRequestMessage();
				httpRequest.RequestUri = new Uri(url);
				httpRequest.Method = HttpMethod.Get;
				string responseString = _client.SendAsync(httpRequest).Result.Content.ReadAsStringAsync().Result;
				List<int> call_ids;
				try
				{
					///get the numerical values of the call ids
					call_ids = ParseCallIdsXmlState(responseString);
				}
				catch
				{
					///just use the defaults 0 and 1.
					call_ids = new List<int> { 0, 1 };
				}
				///send disconnect post commands for each call id
				foreach (var id in call_ids)
				{
					///adds call id to the command
					var content = string.Format(DISCONNECT_CALL, id);
					PostXmlCommand(content, "Hangup");
				}
				LogMsg(LOGMSG + "The meetings were successfully parsed!");
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + "The meetings could not be parsed: "+e.Message);
			}
		}

		private List<int> ParseCallIdsXmlState(string inputXml)
		{
			//performed after Call List command is issued
			XmlDocument retState = new XmlDocument();
			var cIds = new List<int>() ;
			try
			{
				retState.LoadXml(inputXml);
				foreach(XmlNode _call in retState.GetElementsByTagName("Call"))
				{
					// The call id is read from each Call element's "item" attribute.
					cIds.Add(Convert.ToInt32(_call.Attributes["item"].Value));
				}
				return cIds;
			}
			catch (Exception e)
			{
				LogMsg(LOGMSG + "Failed to parse call state: " + e.Message);
				LogMsg(LOGMSG + inputXml);
			}
			// On a parse failure the ids collected before the error are returned.
			return cIds;
		}

		public void MoveCameraDown(int camera = 1)
		{
			LogMsg(LOGMSG + "MoveCameraDown command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "MoveCameraDown command couldn't start because HTTP Client is not initialized.");
				return;
			}
			GetCameraState();
			// This returns only when the state is empty. After a failed fetch the state stays
			// empty, while a failed parse leaves the zero fallback, which passes this check.
			if (camState.Count == 0)
			{
				LogMsg("Unable to parse camera state");
				return;
			}
			// Each press moves 300 units. Tilt -2400 becomes -2700 and is then clamped to -2500
			// below.
			camState["Tilt"] -= Ciscov9Common.PTZ_STEP;
			// This second fetch only replaces camState when the cache is 10 s old or more.
			// Otherwise the adjusted value from the line above is kept and sent.
			GetCameraState();
			///check to ensure values do not exceed values
			///can be more strict
			if (camState["Tilt"] < -2500)
			{
				///set to maximum value
				camState["Tilt"] = -2500;
			}

			var content = string.Format(MOVE_CAM,camera, camState["Pan"].ToString(), camState["Tilt"].ToString(), camState["Zoom"].ToString());
			PostXmlCommand(content, "MoveCameraDown");
		}

		public void MoveCameraLeft(int camera = 1)
		{
			LogMsg(LOGMSG + "MoveCameraLeft command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "MoveCameraLeft command couldn't start because HTTP Client is not initialized.");
				return;
			}
			GetCameraState();
			if (camState.Count == 0)
			{
				LogMsg("Unable to parse camera state");
				return;
			}
			// Each press moves 300 units. Pan -9900 becomes -10200 and is then clamped to -10000
			// below.
			camState["Pan"] -= Ciscov9Common.PTZ_STEP;
			GetCameraState();
			///check to ensure values do not exceed values
			///can be more strict
			if (camState["Pan"] < -10000)
			{
				///set to maximum value
				camState["Pan"] = -10000;
			}
			var content = string.Format(MOVE_CAM,camera, camState["Pan"].ToString(), camState["Tilt"].ToString(), camState["Zoom"].ToString());
			PostXmlCommand(content, "MoveCameraLeft");
		}

		public void MoveCameraRight(int camera = 1)
		{
			LogMsg(LOGMSG + "MoveCameraRight command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "MoveCameraRight command couldn't start because HTTP Client is not initialized.");
				return;
			}
			GetCameraState();
			if (camState.Count == 0)
			{
				LogMsg("Unable to parse camera state");
				return;
			}
			// Each press moves 300 units. Pan 9900 becomes 10200 and is then clamped to 10000
			// below.
			camState["Pan"] += Ciscov9Common.PTZ_STEP;
			GetCameraState();
			///check to ensure values do not exceed values
			///can be more strict
			if (camState["Pan"] > 10000)
			{
				///set to maximum value
				camState["Pan"] = 10000;
			}
			var content = string.Format(MOVE_CAM,camera, camState["Pan"].ToString(), camState["Tilt"].ToString(), camState["Zoom"].ToString());
			PostXmlCommand(content, "MoveCameraRight");
		}

		public void MoveCameraUp(int camera = 1)
		{
			LogMsg(LOGMSG + "MoveCameraUp command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "MoveCameraUp command couldn't start because HTTP Client is not initialized.");
				return;
			}
			GetCameraState();
			if (camState.Count == 0)
			{
				LogMsg("Unable to parse camera state");
				return;
			}
			// Each press moves 300 units. Tilt 2400 becomes 2700 and is then clamped to 2500
			// below.
			camState["Tilt"] += Ciscov9Common.PTZ_STEP;
			GetCameraState();
			///check to ensure values do not exceed values
			///can be more strict
			if (camState["Tilt"] > 2500)
			{
				///set to maximum value
				camState["Tilt"] = 2500;
			}
			var content = string.Format(MOVE_CAM,camera, camState["Pan"].ToString(), camState["Tilt"].ToString(), camState["Zoom"].ToString());
			PostXmlCommand(content, "MoveCameraUp");
		}

		public void SetMute(bool setMute)
		{
			///mute microphone
			LogMsg(LOGMSG + "SetMute command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "SetMute command couldn't start because HTTP Client is not initialized.");
				return;
			}
			var content = setMute ? MUTE : UNMUTE;
			PostXmlCommand(content, "SetMute");
		}

		public void ToggleMute()
		{
			LogMsg(LOGMSG + "ToggleMute command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "ToggleMute command couldn't start because HTTP Client is not initialized.");
				return;
			}
			PostXmlCommand(TOGGLE_MUTE, "ToggleMute");
		}

		public void SetMuteVolume(bool setMute)
		{
			LogMsg(LOGMSG + "SetMuteVolume command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "SetMuteVolume command couldn't start because HTTP Client is not initialized.");
				return;
			}
			var content = setMute ? VOLUME_MUTE : VOLUME_UNMUTE;
			PostXmlCommand(content, "SetMuteVolume");
		}

		public void ToggleMuteVolume()
		{
			LogMsg(LOGMSG + "ToggleMuteVolume command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "ToggleMuteVolume command couldn't start because HTTP Client is not initialized.");
				return;
			}
			PostXmlCommand(VOLUME_TOGGLE_MUTE, "ToggleMuteVolume");
		}

		public void VolumeDown()
		{
			LogMsg(LOGMSG + "VolumeDown command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "VolumeDown command couldn't start because HTTP Client is not initialized.");
				return;
			}
			///2 steps down and the post to the CTP
			var content = string.Format(VOLUME_DOWN, Ciscov9Common.VOLUME_STEP);
			PostXmlCommand(content, "VolumeDown");
		}

		public void VolumeUp()
		{
			LogMsg(LOGMSG + "VolumeUp command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "VolumeUp command couldn't start because HTTP Client is not initialized.");
				return;
			}
			///2 steps up and the post to the CTP
			var content = string.Format(VOLUME_UP, Ciscov9Common.VOLUME_STEP);
			PostXmlCommand(content, "VolumeUp");
		}

		public void SetPresent(bool set)
		{
			LogMsg(LOGMSG + "SetPresent command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "SetPresent command couldn't start because HTTP Client is not initialized.");
				return;
			}
			var content = set ? START_PRESENT : STOP_PRESENT;
			PostXmlCommand(content, "SetPresent");
		}

		public void StorePreset(int presetId, int cameraId)
		{
			///must have one source that is in a call for this to work,
			///that is the usual cause for failed commands
			LogMsg(LOGMSG + "StorePreset command called");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "StorePreset command couldn't start because HTTP Client is not initialized.");
				return;
			}
			var content = string.Format(STORE_PRESET,presetId,cameraId);
			PostXmlCommand(content, "StorePreset");
		}

		public void SetPreset(int presetId)
		{
			///instantly places the camera to preset position
			LogMsg(LOGMSG + "SetPreset command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "SetPreset command couldn't start because HTTP Client is not initialized.");
				return;
			}
			var content = string.Format(ACTIVATE_PRESET,presetId);
			PostXmlCommand(content, "SetPreset");
		}

		public void RemovePreset(int presetId)
		{
			LogMsg(LOGMSG + "RemovePreset command called.");
			///host is not initialized, then cancel command
			if (!this.Ready)
			{
				LogMsg(LOGMSG + "RemovePreset command couldn't start because HTTP Client is not initialized.");
				return;
			}
			var content = string.Format(REMOVE_PRESET,presetId);
			PostXmlCommand(content, "RemovePreset");
		}

		#endregion

		public event EventHandler CommandComplete;

		/// <summary>
		/// Raises event Command Complete
		/// </summary>
		/// <param name="e"></param>
		public void OnCommandComplete(CommandEventArgs e)
		{
			if (CommandComplete != null)
				CommandComplete(this, e);
		}
		public void LogMsg(string msg)
		{
			// Messages are written only when Debug is above 0.
			if (Debug > 0)
				Console.WriteLine(LOGMSG+": "+msg);
		}
	}
}
