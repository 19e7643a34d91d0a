/*
 * Builds a throwaway tree of two phones under the temp folder, each with a Phone.xml description
 * and a Documents note holding the phone's name. It starts WMDeviceUtility as a child process and
 * points it at that tree through environment variables. Tests wrap it in using, so Dispose removes
 * the whole tree.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace XapDeploymentTool.Tests
{
    /// <summary>
    /// Phones made in a temporary folder for the phone API stand-ins, and WMDeviceUtility run on
    /// them as a user runs it.
    /// </summary>
    public sealed class PhoneFolders : IDisposable
    {
        public const string PhoneA = "11111111-aaaa-4aaa-8aaa-111111111111";
        public const string PhoneB = "22222222-bbbb-4bbb-8bbb-222222222222";

        public PhoneFolders()
        {
            // A fresh GUID in the folder name keeps repeated or parallel runs apart.
            Root = Path.Combine(Path.GetTempPath(), "phones-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Root, "home"));
            AddPhone("A", PhoneA, "Phone A");
            AddPhone("B", PhoneB, "Phone B");
        }

        public string Root { get; private set; }

        public string Devices
        {
            get { return Path.Combine(Root, "devices"); }
        }

        public string Content(string phone)
        {
            return Path.Combine(Devices, phone, "Content");
        }

        private void AddPhone(string folder, string id, string name)
        {
            Directory.CreateDirectory(Path.Combine(Content(folder), "Documents"));
            File.WriteAllText(Path.Combine(Devices, folder, "Phone.xml"),
                "<Phone><UniqueIdentifier>" + id + "</UniqueIdentifier><Name>" + name +
                "</Name><Make>Maker</Make><Model>M1</Model><OSVersion>7.10.8107.79</OSVersion>" +
                "<IsEmulator>false</IsEmulator><OSMajor>7</OSMajor><OSMinor>10</OSMinor><OSBuildNo>8107</OSBuildNo></Phone>");
            // The note text equals the phone name, so a restore test can tell from the content
            // whether a phone's files came back or were swapped with another phone's.
            File.WriteAllText(Path.Combine(Content(folder), "Documents", "note.txt"), name);
        }

        /// <summary>
        /// Runs WMDeviceUtility from the test's output folder with these phones and a home of its
        /// own; returns the exit code as the program set it (-1 for 255).
        /// </summary>
        public int Run(string arguments, out string output)
        {
            var psi = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WMDeviceUtility.x64.exe"), arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            // PHONE_DEVICES_DIR sends the child to this tree's devices folder, and the XDG
            // variables keep its per-user data and config under Root/home instead of the real
            // home.
            psi.EnvironmentVariables["PHONE_DEVICES_DIR"] = Devices;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Root, "home", "data");
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "home", "config");
            using (Process process = Process.Start(psi))
            {
                // Standard output is read asynchronously before the wait starts, so a child that
                // fills the pipe cannot block while the parent waits for it to exit.
                var reading = process.StandardOutput.ReadToEndAsync();
                // 120000 ms is two minutes; on timeout the child is killed and the run fails.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("WMDeviceUtility " + arguments);
                }
                output = reading.Result;
                // Casting to sbyte maps 255 to -1, 254 to -2 and 253 to -3, so a code the program
                // set as -2 and the OS reports as 254 reads -2 again.
                return unchecked((sbyte)process.ExitCode);
            }
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
