// Stand-in for the phone vendor's connectivity API (Microsoft.SmartDevice.Connectivity), which
// cannot be had: not the vendor's code, only the members the project calls, working on phone
// folders (see ../PhoneFolder.cs). The datastore has one Windows Phone platform whose devices are
// the phone folders. On a phone, Content\Applications\Install\{product id} holds an installed
// package and Content\Applications\Data\{product id}\Data\IsolatedStore its isolated store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;

namespace Microsoft.SmartDevice.Connectivity
{
    public sealed class ObjectId
    {
        private readonly string _id;

        public ObjectId(string id)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            _id = id;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ObjectId;
            return other != null && string.Equals(_id, other._id, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return _id.ToUpperInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return _id;
        }
    }

    public class DatastoreManager
    {
        private readonly Platform _platform = new Platform();

        /// <summary>
        /// The locale only chooses the language of names in the vendor's datastore; the stand-in
        /// has one set of names.
        /// </summary>
        public DatastoreManager(int localeId)
        {
        }

        public List<Platform> GetPlatforms()
        {
            return new List<Platform> { _platform };
        }

        /// <summary>
        /// Null when no platform has the id.
        /// </summary>
        public Platform GetPlatform(ObjectId id)
        {
            return GetPlatforms().FirstOrDefault(p => p.Id.Equals(id));
        }
    }

    public class Platform
    {
        internal Platform()
        {
        }

        public ObjectId Id
        {
            get { return new ObjectId("{3A6C7E1B-8F40-4C53-9E0D-6B2F1A7C5D90}"); }
        }

        public string Name
        {
            get { return "Windows Phone 7"; }
        }

        public List<Device> GetDevices()
        {
            return PhoneFolder.GetAll().Select(p => new Device(p)).ToList();
        }

        /// <summary>
        /// Null when no phone has the id.
        /// </summary>
        public Device GetDevice(ObjectId id)
        {
            return GetDevices().FirstOrDefault(d => d.Id.Equals(id));
        }
    }

    public class Device
    {
        internal const int NotConnectedCode = unchecked((int)0x89731812);
        internal const int FailedCode = unchecked((int)0x80004005);
        private readonly PhoneFolder _phone;
        private bool _connected;

        internal Device(PhoneFolder phone)
        {
            _phone = phone;
        }

        public ObjectId Id
        {
            get { return new ObjectId(_phone["UniqueIdentifier"]); }
        }

        public string Name
        {
            get { return _phone["Name"]; }
        }

        internal string Folder
        {
            get { return _phone.Folder; }
        }

        /// <summary>
        /// Fails with the "not connected" code when the phone folder is gone.
        /// </summary>
        public void Connect()
        {
            if (!_phone.Exists)
            {
                throw new SmartDeviceException("The device is not connected.", NotConnectedCode);
            }
            _connected = true;
        }

        public void Disconnect()
        {
            _connected = false;
        }

        public bool IsConnected()
        {
            return _connected && _phone.Exists;
        }

        public bool IsEmulator()
        {
            return _phone.Get<bool>("IsEmulator");
        }

        internal void CheckConnected()
        {
            if (!IsConnected())
            {
                throw new SmartDeviceException("The device is not connected.", NotConnectedCode);
            }
        }

        public SystemInfo GetSystemInfo()
        {
            CheckConnected();
            return new SystemInfo(_phone);
        }

        public List<RemoteApplication> GetInstalledApplications()
        {
            CheckConnected();
            string installDir = RemoteApplication.GetInstallRoot(this);
            var apps = new List<RemoteApplication>();
            if (Directory.Exists(installDir))
            {
                Guid productId;
                foreach (string dir in Directory.GetDirectories(installDir))
                {
                    if (Guid.TryParse(Path.GetFileName(dir), out productId))
                    {
                        apps.Add(new RemoteApplication(this, productId));
                    }
                }
            }
            return apps;
        }

        public bool IsApplicationInstalled(Guid productId)
        {
            CheckConnected();
            return Directory.Exists(new RemoteApplication(this, productId).InstallDir);
        }

        public RemoteApplication GetApplication(Guid productId)
        {
            if (!IsApplicationInstalled(productId))
            {
                throw new SmartDeviceException(string.Format("Application {0} is not installed.", productId), FailedCode);
            }
            return new RemoteApplication(this, productId);
        }

