using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using XapDeploymentTool.Utilities;

namespace XapDeploymentTool.XapUtilities
{
    /// <summary>
    /// Reads .xap packages (zip files) into <see cref="XapFileInfo"/> objects.
    /// </summary>
    public static class XapFileInfoUtility
    {
        private const string WMAppManifestXml = "WMAppManifest.xml";
        /// <summary>
        /// The marketplace's signature header; a package without it has been re-signed.
        /// </summary>
        private const string WMAppPRHeaderXml = "WMAppPRHeader.xml";

        private static readonly List<string> _xapFilePaths = new List<string>();

        static XapFileInfoUtility()
        {
            CurrentDir = Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// The working folder at start, where the program's own files lie.
        /// </summary>
        public static string CurrentDir { get; private set; }

        /// <summary>
        /// The folders that packages were loaded from, in the order first seen.
        /// </summary>
        public static string[] XapFilePaths
        {
            get
            {
                lock (_xapFilePaths)
                {
                    return _xapFilePaths.ToArray();
                }
            }
        }

        /// <summary>
        /// Reads a package's WMAppManifest.xml: product id, title, version, publisher, genre and
        /// runtime type; its icon is extracted to a local file for display and install. A package
        /// that cannot be read fails with its path in the exception's Data["XapFileName"].
        /// </summary>
        public static XapFileInfo GetXapFileInfo(string xapFilePath)
        {
            try
            {
                XapFileInfo xapFileInfo = new XapFileInfo();
                using (ZipFile zip = new ZipFile(xapFilePath))
                {
                    ZipEntry manifestEntry = zip.GetEntry(WMAppManifestXml);
                    if (manifestEntry == null)
                    {
                        throw new FormatException(string.Format("\"{0}\" has no {1}.", xapFilePath, WMAppManifestXml));
                    }
                    XElement app;
                    using (Stream manifest = zip.GetInputStream(manifestEntry))
                    {
                        app = XDocument.Load(manifest).Root.Element("App");
                    }
                    if (app == null)
                    {
                        throw new FormatException(string.Format("The {0} of \"{1}\" has no App element.", WMAppManifestXml, xapFilePath));
                    }
                    xapFileInfo.AppGuid = Guid.Parse((string)app.Attribute("ProductID"));
                    xapFileInfo.SoftwareName = (string)app.Attribute("Title");
                    xapFileInfo.Version = (string)app.Attribute("Version");
                    xapFileInfo.Publisher = (string)app.Attribute("Publisher");
                    xapFileInfo.AppGenre = (string)app.Attribute("Genre");
                    RuntimeType runtimeType;
                    xapFileInfo.RuntimeType = Enum.TryParse((string)app.Attribute("RuntimeType"), true, out runtimeType) ? runtimeType : RuntimeType.Unknown;

                    string iconPath = (string)app.Element("IconPath");
                    ZipEntry iconEntry = string.IsNullOrWhiteSpace(iconPath) ? null : zip.GetEntry(iconPath.Trim().Replace('\\', '/'));
                    if (iconEntry != null)
                    {
                        string iconFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(iconEntry.Name));
                        using (FileStream iconStream = new FileStream(iconFile, FileMode.CreateNew))
                        {
                            ZipFileUtility.ExtractFileToStream(zip, iconEntry, iconStream);
                        }
                        xapFileInfo.OriginalIconFilePath = iconFile;
                        xapFileInfo.IconFilePath = iconFile;
                    }
                }
                xapFileInfo.XapPath = xapFilePath;
                string dir = Path.GetDirectoryName(Path.GetFullPath(xapFilePath));
                lock (_xapFilePaths)
                {
                    if (!_xapFilePaths.Exists(p => string.Compare(p, dir, true) == 0))
                    {
                        _xapFilePaths.Add(dir);
                    }
                }
                return xapFileInfo;
            }
            catch (Exception ex)
            {
                ex.Data["XapFileName"] = xapFilePath;
                throw;
            }
        }

        /// <summary>
        /// One entry per path, in order; null where the path is null or the load stopped first.
        /// progressAction gets (0, total, done) and stops the load by returning false;
        /// exceptionAction gets each package that cannot be read and goes on by returning true,
        /// without it the first such package throws. The AutoCrackXap setting of appConfig is not
        /// acted on: packages are never altered.
        /// </summary>
        public static XapFileInfo[] GetXapFileInfoList(string[] xapFilePaths, Func<double, double, double, bool> progressAction = null, Func<string, Exception, bool> exceptionAction = null, AppConfiguration appConfig = null)
        {
            if (xapFilePaths == null)
            {
                throw new ArgumentNullException("xapFilePaths");
            }
            XapFileInfo[] xapFileInfoArray = new XapFileInfo[xapFilePaths.Length];
            for (int i = 0; i < xapFilePaths.Length; i++)
            {
                if (progressAction != null && !progressAction(0, xapFilePaths.Length, i))
                {
                    break;
                }
                if (xapFilePaths[i] == null)
                {
                    continue;
                }
                try
                {
                    xapFileInfoArray[i] = GetXapFileInfo(xapFilePaths[i]);
                }
                catch (Exception ex)
                {
                    if (exceptionAction == null || !exceptionAction(xapFilePaths[i], ex))
                    {
                        throw;
                    }
                }
            }
            return xapFileInfoArray;
        }

        /// <summary>
        /// True when the package no longer carries the marketplace's signature header.
        /// </summary>
        public static bool IsXapResigned(XapFileInfo xapFileInfo)
        {
            using (ZipFile zip = new ZipFile(xapFileInfo.XapPath))
            {
                return zip.GetEntry(WMAppPRHeaderXml) == null;
            }
        }

        /// <summary>
        /// The package facts that are kept on the phone beside the installed app.
        /// </summary>
        public static XapFileMobileInfo ToXapFileMobileInfo(XapFileInfo xapFileInfo)
        {
            return new XapFileMobileInfo
            {
                AppGenre = xapFileInfo.AppGenre,
                AppGuid = xapFileInfo.AppGuid,
                OriginalIconFilePath = xapFileInfo.OriginalIconFilePath,
                Publisher = xapFileInfo.Publisher,
                SoftwareName = xapFileInfo.SoftwareName,
                Version = xapFileInfo.Version
            };
        }
    }
}
