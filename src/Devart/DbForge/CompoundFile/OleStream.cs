/*
 * Tracks one stream's place in the compound file being written: the sector ids it owns, a cursor
 * into that list and a byte offset inside the current sector. Write hands the data to the
 * CompoundFileWriter, which moves the cursor and offset as it fills sectors, and then derives
 * Length from where the cursor ended.
 */
using System.Collections.Generic;
using DirectoryEntries;

namespace Devart.DbForge.CompoundFile
{
    public class OleStream
    {
        private DirectoryEntry m_Entry;
        private int m_Length;
        private SectorWriting.CompoundFileWriter m_Writer;
        private List<int> m_SidChain = new List<int>();
        private int m_SidChainIndex;
        private int m_SectorOffset;

        internal OleStream(SectorWriting.CompoundFileWriter writer, DirectoryEntry entry)
        {
            this.m_Writer = writer;

            this.m_Entry = entry;
        }

        public int Length
        {
            get { return this.m_Length; }
            set { this.m_Length = value; }
        }

        public List<int> SidChain
        {
            get { return this.m_SidChain; }
        }

        public int CurChainIndex
        {
            get { return this.m_SidChainIndex; }
        }

        public int SectorOffset
        {
            get { return this.m_SectorOffset; }
            set { this.m_SectorOffset = value; }
        }

        public void Write(byte[] data)
        {
            // The first write reserves eight zeroed sectors, rewinds the chain cursor to the first
            // sector and sets Length to 4096, eight times 512, so later writes skip this step.
            // Past that, Length is the number of bytes written.
            if (this.m_Length == 0)
            {
                this.m_Writer.ReserveStreamSectors(this);
                ResetChainEnum();
                NextChain();
                m_Length = 4096;
            }

            this.m_Writer.WriteStreamData(this, data);
            // Length only grows: with the cursor at chain index 9 and offset 100 it becomes
            // max(old, 9 * 512 + 100) = 4708, while a write ending inside the first eight sectors
            // leaves 4096.
            m_Length = System.Math.Max(m_Length, CurChainIndex * 512 + SectorOffset);
        }

        /// <summary>
        /// Index -1 makes the following NextChain return the first chain element.
        /// </summary>
        public void ResetChainEnum() { this.m_SidChainIndex = -1; }

        public int NextChain()
        {
            return m_SidChain[++m_SidChainIndex];
        }
        public override string ToString()
        {
            return m_Entry.GetName();
        }
    }
}
