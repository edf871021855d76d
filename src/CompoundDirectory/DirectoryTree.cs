/*
 * Keeps a compound document's directory entries in a dictionary keyed by entry id, where id 0 is
 * the root. For reading, LoadRoot reads the root and LoadChildren then loads the rest through a
 * SectorReader, starting at the root's child id. For writing, CreateRootEntry must run first; each
 * CreateStream then adds a stream entry at the next id and links it into the root's sibling tree
 * below the leaf that a search by name reaches.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Devart.DbForge.CompoundFile;
using System.Text;
using CompoundFileConstants;
using DirectoryEntries;
using SectorAccess;

namespace CompoundDirectory
{
    internal class DirectoryTree
    {
        private CompoundDocument _parent;
        /// <summary>
        /// On the create path, keys stay consecutive from 0, so Count is also the next free id.
        /// </summary>
        private Dictionary<int, DirectoryEntry> _directoryEntries = new Dictionary<int, DirectoryEntry>();

        public DirectoryTree(CompoundDocument document)
        {
            _parent = document;
        }

        public DirectoryEntry Root
        {
            // Throws KeyNotFoundException until LoadRoot or CreateRootEntry has run.
            get { return _directoryEntries[0]; }
        }

        public int Count
        {
            get { return _directoryEntries.Count; }
        }

        public DirectoryEntry this[int index]
        {
            get { return _directoryEntries[index]; }
            set { _directoryEntries[index] = value; }
        }

        public bool HasEntry(int key)
        {
            return _directoryEntries.ContainsKey(key);
        }

        public void LoadRoot(Stream ps, SectorReader sr)
        {
            BinaryReader directoryReader = new BinaryReader(ps, Encoding.Unicode);
            DirectoryEntry dir = sr.ReadDirectoryEntry(directoryReader);
            _directoryEntries.Add(0, dir);
        }

        public void LoadChildren(Stream ps, SectorReader sr)
        {
            BinaryReader directoryReader = new BinaryReader(ps, Encoding.Unicode);
            sr.LoadEntries(directoryReader, Root.GetChildId(), Root);
        }

        public void CreateRootEntry()
        {
            DirectoryEntry dir = new DirectoryEntry(_parent);
            dir.SetName("Root Entry");
            dir.SetEntryType((byte)ObjectType.Root);
            _directoryEntries.Add(0, dir);
        }

        /// <summary>
        /// Siblings form a search tree ordered as the format requires: shorter names first,
        /// names of the same length compared in upper case.
        /// </summary>
        private static int CompareNames(string x, string y)
        {
            // Example: "Rows" (4 letters) sorts before "Image" and "Title" (5); between those two,
            // "IMAGE" is before "TITLE".
            return x.Length != y.Length ? x.Length - y.Length : string.CompareOrdinal(x.ToUpperInvariant(), y.ToUpperInvariant());
        }

        private DirectoryEntry FindFreeLeaf(string name)
        {
            DirectoryEntry leaf = null;
            // Walks from the root's child, going left when the name sorts first and right
            // otherwise, until FreeSector; returns the last entry visited, or null when the root
            // has no child yet.
            for (int i = Root.GetChildId(); i != FormatConstants.FreeSector; )
            {
                leaf = _directoryEntries[i];
                i = CompareNames(name, leaf.GetName()) < 0 ? leaf.GetLeftChildId() : leaf.GetRightChildId();
            }
            return leaf;
        }

        public OleStream CreateStream(string name)
        {
            DirectoryEntry dir = new DirectoryEntry(_parent);
            dir.SetName(name);
            dir.SetEntryType((byte)ObjectType.Stream);
            DirectoryEntry dirEmpty = FindFreeLeaf(name);
            int did = _directoryEntries.Count;

            // Equal names go right. Example: Title becomes the root's child (id 1); Rows is
            // shorter, so it is Title's left child (id 2); Image goes left of Title and then right
            // of Rows (id 3).
            if (dirEmpty == null)
                Root.SetChildId(did);
            else if (CompareNames(name, dirEmpty.GetName()) < 0)
                dirEmpty.SetLeftChildId(did);
            else
                dirEmpty.SetRightChildId(did);

            _directoryEntries.Add(_directoryEntries.Count, dir);

            return dir.GetStream();
        }
    }
}
