/*
 * Holds the fields of a compound file header and moves them between memory and a stream. ReadFrom
 * builds a header with defaults and has ReadHeader overwrite them in a fixed field order.
 * WriteHeader emits the same fields in the same order, and Validate checks the signature and byte
 * order after a read. The fields add up to 512 bytes: 8 signature, 16 class id, three 2-byte
 * fields, two 2-byte shifts, 10 skipped, 4 + 4, 4 skipped, four 4-byte values after the cutoff,
 * and 109 four-byte DIFAT entries (436). A fresh header already describes 512-byte sectors,
 * 64-byte mini sectors and empty chains, so it can be written without reading one first.
 */
using System;
using System.IO;
using SectorWriting;
using ByteHelpers;
using CompoundFileConstants;
using SectorAccess;
using Devart.DbForge.CompoundFile;

namespace CompoundHeader
{
    internal class FileHeader
    {
        private Guid _classId;

        /// <summary>
        /// These counts and the first directory sector start at 0; only ReadHeader or the setters
        /// change them, and MiniFatSectorCount has no setter, so only ReadHeader does.
        /// </summary>
        private int _fatSectorCount;
        private int _firstDirectorySector;
        private int _miniFatSectorCount;
        private int _difatSectorCount;

        /// <summary>
        /// Starts as the format signature so a header built in memory passes Validate; ReadHeader
        /// replaces it with the bytes it reads.
        /// </summary>
        private byte[] _signature = FormatConstants.OleSignature;

        private ushort _revision = 0x003E;
        private ushort _version = 0x0003; //0x0003 - version 3, 0x0004 - version 4.

        private byte[] _byteOrder = FormatConstants.ByteOrderMark;

        /// <summary>
        /// Sector sizes are kept as powers of two: 9 gives 2^9 = 512 bytes and 6 gives 2^6 = 64
        /// bytes. Both are read and written as 2-byte values.
        /// </summary>
        private int _bigSectorShift = 9;
        private int _littleSectorShift = 6;

        /// <summary>
        /// Read, written and reported here as a 4-byte value; nothing in this class compares stream
        /// sizes with it.
        /// </summary>
        private int _miniStreamCutoff = 4096;

        /// <summary>
        /// Both chain starts default to EndOfChain, so a fresh header points at no mini FAT sector
        /// and no DIFAT sector.
        /// </summary>
        private int _firstMiniFatSector = FormatConstants.EndOfChain;
        private int _firstDifatSector = FormatConstants.EndOfChain;

        /// <summary>
        /// Fixed at 109 entries (436 bytes) so the header totals 512 bytes; InitializeDifat fills
        /// every entry with FreeSector.
        /// </summary>
        private int[] _difat = new int[109];

        public FileHeader()
        {
            InitializeDifat();
        }

        /// <summary>
        /// Returns a header even when the signature does not match, because ReadHeader then stops
        /// after the signature. Callers must call Validate to tell the two cases apart.
        /// </summary>
        public static FileHeader ReadFrom(BinaryReader br)
        {
            FileHeader c = new FileHeader();
            c.ReadHeader(br);
            return c;
        }

        /// <summary>
        /// Signature, ByteOrder and Difat return the stored arrays themselves, so a caller that
        /// changes them changes what WriteHeader writes.
        /// </summary>
        public byte[] Signature
        {
            get { return _signature; }
        }

        public Guid ClassId
        {
            get { return _classId; }
        }

        public ushort MajorVersion
        {
            get { return _version; }
        }

        public ushort MinorVersion
        {
            get { return _revision; }
        }

        public byte[] ByteOrder
        {
            get { return _byteOrder; }
        }

        /// <summary>
        /// Math.Pow works in double and is cast back to int: the default shift 9 gives 512, and
        /// MiniSectorSize with shift 6 gives 64.
        /// </summary>
        public int SectorSize
        {
            get { return (int)Math.Pow(2, _bigSectorShift); }
        }

        public int MiniSectorSize
        {
            get { return (int)Math.Pow(2, _littleSectorShift); }
        }

        public int FatSectorCount
        {
            get { return _fatSectorCount; }
            set { _fatSectorCount = value; }
        }

        public int FirstDirectorySector
        {
            get { return _firstDirectorySector; }
            set { _firstDirectorySector = value; }
        }

        public int MiniStreamCutoff
        {
            get { return _miniStreamCutoff; }
        }

        public int FirstMiniFatSector
        {
            get { return _firstMiniFatSector; }
        }

        public int MiniFatSectorCount
        {
            get { return _miniFatSectorCount; }
        }

        public int FirstDifatSector
        {
            get { return _firstDifatSector; }
            set { _firstDifatSector = value; }
        }

        public int DifatSectorCount
        {
            get { return _difatSectorCount; }
            set { _difatSectorCount = value; }
        }

        /// <summary>
        /// The setter copies element by element into the existing 109-entry array rather than
        /// replacing it. A shorter value leaves the remaining entries as they were; a longer one
        /// throws IndexOutOfRangeException when i reaches 109.
        /// </summary>
        public int[] Difat
        {
            get { return _difat; }
            set
            {
                for (int i = 0; i < value.Length; i++)
                {
                    _difat[i] = value[i];
                }
            }
        }

