/*
 * Watches the folder of the chosen apk for newly created .apk files and, when auto push is on, has
 * the form push to the checked devices. Each StartWatch call points the one watcher at a new
 * folder. Any .apk created there triggers a push, not only the chosen file name.
 */
using System;
using System.IO;

namespace AppPush
{
    public class FileWatch
    {
        FileSystemWatcher myWatcher = new FileSystemWatcher();

        /// <summary>
        /// The handler is added once here, so choosing another package does not add a second push
        /// per new file.
        /// </summary>
        public FileWatch()
        {
            myWatcher.Created += new FileSystemEventHandler(OnCreated);
        }

        public void StartWatch(string path)
        {
            bool success = false;

            // Only an existing file is watched, so the settings default "c:" fails here with a
            // warning.
            if (File.Exists(path))
            {
                try
                {
                    // Keeps the trailing separator. Example: "C:\\a\\b.apk" gives "C:\\a\\" on Windows.
                    string fileDir = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar) + 1);

                    myWatcher.Path = fileDir;

                    myWatcher.Filter = "*.apk";
                    myWatcher.IncludeSubdirectories = false;
                    myWatcher.EnableRaisingEvents = true;

                    Form1.instance.Message("Monitoring !"); success = true;
                }
                catch (Exception)
                {
                    Form1.instance.Message("Monitoring path seems not valid");
                }
                
            }
            else
            {
                Form1.instance.Message("Warning: select a new apk file!");
            }

            // Select stays usable in both cases so that another file can be chosen; Push is turned
            // off only on failure.
            if (success)
            {
                Form1.instance.SelectButton(true);
            }
            else
            {
                Form1.instance.SelectButton(true);
                Form1.instance.PushButton(false);
            }
        }

        /// <summary>
        /// Runs on a watcher thread; PushNow moves the work onto the UI thread itself.
        /// </summary>
        private static void OnCreated(object source, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created && Form1.instance.mySettings.autoPush)
            {
                Form1.instance.PushNow();
            }
        }
    }
}
