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
    }
}
