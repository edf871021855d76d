/*
 * Reads a compound document, a file split into fixed-size sectors whose first sector holds the
 * header. Sector chains are followed through the FAT, or through the mini FAT for small streams
 * kept inside the mini stream. LoadEntries walks the 128-byte directory entries as a red-black
 * tree of left, right and child links. It stores every entry in the document's directory tree,
 * attaches it to its parent by name, and loads each stream's bytes at once. Every read moves the
 * shared reader position, and each method sets that position itself before reading. The header,
 * FAT, mini FAT and mini stream must already be available from the CompoundDocument.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DirectoryEntries;
using Devart.DbForge.CompoundFile;

namespace SectorAccess
{
    internal class SectorReader : IDisposable
    {
        private BinaryReader _reader;
        private CompoundDocument _compoundFile;

        public SectorReader(Stream stream, CompoundDocument cf) {
            _reader = new BinaryReader(stream);
            _compoundFile = cf;
        }

        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Closes both the underlying stream and the reader. The stream passed in is therefore
        /// owned by this object once it is constructed.
        /// </summary>
        private void Dispose(bool disposing) {
            if (disposing && _reader != null)
            {
                _reader.BaseStream.Close();
                _reader.Close();
            }
        }

        public BinaryReader Reader
        {
            get { return _reader; }
        }

        /// <summary>
        /// The header fills sector-sized space at the start of the file, so sector sid starts one
        /// sector further on. With 512-byte sectors, sid 0 is at 512 and sid 3 at 2048.
        /// </summary>
        public int SectorOffset(int sid) {
            return _compoundFile.GetHeader().SectorSize + _compoundFile.GetHeader().SectorSize * sid;
        }

        public static byte[] ReadBytesUpTo(Stream s, int ssLen)
        {
            // Reads from the stream's current position. The buffer length is the smaller of the
            // whole stream length and ssLen.
            byte[] buf = new byte[Math.Min((int)s.Length, ssLen)];
            s.Read(buf, 0, buf.Length);
            return buf;
        }

        public static int[] ReadInt32Array(BinaryReader br, int count)
        {
            int[] buf = new int[count];
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = br.ReadInt32();
            }
            return buf;
        }

        public int[] ReadIntSector(int sid) {
            _reader.BaseStream.Position = SectorOffset(sid);
            // Each sector holds SectorSize / 4 32-bit values, for example 128 for 512-byte
            // sectors.
            return ReadInt32Array(_reader, _compoundFile.GetHeader().SectorSize / 4);
        }

        /// <summary>
        /// Returns whole sectors, so the length is a multiple of the sector size and may run past
        /// the stream's real end.
        /// </summary>
        public byte[] ReadStreamBytes(int sid) {
            var buffer = GetChain(_compoundFile.GetFatSectors().Sectors(), sid);

            var buf = new List<byte>();

            foreach (int i in buffer)
            {
                buf.AddRange(ReadSector(i));
            }
            return buf.ToArray();
        }

        public byte[] ReadStreamBytesLimited(int sid, int size) {
            var buffer = GetChain(_compoundFile.GetFatSectors().Sectors(), sid);
            var buf = new List<byte>();
            foreach (int i in buffer)
            {
                buf.AddRange(ReadSector(i));
            }

            // Cuts the sector padding. A 1300-byte stream in 512-byte sectors reads 3 sectors
            // (1536 bytes) and keeps the first 1300.
            if (buf.Count > size)
            {
                buf.RemoveRange(size, buf.Count - size);
            }
            return buf.ToArray();
        }

        public DirectoryEntry ReadDirectoryEntry(BinaryReader br)
        {
            DirectoryEntry dir = new DirectoryEntry(_compoundFile);
            dir.SetNameBuffer(br.ReadChars(32));
            dir.SetNameSize(br.ReadUInt16());
            dir.SetEntryType(br.ReadByte());
            dir.SetNodeColor(br.ReadByte());

            dir.SetLeftChildId(br.ReadInt32());
            dir.SetRightChildId(br.ReadInt32());
            dir.SetChildId(br.ReadInt32());

            dir.SetClassId(new Guid(br.ReadBytes(16)));

            dir.SetUserFlags(br.ReadInt32());

            dir.SetCreationTime(DateTime.FromFileTime(br.ReadInt64()));
            dir.SetModificationTime(DateTime.FromFileTime(br.ReadInt64()));

            dir.SetFirstSectorId(br.ReadInt32());
            dir.SetStreamLength(br.ReadInt32());

            return dir;
        }

        /// <summary>
        /// childSid -1 means no link. Each entry is stored in the directory tree before its links
        /// are followed, so an entry already present is never read again and a looping link ends
        /// the recursion. Left and right links are siblings under the same parent, while the child
        /// link starts the entry's own subtree. br is positioned at childSid * 128, so it must read
        /// the directory stream from its first entry.
        /// </summary>
        public void LoadEntries(BinaryReader br, int childSid, DirectoryEntry parent)
        {
            if (childSid != -1 && !_compoundFile.GetDirectoryTree().HasEntry(childSid))
            {
                br.BaseStream.Position = childSid * 128;
                DirectoryEntry child = ReadDirectoryEntry(br);
                child.SetStreamData(ReadEntryData(child));
                _compoundFile.GetDirectoryTree()[childSid] = child;
                parent.GetChildren().Add(child.GetName(), child);
                LoadEntries(br, child.GetLeftChildId(), parent);
                LoadEntries(br, child.GetRightChildId(), parent);
                LoadEntries(br, child.GetChildId(), child);
            }
        }

        public byte[] ReadEntryData(DirectoryEntry dir) {
            // Only stream entries carry data; storages and the root give null. Streams shorter
            // than MiniStreamCutoff live in the mini stream and follow the mini FAT. Longer ones
            // follow the FAT.
            if (dir.GetEntryType() == (int)ObjectType.Stream)
            {
                if (dir.GetStreamLength() < _compoundFile.GetHeader().MiniStreamCutoff)
                {
                    return ReadMiniStreamBytes(dir.GetFirstSectorId(), dir.GetStreamLength());
                }
                return ReadStreamBytesLimited(dir.GetFirstSectorId(), dir.GetStreamLength());
            }
            return null;
        }

        public byte[] ReadStreamByName(string name) {
            // Searches from entry 0, the root, so the tree must already be loaded. It returns null
            // when no entry has that name.
            DirectoryEntry dir = FindEntryByName(_compoundFile.GetDirectoryTree()[0], name);
            if (dir != null) return dir.GetStreamData();
            return null;
        }

        public List<int> ReadIntChain(int sid) {
            var buffer = GetChain(_compoundFile.GetFatSectors().Sectors(), sid);
            var buf = new List<int>();

            foreach (int i in buffer)
            {
                buf.AddRange(ReadIntSector(i));
            }
            return buf;
        }

        /// <summary>
        /// Checks the direct children before descending into them, depth first, so the first match
        /// found is returned. It returns null when the subtree has no entry of that name.
        /// </summary>
        public DirectoryEntry FindEntryByName(DirectoryEntry dir, string name)
        {
            if (dir.GetChildren().ContainsKey(name)) return dir.GetChildren()[name];

            foreach (DirectoryEntry d in dir.GetChildren().Values)
            {
                DirectoryEntry found = FindEntryByName(d, name);
                if (found != null) return found;
            }
            return null;
        }

        private int MiniSectorOffset(int sid)
        {
            // The mini stream has no header, so mini sector sid starts at MiniSectorSize * sid;
            // with 64-byte mini sectors, sid 3 is at 192.
            return _compoundFile.GetHeader().MiniSectorSize * sid;
        }

        private byte[] ReadMiniSector(int sid) {
            int ssPos = MiniSectorOffset(sid);
            _compoundFile.GetMiniStream().Seek(ssPos, SeekOrigin.Begin);
            return ReadBytesUpTo(_compoundFile.GetMiniStream(), _compoundFile.GetHeader().MiniSectorSize);
        }

        private byte[] ReadMiniStreamBytes(int sid, int size) {
            var buffer = GetChain(_compoundFile.GetMiniFatSectors().Sectors(), sid);

            var buf = new List<byte>();
            foreach (int i in buffer)
            {
                buf.AddRange(ReadMiniSector(i));
            }
            // Trims the mini-sector padding to the stream's declared size, or keeps everything
            // when fewer bytes were read.
            return buf.GetRange(0, Math.Min(size, buf.Count)).ToArray();
        }

        private byte[] ReadSector(int sid) {
            int satPos = SectorOffset(sid);
            _reader.BaseStream.Position = satPos;
            return _reader.ReadBytes(_compoundFile.GetHeader().SectorSize);
        }

        /// <summary>
        /// Each table slot holds the next sector of its chain, and any negative value ends it. With
        /// sat[5] = 7 and sat[7] = -2, sid 5 gives [5, 7], and a negative starting sid gives an
        /// empty chain.
        /// </summary>
        private List<int> GetChain(List<int> satArray, int sid) {
            List<int> buf = new List<int>();
            for (int i = sid; i >= 0; i = satArray[i])
            {
                // A sid beyond the table, or a chain longer than the table (which can only happen
                // with a cycle), throws instead of indexing out of range or looping forever.
                if (i >= satArray.Count || buf.Count >= satArray.Count)
                    throw new InvalidDataException("Invalid sector chain.");
                buf.Add(i);
            }
            return buf;
        }
    }
}
