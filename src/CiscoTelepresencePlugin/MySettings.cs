/*
 * Holds the plugin's settings, raises PropertyChanged when one changes, and keeps them in step
 * with an XML file through a SettingsManager. A constructor sets defaults and a help text for each
 * key. StartManaging then creates the manager once and copies the manager's loaded object into
 * this instance. It runs from the constructor when start is true, or later when the owner calls
 * it. Each later settings-change event repeats that copy, and shouldSaveSettings reports false
 * while the copy runs. Username and Password hold encrypted strings, while clear_username and
 * clear_password convert them through an EncryptionHelper built from DpapiSalt entropy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Intel.BCP.Utils;
using SettingsManagerLib;

namespace CiscoTelepresencePlugin
{
    public class MySettings : INotifyPropertyChanged, IMySettings
    {
        // helper objects
        private SettingsManager _settingsManager;
        /// <summary>
        /// Stays null when DpapiSalt supplies no entropy; the clear_ accessors then throw inside
        /// their try blocks and fall back or log.
        /// </summary>
        private EncryptionHelper crypto;
        private DpapiSalt salt;

        // persistant settngs fields
        private bool _debug;
        private String _protocol;
        private String _hostname;
        private String _username;
        /// <summary>
        /// Holds the form produced by EncryptString; clear_password gives the plain text view of
        /// it.
        /// </summary>
        private String _password;
        private bool _encrypt;
        private String _port;
        private bool _autodisconnect;
        private String _name;
        private String _icon;
        private bool _ShowMeetingOnHub;
        private bool _EnableAutoShare;
        private bool _EnableAutoUnshare;
        /// <summary>
        /// Kept as text with a default of "30"; the help text treats it as seconds between checks
        /// for new meetings.
        /// </summary>
        private String _NewMeetingCheckInterval;

        // settings manager control fields
        private bool _shouldSave;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter compares with the current value first, so PropertyChanged fires only on a
        /// real change.
        /// </summary>
        public bool Debug { get { return _debug; } set { if (value != _debug) { _debug = value; NotifyPropertyChanged("Debug"); } } }
        public String Protocol { get { return _protocol; } set { if (value != _protocol) { _protocol = value; NotifyPropertyChanged("Protocol"); } } }
        public String Hostname { get { return _hostname; } set { if (value != _hostname) { _hostname = value; NotifyPropertyChanged("Hostname"); } } }
        /// <summary>
        /// Also raises clear_username, so listeners on the decrypted view refresh when the stored
        /// value changes.
        /// </summary>
        public String Username { get { return _username; } set { if (value != _username) { _username = value; NotifyPropertyChanged("Username"); NotifyPropertyChanged("clear_username"); } } }
        public String Password { get { return _password; } set { if (value != _password) { _password = value; NotifyPropertyChanged("Password"); NotifyPropertyChanged("clear_password"); } } }
        public bool Encrypt { get { return _encrypt; } set { if (value != _encrypt) { _encrypt = value; NotifyPropertyChanged("Encrypt"); } } }
        public String Port { get { return _port; } set { if (value != _port) { _port = value; NotifyPropertyChanged("Port"); } } }
        public bool AutoDisconnect { get { return _autodisconnect; } set { if (value != _autodisconnect) { _autodisconnect = value; NotifyPropertyChanged("AutoDisconnect"); } } }
        public String Name { get { return _name; } set { if (value != _name) { _name = value; NotifyPropertyChanged("Name"); } } }
        public String Icon { get { return _icon; } set { if (value != _icon) { _icon = value; NotifyPropertyChanged("Icon"); } } }
        public bool ShowMeetingOnHub { get { return _ShowMeetingOnHub; } set { if (value != _ShowMeetingOnHub) { _ShowMeetingOnHub = value; NotifyPropertyChanged("ShowMeetingOnHub"); } } }
        public bool EnableAutoShare { get { return _EnableAutoShare; } set { if (value != _EnableAutoShare) { _EnableAutoShare = value; NotifyPropertyChanged("EnableAutoShare"); } } }
        public bool EnableAutoUnshare { get { return _EnableAutoUnshare; } set { if (value != _EnableAutoUnshare) { _EnableAutoUnshare = value; NotifyPropertyChanged("EnableAutoUnshare"); } } }

        public String NewMeetingCheckInterval { get { return _NewMeetingCheckInterval; } set { if (value != _NewMeetingCheckInterval) { _NewMeetingCheckInterval = value; NotifyPropertyChanged("NewMeetingCheckInterval"); } } } 


        /// <summary>
        /// XmlIgnore makes XML serialization skip this computed view; only the stored Password
        /// value is a serializable property.
        /// </summary>
        [XmlIgnore]
        public String clear_password
        {
            // Decrypts the stored value. If decryption throws, including when crypto is null, the
            // error is written to the console and the stored string is returned unchanged, so an
            // unencrypted value still comes through.
            get
            {
                try
                {
                    return crypto.DecryptString(Password);
                }
                catch ( Exception e ) {
                    System.Console.WriteLine("Error decrypting password: " + e.Message);
                    return Password;
                }
            }
            set
            {
                try
                {
                    // Password is reassigned only if the ciphertext differs, and that assignment
                    // raises its own events. Both names are then raised again either way, so a
                    // change notifies twice. On failure the error is logged and Password keeps its
                    // old value.
                    String new_password = crypto.EncryptString(value);
                    if ( new_password != Password ) 
                    {
                        Password = new_password;
                    }
                    NotifyPropertyChanged("Password");
                    NotifyPropertyChanged("clear_password");
                }
                catch ( Exception e ) {
                    System.Console.WriteLine("Error encrypting password: " + e.Message);
                }
            }
        }

            [XmlIgnore]
        public String clear_username
        {
            get
            {
                try
                {
                    return crypto.DecryptString(Username);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error decrypting Username: " + e.Message);
                    return Username;
                }
            }
            // Unlike clear_password, this raises events only when the ciphertext differs. Together
            // with the Username setter's own events, a change raises each name twice. An
            // encryption failure is logged and leaves Username as it was.
            set
            {
                try
                {
                    String new_username = crypto.EncryptString(value);
                    if (new_username != Username)
                    {
                        Username = new_username;
                        NotifyPropertyChanged("Username");
                        NotifyPropertyChanged("clear_username");
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error encrypting Username: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Help text for each setting name, read through getComments; Password and Encrypt have no
        /// entry, so they get an empty string.
        /// </summary>
        private Dictionary<string, string> comments = new Dictionary<string, string>();
        /// <summary>
        /// The parameterless form only sets defaults; MySettings(true) also starts file management
        /// at once.
        /// </summary>
        public MySettings() { Inititalize(false); }
        public MySettings(bool start) { Inititalize(start); }
        private void Inititalize(bool start) {
            try
            {
                // If entropy is unavailable the exception is swallowed, salt stays null and crypto
                // is never built.
                salt = new DpapiSalt(GlobalConstants.EntropyRegKey, "Brackish");
            }
            catch (EntropyNotAvailableException) { }

            if (salt != null) crypto = new EncryptionHelper(salt.GetEntropy());

            // Defaults before any file values are applied.
            Debug = false;
            // Defaults go through the setters; no handler can be attached yet, so
            // NotifyPropertyChanged does nothing for them.
            Protocol = String.Empty;
            Hostname = String.Empty;
            Username = String.Empty;
            Password = String.Empty;
            Port = String.Empty;
            Encrypt = false;
            AutoDisconnect = false;
            Icon = String.Empty;
            Name = String.Empty;
            ShowMeetingOnHub = true;
            EnableAutoShare = true;
            EnableAutoUnshare = true;
            NewMeetingCheckInterval = "30";

            // Dictionary.Add throws on a repeated key; each instance runs this once from its
            // constructor, so each key is added once.
            comments.Add("Debug", String.Empty);
            comments.Add("Protocol", "  Select which protocol to use to communicate with your device.  \n  Values:\n\tTelnet  Note: You must set hostname, username and password; Port is optional but will default to 23\n\thttp Note:  You must set hostname, username and password; Port is optional but will default to 80\n\tserial Note:  You must specify username, password, and port  ");
            comments.Add("Hostname", "  The hostname or IP address of the Cisco codec to control  ");
            comments.Add("Username", "  This value is expected to be in a base64 encoded encrypted form  ");
            comments.Add("Port", "  For telnet, http, this should be a numeric value such as 23\n  For serial, this should be a string such as COM3  ");
            comments.Add("Icon", "  This allows you to specify a path to the icon for this plugin that appears in the Intel Unite app  \n  Value: string - path to icon file. Unite user must have read access to this path.  ");
            comments.Add("Name", "  This allows you to customize the name of the plugin that appears in the Intel Unite app  \n  Value: string  ");
            comments.Add("AutoDisconnect", "  Set to true to have the hub end the Telepresence meeting when the Intel Unite participant list goes to Zero\n  Values: true, false  ");
            comments.Add("ShowMeetingOnHub", "  Set to true to have the meeting title displayed on the hub\n  Values:  true, false  ");
            comments.Add("EnableAutoShare", "  Enables Automatic PC share on the Telepresence device when content is being presented by Intel Unite\n  Values:  true, false");
            comments.Add("EnableAutoUnshare", "  Enables Automatic PC UNshare on the Telepresence device when content is being presented by Intel Unite\n  Values:  true, false");
            comments.Add("NewMeetingCheckInterval", "  How often to check for new meetings in seconds  ");

            if (start) StartManaging();
        }

        public void StartManaging()
        {
            // The null check turns repeat calls into no-ops, so no second manager or duplicate
            // subscription is created.
            if (_settingsManager == null) 
            {
                // The XML file is looked for in the same folder as the executing assembly.
                _settingsManager = new SettingsManager(this, typeof(MySettings), Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CiscoTelepresencePluginSettings.xml"));
                _settingsManager.NotifySettingsChanged += new SettingsChangedEvent(SettingsChangedHandler);

                // Invoked directly so values the manager has already loaded are copied in now, not
                // only after the first change event.
                SettingsChangedHandler(_settingsManager, EventArgs.Empty);
            }
        }


        private void NotifyPropertyChanged(String prop)
        {
            // Checked first because invoking an event with no subscribers would throw
            // NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public bool isValidSettings()
        {
            return true;
        }

        /// <summary>
        /// sender must be a SettingsManager whose settingsObject is a MySettings, or a cast throws.
        /// Each persisted field is copied through its setter, so only values that differ raise
        /// PropertyChanged.
        /// </summary>
        public void SettingsChangedHandler(Object sender, EventArgs e)
        {
            // _shouldSave stays false for the whole copy and becomes true afterwards;
            // shouldSaveSettings returns this flag.
            _shouldSave = false;
            MySettings o = (MySettings) ((SettingsManager)sender).settingsObject;
            this.Debug = o.Debug;
            this.Protocol = o.Protocol;
            this.Hostname = o.Hostname;
            this.Username = o.Username;
            this.Password = o.Password;
            this.Port = o.Port;
            this.Encrypt = o.Encrypt;
            this.AutoDisconnect = o.AutoDisconnect;
            this.Icon = o.Icon;
            this.Name = o.Name;
            this.ShowMeetingOnHub = o.ShowMeetingOnHub;
            this.EnableAutoShare = o.EnableAutoShare;
            this.EnableAutoUnshare = o.EnableAutoUnshare;
            this.NewMeetingCheckInterval = o.NewMeetingCheckInterval;
            _shouldSave = true;
        }

        public bool shouldSaveSettings()
        {
            return _shouldSave;
        }

        /// <summary>
        /// Returns the help text for a setting name, or an empty string for an unknown key; the
        /// lookup is case-sensitive.
        /// </summary>
        public string getComments(String key)
        {
            String ret = string.Empty;
            if (comments.ContainsKey(key))
            {
                ret = comments[key];
            }
            return ret;
        }
    }
}
