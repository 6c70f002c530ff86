/*
 * Connects an Intel Unite hub to a telepresence conferencing device and turns the device's
 * calendar, camera presets, dial pad, camera, volume, mute and presentation controls into plugin
 * buttons. Load reads MySettings and picks a device driver from the Protocol string. It then fills
 * the meeting and preset button lists once and starts a timer that re-reads the calendar through a
 * cloned device. Button presses arrive in UIElementEvent, which sends the matching command to the
 * shared device. Per-user screens are kept in userUiMap, keyed by user id. The run flag, once
 * cleared by a failed load or by UnLoad, stops most handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;
using System.Timers;
using Intel.CFC.Plugin;
using IntelUtils;
using System.Diagnostics;
using System.Net.Http;

using System.Windows;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;

namespace CiscoTelepresencePlugin
{
    public class CiscoTelepresencePlugin : CFCPlugin
    {
        /// <summary>
        /// First part of the plugin's GUIDs; the constructor appends a suffix to it to build
        /// PluginDetails.Id.
        /// </summary>
        public const string GUID_PREFIX = "9a394b9b-53ce-4508-";

        // ******************** EVENT HANDLER INFRASTRUCTURE FOR 'UnitePluginPattern' ********************

        public event EventHandler RunStateChange;

        /// <summary>
        /// Raises RunStateChange synchronously on the calling thread; with no subscribers it does
        /// nothing.
        /// </summary>
        public void OnRunStateChange(RunStateChangeEventArgs e)
        {
            if (RunStateChange != null)
                RunStateChange(this, e);
        }

        /// <summary>
        /// Gate checked by the timer, the button handler and the presentation handlers. Load clears
        /// it on any setup failure, and nothing in this class sets it back to true.
        /// </summary>
        protected bool run
        {
            get
            {
                return _run;
            }
            set
            {
                if (value != _run)   // check if there is really a change in state...
                {
                    _run = value;
                    OnRunStateChange(new RunStateChangeEventArgs(value));   // raise switch state event
                }
            }
        }

        // ******************** IMPLEMENTATION OF CFCPlugin ********************

        // ********** Plugin Code **********
        private System.Timers.Timer _getMeetingTimer;
        MySettings settings;

        /// <summary>
        /// Starts true so Load's steps can run until one of them fails. Writing the field directly,
        /// as UnLoad does, skips the RunStateChange event.
        /// </summary>
        private bool _run = true;
        /// <summary>
        /// Last hub text sent out; ParseMeetings compares against it so FireHubTextUpdated fires
        /// only on a change.
        /// </summary>
        private string _hub_text = string.Empty;
        private string _description = "Intel Unite® Plugin for Cisco® Telepresence";
        /// <summary>
        /// Built-in icon that Load may replace with a png from disk; every UserInterface created
        /// afterwards is given this array.
        /// </summary>
        private byte[] _icon = UserInterface.Image("intel_skype_plugin_icon.png");
        
        /// <summary>
        /// One UserInterface per connected user, holding that user's current screen and partly
        /// typed dial number. UserConnected and GetUI add entries and UserDisconnected removes
        /// them.
        /// </summary>
        private Dictionary<Guid, UserInterface> userUiMap = new Dictionary<Guid, UserInterface>();

        /// <summary>
        /// Device used for button commands and presentation control; the calendar timer works on
        /// clones of it instead.
        /// </summary>
        ICiscoTelepresenceDevice device;
        ICiscoTelepresenceDevice device_mtg_chk;

        PluginInfo PluginDetails;

        private object _meetingCheckLock = new object(); // used to syncronize Calendar loop

        public CiscoTelepresencePlugin()
        {
            // construction Plugin Info Object

            PluginDetails = new PluginInfo();
            PluginDetails.Id = new Guid(GUID_PREFIX + "b3b8-9fd31d5daa1d");
            PluginDetails.Name = "Cisco Telepresence";
            PluginDetails.Description = _description;
            PluginDetails.Copyright = "Copyright (C) 2017 Contoso Labs - All Rights Reserved";
            PluginDetails.Company = "Contoso Labs";
        }
        /// <summary>
        /// Finalizer runs UnLoad as a last resort, and any exception is swallowed so it never
        /// escapes on the finalizer thread.
        /// </summary>
        ~CiscoTelepresencePlugin()
        {
            try
            {
                UnLoad();
            }
            catch { }
        }

        /// <summary>
        /// Order matters here: settings must load before the device is built, the device before the
        /// first meetings and presets, and the timer starts only if run is still true after all of
        /// these.
        /// </summary>
        public override void Load()
        {

            try
            {
                settings = new MySettings(true);
                settings.PropertyChanged += Settings_PropertyChanged;

                // When Encrypt is set, it is turned off and the stored Username and Password are
                // copied into the clear_ fields, which are the values the device constructors
                // later receive.
                if (settings.Encrypt)
                {
                    Log("Encrypt was set to true, attempting ot re-encrypt the username/password.  Note:  You must be running Intel Unite as Admin");
                    settings.Encrypt = false;
                    settings.clear_password = settings.Password;
                    settings.clear_username = settings.Username;
                }


                if (settings.Debug)
                {
                    ConsoleManager.Show();
                }

                if (settings.Name != string.Empty)
                    PluginDetails.Name = settings.Name;

                Log("CTPPLUGIN:  Settings:\r\n" +
                    "\tProtocol: " + settings.Protocol);

                // With no Icon setting, a ctppluginicon.png beside the plugin assembly replaces
                // the built-in icon; otherwise the path in Icon is used. A missing file or a read
                // error leaves the earlier icon in place.
                if (settings.Icon == string.Empty)
                {

                    try
                    {
                        var pluginIconFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ctppluginicon.png");
                        if (File.Exists(pluginIconFile))
                            _icon = File.ReadAllBytes(pluginIconFile);
                    }
                    catch { 

                    }
                }
                else
                {
                    try
                    {
                        var pluginIconFile = settings.Icon;
                        if (File.Exists(pluginIconFile))
                            _icon = File.ReadAllBytes(pluginIconFile);
                    }
                    catch { 

                    }
                }

            }
            catch (Exception ex)
            {
                 Log("Unable to get settings due to exception: ", ex);
                 run = false;
                 return;
            }

            Log("CTPPLUGIN:  Settings Loaded;  Loading Device...");

            // Load returned above when the settings failed to load, so settings is set here.
            switch (settings.Protocol.ToUpper())
            {
                // Protocol is matched case-insensitively through ToUpper, and plain TELNET takes
                // the same driver as TELNETV7FW. Unsupported or unknown values leave device null
                // and clear run.
                case "TELNET":
                case "TELNETV7FW":
                    LoadTelnet();
                    Log("\tTelnet Loaded v7 FW");
                    break;
                case "HTTPV7FW":
                    LoadHttpV7Fw();
                    Log("\tHttp Loaded v7 FW");
                    break;
                case "HTTPSV7FW":
                    LoadHttpV7Fw(true);
                    Log("\tHttps Loaded v7 FW");
                    break;
                case "TELNETV9FW":
                    LoadTelnetV9Fw();
                    Log("\tTelnet Loaded v9 FW");
                    break;
                case "HTTPV9FW":
                    LoadHttpV9Fw();
                    Log("\tHttp Loaded v9 FW");
                    break;
                case "HTTPSV9FW":
                    LoadHttpV9Fw(true);
                    Log("\tHttps Loaded v9 FW");
                    break;
                case "SERIAL":
                case "SSH":
                    Log("\"" + settings.Protocol + "\" is not supported yet...");
                    run = false; //No Serial yet

                    break;
                default:
                    Log("\"" + settings.Protocol + "\" is not valid");
                    run = false;
                    break;
            }





            Log("CTPPLUGIN:  Device Initialized, Loading initial Meetings...");
            // device is null when no protocol matched or the driver could not be built, so the
            // Ready check is guarded.
            string ready_string = device != null && device.Ready ? "Device Is Ready" : "Device is NOT ready";
            Log("CTPPLUGIN: " + ready_string);
            // load initial meetings
            try
            {
                // With device still null this call throws, and the catch clears run, so no timer
                // is started.
                ParseMeetings(device.GetMeetings());
            }
            catch (Exception ex)
            {
                 Log("Failed to load initial meetings due to exception: ", ex);
                 run = false;
            }

            Log("CTPPLUGIN:  Meetings Loaded(" + MeetingsButtons.Instance.Count.ToString() + "), Loading Presets...");

            try
            {

                // A preset failure is only logged. Unlike a meeting failure, it leaves run set, so
                // the plugin still polls the calendar.
                ParsePresets(device.GetPresets());
            }
            catch (Exception ex)
            {
                 Log("Failed to load initial presets due to exception: ", ex);
                
            }

            Log("CTPPLUGIN:  Presets Loaded(" + PresetButtons.Instance.Count.ToString() + "), Setting Timers...");

            if (!run)
                return; // don't set timer if the device is FUBAR!

            // Set up timer to check for new meetings
            int intervalMs;
            try
            {
                // The setting is in seconds. A bad value falls back to 30, and the next line
                // scales it, so "45" becomes 45000 ms. Zero or a negative value is bad too: the
                // Timer constructor would throw.
                intervalMs = Convert.ToInt32(settings.NewMeetingCheckInterval);
                if (intervalMs <= 0)
                    throw new ArgumentOutOfRangeException("NewMeetingCheckInterval");
            }
            catch {
                Log("NewMeetingCheckInterval was in the wrong format, expecting an integer (" + settings.NewMeetingCheckInterval + ")");
                Log("Using default value, 30 seconds");
                intervalMs = 30;
            }
            intervalMs = intervalMs * 1000; // convert to milliseconds
            // AutoReset keeps the timer firing every interval. Elapsed runs on a thread-pool
            // thread, which is why its handler takes _meetingCheckLock.
            _getMeetingTimer = new System.Timers.Timer(intervalMs){AutoReset = true, Enabled = true};
            _getMeetingTimer.Elapsed += _getMeetingTimer_Elapsed;
            Log("CTPPLUGIN:  Timers Set Up.  Init done.");

        }

        /// <summary>
        /// Matches presets to buttons by 1-based position, so list index 0 maps to position 1. A
        /// position without a button gets a new GUID, and an existing button is renamed when its
        /// text differs. Example: device presets [A, B] against a stored position 1 named X rename
        /// it to A and add position 2 as B, and the rename raises one UI update. A newly added
        /// preset alone does not raise one.
        /// </summary>
        private void ParsePresets(List<string> presets)
        {
            List<Guid> foundPresets = new List<Guid>();
            bool update = false;
            for (int index = 0; index < presets.Count; index++)
            {
                Guid id = PresetButtons.Instance.GetGuidByPosition(index + 1);
                if (id == Guid.Empty)
                {
                    id = Guid.NewGuid();
                    PresetButtons.Instance.Add(id, (index + 1), presets[index]);
                }
                else
                {
                    if (PresetButtons.Instance.Presets[id].Name != presets[index])
                    {
                        update = true;
                        PresetButtons.Instance.UpdatePresetName(id, presets[index]);
                    }
                }
                foundPresets.Add(id);
            }

            // Receives the ids of every position seen on this pass; stored positions past the end
            // of the device list are not among them.
            PresetButtons.Instance.Clean(foundPresets);

            if (update)
                FireUIUpdated();

        }

        /// <summary>
        /// Matches meetings to buttons by the device's meeting Id, keeping an existing button's
        /// GUID and refreshing only its Order. When ShowMeetingOnHub is set, the hub text becomes
        /// the title of the last joinable meeting in list order; otherwise it stays empty. With
        /// joinable meetings A then B, the hub text is B and ActiveCount is 2.
        /// </summary>
        private void ParseMeetings(CTPMeetings meetingList)
        {
            List<Guid> foundMeetings = new List<Guid>();
            string hub_text = string.Empty;

            int active_count = 0;
            foreach (CTPMeetings.Meeting mtg in meetingList)
            {
                Guid id = MeetingsButtons.Instance.GetGuidByMeetingId(mtg.Id);
                if (id == Guid.Empty)
                {
                    id = Guid.NewGuid();
                    MeetingsButtons.Instance.Add(id, mtg);
                }
                else
                    MeetingsButtons.Instance.Meetings[id].Order = mtg.Order;
                foundMeetings.Add(id);

                if (mtg.isJoinable)
                {
                    if (settings.ShowMeetingOnHub)
                        hub_text = mtg.Title;
                    active_count++;
                }
            }
            // Hub text listeners are told only when the text changes, while the UI update below is
            // raised on every pass.
            if (hub_text != _hub_text)
            {
                _hub_text = hub_text;
                FireHubTextUpdated();
            }

            MeetingsButtons.Instance.ActiveCount = active_count;
            MeetingsButtons.Instance.Clean(foundMeetings);
            FireUIUpdated();

        }

        // called when its time to re-get the meetings from Cisco
        private void _getMeetingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Enter meeting loop lock (_meetingCheckLock) -> only 1 thread can enter .. other need to wait till loop lock is released
            lock (_meetingCheckLock)
            {
                // UnLoad or a failed Load clears run, and the next tick then stops the timer
                // instead of polling.
                if (!run)
                {
                    _getMeetingTimer.Stop();
                    return;
                }

                try
                {
                    // Polls through a clone, so calendar traffic uses its own connection, separate
                    // from the device that button commands use. GetCalendar disconnects the clone.
                    GetCalendar(device.Clone());
                }
                catch (Exception ex)
                {
                     Log("Unable to get meetings due to exception: ", ex);
                }

                // Exit meeting loop lock (_meetingCheckLock)
            }

            FireUIUpdated();
        }

        private void GetCalendar(ICiscoTelepresenceDevice client)
        {

            try
            {
                CTPMeetings mtgs = client.GetMeetings();
                // The clone is disconnected before parsing, so its connection is closed before the
                // buttons are rebuilt.
                client.Disconnect();

                ParseMeetings(mtgs);
            }
            catch (Exception ex)
            {
                Log("Unable to get meetings due to exception: ", ex);
            }
        }

        public override string GetHubText()
        {
            return _hub_text;
        }

        public override PluginInfo GetPluginInfo()
        {
            return PluginDetails;
        }

        /// <summary>
        /// A user with no entry makes the indexer throw KeyNotFoundException. The catch then builds
        /// a default UI, stores it and returns it, so the next call for that user is served from
        /// the dictionary.
        /// </summary>
        public override PluginUI GetUI(UserEventArgs e)
        {
            Log("CTPPlugin:  Trying to set UI for " + e.TargetUser.Name);
            try
            {
                return userUiMap[e.TargetUser.UserId].UI;
            }
            catch
            {
                Log("  Target user didn't exist in the dictionary.  Returning default UI...");
                UserInterface u = new UserInterface(PluginDetails, _icon);

                // Add throws on a duplicate key; the empty catch still lets the new UI be returned
                // if an entry already exists.
                try { userUiMap.Add(e.TargetUser.UserId, u); }
                catch { }

                return u.UI;
            }


        }

        /// <summary>
        /// Lookup order matters: meeting buttons are tried first, then preset buttons, then the
        /// fixed control ids, and the first match returns. Nothing happens once run is false.
        /// </summary>
        public override void UIElementEvent(UIEventArgs e)
        {


            Log("CTPPlugin: Button " + e.ElementId.ToString() + " pressed...");
            if (!run)
                return;

            CTPMeetings.Meeting mtg = MeetingsButtons.Instance.GetMeetingByGuid(e.ElementId);
            if (mtg != null)
            {
                // A meeting without dial info is only logged, but the method still returns, so it
                // never reaches the preset or control checks.
                if (mtg.DialInfo != string.Empty)
                {
                    Log("Meeting found, starting join....");
                    FireUIUpdated();

                    ShowHubToast(CTPStrings.JoiningToast, null, 5);

                    device.DialNumber(mtg.DialInfo);
                }
                else
                    Log("Meeting found, but no dial info found, must not be a joinable meeting");

                return;
            }

            Preset preset = PresetButtons.Instance.GetPresetByGuid(e.ElementId);
            if (preset != null)
            {
                device.SetPreset(preset.Position);
                return;
            }


            Log("Button was not a meeting, run through default handler");
            // Guid.ToString gives lowercase hex and ToLower keeps it that way, so the CTPStrings
            // ids must be lowercase for a case to match. An id that matches no case falls through
            // without a log entry.
            switch (e.ElementId.ToString().ToLower())
            {
                case CTPStrings.endCall:
                    ShowHubToast(CTPStrings.EndingToast, null, 5);
                    device.Hangup();
                    break;

                case CTPStrings.dialPadGUID:
                    // Screen switches and dial-pad cases index userUiMap directly. They assume
                    // UserConnected or GetUI has already created an entry for this user; otherwise
                    // the indexer throws out of this method.
                    userUiMap[e.TargetUser.UserId].SetUI(CtpUi.dialpad);
                    FireUIUpdated();
                    break;

                case CTPStrings.cameraGUID:
                    userUiMap[e.TargetUser.UserId].SetUI(CtpUi.camera);
                    FireUIUpdated();
                    break;

                case CTPStrings.backGUID:
                    userUiMap[e.TargetUser.UserId].SetUI(CtpUi.main);
                    FireUIUpdated();
                    break;

                case CTPStrings.startCall:
                    // An empty dial number makes this press do nothing. After dialing, the number
                    // is cleared and the user returns to the main screen.
                    string number = userUiMap[e.TargetUser.UserId].DialNumber;
                    if (number != string.Empty)
                    {
                        
                        ShowHubToast(CTPStrings.dialing + " " + number, null, 5);

                        device.DialNumber(number);

                        userUiMap[e.TargetUser.UserId].DialNumber = string.Empty;
                        userUiMap[e.TargetUser.UserId].SetUI(CtpUi.main);
                        FireUIUpdated();
                    }
                    break;

                case CTPStrings.camUpGUID:
                    device.MoveCameraUp(1);
                    break;

                case CTPStrings.camDownGUID:
                    device.MoveCameraDown(1);
                    break;

                case CTPStrings.camLeftGUID:
                    device.MoveCameraLeft(1);
                    break;

                case CTPStrings.camRightGUID:
                    device.MoveCameraRight(1);
                    break;

                case CTPStrings.volumeUpGUID:
                    device.VolumeUp();
                    break;

                case CTPStrings.volumeDownGUID:
                    device.VolumeDown();
                    break;

                case CTPStrings.muteMicGUID:
                    ShowHubToast("Muting Cisco Mic", null, 3);
                    device.SetMute(true);
                    break;

                case CTPStrings.unmuteMicGUID:
                    ShowHubToast("Unmuting Cisco Mic", null, 3);
                    device.SetMute(false);
                    break;

                case CTPStrings.presentHubGUID: // PRESENT
                    ShowHubToast("Presenting hub to Cisco", null, 3);
                    device.SetPresent(true);



                    break;

                case CTPStrings.unPresentHubGUID:
                    ShowHubToast("Stop presenting hub to Cisco", null, 3);
                    device.SetPresent(false);
                    break;

                case CTPStrings.dial0GUID:
                    // Each dial-pad key appends its CTPStrings character to this user's number,
                    // which the startCall case later dials.
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.zero;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial1GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.one;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial2GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.two;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial3GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.three;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial4GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.four;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial5GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.five;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial6GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.six;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial7GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.seven;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial8GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.eight;
                    FireUIUpdated();
                    break;

                case CTPStrings.dial9GUID:
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.nine;
                    FireUIUpdated();
                    break;

                case CTPStrings.dialStarGUID: // (*)
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.star;
                    FireUIUpdated();
                    break;

                case CTPStrings.dialPoundGUID: // (#)
                    userUiMap[e.TargetUser.UserId].DialNumber += CTPStrings.pound;
                    FireUIUpdated();
                    break;

                case CTPStrings.dialBackGUID:
                    // Deletes the last character, so 123 becomes 12. An empty or null number is
                    // left as it is, though the UI is still refreshed.
                    string s = userUiMap[e.TargetUser.UserId].DialNumber;
                    if (!string.IsNullOrEmpty(s))
                        userUiMap[e.TargetUser.UserId].DialNumber = s.Remove(s.Length - 1);
                    FireUIUpdated();
                    break;

            }

        }

        /// <summary>
        /// Writes _run directly, so no RunStateChange event is raised; a timer tick that is already
        /// queued still sees the cleared flag. Disconnect and timer errors are swallowed so UnLoad
        /// can also run from the finalizer.
        /// </summary>
        public override void UnLoad()
        {
            _run = false;

            try
            {
                if (device != null)
                    device.Disconnect();

                if (_getMeetingTimer != null)
                {
                    _getMeetingTimer.Stop();
                    _getMeetingTimer.Dispose();
                }
            }
            catch { }

        }



        public override void UserConnected(UserEventArgs e)
        {
            // Add throws if the user already has an entry; the catch leaves the existing UI in
            // place.
            try { userUiMap.Add(e.TargetUser.UserId, new UserInterface(PluginDetails, _icon)); }
            catch { }
        }

        public override void UserDisconnected(UserEventArgs e)
        {
            // Dictionary.Remove returns false for an unknown key rather than throwing.
            try { userUiMap.Remove(e.TargetUser.UserId); }
            catch (Exception ex) { Log("Unable to remove user from UIMap: ", ex); }

            // With AutoDisconnect on, the call is hung up once CurrentUsers is empty. settings is
            // null-checked because Load may have failed before creating it.
            if (!e.CurrentUsers.Any() && settings != null && settings.AutoDisconnect)
            {
                try { device.Hangup(); }
                catch(Exception ex)
                {
                    Log("Unable to hang up due to Exception: ", ex);
                }
            }
        }

        /// <summary>
        /// Turns device presentation off only when EnableAutoUnshare is set and no other connected
        /// user is still presenting. If user B is still presenting when A stops, the method returns
        /// without touching the device.
        /// </summary>
        public override void UserPresentationEnd(UserEventArgs e)
        {
            if (!run)
                return;

            if (settings.EnableAutoUnshare)
            {
                foreach (Intel.CFC.Plugin.UserInfo user in e.CurrentUsers)
                {
                    // confirm the user presenting isn't this user disconnecting...
                    if (e.TargetUser.UserId != user.UserId)
                        if (user.isPresenting)
                            return;
                }
                // no one else is presenting, obey the auto share setting!
                try
                {
                    device.SetPresent(false);
                }
                catch (Exception ex)
                {
                     Log("Unable to SetPresent to False due to an Exception:", ex);
                }
            }
        }

        public override void UserPresentationStart(UserEventArgs e)
        {
            if (!run)
                return;

            // Starts device presentation whenever any user starts presenting and EnableAutoShare
            // is set.
            if (settings.EnableAutoShare)
            {
                try
                {
                    device.SetPresent(true);
                }
                catch (Exception ex)
                {
                    Log("Unable to SetPresent to True due to an Exception: ", ex);
                }
            }
        }

       

        /// <summary>
        /// Only the Debug property is acted on at runtime, where the console window follows its new
        /// value. Other changes are logged and otherwise ignored here.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Log("Settings Change:  " + e.PropertyName);

            if (e.PropertyName == "Debug")
            {
                if (settings.Debug)
                    ConsoleManager.Show();
                else
                    ConsoleManager.Hide();
            }

        }

        // for logging to the normal iLog but with a prefix
        public void Log(string Message, Exception e = null)
        {
            LogMessage("CTP:  " + Message, e);
        }

        /// <summary>
        /// Checks Username, Password and Hostname in that order and stops at the first empty one,
        /// with run cleared and device left null. The checks read Username and Password, while the
        /// driver is built from clear_username and clear_password.
        /// </summary>
        private void LoadTelnet()
        {
            if (settings.Username == string.Empty)
            {
                Log("(TELNET): Missing Username");
                run = false; ;
                return;
            }

            if (settings.Password == string.Empty)
            {
                Log("(TELNET): Missing Password");
                run = false; ;
                return;
            }

            if (settings.Hostname == string.Empty)
            {
                Log("(TELNET): Missing Hostname");
                run = false; ;
                return;
            }

            // An empty Port keeps 23. A non-number such as abc, or one too large for Int32, makes
            // Convert.ToInt32 throw, and the default stays.
            int port = 23; //This is default
            if (settings.Port != string.Empty)
            {
                try
                {
                    port = Convert.ToInt32(settings.Port);
                }
                catch
                {
                    Log("(TELNET): " + settings.Port + " is invalid, expecting a number.  Defaulting to port 23");
                }
            }

            try
            {
                device = new CiscoTelnet7(settings.Hostname, settings.clear_username, settings.clear_password, port);
            }
            catch (Exception ex)
            {
                Log("(TELNET):  Exception trying to create object: ", ex);
                run = false; ;

            }

        }

        /// <summary>
        /// Same checks and port rules as LoadTelnet, but builds the CiscoTelnet9 driver chosen for
        /// TELNETV9FW.
        /// </summary>
        private void LoadTelnetV9Fw()
        {
            if (settings.Username == string.Empty)
            {
                Log("(TELNET): Missing Username");
                run = false; ;
                return;
            }

            if (settings.Password == string.Empty)
            {
                Log("(TELNET): Missing Password");
                run = false; ;
                return;
            }

            if (settings.Hostname == string.Empty)
            {
                Log("(TELNET): Missing Hostname");
                run = false; ;
                return;
            }

            int port = 23; //This is default
            if (settings.Port != string.Empty)
            {
                try
                {
                    port = Convert.ToInt32(settings.Port);
                }
                catch
                {
                    Log("(TELNET): " + settings.Port + " is invalid, expecting a number.  Defaulting to port 23");
                }
            }

            try
            {
                device = new CiscoTelnet9(settings.Hostname, settings.clear_username, settings.clear_password, port);
            }
            catch (Exception ex)
            {
                Log("(TELNET):  Exception trying to create object: ", ex);
                run = false; ;

            }

        }

        /// <summary>
        /// The https flag picks the log prefix, the default port and the transport flag passed to
        /// CiscoHttp7_3.
        /// </summary>
        private void LoadHttpV7Fw(bool https = false)
        {
            string protocol = https ? "HTTPS" : "HTTP";
            if (settings.Username == string.Empty)
            {
                Log(protocol+ ": Missing Username");
                run = false; ;
                return;
            }

            if (settings.Password == string.Empty)
            {
                Log(protocol + ": Missing Password");
                run = false; ;
                return;
            }

            if (settings.Hostname == string.Empty)
            {
                Log(protocol + ": Missing Hostname");
                run = false; ;
                return;
            }

            // The default is 443 for HTTPS and 80 for HTTP. A Port of 8080 overrides either one,
            // and an unparseable Port keeps the default and names it in the log.
            int port = https ? 443 : 80; //This is default
            if (settings.Port != string.Empty)
            {
                try
                {
                    port = Convert.ToInt32(settings.Port);
                }
                catch
                {
                    Log(protocol + ": " + settings.Port + " is invalid, expecting a number.  Defaulting to port " + port.ToString());
                }
            }

            try
            {
                device = new CiscoHttp7_3(settings.Hostname, settings.clear_username, settings.clear_password, port, https);
            }
            catch (Exception ex)
            {
                Log(protocol + ":  Exception trying to create object: ", ex);
                run = false; ;

            }


        }

        /// <summary>
        /// Mirrors LoadHttpV7Fw with the same defaults and checks, but builds CiscoHttp9_1 instead.
        /// </summary>
        private void LoadHttpV9Fw(bool https = false)
        {
            string protocol = https ? "HTTPS" : "HTTP";
            if (settings.Username == string.Empty)
            {
                Log(protocol + ": Missing Username");
                run = false; ;
                return;
            }

            if (settings.Password == string.Empty)
            {
                Log(protocol + ": Missing Password");
                run = false; ;
                return;
            }

            if (settings.Hostname == string.Empty)
            {
                Log(protocol + ": Missing Hostname");
                run = false; ;
                return;
            }

            int port = https ? 443 : 80; //This is default
            if (settings.Port != string.Empty)
            {
                try
                {
                    port = Convert.ToInt32(settings.Port);
                }
                catch
                {
                    Log(protocol + ": " + settings.Port + " is invalid, expecting a number.  Defaulting to port " + port.ToString());
                }
            }

            try
            {
                device = new CiscoHttp9_1(settings.Hostname, settings.clear_username, settings.clear_password, port, https);
            }
            catch (Exception ex)
            {
                Log(protocol + ":  Exception trying to create object: ", ex);
                run = false; ;

            }


        }


        // ************************************************************************************************
        public static byte[] ULogo = CFCPlugin.ResourceToBytes(new Uri("/CiscoTelepresencePlugin;component/images/logo.png", UriKind.Relative));
        // ************************************************************************************************
    }

    /// <summary>
    /// Carries the new run value; Data and NewState both return the same field.
    /// </summary>
    public class RunStateChangeEventArgs : System.EventArgs
    {
        private bool m_newState;

        public RunStateChangeEventArgs(bool NewState)
        {
            m_newState = NewState;
        }

        public bool Data
        {
            get { return m_newState; }
        }

        public bool NewState
        {
            get { return m_newState; }
        }
    }

    /// <summary>
    /// XmlType makes the serialized type name MySettings rather than the class name. Every setting
    /// here is a plain string, including Debug.
    /// </summary>
    [XmlType("MySettings")]
    public class CiscoTelepresencePluginSettings
    {
        #region PLUGIN-SETTINGS

        // ********** Settings Setter/Getter **********
        public string Debug { get; set; }
        public string Protocol { get; set; }
        public string Hostname { get; set; }
        public string Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string EnableDialer { get; set; }

        #endregion // SETTINGS

        // convert object to bytes
        public byte[] ToBytes()
        {
            // Serializes through the runtime type, so a subclass would be written with its own
            // members.
            XmlSerializer xs = new XmlSerializer(this.GetType());

            using (MemoryStream ms = new MemoryStream())
            {
                xs.Serialize(ms, this);
                return ms.ToArray();
            }
        }

        // convert from bytes to object
        public static CiscoTelepresencePluginSettings FromBytes(byte[] data)
        {
            // Malformed or mismatched XML makes Deserialize throw InvalidOperationException rather
            // than return null.
            XmlSerializer xs = new XmlSerializer(typeof(CiscoTelepresencePluginSettings));

            using (MemoryStream ms = new MemoryStream(data))
            {
                return xs.Deserialize(ms) as CiscoTelepresencePluginSettings;
            }
        }

    }
}
