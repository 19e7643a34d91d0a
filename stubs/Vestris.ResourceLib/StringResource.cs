// Small replacement for the resource library Vestris.ResourceLib, which no registry here serves:
// own code with only the members ResourceStringLoader calls. It reads one string-table block from
// the Win32 resources of a Windows binary; System.Reflection.Metadata's PEReader finds the
// resource section.
using System;
using System.IO;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Text;

namespace Vestris.ResourceLib
{
    /// <summary>
    /// A numeric resource id.
    /// </summary>
    public class ResourceId
    {
        public ResourceId(uint id)
        {
            Id = id;
        }

        public uint Id { get; private set; }
    }

    /// <summary>
    /// One string-table block (RT_STRING): the 16 strings whose ids share id / 16.
    /// </summary>
    public class StringResource
    {
        private const int RT_STRING = 6;
        private readonly string[] _strings = new string[16];

        public ResourceId Name { get; set; }

        /// <summary>
        /// The block that holds a string id: blocks are numbered from 1, 16 strings each.
        /// </summary>
        public static ushort GetBlockId(int stringId)
        {
            return (ushort)(stringId / 16 + 1);
        }

        /// <summary>
        /// The string of an id in this block; null where the block has none.
        /// </summary>
        public string this[ushort stringId]
        {
            get { return _strings[stringId % 16]; }
        }

        /// <summary>
        /// Reads the block named Name, in its first language, from a Windows binary.
        /// </summary>
        public void LoadFrom(string filename)
        {
            using (var peReader = new PEReader(File.OpenRead(filename)))
            {
                DirectoryEntry resources = peReader.PEHeaders.PEHeader.ResourceTableDirectory;
                if (resources.Size == 0)
                {
                    throw new InvalidDataException(string.Format("\"{0}\" has no resources.", filename));
                }
                byte[] section = peReader.GetSectionData(resources.RelativeVirtualAddress).GetContent().ToArray();
                int typeDir = FindEntry(section, 0, RT_STRING, true);
                int nameDir = FindEntry(section, typeDir, Name.Id, true);
                int languageEntry = FindEntry(section, nameDir, null, false);
                int dataRva = BitConverter.ToInt32(section, languageEntry);
                int dataSize = BitConverter.ToInt32(section, languageEntry + 4);
                byte[] data = peReader.GetSectionData(dataRva).GetContent(0, dataSize).ToArray();

                // The block is 16 strings, each a UTF-16 character count followed by the characters.
                int offset = 0;
                for (int i = 0; i < _strings.Length && offset + 2 <= data.Length; i++)
                {
                    int length = BitConverter.ToUInt16(data, offset);
                    offset += 2;
                    _strings[i] = length == 0 ? null : Encoding.Unicode.GetString(data, offset, length * 2);
                    offset += length * 2;
                }
            }
        }

        /// <summary>
        /// Finds an entry of the resource directory at dirOffset: the one with the id, or the first
        /// when id is null. Returns the offset of its subdirectory or of its data entry.
        /// </summary>
        private int FindEntry(byte[] section, int dirOffset, uint? id, bool subdirectory)
        {
            int count = BitConverter.ToUInt16(section, dirOffset + 12) + BitConverter.ToUInt16(section, dirOffset + 14);
            for (int i = 0; i < count; i++)
            {
                int entry = dirOffset + 16 + i * 8;
                uint name = BitConverter.ToUInt32(section, entry);
                uint target = BitConverter.ToUInt32(section, entry + 4);
                bool isDirectory = (target & 0x80000000) != 0;
                if ((id == null || name == id) && isDirectory == subdirectory)
                {
                    return (int)(target & 0x7FFFFFFF);
                }
            }
            throw new InvalidDataException(string.Format("Resource {0} of type {1} is not found.", Name.Id, RT_STRING));
        }
    }
}
