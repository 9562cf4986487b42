/*
 * Runs adb.exe as child processes: one call lists the attached devices and parses their serials,
 * and a push starts one install per checked device at the same time. The device list is filled
 * synchronously by reading the process output. Install completion arrives through Exited events on
 * other threads, so the running count and the process list are guarded by lock(this). Device
 * indexes passed in for pushing are positions in devices, which Form1 copies into its checklist in
 * the same order. All user feedback goes through the static Form1.instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AppPush
{
    public class ADB
    {
        /// <summary>
        /// Serials from the latest device listing, replaced as a whole by each GetDevices call.
        /// </summary>
        public List<string> devices = new List<string>();
        Process adbProcess = new Process();

        /// <summary>
        /// Installs still running, each paired with its serial so the exit handler can name the
        /// device that finished.
        /// </summary>
        List<ProcessInfo> processList = new List<ProcessInfo>();

        class ProcessInfo 
        {
            public Process process;
            public string name;
        }

        ProcessStartInfo adbProcessStartinfo;

        public string apkPath;

        /// <summary>
        /// Installs started but not yet exited; while it is nonzero, PushAllSelected starts
        /// nothing.
        /// </summary>
        int busyCount;

        string output;

        /// <summary>
        /// Denominator for progress: how many devices the current push started with.
        /// </summary>
        int selectedListCount;

        public bool Done;

        public void GetDevices()
        {
            adbProcess = GetProcess("devices");

            // Held until the list is built, so AdbProcess_Exited neither closes the process while
            // it is read nor checks the previous list.
            lock (this)
            {
                try
                {
                    adbProcess.Exited += new EventHandler(AdbProcess_Exited);
                    adbProcess.Start();

                    StreamReader reader = adbProcess.StandardOutput;
            
                    output = reader.ReadToEnd();
                    devices =  BuildList(output);
                }
                catch (Exception)
                {
                    // Reached when adb.exe cannot be started or its output cannot be parsed, and
                    // both buttons then stay disabled.
                    Form1.instance.Message("WARNING please run AppPush\nfrom the adb folder");

                    Form1.instance.SelectButton(false);
                    Form1.instance.PushButton(false);
                }
            }
        }

        void AdbProcess_Exited(object sender, EventArgs e)
        {
            lock (this)
            {
                adbProcess.Close();

                // Select is enabled here only when the listing found at least one device.
                if (devices.Count > 0)
                {
                    Form1.instance.SelectButton(true);
                } 
            }
        }

        Process GetProcess(string adbCommand)
        {
            // adb.exe is named without a folder, so the system search has to find it, starting
            // with the working directory; this is why GetDevices warns about the adb folder.
            adbProcessStartinfo = new ProcessStartInfo("adb.exe", adbCommand);
            adbProcessStartinfo.CreateNoWindow = true;
            adbProcessStartinfo.RedirectStandardOutput = true;
            adbProcessStartinfo.RedirectStandardError = true;
            // Redirecting output requires UseShellExecute to be false. EnableRaisingEvents below
            // is what makes Exited fire.
            adbProcessStartinfo.UseShellExecute = false;

            return new Process
            {
                StartInfo = adbProcessStartinfo,
                EnableRaisingEvents = true
            };
        }



        /// <summary>
        /// Example: "List of devices attached\r\nemulator-5554\tdevice\r\n\r\n" skips the header
        /// and takes "emulator-5554" from the text before the tab. The blank last line has no tab
        /// and ends the loop, giving one serial.
        /// </summary>
        List<string> BuildList(string text)
        {
            List<string> output = new List<string>();

            int startIndex = text.IndexOf("\r\n");
            text = text.Substring(startIndex + 2);

            while (text.Length > 0)
            {
                int index = text.IndexOf("\r\n");

                string currentLine = text.Substring(0, index);
            
                text = text.Substring(currentLine.Length + 2);

                int tabPos = currentLine.IndexOf('\t');

                // A line without a tab, such as the empty line that closes adb output, stops
                // parsing.
                if (tabPos == -1)
                {
                    break;
                }

                string name = currentLine.Substring(0, tabPos);

                output.Add(name);

            }

            return output;
        }

        public void SetApkPath(string path)
        {
            try
            {
                // Compares the last three characters case-insensitively, so "App.APK" is accepted.
                // A null path, or one shorter than three characters such as the default "c:",
                // throws and is handled in the catch.
                string end = path.Substring(path.Length - 3, 3);

                if (end.ToLower() == "apk")
                {
                    apkPath = path;

                    Form1.instance.PushButton(true);
                    Form1.instance.Message("Apk path ok, monitoring!");
                }
                else
                {
                    Form1.instance.Message("Please select an apk file !");
                }            
            }
            catch (Exception)
            {
                Form1.instance.Message("Could not restore apk path !");
            }
        }

        public void PushAllSelected(List<int> selectedList)  
        {
            // A request is ignored while any install from an earlier push is still running.
            if (busyCount == 0)
            {
                selectedListCount = selectedList.Count;

                foreach (int device in selectedList)
                {
                    PushApp(device, apkPath);
                }
            }
            
        }

        void PushApp(int deviceIndex, string path)
        {
            ProcessInfo processInfo = new ProcessInfo();

            // The path is quoted so a folder with spaces stays a single argument.
            string command = "-s " + devices[deviceIndex] + " install \"" + path + "\"";
            processInfo.process = GetProcess(command);

            processInfo.name = devices[deviceIndex];

            processInfo.process.Exited += new EventHandler(AdbProcess_PushDone);

            // Recorded and counted before Start, so the exit handler finds it even for a very
            // short install; the lock keeps this apart from exit handlers already running.
            lock (this)
            {
                processList.Add(processInfo);

                busyCount++;
            }

            processInfo.process.Start();
        }
        void AdbProcess_PushDone(object sender, EventArgs e)
        {
            // Installs can exit together on separate threads; one at a time, so no decrement is
            // lost.
            lock (this)
            {
                for (int i = 0; i < processList.Count; i++ )
                {
                    if (processList[i].process == sender)
                    {
                        Form1.instance.Message(processList[i].name + " --> done");
                        busyCount--;

                        // Example: with 3 selected, the first exit leaves busyCount 2, giving 1 -
                        // 2/3 ≈ 0.33, which UpdateProgress turns into 33.
                        float percent = 1 - ((float)busyCount / selectedListCount);

                        Form1.instance.UpdateProgress(percent);

                        processList.RemoveAt(i);

                        break;
                    }
                }
            }
           
            ((Process)sender).Close();
            Done = true;
        }

    }

}
