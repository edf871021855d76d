/*
 * Holds an allocation table as a list of ints, one entry per sector, where an entry is another
 * sector id or a marker value from FormatConstants, together with the id of the table's first
 * sector. The writer fills it by appending entries and reads it through Sectors, which hands out
 * the list itself, so changes made through it alter the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CompoundFileConstants;

namespace SectorAllocation
{
    internal class SectorTable
    {
        private int m_firstSector;
        private List<int> m_sectorChain = new List<int> ();

        public SectorTable() { m_sectorChain = new List<int>(); }

        public SectorTable(int eleCount) { m_sectorChain = new List<int>(eleCount); }

        public SectorTable(int[] data)
        {
            m_sectorChain = new List<int>(data.Length);
            AddSectors(data);
        }

        public List<int> Sectors()
        {
            return m_sectorChain;
        }

        public int FatSectorCount()
        {
            int remainder = 0;
            // Counts 128-entry sectors, rounding up: 200 entries give 1 remainder 72, so 2.
            int val = Math.DivRem(m_sectorChain.Count, 128, out remainder);
            if (remainder != 0)
            {
                val++;
            }
            return val;
        }

        public int GetFirstSector()
        {
            return m_firstSector;
        }

        public void SetFirstSector(int val)
        {
            m_firstSector = val;
        }

        public int GetSector(int index)
        {
            return m_sectorChain[index];
        }

        public override string ToString()
        {
            System.Text.StringBuilder stb = new StringBuilder();
            for (int sectorIndex = 0; sectorIndex < m_sectorChain.Count; sectorIndex++)
            {
                string info = string.Empty;
                if (m_sectorChain[sectorIndex] == FormatConstants.FreeSector) info = "FREE";
                if (m_sectorChain[sectorIndex] == FormatConstants.DifatSector) info = "Master SAT";
                if (m_sectorChain[sectorIndex] == FormatConstants.FatSector) info = "SAT";
                if (m_sectorChain[sectorIndex] == FormatConstants.EndOfChain) info = "End of Chain";
                stb.Append(string.Format("Sector [{0}] \t\t {1} \t{2}\r\n", sectorIndex, m_sectorChain[sectorIndex], info));
            }
            return stb.ToString();
        }

        public void PadToSectors(int val)
        {
            // Appends entries until the table fills val sectors of 128 entries. An appended entry
            // whose place in the appended run is a multiple of 128, counting from 1, gets the
            // end-of-chain mark and the rest get the free mark. From an empty table with val 2,
            // the 128th and 256th appended entries are end-of-chain. A table already that long
            // gets nothing.
            int missing = val * 128 - m_sectorChain.Count;
            for (int i = 0; i < missing; i++)
            {
                if ((i + 1) % 128 == 0 && i > 0)
                    m_sectorChain.Add(FormatConstants.EndOfChain);
                else
                    m_sectorChain.Add(FormatConstants.FreeSector);
            }
        }

        public void AddSectors(int[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                m_sectorChain.Add(data[i]);
            }
        }
    }

}
