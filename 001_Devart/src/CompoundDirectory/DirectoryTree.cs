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
        private Dictionary<int, DirectoryEntry> _directoryEntries = new Dictionary<int, DirectoryEntry>();

        public DirectoryTree(CompoundDocument document)
        {
            _parent = document;
        }

        public DirectoryEntry Root
        {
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
            dir.SetChildId(1);
            _directoryEntries.Add(0, dir);
        }

        private DirectoryEntry FindFreeLeaf()
        {
            for (int i = 0; i < _directoryEntries.Count; i++)
            {
                if (_directoryEntries[i].GetEntryType() != (int)ObjectType.Root)
                {
                    if (_directoryEntries[i].GetLeftChildId() == FormatConstants.FreeSector ||
                        _directoryEntries[i].GetRightChildId() == FormatConstants.FreeSector)
                        return _directoryEntries[i];
                }
            }
            return null;
        }

        public OleStream CreateStream(string name)
        {
            DirectoryEntry dir = new DirectoryEntry(_parent);
            dir.SetName(name);
            dir.SetEntryType((byte)ObjectType.Stream);
            DirectoryEntry dirEmpty = FindFreeLeaf();

            if (dirEmpty != null)
            {
                int did = _directoryEntries.Count;
                if (dirEmpty.GetLeftChildId() == FormatConstants.FreeSector)
                    dirEmpty.SetLeftChildId(did);
                else
                    dirEmpty.SetRightChildId(did);
            }

            _directoryEntries.Add(_directoryEntries.Count, dir);

            return dir.GetStream();
        }
    }
}
