/*
 * Runs WMDeviceUtility as a separate process through PhoneFolders and judges each command by its
 * exit code, its printed output or the files it leaves. The commands are listing phones, saving
 * one phone's details, a backup followed by a restore, and a backup to a bare file name. The last
 * test checks the codes for bad arguments.
 */
using System.IO;
using XapDeploymentTool.WindowsPhoneUtilities;
using Zallano.Foundations.Common.Objects;
using Xunit;

namespace XapDeploymentTool.Tests
{
    /// <summary>
    /// Each command of WMDeviceUtility, run as a user runs it, and its exit codes.
    /// </summary>
    public class WMDeviceUtilityCommandTests
    {
        [Fact]
        public void ListDevicesPrintsEveryConnectedPhone()
        {
            using (var phones = new PhoneFolders())
            {
                string output;
                Assert.Equal(0, phones.Run("/listdevices", out output));
                Assert.Contains("Device Name: Phone A", output);
                Assert.Contains("UniqueIdentifier: " + PhoneFolders.PhoneB, output);
                Assert.Contains("OS Type: MAINOS", output);
            }
        }

        [Fact]
        public void InfoQuerySavesTheChosenPhonesDetails()
        {
            using (var phones = new PhoneFolders())
            {
                string file = Path.Combine(phones.Root, "info.xml");
                string output;
                // The path is quoted because the temp folder may contain spaces; the details
                // written must be PhoneB's, not those of the first phone.
                Assert.Equal(0, phones.Run("/InfoQuery /FilePath \"" + file + "\" /DeviceID " + PhoneFolders.PhoneB, out output));
                var details = XmlSerializableObject.LoadFromFile<DeviceInfoDetails>(file);
                Assert.Equal("Phone B", details.Name);
                Assert.Equal(PhoneFolders.PhoneB, details.UniqueIdentifier);
                Assert.Equal(OSType.MAINOS, details.OS);
            }
        }

        [Fact]
        public void BackupThenRestoreBringsThePhoneContentBack()
        {
            using (var phones = new PhoneFolders())
            {
                string backup = Path.Combine(phones.Root, "backups", "a.zip");
                string note = Path.Combine(phones.Content("A"), "Documents", "note.txt");
                string output;
                // The backups folder does not exist yet, so the backup must create it.
                Assert.Equal(0, phones.Run("/backup /filepath \"" + backup + "\" /deviceid " + PhoneFolders.PhoneA, out output));
                Assert.True(File.Exists(backup));

                // Changing the note and adding new.txt lets the restore show both that files are
                // put back and that files made after the backup are removed.
                File.WriteAllText(note, "changed");
                File.WriteAllText(Path.Combine(phones.Content("A"), "Documents", "new.txt"), "new");
                Assert.Equal(0, phones.Run("/restore /filepath \"" + backup + "\" /deviceid " + PhoneFolders.PhoneA, out output));

                Assert.Equal("Phone A", File.ReadAllText(note));
                Assert.False(File.Exists(Path.Combine(phones.Content("A"), "Documents", "new.txt")));
                // Phone B's note is checked to show that the restore touched only the chosen
                // phone.
                Assert.Equal("Phone B", File.ReadAllText(Path.Combine(phones.Content("B"), "Documents", "note.txt")));
            }
        }

        [Fact]
        public void BackupToABareFileNameWritesIntoTheWorkingFolder()
        {
            using (var phones = new PhoneFolders())
            {
                string name = "backup-" + System.Guid.NewGuid().ToString("N") + ".zip";
                string output;
                Assert.Equal(0, phones.Run("/backup /filepath " + name + " /deviceid " + PhoneFolders.PhoneA, out output));
                // PhoneFolders.Run starts the program in the test output folder, so a bare name
                // must land there; the file is deleted because it lies outside the phone tree.
                string backup = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, name);
                Assert.True(File.Exists(backup));
                File.Delete(backup);
            }
        }

        /// <summary>
        /// Run turns exit codes into signed bytes, so these are the codes as set: -1 with no
        /// arguments, -2 when /filepath has no value, and -3 when the restore file is missing.
        /// </summary>
        [Theory]
        [InlineData("", -1)]
        [InlineData("/backup /filepath", -2)]
        [InlineData("/restore /filepath missing.zip", -3)]
        public void ArgumentErrorsEndWithTheirExitCodes(string arguments, int exitCode)
        {
            using (var phones = new PhoneFolders())
            {
                string output;
                Assert.Equal(exitCode, phones.Run(arguments, out output));
            }
        }
    }
}
