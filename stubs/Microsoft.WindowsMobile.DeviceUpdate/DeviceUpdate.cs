// Stand-in for the phone vendor's device update API (Microsoft.WindowsMobile.DeviceUpdate), which
// cannot be had: not the vendor's code, only the members that WMDeviceService and Program call,
// working on phone folders (see ../PhoneFolder.cs). A full OS backup copies the phone's Content
// folder into a new restore point under LocalApplicationData\Microsoft\Windows Phone Update\<id>\
// RestorePoint with a Manifest.xml; a restore copies the newest restore point back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Stubs;

namespace Microsoft.WindowsMobile.DeviceUpdate
{
    /// <summary>
    /// The OS a phone runs: Compact is its everyday OS, SLDR the loader that backups run in.
    /// </summary>
    public enum OSType
    {
        Compact = 1,
        SLDR = 2,
        ColdBoot = 3
    }

    public enum UpdateType
    {
        FullOSBackup
    }

    public interface IErrorInfo
    {
        int Code { get; }
    }

    public interface IUpdateStep
    {
        string Name { get; }
        string Description { get; }
        int StepNumber { get; }
        int StepCount { get; }
        int Percentage { get; }
    }

    public interface IUpdateProgress
    {
        IUpdateStep CurrentStep { get; }
    }

    public interface IDeviceInfo
    {
        bool DeviceConnected { get; }
        string EndpointID { get; }
        bool IsAcquired { get; }
        string KITLName { get; }
        string Make { get; }
        string MobileOperator { get; }
        string Model { get; }
        string ModelId { get; }
        string Name { get; }
        OSType OS { get; }
        string OSVersion { get; }
        string PnPPath { get; }
        string UniqueIdentifier { get; }
    }

    public interface IDevice
    {
        IDeviceInfo DeviceInfo { get; }

        /// <summary>
        /// Returns null on success, else the error. The package paths and options are not read
        /// by this stand-in, which only makes full OS backups.
        /// </summary>
        IErrorInfo Update(string[] packagePaths, UpdateType updateType, Action<IUpdateProgress> progress, object options);

        IErrorInfo Restore(Action<IUpdateProgress> progress);

        void Reboot(OSType os);
    }

    public interface IDeviceManager
    {
        IDeviceInfo[] GetConnectedDeviceInfo();

        IDevice AcquireDevice(string uniqueIdentifier);

        void ReleaseDevice(IDevice device);
    }

    public sealed class DeviceManager : IDeviceManager
    {
        private static readonly DeviceManager _instance = new DeviceManager();
        private readonly HashSet<string> _acquired = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private DeviceManager()
        {
        }

        public static IDeviceManager Instance
        {
            get { return _instance; }
        }

        public IDeviceInfo[] GetConnectedDeviceInfo()
        {
            return PhoneFolder.GetAll().Select(p => (IDeviceInfo)new Device(this, p)).ToArray();
        }

        public IDevice AcquireDevice(string uniqueIdentifier)
        {
            PhoneFolder phone = PhoneFolder.Find(uniqueIdentifier);
            if (phone == null)
            {
                throw new ArgumentException(string.Format("No connected device has the id \"{0}\".", uniqueIdentifier), "uniqueIdentifier");
            }
            lock (_acquired)
            {
                _acquired.Add(phone["UniqueIdentifier"]);
            }
            return new Device(this, phone);
        }

        public void ReleaseDevice(IDevice device)
        {
            lock (_acquired)
            {
                _acquired.Remove(device.DeviceInfo.UniqueIdentifier);
            }
        }

        internal bool IsAcquired(string uniqueIdentifier)
        {
            lock (_acquired)
            {
                return _acquired.Contains(uniqueIdentifier);
            }
        }
    }

    internal sealed class ErrorInfo : IErrorInfo
    {
        public const int NotFound = unchecked((int)0x80070002);
        public const int Failed = unchecked((int)0x80004005);

        public ErrorInfo(int code)
        {
            Code = code;
        }

        public int Code { get; private set; }
    }

    internal sealed class UpdateStep : IUpdateStep, IUpdateProgress
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int StepNumber { get; set; }
        public int StepCount { get; set; }
        public int Percentage { get; set; }

