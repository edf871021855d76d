/*
 * Holds the fixed values that the compound file code compares against. These are the header
 * signature and byte order bytes, and the negative sector ids that mark free, chain-end, FAT and
 * DIFAT slots in allocation tables. It also holds the color values stored in each directory entry.
 */
using System;

namespace CompoundFileConstants
{
    internal class FormatConstants
    {
        #region Signatures, identifiers, etc.
        /// <summary>
        /// Header signature.
        /// </summary>
        public static readonly byte[] OleSignature = new byte[8]   { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        /// <summary>
        /// Byte order identifier. This identifier identifies the byte order used to create the file.
        /// </summary>
        public static readonly byte[] ByteOrderMark = new byte[2] { 0xFE, 0xFF };
        /// <summary>
        /// Unallocated sector.
        /// </summary>
        public static int FreeSector = -1;
        /// <summary>
        /// ordered sector chain terminator.
        /// </summary>
        public static int EndOfChain = -2;
        /// <summary>
        /// Marks a sector used by the FAT.
        /// </summary>
        public static int FatSector = -3;
        /// <summary>
        /// Marks a sector used by the DIFAT.
        /// </summary>
        public static int DifatSector = -4;
        #endregion
        /// <summary>
        /// Stored as a single byte in each directory entry. New entries default to Black, and
        /// DirectoryEntry.ToString reports any nonzero value as black.
        /// </summary>
        internal enum NodeColor : byte
        {
            Red = 0,
            Black = 1
        }
    }
}