        /// <summary>
        /// Copies the package (and the icon, when given) onto the phone and makes an empty
        /// isolated store. The instance id and genre are not kept by the stand-in.
        /// </summary>
        public RemoteApplication InstallApplication(Guid productId, Guid instanceId, string genre, string iconPath, string xapPath)
        {
            if (IsApplicationInstalled(productId))
            {
                throw new SmartDeviceException(string.Format("Application {0} is already installed.", productId), FailedCode);
            }
            var app = new RemoteApplication(this, productId);
            app.CopyPackage(iconPath, xapPath);
            string storeDir = app.GetIsolatedStore().Root;
            if (Directory.Exists(storeDir))
            {
                Directory.Delete(storeDir, true);
            }
            Directory.CreateDirectory(storeDir);
            return app;
        }
    }

    public class RemoteApplication
    {
        private readonly Device _device;

        internal RemoteApplication(Device device, Guid productId)
        {
            _device = device;
            ProductID = productId;
        }

        public Guid ProductID { get; private set; }

        internal static string GetInstallRoot(Device device)
        {
            return Path.Combine(device.Folder, "Content", "Applications", "Install");
        }

        internal string InstallDir
        {
            get { return Path.Combine(GetInstallRoot(_device), ProductID.ToString()); }
        }

        internal void CopyPackage(string iconPath, string xapPath)
        {
            Directory.CreateDirectory(InstallDir);
            File.Copy(xapPath, Path.Combine(InstallDir, "Application.xap"), true);
            if (!string.IsNullOrWhiteSpace(iconPath) && File.Exists(iconPath))
            {
                File.Copy(iconPath, Path.Combine(InstallDir, "ApplicationIcon" + Path.GetExtension(iconPath)), true);
            }
        }

        public RemoteIsolatedStorageFile GetIsolatedStore()
        {
            _device.CheckConnected();
            return new RemoteIsolatedStorageFile(_device, ProductID,
                Path.Combine(_device.Folder, "Content", "Applications", "Data", ProductID.ToString(), "Data", "IsolatedStore"));
        }

        /// <summary>
        /// Replaces the package and keeps the isolated store.
        /// </summary>
        public void UpdateApplication(string genre, string iconPath, string xapPath)
        {
            _device.CheckConnected();
            CopyPackage(iconPath, xapPath);
        }

        /// <summary>
        /// Removes the package and the app's data.
        /// </summary>
        public void Uninstall()
        {
            _device.CheckConnected();
            Directory.Delete(InstallDir, true);
            string dataDir = Path.Combine(_device.Folder, "Content", "Applications", "Data", ProductID.ToString());
            if (Directory.Exists(dataDir))
            {
                Directory.Delete(dataDir, true);
            }
        }
    }

    /// <summary>
    /// An app's isolated store. Paths are relative to the store and may use either separator; a
    /// listing names its entries by their absolute device paths.
    /// </summary>
    public class RemoteIsolatedStorageFile
    {
        private readonly Device _device;
        private readonly string _devicePrefix;

        internal RemoteIsolatedStorageFile(Device device, Guid productId, string root)
        {
            _device = device;
            Root = root;
            _devicePrefix = string.Format("\\Applications\\Data\\{0}\\Data\\IsolatedStore\\", productId);
        }

        internal string Root { get; private set; }

