// Stand-in for adb.exe and the Android devices it reaches, for machines that have neither.
// Each device is a folder named by its serial under the "devices" folder beside this program;
// installing a package copies it into that folder.
using System;
using System.IO;

namespace AdbStandIn
{
    static class Program
    {
        /// <summary>
        /// Answers "devices" and "-s SERIAL install PATH", the two commands AppPush runs.
        /// </summary>
        static int Main(string[] args)
        {
            string devicesDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "devices");

            // adb on Windows ends every line in CR LF, which ADB.BuildList relies on.
            Console.Out.NewLine = "\r\n";

            if (args.Length == 1 && args[0] == "devices")
            {
                Console.WriteLine("List of devices attached");

                if (Directory.Exists(devicesDir))
                {
                    string[] serials = Directory.GetDirectories(devicesDir);
                    Array.Sort(serials, StringComparer.Ordinal);

                    foreach (string serial in serials)
                    {
                        Console.WriteLine(Path.GetFileName(serial) + "\tdevice");
                    }
                }

                Console.WriteLine();
                return 0;
            }

            if (args.Length == 4 && args[0] == "-s" && args[2] == "install")
            {
                string deviceDir = Path.Combine(devicesDir, args[1]);

                if (!Directory.Exists(deviceDir))
                {
                    Console.WriteLine("error: device '" + args[1] + "' not found");
                    return 1;
                }

                if (!File.Exists(args[3]))
                {
                    Console.WriteLine("adb: failed to stat " + args[3] + ": No such file or directory");
                    return 1;
                }

                File.Copy(args[3], Path.Combine(deviceDir, Path.GetFileName(args[3])), true);
                Console.WriteLine("Success");
                return 0;
            }

            Console.WriteLine("usage: adb devices | adb -s SERIAL install PATH");
            return 1;
        }
    }
}
