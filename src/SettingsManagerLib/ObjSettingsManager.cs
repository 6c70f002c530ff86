/*
 * Loads and saves a settings object as XML through an ISettingsStorage backed by XMLFile.
 * ObjSettingsManager is driven by hand: set the type, the object and the path, then call Read or
 * Write. SettingsManager reads on construction, re-reads when the file changes on disk, and writes
 * back when its parent object raises PropertyChanged and agrees to save. Its _written text, shared
 * under lock(store) by the file watcher and Write(object), keeps its own saves from being read
 * back.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;

namespace SettingsManagerLib
{
    /// <summary>
    /// Title:        Settings Manager
    /// Description:  Loads & Saves Settings from an XML file
    /// </summary>
    public class ObjSettingsManager
    {
        #region Private Variables

        private ISettingsStorage store;

        public Type settingsType { get; set; }
        public object settingsObject { get; set; }
        #endregion

        #region Constructors

        public ObjSettingsManager() {

            store = new XMLFile();
        }

        #endregion

        #region Private Methods

        private string ConfigString = String.Empty;

        /// <summary>
        /// With the default empty path, XMLFile writes nothing and reads null, so Read then sets
        /// settingsObject to null.
        /// </summary>
        public void SetConfigString(string cfg) {
            ConfigString =  cfg;
        }

        public string GetConfigString() {
            return ConfigString;
        }

        public void Write()
        {
            store.WriteSettings(ConfigString, settingsObject, settingsType);
        }

        /// <summary>
        /// Errors such as a missing file or bad XML are not caught here and reach the caller.
        /// </summary>
        public void Read() {
            settingsObject = store.ReadSettings(ConfigString, settingsType);
        }

        #endregion

        #region Public Methods
        #endregion
    }

    public class SettingsManager
    {
        #region Events

        /// <summary>
        /// Raised by the settingsObject setter only when the stored reference changes.
        /// </summary>
        public event SettingsChangedEvent NotifySettingsChanged;

        #endregion

        #region Private Variables

        private ISettingsStorage store;
        private object _defaultSettingsObject;
        private object _mySettingsParent;
        private object _settingsObject;

        #endregion

        #region Constructors

        string _configString = String.Empty;
        /// <summary>
        /// The parent object serves both as the fallback settings and as the object watched for
        /// changes. Read needs _configString and _settingsType set first. No handler can be
        /// attached to NotifySettingsChanged yet, so the first load raises nothing.
        /// </summary>
        public SettingsManager(object mySettingsParent, Type SettingsType, string ConfigString)
        {
            store = new XMLFile();
            _defaultSettingsObject = mySettingsParent;
            _mySettingsParent = mySettingsParent;
            _settingsType = SettingsType;
            _configString = ConfigString;
            Read();
            Watch();
            Subscribe();
        }

        #endregion

        /// <summary>
        /// Without INotifyPropertyChanged on the parent, changes are never saved automatically.
        /// </summary>
        void Subscribe() {
            if (_mySettingsParent is System.ComponentModel.INotifyPropertyChanged) {
                ((System.ComponentModel.INotifyPropertyChanged)_mySettingsParent).PropertyChanged 
                    += SettingsManager_PropertyChanged;
            }
        }

        void SettingsManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Saves the sender itself, not the object loaded from the file, and only when it is
            // IMySettings and shouldSaveSettings returns true.
            if (sender is IMySettings && ((IMySettings)sender).shouldSaveSettings())
            {
                Write(sender);
            }
        }

        /// <summary>
        /// Any exception while setting up the watcher is swallowed, and the file then stays
        /// unwatched.
        /// </summary>
        void Watch() {
            try
            {
                FileSystemWatcher watcher = new FileSystemWatcher();

                watcher.Path = Path.GetDirectoryName(_configString);
                /* Watch for changes in LastWrite times, and
                   the renaming of files or directories. Not LastAccess: under Mono every read
                   raises it, so the reread in Watcher_Changed would loop without end. */
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                   | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite
                   | NotifyFilters.CreationTime | NotifyFilters.Security;

                // Only watch the settings file.
                watcher.Filter = Path.GetFileName(_configString);

                // Add event handlers.
                watcher.Changed += Watcher_Changed;
                // Rename events are handled the same way, so a save made by writing a new file and
                // renaming it also triggers a re-read.
                watcher.Renamed += Watcher_Changed;

                // Begin watching.
                watcher.EnableRaisingEvents = true;
            }
            catch { }
        }

        /// <summary>
        /// Our own Write also changes the file and fires this; the text it wrote, or last read here,
        /// is not read again, since copying it back could undo values set after it. A single edit
        /// can also raise several events.
        /// </summary>
        void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Events arrive on other threads, and the lock orders this handler with Write(object).
            // For example: a save records text A; the resulting event reads A and skips it; a
            // later edit to B differs, so B is recorded and loaded. A failed read gives null,
            // which reloads unless _written is also null.
            lock (store)
            {
                string text = null;
                try { text = File.ReadAllText(_configString); }
                catch { }
                if (text != _written)
                {
                    _written = text;
                    Read();
                }
            }
        }

        #region Private Variables

        private Type _settingsType {get;set;}

        /// <summary>
        /// A null stored object falls back to the parent given to the constructor.
        /// </summary>
        public object settingsObject
        {
            get
            {
                return _settingsObject == null ? _defaultSettingsObject : _settingsObject;
            }
            set
            {
                // The comparison is by reference, so assigning an equal but new object still
                // raises the event, while setting null twice raises it once.
                if (value != _settingsObject)
                {
                    _settingsObject = value;

                    if (NotifySettingsChanged != null)
                        NotifySettingsChanged(this, EventArgs.Empty);
             
                }
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// With nothing loaded, this writes the parent default. Unlike Write(object), it does not
        /// record _written, so the watcher reads that file back once.
        /// </summary>
        private void Write()
        {
            try{
                store.WriteSettings(_configString, settingsObject, _settingsType);
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }

        private void Write(object obj)
        {
            try
            {
                lock (store)
                {
                    store.WriteSettings(_configString, obj, _settingsType);
                    // Reads the file back so that _written matches its exact text, including the
                    // comments and indentation XMLFile added.
                    _written = File.ReadAllText(_configString);
                }
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }

        // The text last written or read, which Watcher_Changed does not read again.
        private string _written;

        /// <summary>
        /// A missing file resets to the default and writes it out, creating the file. Any other
        /// failure only resets to the default. Returns the loaded object, or null.
        /// </summary>
        private object Read()
        {
            object tmp = null;
            try
            {
                tmp = store.ReadSettings(_configString, _settingsType);
                settingsObject = tmp;
            }
            catch (System.IO.FileNotFoundException)
            {
                settingsObject = null;
                Write();
            }
            catch (Exception)
            {
                settingsObject = null;
            }
            return tmp;
        }
        #endregion

        #region Public Methods
        #endregion
    }
}
