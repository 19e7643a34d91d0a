/*
 * Checks WindowsPhoneUtility against simulated phones kept in temporary folders. The folders are
 * found through PHONE_DEVICES_DIR. Tests that install the app open a connection in InstallApp and
 * always disconnect in a finally block. The connection count is shared by every caller, so a
 * connection left open would change what the next test sees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SmartDevice.Connectivity;
using XapDeploymentTool.WindowsPhoneUtilities;
using Xunit;

namespace XapDeploymentTool.Tests
{
    /// <summary>
    /// The phone file and app jobs of WindowsPhoneUtility on phones made in a temporary folder.
    /// One class, since the connection count is shared by every caller.
    /// </summary>
    public class WindowsPhoneUtilityTests : IDisposable
    {
        /// <summary>
        /// The same GUID serves as both ids that InstallApp passes to InstallApplication.
        /// </summary>
        private static readonly Guid AppId = new Guid("6f1e8c2a-3b4d-4e5f-8a9b-0c1d2e3f4a5b");
        private readonly PhoneFolders _phones = new PhoneFolders();
        /// <summary>
        /// This is the app's isolated-store root as the phone names it. It ends in a backslash, so
        /// relative names are simply appended.
        /// </summary>
        private readonly string _storePath = string.Format("\\Applications\\Data\\{0}\\Data\\IsolatedStore\\", AppId);

        public WindowsPhoneUtilityTests()
        {
            // xUnit builds a new instance for each test and disposes it afterwards, so each test
            // gets fresh phone folders.
            Environment.SetEnvironmentVariable("PHONE_DEVICES_DIR", _phones.Devices);
        }

        public void Dispose()
        {
            _phones.Dispose();
        }

        private Device GetPhone(string id)
        {
            // The first platform is taken; ListsThePlatformAndItsPhones shows there is just one.
            return WindowsPhoneUtility.GetDevice(WindowsPhoneUtility.GetAllPlatforms()[0], id);
        }

        private RemoteApplication InstallApp(Device device)
        {
            string xap = Path.Combine(_phones.Root, "app.xap");
            File.WriteAllText(xap, "package");
            // ConnectToDevice returns null on success and returns the error rather than throwing
            // it. The connection stays open for the caller to close.
            Assert.Null(WindowsPhoneUtility.ConnectToDevice(device));
            return device.InstallApplication(AppId, AppId, "apps.normal", null, xap);
        }

        [Fact]
        public void ListsThePlatformAndItsPhones()
        {
            Platform[] platforms = WindowsPhoneUtility.GetAllPlatforms();
            Assert.Single(platforms);

            Device[] devices = WindowsPhoneUtility.GetAllDevices(platforms[0].Id.ToString());
            // The phones are listed as Phone A, then Phone B.
            Assert.Equal(new[] { "Phone A", "Phone B" }, devices.Select(d => d.Name));
            Assert.Equal("Phone B", GetPhone(PhoneFolders.PhoneB).Name);
        }

        [Fact]
        public void ConnectionsAreCountedAcrossCallers()
        {
            Device device = GetPhone(PhoneFolders.PhoneA);
            Assert.Null(WindowsPhoneUtility.ConnectToDevice(device));
            Assert.Null(WindowsPhoneUtility.ConnectToDevice(device));
            // Two connects raise the count to 2, so the first disconnect only drops it to 1 and
            // the phone stays connected.
            WindowsPhoneUtility.DisconnectDevice(device);
            Assert.True(device.IsConnected());
            WindowsPhoneUtility.DisconnectDevice(device);
            Assert.False(device.IsConnected());

            Directory.Delete(Path.Combine(_phones.Devices, "B"), true);
            // With folder B gone, only phone A is left; deleting A afterwards makes this device
            // object point to a phone that no longer exists.
            Device unplugged = WindowsPhoneUtility.GetAllDevices(WindowsPhoneUtility.GetAllPlatforms()[0]).Single();
            Directory.Delete(Path.Combine(_phones.Devices, "A"), true);
            var error = Assert.IsType<SmartDeviceException>(WindowsPhoneUtility.ConnectToDevice(unplugged));
            // The code is written as a uint literal above int.MaxValue, so it needs an unchecked
            // cast to compare with the int ErrorCode.
            Assert.Equal(unchecked((int)0x89731812), error.ErrorCode);
        }

        [Fact]
        public void FoldersAndFilesGoToAndComeBackFromTheAppStore()
        {
            Device device = GetPhone(PhoneFolders.PhoneA);
            RemoteApplication app = InstallApp(device);
            try
            {
                string local = Path.Combine(_phones.Root, "local.txt");
                File.WriteAllText(local, "data");

                WindowsPhoneUtility.CreateDeviceDirectory(app, _storePath + "docs");
                // Passing true makes creating a folder that already exists throw IOException.
                Assert.Throws<IOException>(() => WindowsPhoneUtility.CreateDeviceDirectory(app, _storePath + "docs", true));
                // The folder docs\sub does not exist yet; the listing below shows that sending the
                // file creates it.
                WindowsPhoneUtility.SendDeviceFile(app, _storePath + "docs\\sub\\a.txt", local);
                Assert.True(WindowsPhoneUtility.DeviceFileExists(app, _storePath + "docs\\sub\\a.txt"));

                List<RemoteFileInfo> all = WindowsPhoneUtility.GetAllDeviceFilesAndFolders(app);
                // The listing returns names with the full store prefix and includes intermediate
                // folders. Sorting keeps the check independent of listing order.
                Assert.Equal(new[] { _storePath + "docs", _storePath + "docs\\sub", _storePath + "docs\\sub\\a.txt" },
                    all.Select(f => f.Name).OrderBy(n => n));
                // "data" is written as four bytes, so the single file has length 4.
                Assert.Equal(4, all.Single(f => !f.IsDirectory()).Length);

                string received = Path.Combine(_phones.Root, "out", "a.txt");
                WindowsPhoneUtility.ReceiveDeviceFile(app, _storePath + "docs\\sub\\a.txt", received);
                Assert.Equal("data", File.ReadAllText(received));
                // With true, the device path is taken as relative to the app's store.
                WindowsPhoneUtility.ReceiveDeviceFile(app, "docs\\sub\\a.txt", received, true);
                Assert.Throws<FileNotFoundException>(() => WindowsPhoneUtility.ReceiveDeviceFile(app, _storePath + "none.txt", received));

                WindowsPhoneUtility.DeleteDeviceFile(app, _storePath + "docs\\sub\\a.txt");
                Assert.False(WindowsPhoneUtility.DeviceFileExists(app, _storePath + "docs\\sub\\a.txt"));
                // This removes docs even though docs\sub is still inside it, leaving the store
                // empty.
                WindowsPhoneUtility.RemoveDeviceDirectory(app, _storePath + "docs");
                Assert.Empty(WindowsPhoneUtility.GetAllDeviceFilesAndFolders(app));
            }
            finally
            {
                // Disconnecting in finally returns the shared count to zero even when an assertion
                // fails.
                WindowsPhoneUtility.DisconnectDevice(device);
            }
            // Once disconnected, file operations on the app throw SmartDeviceException.
            Assert.Throws<SmartDeviceException>(() => WindowsPhoneUtility.GetAllDeviceFilesAndFolders(app));
        }

        [Fact]
        public void PathHelpersKeepToTheAppsStore()
        {
            Device device = GetPhone(PhoneFolders.PhoneA);
            RemoteApplication app = InstallApp(device);
            try
            {
                Assert.Equal(_storePath + "a\\b.txt", WindowsPhoneUtility.GetDeviceAbsolutePath(app, "a\\b.txt"));
                // The store prefix is matched regardless of case, and the relative part comes back
                // as a\b.txt even though the input was upper case.
                Assert.Equal("a\\b.txt", WindowsPhoneUtility.GetDeviceRelativePath(app, (_storePath + "A\\B.txt").ToUpperInvariant()));
                // A path outside this app's store is rejected.
                Assert.Throws<ArgumentException>(() => WindowsPhoneUtility.GetDeviceRelativePath(app, "\\Applications\\Data\\other\\a.txt"));
                // This overload takes the store and an id string; the text "not a guid" is
                // rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => WindowsPhoneUtility.CreateDeviceDirectory(app.GetIsolatedStore(), "not a guid", _storePath + "x"));
                // A device path of only whitespace throws ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => WindowsPhoneUtility.SendDeviceFile(app, " ", "local.txt"));
                // A missing local file is reported before anything is sent.
                Assert.Throws<FileNotFoundException>(() => WindowsPhoneUtility.SendDeviceFile(app, _storePath + "x.txt", Path.Combine(_phones.Root, "none.txt")));
            }
            finally
            {
                WindowsPhoneUtility.DisconnectDevice(device);
            }
        }

        [Fact]
        public void PhoneDetailsComeFromThePhoneAndFromWMDeviceUtility()
        {
            // XDG_CONFIG_HOME names the per-user configuration folder; pointing it under the
            // temporary root keeps this test's configuration lookups inside the test folders.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_phones.Root, "home"));
            Device device = GetPhone(PhoneFolders.PhoneB);

            PhoneDetails details = WindowsPhoneUtility.QueryPhoneDetails(device, PhoneFolders.PhoneB);

            Assert.Equal(7, details.SystemInfo.OSMajor);
            Assert.Equal("Phone B", details.DeviceInfo.Name);
            Assert.Equal(OSType.MAINOS, details.DeviceInfo.OS);
            Assert.Equal("7.10.8107.79", details.OSVersion);
            // The query leaves the phone disconnected when it is done.
            Assert.False(device.IsConnected());
        }
    }
}
