/*
 * Keeps the app's settings in an XML file through XmlSerializer. SetSavePath must be called before
 * Load or Save, since both use its path. Load reads the file, and when it is missing or unreadable
 * it writes defaults back at once. The properties forward to savedSettings, which is the object
 * that gets serialized. Checked devices are stored as a list of serials, where being present means
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace AppPush
{
    public class PushSettings
    {
        [Serializable]
        public class Settings
        {
            public string apkPath;
            public bool autoPush;
            /// <summary>
            /// Starts as "0,0", which the form treats as no saved position.
            /// </summary>
            public string windowPos = "0,0";
            /// <summary>
            /// Serials of devices whose checkbox was ticked. A name being present means checked,
            /// and unchecked devices are removed.
            /// </summary>
            public List<DeviceListSettings> deviceListSettings;
        }

        [Serializable]
        public class DeviceListSettings
        {
            public String name;
        }

        public Settings savedSettings = new Settings();

        string workPath;
        
        public string apkPath
        {
            get
            {
                return savedSettings.apkPath;
            }
            set
            {
                savedSettings.apkPath = value;
            }
        }

        public bool autoPush
        {
            get
            {
                return savedSettings.autoPush;
            }
            set
            {
                savedSettings.autoPush = value;
            }
        }

        public string windowPos
        {
            get
            {
                return savedSettings.windowPos;
            }
            set
            {
                savedSettings.windowPos = value;
            }
        }

        public void Load()
        {
            ReadFileSettings();
        }

        private void ReadFileSettings()
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(Settings));
                // A missing file makes this throw, which is how a first run reaches InitNew.
                // Closed even when Deserialize throws, so InitNew can rewrite the file.
                using (FileStream fs = File.Open(workPath, FileMode.Open))
                {
                    savedSettings = ser.Deserialize(fs) as Settings;
                }
             }
            catch (Exception)
            {
                InitNew();
            }
        }

        /// <summary>
        /// Defaults for a first run: auto push on, no checked devices. "c:" is not an apk file, so
        /// startup asks the user to select one.
        /// </summary>
        void InitNew()
        {
            savedSettings.apkPath = "c:";
            savedSettings.autoPush = true;
            savedSettings.deviceListSettings = new List<DeviceListSettings>();
            Save();
        }

        public void Save()
        {
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(Settings));
                // File.Create replaces any earlier file, so each save writes the full settings.
                FileStream fs = File.Create(workPath);
                ser.Serialize(fs , savedSettings);
                fs.Close();
            }
            catch (Exception)
            {
                Form1.instance.Message("Error saving settings");
            }
        }

        public void SetSavePath(string path)
        {
            workPath = path;
        }

        /// <summary>
        /// True when any stored entry matches the serial, for example a device that was ticked
        /// before the last save.
        /// </summary>
        internal bool GetState(string deviceSerial)
        {
            bool output = false;

            for (int i = 0; i < savedSettings.deviceListSettings.Count; i++)
            {
                if (savedSettings.deviceListSettings[i].name == deviceSerial)
                {
                    output = true;
                }
            }

            return output;
        }

        /// <summary>
        /// Unchecking removes a stored serial; checking adds it only when it is not stored yet, so
        /// ticking twice keeps one entry.
        /// </summary>
        internal void SetState(string deviceSerial, bool checkedState)
        {
            bool nameMissing = true;

            for (int i = 0; i < savedSettings.deviceListSettings.Count; i++)
            {
                if (deviceSerial == savedSettings.deviceListSettings[i].name)
                {
                    if (!checkedState)
                    {
                        savedSettings.deviceListSettings.RemoveAt(i);
                    }
                    nameMissing = false;
                }
            }

            if ( nameMissing & checkedState)
            {
                savedSettings.deviceListSettings.Add(new DeviceListSettings());
                savedSettings.deviceListSettings[savedSettings.deviceListSettings.Count - 1].name = deviceSerial;

            }
        }
    }
}
