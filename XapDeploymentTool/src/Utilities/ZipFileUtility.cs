/*
 * Extracts entries from a SharpZipLib ZipFile into a directory, either one named entry or all of
 * them with progress reports. Each entry is copied through a 10 KB buffer into a file created or
 * overwritten at its target path. Before writing, the target path is resolved and must lie within
 * the destination directory. ExtractAll skips entries that fail this check, while ExtractFile
 * stops looking for a match.
 */
namespace XapDeploymentTool.Utilities
{
    using System;
    using System.Linq;

    using System.IO;

    using ICSharpCode.SharpZipLib.Zip;

    public static class ZipFileUtility
    {
        /// <summary>
        /// Both paths are made full and compared case-insensitively. A trailing separator on the
        /// base keeps "C:\out" from matching "C:\outside\x". E.g. dir "out" in "C:\w" and path
        /// "out\..\x" resolve to "C:\w\out\" and "C:\w\x", giving false.
        /// </summary>
        private static bool IsInsideDirectory(string dir, string path)
        {
            // A null or empty dir means the current directory.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            // This accepts the destination directory itself, whose full path lacks the trailing
            // separator added to the base.
            if (!fullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                string.Compare(fullPath + Path.DirectorySeparatorChar, baseDir, true) == 0)
            {
                return true;
            }
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Copies one entry's data into the caller's stream in reads of up to 10 KB, until the entry
        /// ends. The caller keeps ownership of the stream and it is not closed here.
        /// </summary>
        public static void ExtractFileToStream(ZipFile zipFile, ZipEntry zipFileEntry, Stream stream)
        {
            using (Stream sourceStream = zipFile.GetInputStream(zipFileEntry))
            {
                const int c_bufferSize = 10 * 1024;
                byte[] buffer = new byte[c_bufferSize];
                int bufferCount = 0;
                while ((bufferCount = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    stream.Write(buffer, 0, bufferCount);
                }
            }
        }

        public static void ExtractFile(ZipFile zipFile, string dir, string fileName)
        {
            // Entry names use '/' and are turned into '\' before a case-insensitive match, so
            // fileName must use backslashes. Only the first match is extracted. No match, or a
            // target outside dir, writes nothing and raises no error.
            int index = 0;
            for (; index < zipFile.Count; index++)
            {
                ZipEntry entry = zipFile[index];
                string entryName = entry.Name.Replace(@"/", @"\");
                if (string.Compare(fileName, entryName, true) == 0)
                {
                    string outputFile = Path.Combine(dir, entryName);
                    if (!ZipFileUtility.IsInsideDirectory(dir, outputFile))
                    {
                        break;
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(outputFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                    }
                    // FileMode.Create overwrites an existing file of the same name.
                    using (FileStream fileStream = new FileStream(outputFile, FileMode.Create))
                    {
                        ZipFileUtility.ExtractFileToStream(zipFile, entry, fileStream);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// The callback receives (done, total, 0): once with 0 before the loop, then after each
        /// entry, including skipped ones. E.g. 3 entries give (0,3,0), (1,3,0), (2,3,0), (3,3,0).
        /// Convert.ToInt32 throws if the entry count exceeds the int range.
        /// </summary>
        public static void ExtractAll(ZipFile zipFile, string dir, Action<int, int, int> progressAction = null)
        {
            if (progressAction != null)
            {
                progressAction(0, Convert.ToInt32(zipFile.Count), 0);
            }
            int index = 0;
            for (; index < zipFile.Count; index++)
            {
                ZipEntry entry = zipFile[index];
                // Directory entries only create their folder; folders outside dir are silently
                // skipped.
                if (entry.IsDirectory)
                {
                    string folder = Path.Combine(dir, entry.Name);
                    if (ZipFileUtility.IsInsideDirectory(dir, folder) && !Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                else if (ZipFileUtility.IsInsideDirectory(dir, Path.Combine(dir, entry.Name)))
                {
                    string outputFile = Path.Combine(dir, entry.Name);
                    // Parent folders are created here because an archive may hold files without
                    // separate entries for their directories.
                    if (!Directory.Exists(Path.GetDirectoryName(outputFile)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(outputFile));
                    }
                    // The output file is created or overwritten before the entry stream is opened;
                    // both close when the block ends.
                    using (FileStream fileStream = new FileStream(outputFile, FileMode.Create))
                    using (Stream sourceStream = zipFile.GetInputStream(entry))
                    {
                        const int c_bufferSize = 10*1024;
                        byte[] buffer = new byte[c_bufferSize];
                        int bufferCount = 0;
                        while ((bufferCount = sourceStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            fileStream.Write(buffer, 0, bufferCount);
                        }
                    }
                }
                if (progressAction != null)
                {
                    progressAction(index + 1, Convert.ToInt32(zipFile.Count), 0);
                }
            }
        }
    }
}
