/*
 * Models one directory entry: its stored record fields, its children keyed by name, its OleStream,
 * and its cached stream data. The code that loads or builds the tree fills the record through the
 * accessor pairs. Stream bytes are read through the document's reader on the first GetStreamData
 * call and cached, or supplied directly with SetStreamData. The name lives in two forms: a 32-char
 * buffer with a byte size that counts the terminator, and a cached string that GetName and SetName
 * keep.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CompoundFileConstants;
using Devart.DbForge.CompoundFile;
namespace DirectoryEntries
{
    /// <summary>
    /// Storage that is analog of file.
    /// </summary>
    internal class DirectoryEntry
    {
        #region Members
        /// <summary>
        /// Length of the entry name (if storage name length equals to 0x0000, 
        /// name is considered to be unspecified).
        /// </summary>
        private ushort entryNameSize;
        /// <summary>
        /// Meta information. Contains 32 chars of entry name.
        /// </summary>
        private char[] entryName = new char[32];
        /// <summary>
        /// Identifies type of the entry (storage or stream).
        /// </summary>
        private byte entryType = (byte)ObjectType.Stream;
        /// <summary>
        /// Color of the current node (RED or BLACK).
        /// </summary>
        private byte nodeColor = (byte)FormatConstants.NodeColor.Black;
        /// <summary>
        /// Id of the left sibling node in binary tree.
        /// </summary>
        private int leftChildDId = -1;
        /// <summary>
        /// Id of the right sibling node in binary tree.
        /// </summary>
        private int rightChildDId = -1;
        /// <summary>
        /// Id of the child object node in binary tree.
        /// </summary>
        private int childDId = -1;
        /// <summary>
        /// Unique identifier for the storage.
        /// </summary>
        private Guid classId;
        /// <summary>
        /// Contains user specific flags.
        /// </summary>
        private int userFlags;
        /// <summary>
        /// Full (64 bit) time the object was created.
        /// </summary>
        private DateTime creationTime = new DateTime(1900, 1, 1);
        /// <summary>
        /// Full (64 bit) time the object was last modified.
        /// </summary>
        private DateTime modifyTime = new DateTime(1900, 1, 1);
        /// <summary>
        /// Stream object of the entry.
        /// </summary>
        private OleStream stream;
        /// <summary>
        /// Document reference. 
        /// </summary>
        private CompoundDocument document;
        /// <summary>
        /// First sector of the sector chain.
        /// </summary>
        private int firstSectorId = FormatConstants.EndOfChain;
        /// <summary>
        /// Stream lentgth.
        /// </summary>
        private int streamLength;
        /// <summary>
        /// Stream data array.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Directory name.
        /// </summary>
        private string name;
        /// <summary>
        /// Binary tree children collection.
        /// </summary>
        private Dictionary<string, DirectoryEntry> children = new Dictionary<string, DirectoryEntry>();
        #endregion
        #region Properties
        /// <summary>
        /// Returns the dictionary itself, so callers such as CompoundDocument read the same
        /// collection that is filled when children are loaded.
        /// </summary>
        public Dictionary<string, DirectoryEntry> GetChildren()
        {
            return children;
        }
        public OleStream GetStream()
        {
            return stream;
        }
        /// <summary>
        /// GetName caches its first result, so a buffer or size set afterwards through these
        /// setters is not reflected in it. SetName updates both the buffer and the cached string.
        /// </summary>
        public char[] GetNameBuffer()
        {
            return entryName;
        }
        public void SetNameBuffer(char[] value)
        {
            entryName = value;
        }
        /// <summary>
        /// The size is in bytes at 2 per char and includes the terminator. For example, "Root" is
        /// stored as 10.
        /// </summary>
        public ushort GetNameSize()
        {
            return entryNameSize;
        }
        public void SetNameSize(ushort value)
        {
            entryNameSize = value;
        }
        public byte GetEntryType()
        {
            return entryType;
        }
        public void SetEntryType(byte value)
        {
            entryType = value;
        }
        public byte GetNodeColor()
        {
            return nodeColor;
        }
        public void SetNodeColor(byte value)
        {
            nodeColor = value;
        }
        /// <summary>
        /// Sibling and child ids default to -1, meaning no node is linked.
        /// </summary>
        public int GetLeftChildId()
        {
            return leftChildDId;
        }
        public void SetLeftChildId(int value)
        {
            leftChildDId = value;
        }
        public int GetRightChildId()
        {
            return rightChildDId;
        }
        public void SetRightChildId(int value)
        {
            rightChildDId = value;
        }
        public int GetChildId()
        {
            return childDId;
        }
        public void SetChildId(int value)
        {
            childDId = value;
        }
        public Guid GetClassId()
        {
            return classId;
        }
        public void SetClassId(Guid value)
        {
            classId = value;
        }
        public int GetUserFlags()
        {
            return userFlags;
        }
        public void SetUserFlags(int value)
        {
            userFlags = value;
        }
        public DateTime GetCreationTime()
        {
            return creationTime;
        }
        public void SetCreationTime(DateTime value)
        {
            creationTime = value;
        }
        public DateTime GetModificationTime()
        {
            return modifyTime;
        }
        public void SetModificationTime(DateTime value)
        {
            modifyTime = value;
        }
        /// <summary>
        /// Defaults to EndOfChain, so a new entry starts with no sector chain.
        /// </summary>
        public int GetFirstSectorId()
        {
            return firstSectorId;
        }
        public void SetFirstSectorId(int value)
        {
            firstSectorId = value;
        }
        /// <summary>
        /// ToString compares this value with the header's MiniStreamCutoff to label the stream LONG
        /// or SHORT.
        /// </summary>
        public int GetStreamLength()
        {
            return streamLength;
        }
        public void SetStreamLength(int value)
        {
            streamLength = value;
        }
        #endregion
        /// <summary>
        /// Basic constructor.
        /// </summary>
        /// <param name="cdoc"></param>
        public DirectoryEntry(CompoundDocument cdoc)
        {
            // The document is kept for lazy data reads through its reader and for the header
            // lookup in ToString.
            document = cdoc;
            // The stream receives the document's writer, which is null when the document was
            // opened rather than created.
            stream = new OleStream(cdoc.GetWriter(), this);
        }
        /// <summary>
        /// Gets directory data.
        /// </summary>
        public byte[] GetStreamData()
        {
            // Reads happen once. Later calls return the same cached array until SetStreamData
            // replaces it, and setting null causes a re-read on the next call.
            if (data == null)
            {
                // The reader receives this whole entry, so it can use the entry's first sector and
                // stream length.
                data = document.GetReader().ReadEntryData(this);
            }
            return data;
        }
        /// <summary>
        /// Sets directory data.
        /// </summary>
        public void SetStreamData(byte[] value)
        {
            // Replaces the cached bytes only. The stored stream length and first sector are left
            // unchanged.
            data = value;
        }
        /// <summary>
        /// Gets name of the directory.
        /// </summary>
        public string GetName()
        {
            if (name == null)
            {
                // Converts the byte size to a char count without the terminator. For example, size
                // 10 gives 10 / 2 - 1 = 4.
                int count = GetNameSize() / 2 - 1;
                // A size of 0, 1 or 2 yields a count of 0 or less, which becomes an empty name.
                if (count <= 0)
                {
                    name = string.Empty;
                }
                else
                {
                    // A stored size above 66 gives a count larger than the 32-char buffer, and the
                    // string constructor then throws.
                    name = new string(GetNameBuffer(), 0, count);
                }
            }
            return name;
        }
        /// <summary>
        /// Sets name of the directory.
        /// </summary>
        public void SetName(string value)
        {
            // The 31-char limit leaves room for the terminator in the 32-char buffer. A 31-char
            // name puts the terminator at index 31.
            if (value.Length > 31)
                throw new Exception("Directory Entry Name exceeds 31 chars.");
            // The buffer is overwritten in place, not cleared, so characters of an earlier longer
            // name remain after the new terminator.
            value.ToCharArray().CopyTo(GetNameBuffer(), 0);
            this.GetNameBuffer()[value.Length] = '\0';
            // For example, "Book" gives (4 + 1) * 2 = 10 bytes, matching the decoding in GetName.
            SetNameSize((ushort)((value.Length + 1) * 2));
            // Caching the string keeps GetName from decoding the buffer again.
            this.name = value;
        }
        /// <summary>
        /// Returns entry data in format of string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            ObjectType type = (ObjectType)entryType;
            string streamSize = "stream";
            // The initial "stream" label is always replaced. Lengths equal to or above the cutoff
            // count as LONG.
            if (GetStreamLength() >= document.GetHeader().MiniStreamCutoff)
                streamSize = "LONG";
            else
                streamSize = "SHORT";
            string colour = "RED";
            // Red is 0, so any other stored value prints as BLACK.
            if (GetNodeColor() != 0)
                colour = "BLACK";
            // The result is one line per stored field, ending with the stream length and its
            // LONG/SHORT label.
            return "Directory [" + GetName() + "]" +
                string.Format("\r\n" +
                    "Name Size:\t\t{0}\r\n" +
                    "Entry Type:\t\t{1}\r\n" +
                    "Node Color:\t\t{2}\r\n" +
                    "Left ChildDId:\t\t{3}\r\n" +
                    "Right ChildDId:\t\t{4}\r\n" +
                    "Members TreeNodeDId:\t{5}\r\n" +
                    "Unique Identifier:\t{6}\r\n" +
                    "User Flags:\t\t{7}\r\n" +
                    "Creation Time:\t\t{8}\r\n" +
                    "Last Modification Time:\t{9}\r\n" +
                    "First SectorId:\t\t{10}\r\n" +
                    "Stream Length:\t\t{11} ({12})",
                    GetNameSize(),
                    type,
                    colour,
                    GetLeftChildId(),
                    GetRightChildId(),
                    GetChildId(),
                    GetClassId(),
                    GetUserFlags(),
                    GetCreationTime(),
                    GetModificationTime(),
                    GetFirstSectorId(),
                    GetStreamLength(),
                    streamSize);
        }
    }
}