        private string GetLocalPath(string storePath)
        {
            _device.CheckConnected();
            string relative = (storePath ?? string.Empty).Replace('\\', '/').Trim('/');
            return relative.Length == 0 ? Root : Path.Combine(Root, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        public List<RemoteFileInfo> GetDirectoryListing(string storePath)
        {
            string dir = GetLocalPath(storePath);
            if (!Directory.Exists(dir))
            {
                throw new DirectoryNotFoundException(string.Format("Device directory \"{0}\" is not found.", storePath));
            }
            string relative = dir.Length > Root.Length ? dir.Substring(Root.Length + 1).Replace(Path.DirectorySeparatorChar, '\\') + "\\" : string.Empty;
            return new DirectoryInfo(dir).GetFileSystemInfos().OrderBy(i => i.Name, StringComparer.Ordinal)
                .Select(i => new RemoteFileInfo(_devicePrefix + relative + i.Name, i)).ToList();
        }

        public bool DirectoryExists(string storePath)
        {
            return Directory.Exists(GetLocalPath(storePath));
        }

        public void CreateDirectory(string storePath)
        {
            Directory.CreateDirectory(GetLocalPath(storePath));
        }

        public void DeleteDirectory(string storePath)
        {
            Directory.Delete(GetLocalPath(storePath), true);
        }

        public bool FileExists(string storePath)
        {
            return File.Exists(GetLocalPath(storePath));
        }

        public void DeleteFile(string storePath)
        {
            File.Delete(GetLocalPath(storePath));
        }

        /// <summary>
        /// Copies a local file into the store; an existing file is replaced only with overwrite.
        /// </summary>
        public void SendFile(string localPath, string storePath, bool overwrite)
        {
            File.Copy(localPath, GetLocalPath(storePath), overwrite);
        }

        /// <summary>
        /// Copies a store file to a local path; an existing file is replaced only with overwrite.
        /// </summary>
        public void ReceiveFile(string storePath, string localPath, bool overwrite)
        {
            File.Copy(GetLocalPath(storePath), localPath, overwrite);
        }
    }

    public class RemoteFileInfo
    {
        private readonly bool _isDirectory;

        internal RemoteFileInfo(string name, FileSystemInfo info)
        {
            Name = name;
            _isDirectory = info is DirectoryInfo;
            CreationTime = info.CreationTime;
            LastAccessTime = info.LastAccessTime;
            LastWriteTime = info.LastWriteTime;
            FileAttribute = info.Attributes;
            Length = _isDirectory ? 0 : ((FileInfo)info).Length;
        }

        /// <summary>
        /// The absolute device path.
        /// </summary>
        public string Name { get; private set; }
        public DateTime CreationTime { get; private set; }
        public DateTime LastAccessTime { get; private set; }
        public DateTime LastWriteTime { get; private set; }
        public FileAttributes FileAttribute { get; private set; }
        public long Length { get; private set; }

        public bool IsDirectory()
        {
            return _isDirectory;
        }
    }

    /// <summary>
    /// The phone's memory, battery and OS figures, read from its identity file; the clock is the
    /// machine's.
    /// </summary>
    public class SystemInfo
    {
        internal SystemInfo(PhoneFolder phone)
        {
            ACLineStatus = phone.Get<byte>("ACLineStatus");
            AvailPageFile = phone.Get<int>("AvailPageFile");
            AvailPhys = phone.Get<int>("AvailPhys");
            AvailVirtual = phone.Get<int>("AvailVirtual");
            BackupBatteryFlag = phone.Get<byte>("BackupBatteryFlag");
            BackupBatteryFullLifetime = phone.Get<int>("BackupBatteryFullLifetime");
            BackupBatteryLifePercent = phone.Get<byte>("BackupBatteryLifePercent");
            BackupBatteryLifetime = phone.Get<int>("BackupBatteryLifetime");
            BatteryFlag = phone.Get<byte>("BatteryFlag");
            BatteryFullLifetime = phone.Get<int>("BatteryFullLifetime");
            BatteryLifePercent = phone.Get<byte>("BatteryLifePercent");
            BatteryLifetime = phone.Get<int>("BatteryLifetime");
            CurrentTime = DateTime.Now;
            InstructionSet = phone.Get<uint>("InstructionSet");
            NumberOfProcessors = phone.Get<int>("NumberOfProcessors");
            OSBuildNo = phone.Get<int>("OSBuildNo");
            OSMajor = phone.Get<int>("OSMajor");
            OSMinor = phone.Get<int>("OSMinor");
            PageSize = phone.Get<int>("PageSize");
            ProcessorArchitecture = phone.Get<ushort>("ProcessorArchitecture");
            SystemDefaultLocaleId = phone.Get<int>("SystemDefaultLocaleId");
            TotalPageFile = phone.Get<int>("TotalPageFile");
            TotalPhys = phone.Get<int>("TotalPhys");
            TotalVirtual = phone.Get<int>("TotalVirtual");
        }

        public byte ACLineStatus { get; private set; }
        public int AvailPageFile { get; private set; }
        public int AvailPhys { get; private set; }
        public int AvailVirtual { get; private set; }
        public byte BackupBatteryFlag { get; private set; }
        public int BackupBatteryFullLifetime { get; private set; }
        public byte BackupBatteryLifePercent { get; private set; }
        public int BackupBatteryLifetime { get; private set; }
        public byte BatteryFlag { get; private set; }
        public int BatteryFullLifetime { get; private set; }
        public byte BatteryLifePercent { get; private set; }
        public int BatteryLifetime { get; private set; }
        public DateTime CurrentTime { get; private set; }
        public uint InstructionSet { get; private set; }
        public int NumberOfProcessors { get; private set; }
        public int OSBuildNo { get; private set; }
        public int OSMajor { get; private set; }
        public int OSMinor { get; private set; }
        public int PageSize { get; private set; }
        public ushort ProcessorArchitecture { get; private set; }
        public int SystemDefaultLocaleId { get; private set; }
        public int TotalPageFile { get; private set; }
        public int TotalPhys { get; private set; }
        public int TotalVirtual { get; private set; }
    }
}
