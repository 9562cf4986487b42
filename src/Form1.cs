/*
 * Main window that connects the settings, the folder watcher and the adb runner. The static
 * instance is how ADB, FileWatch and PushSettings reach back into the window for messages, buttons
 * and progress. At startup, settings load from an XML file beside the executable, are applied, and
 * the device list is built. Device check marks are kept by serial in the settings, so they survive
 * a refresh or restart while devices come and go. Push and refresh both save the checks first and
 * then rebuild the list, so the indexes sent to ADB match its fresh devices list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AppPush
{
    public partial class Form1 : Form
    {

        FileWatch myFileWatch = new FileWatch();
        
        internal PushSettings mySettings = new PushSettings();

        ADB deviceHandler = new ADB();

        public static Form1 instance;


        public Form1()
        {
             Init();
        }

        public void Init()
        {
            // Set before anything else, because the settings, watcher and adb calls below all use
            // Form1.instance.
            instance = this;
            
            InitializeComponent();
            MinimizeBox = false;
            MaximizeBox = false;

            // Both start disabled. Select is turned on by StartWatch or by a device listing that
            // finds at least one device, and Push by a valid apk path.
            SelectButton(false);
            PushButton(false);
          
            string appPath = System.Windows.Forms.Application.ExecutablePath;

            // Cuts off the executable's file name. Example: "C:\\tools\\AppPush.exe" gives
            // "C:\\tools".
            appPath = appPath.Substring(0, appPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar));

            mySettings.SetSavePath(appPath + System.IO.Path.DirectorySeparatorChar + "PushAppSettings.xml");

            mySettings.Load();

            ApplySettings();

            UpdateActiveList();
        }

        void ApplySettings()
        {
            autoPushcheckBox.Checked = mySettings.autoPush;
            deviceHandler.SetApkPath(mySettings.apkPath);
            fileNameDisplay.Text = mySettings.apkPath;

            myFileWatch.StartWatch(mySettings.apkPath);

            string positionString = mySettings.savedSettings.windowPos;

            // "0,0" is the default of a fresh settings file, so a first run is centered. Otherwise
            // the saved "X,Y" is used, for example "120,80" gives Point(120,80).
            if (positionString == "0,0")
            {
                CenterToScreen();
            }
            else
            {
                string[] xyStrings = positionString.Split(',');

                StartPosition = FormStartPosition.Manual;

                Location = new Point( int.Parse(xyStrings[0]) , int.Parse(xyStrings[1]) );
            }

           
        }

        private void selectButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.InitialDirectory = "c:/";
            openFileDialog1.Filter = "apk files (*.apk)|*.apk|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string filePath = openFileDialog1.FileName;

                fileNameDisplay.Text = filePath;

                // The watcher is restarted only when the chosen path differs from the saved one.
                if (filePath != mySettings.savedSettings.apkPath)
                {
                    myFileWatch.StartWatch(filePath);
                }

                deviceHandler.SetApkPath(filePath);

                mySettings.savedSettings.apkPath = filePath;

                mySettings.Save();
            }
           
        }

        private void pushButton_Click(object sender, EventArgs e)
        {
            PushNow();
        }

        public void PushNow()
        {
            if (this.InvokeRequired)
            {
                // A call from the watcher thread repeats the same steps on the UI thread.
                BeginInvoke(new MethodInvoker(() =>
                {
                    progressBar1.Value = 0;
                    RefreshList();

                    if (GetActiveList().Count > 0)
                    {
                        Message("Working...");
                        deviceHandler.PushAllSelected(GetActiveList());
                    }
                }));

                return;
            }

            progressBar1.Value = 0;
            RefreshList();

            if (GetActiveList().Count > 0)
            {
                Message("Working...");
                deviceHandler.PushAllSelected(GetActiveList());
            }
        }

        void RefreshList()
        {
            if (progressBar1.InvokeRequired)
            {
                progressBar1.BeginInvoke(new MethodInvoker(() =>
                {
                    progressBar1.Value = 0;
                }));
            }
            else
            {
                progressBar1.Value = 0;
            }

            // Check marks are stored before the list is cleared and read back by serial
            // afterwards. Serials no longer listed are not touched, so their saved checks remain.
            SaveActiveList();
            mySettings.Save();
            UpdateActiveList();
        }

        internal void PushButton(bool state)
        {
            pushButton.Enabled = state;
        }

        internal void SelectButton(bool state)
        {
            selectButton.Enabled = state;
        }

        private void autoPushcheckBox_CheckedChanged(object sender, EventArgs e)
        {
            bool autoPushActive = false;

            if (autoPushcheckBox.CheckState == CheckState.Checked)
            {
                autoPushActive = true;
            }
            mySettings.autoPush = autoPushActive;
        }


        void UpdateActiveList()
        {
            deviceList.Items.Clear();

            // GetDevices reads adb's output to the end before returning, so devices is already
            // filled for the loop below.
            deviceHandler.GetDevices();

            foreach(string device in deviceHandler.devices)
            {
                deviceList.Items.Add(device);
            }
            SetActiveList();
        }

        /// <summary>
        /// Returns positions of checked items, which equal indexes into the adb devices list
        /// because both were filled in the same order.
        /// </summary>
        List<int> GetActiveList()
        {
            List<int> output = new List<int>();

            for (int i = 0; i < deviceList.Items.Count; i++) 
            {             
                if (deviceList.GetItemCheckState(i) == CheckState.Checked)
                {
                    output.Add(i);
                }
            }

            return output;
        }

        public void SetActiveList()
        {
            for (int i = 0; i < deviceList.Items.Count; i++)
            {
                if (mySettings.GetState(deviceList.Items[i].ToString()))
                {
                    deviceList.SetItemChecked(i, true);
                }
            }
        }

        void SaveActiveList()
        {
            for (int i = 0; i < deviceList.Items.Count; i++)
            {
                mySettings.SetState(deviceList.Items[i].ToString(), deviceList.GetItemCheckState(i) == CheckState.Checked);
            }
        }


        internal void Message(string message)
        {
            if (statusText.InvokeRequired)
            {
                statusText.BeginInvoke(new MethodInvoker(() =>
                {
                    statusText.Text = message;
                }));
                return;
            }

            statusText.Text = message;
        }

        internal void UpdateProgress(float progress)
        {
           // The fraction is scaled to 0 to 100 and truncated when set, for example 0.333 gives
           // 33.
           float percent = progress * 100;

           if (progressBar1.InvokeRequired)
            {
                progressBar1.BeginInvoke(new MethodInvoker(() =>
                {
                    progressBar1.Value = (int)percent;
                }));

                return;
            }

           progressBar1.Value = (int)percent;
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            RefreshList();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Saved as "X,Y", the form that ApplySettings splits back into a position at startup.
            mySettings.savedSettings.windowPos = Location.X + "," + Location.Y;
            mySettings.Save();
        }
    }
}
