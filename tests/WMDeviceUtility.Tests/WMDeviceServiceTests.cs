using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using XapDeploymentTool.WMDeviceUtility;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class WMDeviceServiceTests
    {
        [Fact]
        public void RestoringAnotherPhonesBackupReturnsInvalidData()
        {
            using (var phones = new PhoneFolders())
            {
                string backup = Path.Combine(phones.Root, "b.zip");
                using (ZipFile zip = ZipFile.Create(backup))
                {
                    zip.BeginUpdate();
                    zip.Add(new StringDataSource("<Manifest>\n<Properties>\n<OSVersion>7.10</OSVersion>\n<DeviceID>" +
                        PhoneFolders.PhoneB + "</DeviceID>\n</Properties>\n</Manifest>"), "point/Manifest.xml");
                    zip.CommitUpdate();
                }
                Environment.SetEnvironmentVariable("PHONE_DEVICES_DIR", phones.Devices);

                Exception result = WMDeviceService.FullOSRestore(PhoneFolders.PhoneA, backup, null);

                Assert.IsType<InvalidDataException>(result);
                Assert.Equal("Phone A", File.ReadAllText(Path.Combine(phones.Content("A"), "Documents", "note.txt")));
            }
        }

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
