/*
 * Keeps application settings as a string-to-string dictionary, loaded from appsettings.json in the
 * provider's data folder and written back as indented JSON. Each typed property reads and writes
 * the entry named after itself, converting through small string converters. Setters change only
 * memory until SaveSettings is called. A file watcher on the same file reloads the dictionary and
 * raises SettingsChanged when the file's write time differs from the last one seen. A flag and the
 * stored time keep the class's own saves from counting as outside changes. Dispose stops the
 * watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace TabCommon.Settings {

    public class AppSettings : IDisposable {
        private const string SettingsFilename = "appsettings.json";

        private IFolderProvider FolderProvider { get; }

        public event EventHandler SettingsChanged;

        private Dictionary<string, string> SettingsDictionary { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// _inSaveSettings is true only while SaveSettings runs. lastRead holds the file write time
        /// last seen, so the watcher handler can skip events for a write whose time is already
        /// known.
        /// </summary>
        private bool _inSaveSettings;
        private DateTime lastRead = DateTime.MinValue;
        private FileSystemWatcher _filesystemWatcher;

        public AppSettings(IFolderProvider folderProvider) {
            FolderProvider = folderProvider;
            AddFileSystemWatcher();
            LoadSettingsData();
        }

        /// <summary>
        /// Without an existing data folder no watcher is created, so outside edits are then never
        /// picked up and SettingsChanged never fires.
        /// </summary>
        private void AddFileSystemWatcher() {
            if (!Directory.Exists(FolderProvider.DataFolder))
                return;

            _filesystemWatcher = new FileSystemWatcher();
            _filesystemWatcher.Changed += M_filesystemWatcher_Changed;
            _filesystemWatcher.Path = FolderProvider.DataFolder;
            _filesystemWatcher.Filter = SettingsFilename;
            _filesystemWatcher.EnableRaisingEvents = true;
        }

        public void Dispose() {
            _filesystemWatcher?.Dispose();
            _filesystemWatcher = null;
        }

        /// <summary>
        /// FileSystemWatcher raises this on a pool thread, often several times for one write.
        /// Comparing the file's write time with lastRead turns those repeats into one reload and
        /// one SettingsChanged call, which runs on that same thread.
        /// </summary>
        private void M_filesystemWatcher_Changed(object sender, FileSystemEventArgs e) {
            if (_inSaveSettings)
                return;

            var dt = File.GetLastWriteTime(Path.Combine(FolderProvider.DataFolder, SettingsFilename));
            if (dt != lastRead) {
                LoadSettingsData();
                SettingsChanged?.Invoke(this, EventArgs.Empty);
                lastRead = dt;
            }
        }

        /// <summary>
        /// A missing file leaves the current dictionary as it is (empty at first), so getters then
        /// return false or null. Only a read or parse failure, or a file holding JSON null, falls
        /// back to the defaults.
        /// </summary>
        private void LoadSettingsData() {
            try {
                var path = Path.Combine(FolderProvider.DataFolder, SettingsFilename);

                if (File.Exists(path)) { 
                    var content = File.ReadAllText(path);
                    SettingsDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
                }
            }
            catch (Exception e) {
                SettingsDictionary = null;
                Log.Exception(e);
            }

            if (SettingsDictionary == null) { 
                CreateDefaultSettings();
            }
        }

        /// <summary>
        /// Fills in defaults through the property setters, which only write to the new dictionary;
        /// nothing is saved here. ShowLabels and LogMask get no entry, so they read as false and
        /// null.
        /// </summary>
        private void CreateDefaultSettings() {
            SettingsDictionary = new Dictionary<string, string>();

            StartupWizardFinished = false;
            BoxIP = string.Empty;
            UniCast = false;
            LogToFile = false;
            LogToUDPAddress = string.Empty;
            StartMinimized = false;
            StretchView = false;
            ShowTimeBox = true;
            AppID = string.Empty;
            KeepClientVersion = false;
        }

        public void SaveSettings() {
            // Set before writing so the watcher handler ignores the events this write causes. It
            // is cleared after the catch, so a failed write does not leave events muted.
            _inSaveSettings = true;
            try {
                if (SettingsDictionary == null) {
                    CreateDefaultSettings();
                }

                var path = Path.Combine(FolderProvider.DataFolder, SettingsFilename);
                var content = JsonConvert.SerializeObject(SettingsDictionary, Formatting.Indented);
                File.WriteAllText(path, content);
                // The watcher may report the write after the flag is down; the time stamp of the
                // own write then tells it apart from a change by someone else.
                lastRead = File.GetLastWriteTime(path);
            }
            catch (Exception e) {
                Log.Exception(e);
            }

            _inSaveSettings = false;
        }

        public bool StartupWizardFinished {
            get => ReadSettings(IsBool);
            set => WriteSettings(IsBool, value);
        }

        public string BoxIP {
            get => ReadSettings(IsString);
            set => WriteSettings(IsString, value);
        }

        public string AppID {
            get => ReadSettings(IsString);
            set => WriteSettings(IsString, value);
        }

        public bool UniCast {
            get => ReadSettings(IsBool);
            set => WriteSettings(IsBool, value);
        }

        public bool LogToFile {
            get => ReadSettings(IsBool);
            set => WriteSettings(IsBool, value);
        }

        public string LogToUDPAddress {
            get => ReadSettings(IsString);
            set => WriteSettings(IsString, value);
        }

        public bool StartMinimized {
            get => ReadSettings(IsBool);
            set => WriteSettings(IsBool, value);
        }

        public bool ShowLabels {
            get => ReadSettings(IsBool);
            set => WriteSettings(IsBool, value);
        }

        public bool StretchView {
            get => ReadSettings(IsBool);
            set => WriteSettings(IsBool, value);
        }

        public bool ShowTimeBox {
            get => ReadSettings(IsBool);
            set => WriteSettings(IsBool, value);
        }

        public string LogMask {
            get => ReadSettings(IsString);
            set => WriteSettings(IsString, value);
        }

        public bool KeepClientVersion {
            get => ReadSettings(IsBool);
            set => WriteSettings(IsBool, value);
        }

        /// <summary>
        /// The key is the calling property's name, supplied by CallerMemberName; for example, BoxIP
        /// reads the entry "BoxIP". A missing key or a value the reader rejects yields default(T).
        /// "True" or "false" parse, while "yes" makes bool.Parse throw and the property reads
        /// false.
        /// </summary>
        private T ReadSettings<T>(Func<string, T> reader, [CallerMemberName]string key = null) {
            if (!string.IsNullOrEmpty(key)) {
                string value = "";
                if (SettingsDictionary?.TryGetValue(key, out value) ?? false) {
                    try {
                        return reader(value);
                    }
                    catch (Exception) { }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Changes only the in-memory dictionary under the property's name; SaveSettings must
        /// follow for the value to reach the file.
        /// </summary>
        private void WriteSettings<T>(Func<T, string> writer, T value, [CallerMemberName]string name=null) {
            if (SettingsDictionary == null) {
                CreateDefaultSettings();
            }

            if (!string.IsNullOrEmpty(name)) {
                SettingsDictionary[name] = writer(value);
            }
        }

        /// <summary>
        /// IsBool is overloaded: the getters pick the string-to-bool form and the setters the
        /// bool-to-string form by delegate type. bool.ToString writes "True" or "False", which
        /// bool.Parse reads back without regard to case.
        /// </summary>
        private static string IsString(string value) => value;
        private static bool IsBool(string value) => bool.Parse(value);
        private static string IsBool(bool value) => value.ToString();
    }

    /// <summary>
    /// Plain typed holder for five of the values that AppSettings keeps as strings.
    /// </summary>
    public class SettingsData {
        public bool StartupWizardFinished { get; set; }
        public string BoxIP { get; set; }
        public bool UniCast { get; set; }
        public bool LogToFile { get; set; }
        public bool StartMinimized { get; set; }
    }
}
