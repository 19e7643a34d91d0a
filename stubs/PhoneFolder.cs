// Stand-in support shared by the phone API stand-ins in stubs/ (not the vendor's code): a
// connected phone is a folder under the folder that the PHONE_DEVICES_DIR environment variable
// names. Each phone folder holds Phone.xml, its identity (one element per value, such as
// UniqueIdentifier, Name, Make, Model, OS, OSVersion, IsEmulator, OSMajor), and Content/, the
// files that stand for what is on the phone.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Stubs
{
    internal sealed class PhoneFolder
    {
        internal const string RootVariable = "PHONE_DEVICES_DIR";

        private readonly string _identityFile;

        private PhoneFolder(string folder)
        {
            Folder = folder;
            _identityFile = Path.Combine(folder, "Phone.xml");
        }

        public string Folder { get; private set; }

        public string ContentDir
        {
            get { return Path.Combine(Folder, "Content"); }
        }

        public bool Exists
        {
            get { return File.Exists(_identityFile); }
        }

        /// <summary>
        /// The phones in name order; none when the variable is unset or names no folder.
        /// </summary>
        public static PhoneFolder[] GetAll()
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrWhiteSpace(root) || !Directory.Exists(root))
            {
                return new PhoneFolder[0];
            }
            return Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => new PhoneFolder(d)).Where(p => p.Exists).ToArray();
        }

        public static PhoneFolder Find(string uniqueIdentifier)
        {
            return GetAll().FirstOrDefault(p => string.Equals(p["UniqueIdentifier"], uniqueIdentifier, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// One identity value, null when Phone.xml lacks it; setting one rewrites Phone.xml.
        /// </summary>
        public string this[string name]
        {
            get
            {
                XElement element = XDocument.Load(_identityFile).Root.Element(name);
                return element == null ? null : element.Value.Trim();
            }
            set
            {
                XDocument identity = XDocument.Load(_identityFile);
                identity.Root.SetElementValue(name, value);
                identity.Save(_identityFile);
            }
        }

        public T Get<T>(string name)
        {
            string value = this[name];
            if (string.IsNullOrEmpty(value))
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