        private void InitializeDifat()
        {
            for (int i = 0; i < _difat.Length; i++)
            {
                _difat[i] = FormatConstants.FreeSector;
            }
        }
#region Debug
        /// <summary>
        /// Debug dump of the raw fields. The sector sizes appear as their shift values (9 and 6 by
        /// default), not in bytes, and the signature and byte order are printed in hex through
        /// FormatBytes.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Id = {0:X}" + Environment.NewLine +
                "GUId = {1}" + Environment.NewLine +
                "Revision = {2}" + Environment.NewLine +
                "Version = {3}" + Environment.NewLine +
                "ByteOrder = {4:X}" + Environment.NewLine +
                "Big sector size = {5}" + Environment.NewLine +
                "Little sector size = {6}" + Environment.NewLine +
                "Sectors for Sat = {7}" + Environment.NewLine +
                "First stream sector = {8}" + Environment.NewLine +
                "Stream size = {9}" + Environment.NewLine +
                "First SSat sector = {10}" + Environment.NewLine +
                "Cestors for SSat = {11}" + Environment.NewLine +
                "First MSat sector = {12}" + Environment.NewLine +
                "Sectors for MSat = {13}" + Environment.NewLine
                , ByteArrayUtils.FormatBytes(_signature, "X"), _classId, _revision, _version,
                ByteArrayUtils.FormatBytes(_byteOrder, "X"), _bigSectorShift, _littleSectorShift, _fatSectorCount,
                _firstDirectorySector, _miniStreamCutoff, _firstMiniFatSector, _miniFatSectorCount,
                _firstDifatSector, _difatSectorCount);
        }
#endregion
        /// <summary>
        /// Returns false for a wrong signature but throws when the byte order differs, so only the
        /// order in ByteOrderMark is handled; no other field is checked.
        /// </summary>
        public bool Validate() {
            if (!ByteArrayUtils.ByteArrayEquals(_signature, FormatConstants.OleSignature))
            {
                return false;
            }
            if (!ByteArrayUtils.ByteArrayEquals(_byteOrder, FormatConstants.ByteOrderMark))
            {
                throw new Exception("Endian not implemented.");
            }
            return true;
        }

        /// <summary>
        /// Reads the fields strictly in header order; each read advances the stream, so moving any
        /// line shifts every later field. On a signature mismatch it returns after those 8 bytes
        /// and leaves the other fields at their previous values.
        /// </summary>
        public void ReadHeader(BinaryReader br) {
            try
            {
                _signature = br.ReadBytes(8);
            }
            catch (EndOfStreamException)
            {
            }

            if (!ByteArrayUtils.ByteArrayEquals(_signature, FormatConstants.OleSignature))
            {
                return;
            }
            _classId = new Guid(br.ReadBytes(16));
            _revision = br.ReadUInt16();
            _version = br.ReadUInt16();
            _byteOrder = br.ReadBytes(2);
            _bigSectorShift = br.ReadUInt16();
            _littleSectorShift = br.ReadUInt16();
            // Ten bytes between the mini sector shift and the FAT sector count are read and
            // dropped; WriteHeader writes zeros in their place, as it does for the four bytes
            // skipped after the first directory sector.
            br.ReadBytes(10);
            _fatSectorCount = br.ReadInt32();
            _firstDirectorySector = br.ReadInt32();
            br.ReadBytes(4);
            _miniStreamCutoff = br.ReadInt32();

            _firstMiniFatSector = br.ReadInt32();
            _miniFatSectorCount = br.ReadInt32();
            _firstDifatSector = br.ReadInt32();
            _difatSectorCount = br.ReadInt32();
            // Replaces the array rather than copying into it; these 109 entries finish the
            // 512-byte header.
            _difat = SectorReader.ReadInt32Array(br, 109);

        }

        /// <summary>
        /// Mirrors ReadHeader field for field, so a header that is read and then written keeps the
        /// same layout. The shifts are cast to ushort to fill their 2-byte slots, and the skipped
        /// regions are written as zeros rather than the bytes that were read.
        /// </summary>
        public void WriteHeader(BinaryWriter bw) {
            CompoundFileWriter.WriteBytes(bw, _signature);
            CompoundFileWriter.WriteBytes(bw, _classId.ToByteArray());
            bw.Write(_revision);
            bw.Write(_version);
            CompoundFileWriter.WriteBytes(bw, _byteOrder);
            bw.Write((ushort)_bigSectorShift);
            bw.Write((ushort)_littleSectorShift);
            CompoundFileWriter.WriteBytes(bw, new byte[10]);
            bw.Write(_fatSectorCount);
            bw.Write(_firstDirectorySector);
            CompoundFileWriter.WriteBytes(bw, new byte[4]);
            bw.Write(_miniStreamCutoff);

            bw.Write(_firstMiniFatSector);
            bw.Write(_miniFatSectorCount);
            bw.Write(_firstDifatSector);
            bw.Write(_difatSectorCount);
            CompoundFileWriter.WriteInts(bw, _difat);
        }
    }
}
