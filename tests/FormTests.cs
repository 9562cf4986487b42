using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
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
        static readonly string testDir = Path.GetDirectoryName(typeof(FormTests).Assembly.Location);

        static readonly string devicesDir = Path.Combine(testDir, "devices");

        // Form1 keeps its settings beside Application.ExecutablePath, which here is the runner's.
        static readonly string settingsFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "PushAppSettings.xml");

        Form1 form;

        [SetUp]
        public void SetUp()
        {
            Environment.CurrentDirectory = testDir;
            File.Delete(settingsFile);

            if (Directory.Exists(devicesDir))
            {
                Directory.Delete(devicesDir, true);
            }
            Directory.CreateDirectory(devicesDir);

            if (Directory.Exists(Path.Combine(testDir, "packages")))
            {
                Directory.Delete(Path.Combine(testDir, "packages"), true);
            }
        }

        [TearDown]
        public void TearDown()
        {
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
            Application.DoEvents();
            return form;
        }

        T Find<T>(string name) where T : Control
        {
            return (T)form.Controls[name];
        }

        string Status
        {
            get { return Find<Label>("statusText").Text; }
        }

        static PushSettings.Settings ReadSettings()
        {
            PushSettings settings = new PushSettings();
            settings.SaveDirectory(settingsFile);
            settings.Load();
            return settings.savedSettings;
        }

        static void WriteSettings(string apkPath, bool autoPush, params string[] checkedSerials)
        {
            PushSettings settings = new PushSettings();
            settings.SaveDirectory(settingsFile);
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

        static string MakeApk(string name)
        {
            string folder = Path.Combine(testDir, "packages");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        static bool Installed(string serial, string apkPath)
        {
            return File.Exists(Path.Combine(Path.Combine(devicesDir, serial), Path.GetFileName(apkPath)));
        }

        List<string> ListedDevices(out List<string> checkedDevices)
        {
            CheckedListBox list = Find<CheckedListBox>("deviceList");
            List<string> listed = new List<string>();
            checkedDevices = new List<string>();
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

        static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.IsTrue(condition());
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
            CollectionAssert.AreEqual(new[] { "R58M40", "emulator-5554" }, ListedDevices(out checkedDevices));
            CollectionAssert.AreEqual(new[] { "emulator-5554" }, checkedDevices);
            WaitFor(() => Find<Button>("selectButton").Enabled);

            Directory.CreateDirectory(Path.Combine(devicesDir, "0123ABCD"));
            Find<Button>("buttonRefresh").PerformClick();

            CollectionAssert.AreEqual(new[] { "0123ABCD", "R58M40", "emulator-5554" }, ListedDevices(out checkedDevices));
            CollectionAssert.AreEqual(new[] { "emulator-5554" }, checkedDevices);
        }

        [Test]
        public void WithoutAdbWarnsAndTurnsSelectAndPushOff()
        {
            string emptyDir = Path.Combine(testDir, "packages");
            Directory.CreateDirectory(emptyDir);
            Environment.CurrentDirectory = emptyDir;
            WriteSettings(MakeApk("app.apk"), true);
            StartForm();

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
            WriteSettings(apk, false, "A1");
            StartForm();
            Find<CheckedListBox>("deviceList").SetItemChecked(2, true);

            Find<Button>("pushButton").PerformClick();

            WaitFor(() => Find<ProgressBar>("progressBar1").Value == 100);
            StringAssert.EndsWith(" --> done", Status);
            Assert.IsTrue(Installed("A1", apk));
            Assert.IsTrue(Installed("C3", apk));
            Assert.IsFalse(Installed("B2", apk));
            Assert.AreEqual(2, ReadSettings().deviceListSettings.Count);
        }
    }
}