        public IUpdateStep CurrentStep
        {
            get { return this; }
        }
    }

    internal sealed class Device : IDevice, IDeviceInfo
    {
        private const int StepCount = 3;
        private readonly DeviceManager _manager;
        private readonly PhoneFolder _phone;

        public Device(DeviceManager manager, PhoneFolder phone)
        {
            _manager = manager;
            _phone = phone;
        }

        #region IDeviceInfo Members
        public bool DeviceConnected { get { return _phone.Exists; } }
        public string EndpointID { get { return _phone["EndpointID"]; } }
        public bool IsAcquired { get { return _manager.IsAcquired(UniqueIdentifier); } }
        public string KITLName { get { return _phone["KITLName"]; } }
        public string Make { get { return _phone["Make"]; } }
        public string MobileOperator { get { return _phone["MobileOperator"]; } }
        public string Model { get { return _phone["Model"]; } }
        public string ModelId { get { return _phone["ModelId"]; } }
        public string Name { get { return _phone["Name"]; } }
        public string OSVersion { get { return _phone["OSVersion"]; } }
        public string PnPPath { get { return _phone["PnPPath"]; } }
        public string UniqueIdentifier { get { return _phone["UniqueIdentifier"]; } }

        public OSType OS
        {
            get
            {
                string os = _phone["OS"];
                return string.IsNullOrEmpty(os) ? OSType.Compact : (OSType)Enum.Parse(typeof(OSType), os, true);
            }
        }
        #endregion

        #region IDevice Members
        public IDeviceInfo DeviceInfo
        {
            get { return this; }
        }

        public void Reboot(OSType os)
        {
            // This stub restarts nothing: it only writes the requested OS name into Phone.xml,
            // which the OS property parses back, whereas rebooting a real phone restarts it into
            // that OS.
            _phone["OS"] = os.ToString();
        }

        public IErrorInfo Update(string[] packagePaths, UpdateType updateType, Action<IUpdateProgress> progress, object options)
        {
            if (!IsAcquired)
            {
                return new ErrorInfo(ErrorInfo.Failed);
            }
            Report(progress, 1, "Rebooting", "Restarting the phone into its update OS.", 0);
            Reboot(OSType.SLDR);
            string restorePoint = Path.Combine(RestorePointRoot, Guid.NewGuid().ToString("N"));
            Copy(_phone.ContentDir, Path.Combine(restorePoint, "Content"), progress, 2, "Backing up", "Copying the phone's files.");
            Report(progress, 3, "Saving", "Writing the restore point manifest.", 0);
            var settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(Path.Combine(restorePoint, "Manifest.xml"), settings))
            {
                writer.WriteStartElement("Manifest");
                writer.WriteStartElement("Properties");
                writer.WriteElementString("OSVersion", OSVersion);
                writer.WriteElementString("DeviceID", UniqueIdentifier);
                writer.WriteElementString("CreationDate", DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            Report(progress, 3, "Saving", "Writing the restore point manifest.", 100);
            return null;
        }

        /// <summary>
        /// Puts the content of the newest restore point (by creation time) back on the phone.
        /// </summary>
        public IErrorInfo Restore(Action<IUpdateProgress> progress)
        {
            if (!IsAcquired)
            {
                return new ErrorInfo(ErrorInfo.Failed);
            }
            string restorePoint = Directory.Exists(RestorePointRoot)
                ? Directory.GetDirectories(RestorePointRoot).Where(d => File.Exists(Path.Combine(d, "Manifest.xml")))
                    .OrderByDescending(Directory.GetCreationTime).FirstOrDefault()
                : null;
            if (restorePoint == null)
            {
                return new ErrorInfo(ErrorInfo.NotFound);
            }
            Report(progress, 1, "Rebooting", "Restarting the phone into its update OS.", 0);
            Reboot(OSType.SLDR);
            Report(progress, 2, "Clearing", "Removing the phone's files.", 0);
            if (Directory.Exists(_phone.ContentDir))
            {
                Directory.Delete(_phone.ContentDir, true);
            }
            Copy(Path.Combine(restorePoint, "Content"), _phone.ContentDir, progress, 3, "Restoring", "Copying the restore point's files.");
            return null;
        }
        #endregion

        private string RestorePointRoot
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Microsoft", "Windows Phone Update", UniqueIdentifier, "RestorePoint");
            }
        }

        private static void Report(Action<IUpdateProgress> progress, int stepNumber, string name, string description, int percentage)
        {
            if (progress != null)
            {
                progress(new UpdateStep { Name = name, Description = description, StepNumber = stepNumber, StepCount = StepCount, Percentage = percentage });
            }
        }

        /// <summary>
        /// Copies a folder tree file by file, reporting the share of files copied.
        /// </summary>
        private static void Copy(string source, string target, Action<IUpdateProgress> progress, int stepNumber, string name, string description)
        {
            Directory.CreateDirectory(target);
            Report(progress, stepNumber, name, description, 0);
            if (!Directory.Exists(source))
            {
                return;
            }
            foreach (string dir in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(target, dir.Substring(source.Length + 1)));
            }
            string[] files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                File.Copy(files[i], Path.Combine(target, files[i].Substring(source.Length + 1)), true);
                Report(progress, stepNumber, name, description, (i + 1) * 100 / files.Length);
            }
        }
    }
}
