/*
 * Checks ZipFileUtility extraction. Entries are written only inside the target folder, with
 * progress reported per entry. Entries read in short pieces come out whole, and a single named
 * entry can be picked out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using XapDeploymentTool.Utilities;
using Xunit;

namespace XapDeploymentTool.Tests
{
    public class ZipFileUtilityTests
    {
        /// <summary>
        /// Writes test.zip in dir with one entry per name, each holding its own name as UTF-8 text,
        /// so a file's content shows which entry made it.
        /// </summary>
        private static string MakeZip(string dir, params string[] entryNames)
        {
            string zipPath = Path.Combine(dir, "test.zip");
            using (var stream = new ZipOutputStream(File.Create(zipPath)))
            {
                foreach (string name in entryNames)
                {
                    stream.PutNextEntry(new ZipEntry(name));
                    byte[] data = Encoding.UTF8.GetBytes(name);
                    stream.Write(data, 0, data.Length);
                }
            }
            return zipPath;
        }

        [Fact]
        public void ExtractAllWritesNothingOutsideTheTargetFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string target = Path.Combine(dir, "out");
            Directory.CreateDirectory(target);
            var progress = new List<string>();
            // "../escaped.txt" would resolve into dir beside the target, while "out2/x.txt" is an
            // ordinary subfolder whose name begins with the target's and must still be extracted.
            using (var zip = new ZipFile(MakeZip(dir, "a/b.txt", "../escaped.txt", "out2/x.txt", "c.txt")))
            {
                ZipFileUtility.ExtractAll(zip, target, (value, max, min) => progress.Add(value + "/" + max));
            }

            Assert.Equal("a/b.txt", File.ReadAllText(Path.Combine(target, "a", "b.txt")));
            Assert.True(File.Exists(Path.Combine(target, "out2", "x.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "escaped.txt")));
            // Progress arrives as value/max: 0 of 4 before the first entry and one step for each
            // of the four entries, ../escaped.txt included, for five calls in all.
            Assert.Equal(new[] { "0/4", "1/4", "2/4", "3/4", "4/4" }, progress);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Gives at most 1000 bytes a read, as a network stream may.
        /// </summary>
        private sealed class ShortReadStream : MemoryStream
        {
            public ShortReadStream(byte[] data) : base(data) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // Caps each read at 1000 bytes, so a 25000-byte entry needs at least 25 reads, and
                // code that expects one read to fill its buffer would write a short file.
                return base.Read(buffer, offset, Math.Min(count, 1000));
            }
        }

        [Fact]
        public void EntriesReadInShortPiecesAreExtractedWhole()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            byte[] data = new byte[25000];
            // The fixed seed makes the data the same on every run.
            new Random(1).NextBytes(data);
            var zipped = new MemoryStream();
            // IsStreamOwner is false, so disposing the zip writer leaves zipped open for ToArray.
            using (var stream = new ZipOutputStream(zipped) { IsStreamOwner = false })
            {
                // The entry is stored uncompressed, with its size set in advance.
                stream.PutNextEntry(new ZipEntry("big.bin") { CompressionMethod = CompressionMethod.Stored, Size = data.Length });
                stream.Write(data, 0, data.Length);
            }
            using (var zip = new ZipFile(new ShortReadStream(zipped.ToArray())))
            {
                ZipFileUtility.ExtractAll(zip, Path.Combine(dir, "all"));
                var copy = new MemoryStream();
                ZipFileUtility.ExtractFileToStream(zip, zip[0], copy);
                Assert.Equal(data, copy.ToArray());
            }
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "all", "big.bin")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ExtractFileTakesOnlyTheNamedEntry()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var zip = new ZipFile(MakeZip(dir, "x/WANTED.xml", "x/other.xml")))
            {
                // The name is given with a backslash and in a different case, yet it still matches
                // x/WANTED.xml, which is written under its stored name.
                ZipFileUtility.ExtractFile(zip, dir, @"x\wanted.xml");
            }
            Assert.True(File.Exists(Path.Combine(dir, "x", "WANTED.xml")));
            Assert.False(File.Exists(Path.Combine(dir, "x", "other.xml")));
            Directory.Delete(dir, true);
        }
    }
}
