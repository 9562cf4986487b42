/*
 * NUnit tests that start the real Form1, drive it through its controls, and check both what it
 * shows and what it writes to its settings file. SetUp gives each test the same starting point: no
 * settings file, an empty devices folder whose subfolders the adb.exe beside the assembly reports
 * as attached devices, and no packages folder. Helpers build each case (WriteSettings, MakeApk,
 * device folders) and read the outcome back (ReadSettings, Installed, ListedDevices). Pump lets
 * the form's events and background work run. ChooseFile and reflection reach what plain controls
 * do not expose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using NUnit.Framework;

namespace AppPush.Tests
{
    /// <summary>
    /// Drives the real Form1 with the adb.exe stand-in copied beside this assembly; its devices
    /// are the folders under "devices" there.
    /// </summary>
    [TestFixture]
    public class FormTests
    {
        /// <summary>
        /// Folder of the test assembly. SetUp makes it the current directory, and the devices and
        /// packages folders live under it.
        /// </summary>
        static readonly string testDir = Path.GetDirectoryName(typeof(FormTests).Assembly.Location);

        static readonly string devicesDir = Path.Combine(testDir, "devices");

        static readonly string packagesDir = Path.Combine(testDir, "packages");

        // Form1 keeps its settings beside Application.ExecutablePath, which here is the runner's.
        static readonly string settingsFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "PushAppSettings.xml");

        Form1 form;

        [SetUp]
        public void SetUp()
        {
            // Restored every time because one test moves the current directory to a folder without
            // adb.exe and expects a warning.
            Environment.CurrentDirectory = testDir;
            // File.Delete does nothing when the file is absent, so each test sees a first start
            // unless it calls WriteSettings beforehand.
            File.Delete(settingsFile);

            if (Directory.Exists(devicesDir))
            {
                // The recursive delete clears device folders and any package copies that earlier
                // installs left in them, so serials and Installed checks start from nothing.
                Directory.Delete(devicesDir, true);
            }
            Directory.CreateDirectory(devicesDir);

            if (Directory.Exists(packagesDir))
            {
                // Not recreated here, because MakeApk's Directory.CreateDirectory builds
                // packagesDir and the per-test folder in one call.
                Directory.Delete(packagesDir, true);
            }
        }

        [TearDown]
        public void TearDown()
        {
            // A test may have closed the form itself, and Close on a shown form disposes it, so
            // this check avoids closing it twice.
            if (form != null && !form.IsDisposed)
            {
                form.Close();
                form.Dispose();
            }
        }

        Form1 StartForm()
        {
            form = new Form1();
            form.Show();
            // DoEvents handles the messages queued by showing the form, so its start-up work has
            // run before the test reads any control.
            Application.DoEvents();
            return form;
        }

        T Find<T>(string name) where T : Control
        {
            // Controls[name] searches only the form's direct children and returns null for an
            // unknown name, so a missing or nested control fails at the caller with a
            // NullReferenceException.
            return (T)form.Controls[name];
        }

        string Status
        {
            get { return Find<Label>("statusText").Text; }
        }

        static PushSettings.Settings ReadSettings()
        {
            using (FileStream file = File.OpenRead(settingsFile))
            {
                // Uses the same serializer type the form saves with, so tests see the stored
                // values; it throws if the file is missing or not valid XML.
                return (PushSettings.Settings)new XmlSerializer(typeof(PushSettings.Settings)).Deserialize(file);
            }
        }

        static void WriteSettings(string apkPath, bool autoPush, params string[] checkedSerials)
        {
            // Built through PushSettings itself so the file has the layout the form reads. Each
            // serial becomes one deviceListSettings entry holding only its name, which the form
            // treats as a checked device.
            PushSettings settings = new PushSettings();
            settings.SetSavePath(settingsFile);
            settings.apkPath = apkPath;
            settings.autoPush = autoPush;
            settings.savedSettings.deviceListSettings = new List<PushSettings.DeviceListSettings>();
            foreach (string serial in checkedSerials)
            {
                PushSettings.DeviceListSettings device = new PushSettings.DeviceListSettings();
                device.name = serial;
                settings.savedSettings.deviceListSettings.Add(device);
            }
            settings.Save();
        }

        /// <summary>
        /// Each test gets its own package folder, so watchers left by earlier tests' forms stay
        /// quiet.
        /// </summary>
        static string MakeApk(string name)
        {
            string folder = Path.Combine(packagesDir, TestContext.CurrentContext.Test.Name);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            // Each file holds its own name as contents, so no two packages are identical.
            File.WriteAllText(path, name);
            return path;
        }

        static bool Installed(string serial, string apkPath)
        {
            // adb install copies the package into devices/SERIAL under its file name, so for A1
            // and game.apk a file at devices/A1/game.apk means the install reached A1.
            return File.Exists(Path.Combine(Path.Combine(devicesDir, serial), Path.GetFileName(apkPath)));
        }

        List<string> ListedDevices(out List<string> checkedDevices)
        {
            CheckedListBox list = Find<CheckedListBox>("deviceList");
            List<string> listed = new List<string>();
            checkedDevices = new List<string>();
            // Items keeps display order and CheckedItems is a subset in the same order; both are
            // compared as text.
            foreach (object item in list.Items)
            {
                listed.Add(item.ToString());
            }
            foreach (object item in list.CheckedItems)
            {
                checkedDevices.Add(item.ToString());
            }
            return listed;
        }

        /// <summary>
        /// Clicks Select and, once the file dialog is up, types the path into its file name box and
        /// clicks Open, as a user would.
        /// </summary>
        void ChooseFile(string path)
        {
            // A Windows Forms timer ticks on this thread, and the dialog opened by Select runs its
            // own message loop, so the ticks still fire while PerformClick is blocked.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += (sender, e) =>
            {
                Form dialog = null;
                // Finds the dialog among the open forms by its "Open" caption, skipping Form1
                // itself. Returning early just waits 200 ms for the next tick.
                foreach (Form open in Application.OpenForms)
                {
                    if (open != form && open.Text == "Open")
                    {
                        dialog = open;
                    }
                }
                if (dialog == null)
                {
                    return;
                }
                // Stopped before clicking, so no later tick finds the closing dialog and clicks
                // again.
                timer.Stop();
                Button openButton = null;
                foreach (Control control in dialog.Controls)
                {
                    ComboBox box = control as ComboBox;
                    // The editable DropDown combo box is taken as the file name box, and setting
                    // its Text types the path.
                    if (box != null && box.DropDownStyle == ComboBoxStyle.DropDown)
                    {
                        box.Text = path;
                    }
                    if (control is Button && control.Text == "Open")
                    {
                        openButton = (Button)control;
                    }
                }
                openButton.PerformClick();
            };
            timer.Start();
            Find<Button>("selectButton").PerformClick();
            // Reached only after the dialog closes and PerformClick returns, so the timer is freed
            // once its work is done.
            timer.Dispose();
        }

        /// <summary>
        /// Runs the form's events until the condition holds or the time runs out.
        /// </summary>
        static bool Pump(Func<bool> until, int milliseconds)
        {
            // The deadline is taken once, and each round sleeps 20 ms, so a 20000 ms wait is at
            // most about a thousand rounds.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checked again after the loop so the result reflects the last state even when time
            // ran out; Pump(() => false, n) simply lets events run for n ms.
            return until();
        }

        [Test]
        public void FirstStartShowsControlsAndWritesDefaults()
        {
            StartForm();

            Assert.AreEqual("Select", Find<Button>("selectButton").Text);
            Assert.AreEqual("Push", Find<Button>("pushButton").Text);
            Assert.AreEqual("Refresh", Find<Button>("buttonRefresh").Text);
            Assert.IsTrue(Find<CheckBox>("autoPushcheckBox").Checked);
            Assert.IsFalse(Find<Button>("pushButton").Enabled);
            Assert.AreEqual("c:", Find<Label>("fileNameDisplay").Text);
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;
            // Expects horizontal centring on the primary working area: with a 1920-wide area and a
            // 400-wide form, Left must be (1920 - 400) / 2 = 760.
            Assert.AreEqual((screen.Width - form.Width) / 2, form.Left);

            Assert.IsTrue(File.Exists(settingsFile));
            PushSettings.Settings saved = ReadSettings();
            Assert.AreEqual("c:", saved.apkPath);
            Assert.IsTrue(saved.autoPush);
            Assert.AreEqual("0,0", saved.windowPos);
            Assert.AreEqual(0, saved.deviceListSettings.Count);
        }

        [Test]
        public void ListsDevicesAtStartAndOnRefreshWithSavedChecks()
        {
            Directory.CreateDirectory(Path.Combine(devicesDir, "emulator-5554"));
            Directory.CreateDirectory(Path.Combine(devicesDir, "R58M40"));
            WriteSettings("c:", true, "emulator-5554");
            StartForm();

            List<string> checkedDevices;
            // Expected order is the ordinal sort adb devices prints. 'R' (0x52) sorts before 'e'
            // (0x65), so R58M40 precedes emulator-5554, and 0123ABCD later goes first because '0'
            // is lower still.
            CollectionAssert.AreEqual(new[] { "R58M40", "emulator-5554" }, ListedDevices(out checkedDevices));
            CollectionAssert.AreEqual(new[] { "emulator-5554" }, checkedDevices);
            // Waits up to 20 s for Select to become enabled before clicking Refresh.
            Assert.IsTrue(Pump(() => Find<Button>("selectButton").Enabled, 20000));

            Directory.CreateDirectory(Path.Combine(devicesDir, "0123ABCD"));
            Find<Button>("buttonRefresh").PerformClick();

            CollectionAssert.AreEqual(new[] { "0123ABCD", "R58M40", "emulator-5554" }, ListedDevices(out checkedDevices));
            // The new device appears unchecked, while the saved check on emulator-5554 survives
            // the refresh.
            CollectionAssert.AreEqual(new[] { "emulator-5554" }, checkedDevices);
        }

        [Test]
        public void WithoutAdbWarnsAndTurnsSelectAndPushOff()
        {
            string apk = MakeApk("app.apk");
            // The package folder holds only app.apk and no adb.exe.
            Environment.CurrentDirectory = Path.GetDirectoryName(apk);
            WriteSettings(apk, true);
            StartForm();

            // The status text uses a bare "\n" line break.
            Assert.AreEqual("WARNING please run AppPush\nfrom the adb folder", Status);
            Assert.IsFalse(Find<Button>("selectButton").Enabled);
            Assert.IsFalse(Find<Button>("pushButton").Enabled);
        }

        [Test]
        public void PushInstallsOnCheckedDevicesOnly()
        {
            foreach (string serial in new[] { "A1", "B2", "C3" })
            {
                Directory.CreateDirectory(Path.Combine(devicesDir, serial));
            }
            string apk = MakeApk("game.apk");
            // Auto push is off, so only the Push click installs, and A1 starts checked from
            // settings.
            WriteSettings(apk, false, "A1");
            StartForm();
            // Items are in ordinal order A1, B2, C3, so index 2 checks C3 and B2 stays unchecked.
            Find<CheckedListBox>("deviceList").SetItemChecked(2, true);

            Assert.IsTrue(Find<Button>("pushButton").Enabled);
            Find<Button>("pushButton").PerformClick();

            Assert.IsTrue(Pump(() => Find<ProgressBar>("progressBar1").Value == 100, 20000));
            StringAssert.EndsWith(" --> done", Status);
            Assert.IsTrue(Installed("A1", apk));
            Assert.IsTrue(Installed("C3", apk));
            Assert.IsFalse(Installed("B2", apk));
            // The two checked devices, A1 and C3, are what the form saved.
            Assert.AreEqual(2, ReadSettings().deviceListSettings.Count);

            // Each finished install is closed and dropped from the handler's list.
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            // Form1's private deviceHandler and ADB's private processList are read by reflection
            // because no control exposes them.
            object adb = typeof(Form1).GetField("deviceHandler", field).GetValue(form);
            System.Collections.IList running = (System.Collections.IList)typeof(ADB).GetField("processList", field).GetValue(adb);
            Assert.IsTrue(Pump(() => running.Count == 0, 5000));
        }

        [Test]
        public void SelectAcceptsAnApkAndRefusesOtherFiles()
        {
            string notes = MakeApk("notes.txt");
            string apk = MakeApk("app.apk");
            StartForm();

            ChooseFile(notes);
            Assert.AreEqual("Please select an apk file !", Status);
            Assert.IsFalse(Find<Button>("pushButton").Enabled);

            ChooseFile(apk);
            Assert.AreEqual("Apk path ok, monitoring!", Status);
            Assert.IsTrue(Find<Button>("pushButton").Enabled);
            Assert.AreEqual(apk, Find<Label>("fileNameDisplay").Text);
            Assert.AreEqual(apk, ReadSettings().apkPath);
        }

        [Test]
        public void NewApkPushesOnceOnlyWhileAutoPushIsChecked()
        {
            Directory.CreateDirectory(Path.Combine(devicesDir, "A1"));
            // Starts with first.apk and auto push on. ChooseFile then points the form at
            // second.apk, and both files sit in this test's package folder.
            WriteSettings(MakeApk("first.apk"), true, "A1");
            string apk = MakeApk("second.apk");
            StartForm();
            ChooseFile(apk);

            // Every push re-queries the devices and re-checks A1, raising ItemCheck once.
            int pushes = 0;
            Find<CheckedListBox>("deviceList").ItemCheck += (sender, e) => pushes++;

            // A new file in the watched folder stands for a fresh build, so second.apk must reach
            // A1 and the progress bar must reach 100.
            MakeApk("build1.apk");
            Assert.IsTrue(Pump(() => Installed("A1", apk) && Find<ProgressBar>("progressBar1").Value == 100, 20000));
            // Keeps running events for 1.5 s so any second push would raise the count.
            Pump(() => false, 1500);
            Assert.AreEqual(1, pushes);

            // Removing the installed copy lets Installed reveal any later push.
            File.Delete(Path.Combine(Path.Combine(devicesDir, "A1"), "second.apk"));
            Find<CheckBox>("autoPushcheckBox").Checked = false;
            MakeApk("build2.apk");
            Pump(() => false, 1500);
            Assert.AreEqual(1, pushes);
            Assert.IsFalse(Installed("A1", apk));
        }

        [Test]
        public void SettingsComeBackAtTheNextStart()
        {
            Directory.CreateDirectory(Path.Combine(devicesDir, "A1"));
            Directory.CreateDirectory(Path.Combine(devicesDir, "B2"));
            string apk = MakeApk("app.apk");
            StartForm();
            ChooseFile(apk);
            // Ordinal order is A1, B2, so index 1 checks B2.
            Find<CheckedListBox>("deviceList").SetItemChecked(1, true);
            Find<Button>("buttonRefresh").PerformClick();
            Find<CheckBox>("autoPushcheckBox").Checked = false;
            form.Location = new Point(40, 50);
            // Closing must save the apk path, checks, auto push and position for the next form to
            // restore.
            form.Close();

            StartForm();

            Assert.AreEqual(apk, Find<Label>("fileNameDisplay").Text);
            Assert.IsTrue(Find<Button>("pushButton").Enabled);
            Assert.IsFalse(Find<CheckBox>("autoPushcheckBox").Checked);
            List<string> checkedDevices;
            ListedDevices(out checkedDevices);
            CollectionAssert.AreEqual(new[] { "B2" }, checkedDevices);
            Assert.AreEqual(new Point(40, 50), form.Location);
        }

        [Test]
        public void MalformedSettingsFileStartsFromDefaults()
        {
            // Truncated XML that the serializer cannot read, so the form must fall back to
            // defaults and rewrite a file that ReadSettings can parse.
            File.WriteAllText(settingsFile, "<Settings><apkPath>broken");
            StartForm();

            Assert.AreEqual("c:", Find<Label>("fileNameDisplay").Text);
            Assert.IsTrue(Find<CheckBox>("autoPushcheckBox").Checked);
            Assert.AreEqual("c:", ReadSettings().apkPath);
        }
    }
}
