/*
 * Calls WMDeviceService in process against a PhoneFolders tree. Restoring a backup whose manifest
 * names another phone must be refused without touching or holding the target phone. Backup details
 * must be read even from a manifest written on one line.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.WindowsMobile.DeviceUpdate;
using XapDeploymentTool.WMDeviceUtility;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class WMDeviceServiceTests
    {
        /// <summary>
        /// Writes b.zip under root with a single entry, point/Manifest.xml, that holds the given
        /// manifest text.
        /// </summary>
        private static string MakeBackup(string root, string manifest)
        {
            string backup = Path.Combine(root, "b.zip");
            using (ZipFile zip = ZipFile.Create(backup))
            {
                zip.BeginUpdate();
                zip.Add(new StringDataSource(manifest), "point/Manifest.xml");
                zip.CommitUpdate();
            }
            return backup;
        }

        [Fact]
        public void RestoringAnotherPhonesBackupReturnsInvalidData()
        {
            using (var phones = new PhoneFolders())
            {
                string backup = MakeBackup(phones.Root, "<Manifest>\n<Properties>\n<OSVersion>7.10</OSVersion>\n<DeviceID>" +
                    PhoneFolders.PhoneB + "</DeviceID>\n</Properties>\n</Manifest>");
                // The service runs in this process, so the devices folder is set on the process
                // environment and not on a child as PhoneFolders.Run does.
                Environment.SetEnvironmentVariable("PHONE_DEVICES_DIR", phones.Devices);

                // The error is returned, not thrown; the backup's DeviceID is PhoneB while the
                // target is PhoneA.
                Exception result = WMDeviceService.FullOSRestore(PhoneFolders.PhoneA, backup, null);

                Assert.IsType<InvalidDataException>(result);
                Assert.Equal("Phone A", File.ReadAllText(Path.Combine(phones.Content("A"), "Documents", "note.txt")));
                // The phone must be released again after the refused restore.
                Assert.False(DeviceManager.Instance.GetConnectedDeviceInfo().Single(d => d.UniqueIdentifier == PhoneFolders.PhoneA).IsAcquired);
            }
        }

        [Fact]
        public void BackupInfoIsReadFromAManifestWithoutSpacesBetweenElements()
        {
            using (var phones = new PhoneFolders())
            {
                string backup = MakeBackup(phones.Root, "<Manifest><Properties><OSVersion>7.10</OSVersion><DeviceID>" +
                    PhoneFolders.PhoneA + "</DeviceID><CreationDate>2012-05-01</CreationDate></Properties></Manifest>");

                WMDeviceService.FullBackupInfo info = WMDeviceService.GetZippedBackupInfo(backup);

                Assert.Equal("7.10", info.OSVersion);
                Assert.Equal(PhoneFolders.PhoneA, info.DeviceID);
                Assert.Equal("2012-05-01", info.CreationDateTime);
            }
        }

        /// <summary>
        /// Gives SharpZipLib a new MemoryStream over the UTF-8 bytes of the text on each GetSource
        /// call.
        /// </summary>
        private sealed class StringDataSource : IStaticDataSource
        {
            private readonly string _text;

            public StringDataSource(string text)
            {
                _text = text;
            }

            public Stream GetSource()
            {
                return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(_text));
            }
        }
    }
}
