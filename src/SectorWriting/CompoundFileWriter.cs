/*
 * Lays out a compound file through one BinaryWriter: sector ids come from a counter that only
 * counts up, and sector n starts at byte 512 + n * SectorSize, after the header. Streams reserve
 * and fill their sectors through ReserveStreamSectors and WriteStreamData; LinkStreamChains turns
 * each stream's chain into allocation table entries, WriteDirectory appends the directory sectors
 * and writes the entries, WriteFatAllocation sizes the table and places its sectors, and WriteFat
 * writes it. These later steps share the table held by the document, appending to it in turn, and
 * WriteFat starts at the first table sector that WriteFatAllocation stores in the header.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DirectoryEntries;
using ByteHelpers;
using CompoundFileConstants;
using Devart.DbForge.CompoundFile;

namespace SectorWriting
{
    internal class CompoundFileWriter
    {
        private BinaryWriter m_Writer;
        private CompoundDocument m_CompoundDocument;
        /// <summary>
        /// Starts at -1 so the first NextFreeSector returns sector 0.
        /// </summary>
        private int m_LastSector = -1;

        public CompoundFileWriter(Stream stream, CompoundDocument compoundDocument)
        {
            // The encoding only affects char and string writes.
            this.m_Writer = new BinaryWriter(stream, Encoding.Unicode);
            this.m_CompoundDocument = compoundDocument;
        }

        public BinaryWriter GetWriter()
        {
            return this.m_Writer;
        }

        public static void WriteBytes(BinaryWriter bw, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                bw.Write(data[i]);
            }
        }

        public static void WriteInts(BinaryWriter bw, int[] data)
        {
            // Each int goes out as four little-endian bytes.
            for (int i = 0; i < data.Length; i++)
            {
                bw.Write(data[i]);
            }
        }

        public void ReserveStreamSectors(OleStream oleStream)
        {
            // Takes eight ids in a row from the counter, adds them to the stream's chain and
            // zeroes them with eight 512-byte writes from the first one's position, which land in
            // the reserved sectors because the ids are consecutive.
            long position = 0;
            int sectorIndex = 0;
            byte[] zeroBuffer = new byte[512];

            sectorIndex = NextFreeSector();
            position = CalculatedPositionInFile(sectorIndex);
            oleStream.SidChain.Add(sectorIndex);
            this.m_Writer.BaseStream.Position = position;
            // The first id was taken before the loop so the position could be set from it; pass 0
            // only writes.
            for (int i = 0; i < 8; i++)
            {
                if (i > 0)
                {
                    sectorIndex = NextFreeSector();
                    oleStream.SidChain.Add(sectorIndex);
                }

                this.m_Writer.Write(zeroBuffer);
            }
        }

        public void WriteStreamData(OleStream oleStream, byte[] block)
        {
            // Needs the stream's cursor on a chain element, which OleStream.Write arranges on its
            // first call.
            int sectorIndex = oleStream.SidChain[oleStream.CurChainIndex];

            this.m_Writer.BaseStream.Position =
				CalculatedPositionInFile(sectorIndex) + oleStream.SectorOffset;
            int offset = 0;

            // Both branches consume the whole block, so the body runs once for a non-empty block
            // and not at all for an empty one.
            while (offset < block.Length)
            {
                byte[] buf = block;
                // A block of 600 bytes at offset 500 with 512-byte sectors is split: 12 bytes end
                // the current sector, 512 fill the next and 76 start the one after, leaving
                // SectorOffset at 76.
                if (block.Length + oleStream.SectorOffset > this.m_CompoundDocument.GetHeader().SectorSize)
                {
                    int blockOffset = 0;
                    int blockLen = block.Length;
                    while (blockLen != 0)
                    {
                        // The first piece only tops up the current sector; later pieces take whole
                        // sectors, and the last is cut to what is left.
                        if (blockOffset == 0)
                            blockOffset = this.m_CompoundDocument.GetHeader().SectorSize - oleStream.SectorOffset;
                        else
                            blockOffset = this.m_CompoundDocument.GetHeader().SectorSize;

                        if (blockOffset > blockLen)
                            blockOffset = blockLen;
                        blockLen -= blockOffset;

                        buf = new byte[blockOffset];
                        ByteArrayUtils.CopyBytes(block, buf, offset, blockOffset);
                        offset += blockOffset;
                        this.m_Writer.BaseStream.Position =
                            CalculatedPositionInFile(oleStream.SidChain[oleStream.CurChainIndex]) + oleStream.SectorOffset;
                        // A piece that reaches the sector end moves the cursor to the next sector,
                        // appending a new one when the chain is exhausted.
                        if ((blockOffset == this.m_CompoundDocument.GetHeader().SectorSize) ||
                            (blockOffset == this.m_CompoundDocument.GetHeader().SectorSize - oleStream.SectorOffset))
                        {
                            oleStream.SectorOffset = 0;
                            if (oleStream.CurChainIndex < oleStream.SidChain.Count - 1)
                            {
                                oleStream.NextChain();
                            }
                            else
                            {
                                sectorIndex = NextFreeSector();
                                oleStream.SidChain.Add(sectorIndex);
                                oleStream.NextChain();
                            }
                        }
                        else
                        {
                            oleStream.SectorOffset += blockOffset;
                        }
                        // Each piece is written at the position of its own sector, set above
                        // before the cursor moved.
                        this.m_Writer.Write(buf);
                    }
                }
                else
                {
                    // A block that exactly fills the sector leaves SectorOffset at SectorSize
                    // without moving on; the next write then takes the split path with a
                    // zero-length first piece, which moves the cursor before any data goes out.
                    oleStream.SectorOffset += block.Length;
                    this.m_Writer.Write(buf);
                    offset += block.Length;
                }
            }
        }

        public void LinkStreamChains()
        {
            // Pads the table with free marks until it has an entry for every sector id handed out
            // so far, so chains built from those ids can be indexed in it.
            while (this.m_CompoundDocument.GetFatSectors().Sectors().Count <= GetLastSectorIndex())
                this.m_CompoundDocument.GetFatSectors().Sectors().Add(FormatConstants.FreeSector);
            for (int i = 0; i < this.m_CompoundDocument.GetDirectoryTree().Count; i++)
            {
                OleStream oleStream = this.m_CompoundDocument.GetDirectoryTree()[i].GetStream();

                // Entries whose stream has length 0 keep their stored length and first sector.
                if (oleStream.Length != 0)
                {
                    this.m_CompoundDocument.GetDirectoryTree()[i].SetStreamLength(oleStream.Length);
                    this.m_CompoundDocument.GetDirectoryTree()[i].SetFirstSectorId(oleStream.SidChain[0]);
                }

                // For a chain 3, 4, 5, 10 this stores 4 at entry 3, 5 at entry 4, 10 at entry 5
                // and the end-of-chain mark at entry 10.
                for (int sectorIndex = 0; sectorIndex < oleStream.SidChain.Count; sectorIndex++)
                {
                    //last sector in chain
                    if (oleStream.SidChain.Count - 1 == sectorIndex)
                    {
                        // The last sector of each chain is marked end-of-chain; all others point
                        // to the next sector, each stored at its own sector's index.
                        this.m_CompoundDocument.GetFatSectors().Sectors()[oleStream.SidChain[sectorIndex]] = FormatConstants.EndOfChain;
                    }
                    else
                    {
                        this.m_CompoundDocument.GetFatSectors().Sectors()[oleStream.SidChain[sectorIndex]] = oleStream.SidChain[sectorIndex + 1];
                    }
                }
            }
        }

        public void WriteDirectory()
        {
            int firstDirectorySector = NextFreeSector();

            this.m_CompoundDocument.GetHeader().FirstDirectorySector = firstDirectorySector;

            // Each entry takes 128 bytes, so 5 entries need 640 bytes, two 512-byte sectors.
            int sectorCountForWrite =
				ByteArrayUtils.DivideRoundUp(this.m_CompoundDocument.GetDirectoryTree().Count * 128,
					this.m_CompoundDocument.GetHeader().SectorSize);
            // Starts from 1 because the first sector was taken above; this keeps the directory
            // sectors consecutive.
            for (int sectorIndex = 1; sectorIndex < sectorCountForWrite; sectorIndex++)
                NextFreeSector();

            // Add appends, so these entries sit at the directory sectors' own indices only when
            // the table's count equals firstDirectorySector, as right after LinkStreamChains
            // padded it. With first sector 40 and two sectors, entry 40 gets 41 and entry 41 gets
            // end-of-chain.
            for (int sectorIndex = 0; sectorIndex < sectorCountForWrite; sectorIndex++)
            {
                if (sectorIndex == sectorCountForWrite - 1)
                {
                    this.m_CompoundDocument.GetFatSectors().Sectors().Add(FormatConstants.EndOfChain);
                }
                else
                {
                    // Directory sectors are linked as consecutive indices after the first one,
                    // all reserved above.
                    this.m_CompoundDocument.GetFatSectors().Sectors().Add(firstDirectorySector + 1 + sectorIndex);
                }
            }

            this.m_Writer.BaseStream.Position =
				CalculatedPositionInFile(firstDirectorySector);

            // Entries are written back to back from the first directory sector, running on into
            // the following consecutive sectors.
            for (int directoryEntryIndex = 0;
                 directoryEntryIndex < this.m_CompoundDocument.GetDirectoryTree().Count;
                 directoryEntryIndex++)
            {
                WriteDirectoryEntry(this.m_CompoundDocument.GetDirectoryTree()[directoryEntryIndex]);
            }
        }

        public void WriteDirectoryEntry(DirectoryEntry directoryEntry)
        {
            // Fields go out in fixed order with nothing between them; each field's width follows
            // its getter's return type, so changing one shifts every later field. The closing 0 is
            // a four-byte int.
            this.m_Writer.Write(directoryEntry.GetNameBuffer());
            this.m_Writer.Write(directoryEntry.GetNameSize());
            this.m_Writer.Write(directoryEntry.GetEntryType());
            this.m_Writer.Write(directoryEntry.GetNodeColor());
            this.m_Writer.Write(directoryEntry.GetLeftChildId());
            this.m_Writer.Write(directoryEntry.GetRightChildId());
            this.m_Writer.Write(directoryEntry.GetChildId());
            this.m_Writer.Write(directoryEntry.GetClassId().ToByteArray());
            this.m_Writer.Write(directoryEntry.GetUserFlags());
            this.m_Writer.Write(directoryEntry.GetCreationTime().ToFileTime());
            this.m_Writer.Write(directoryEntry.GetModificationTime().ToFileTime());
            this.m_Writer.Write(directoryEntry.GetFirstSectorId());
            this.m_Writer.Write(directoryEntry.GetStreamLength());
            this.m_Writer.Write(0);
        }

        public void WriteFatAllocation()
        {
            // Each table sector holds 128 entries, and the table sectors need entries of their
            // own, so the count is computed again, and raised until they fit. For example,
            // 200 entries give 2 sectors, then 202 entries still give 2.
            int totalBATSizeInSectors =
				ByteArrayUtils.DivideRoundUp(this.m_CompoundDocument.GetFatSectors().Sectors().Count, 128);
            //because the BAT sector need a BAT sector too, we will fix this here !
            totalBATSizeInSectors =
				ByteArrayUtils.DivideRoundUp(this.m_CompoundDocument.GetFatSectors().Sectors().Count + totalBATSizeInSectors, 128);
            while (this.m_CompoundDocument.GetFatSectors().Sectors().Count + totalBATSizeInSectors > totalBATSizeInSectors * 128)
                totalBATSizeInSectors++;

            // Up to 109 table sectors fit in the header's array, so no overflow sectors are
            // needed.
            if (totalBATSizeInSectors <= 109)
            {
                // With no overflow, the first sector of the Difat table is set to the end-of-chain
                // mark.
                this.m_CompoundDocument.GetDifatSectors().SetFirstSector(FormatConstants.EndOfChain);
                // Only this id comes from the counter; the table sectors are numbered on from it
                // so they lie back to back, which WriteFat needs, as it writes the whole table
                // from the first.
                int lowerSectorAvailable = NextFreeSector();

                for (int sectorIndex = 0; sectorIndex < totalBATSizeInSectors; sectorIndex++)
                {
                    this.m_CompoundDocument.GetHeader().Difat[sectorIndex] = lowerSectorAvailable++;
                }

                return;
            }

            //still fix the problem above here
            int satMasterChainFreeSectors = 0;
            // The overflow sectors take table entries too, which may need more table sectors:
            // repeat until the count agrees with the one WriteFat makes.
            for (int countedSectors = 0; countedSectors != totalBATSizeInSectors; )
            {
                countedSectors = totalBATSizeInSectors;
                // Overflow sectors hold the ids beyond the header's 109 slots, 128 per sector,
                // counted again to include themselves: 300 table sectors leave 191, which needs 2
                // overflow sectors, and 193 still needs 2.
                satMasterChainFreeSectors =
                    ByteArrayUtils.DivideRoundUp(totalBATSizeInSectors - 109, 128);
                satMasterChainFreeSectors =
                    ByteArrayUtils.DivideRoundUp(totalBATSizeInSectors - 109 + satMasterChainFreeSectors, 128);
                while (this.m_CompoundDocument.GetFatSectors().Sectors().Count + satMasterChainFreeSectors + totalBATSizeInSectors > totalBATSizeInSectors * 128)
                    totalBATSizeInSectors++;
            }

            // The overflow sectors start at the id taken here and the table sectors follow right
            // after them; GetLastSectorIndex returns that same id, since NextFreeSector was just
            // called.
            int lowerSectorAvailableInBAT = NextFreeSector() + satMasterChainFreeSectors;
            int sectorIndexSatMasterChain = GetLastSectorIndex();
            // Gives the overflow table 128 entries per overflow sector, with the end-of-chain mark
            // in every 128th slot.
            this.m_CompoundDocument.GetDifatSectors().PadToSectors(satMasterChainFreeSectors);


            // The first 109 table sector ids go into the header and later ones into the overflow
            // table's free slots; a slot holding the end-of-chain mark from padding gets a fresh
            // id from the counter instead.
            for (int sectorIndex = 0; sectorIndex < totalBATSizeInSectors + satMasterChainFreeSectors - 1; sectorIndex++)
            {
                if (sectorIndex < 109)
                {
                    this.m_CompoundDocument.GetHeader().Difat[sectorIndex] = lowerSectorAvailableInBAT++;
                }
                else
                {
                    if (this.m_CompoundDocument.GetDifatSectors().Sectors()[sectorIndex - 109] !=
                        FormatConstants.EndOfChain)
                    {
                        this.m_CompoundDocument.GetDifatSectors().Sectors()[sectorIndex - 109] =
							lowerSectorAvailableInBAT++;
                    }
                    else
                    {
                        this.m_CompoundDocument.GetDifatSectors().Sectors()[sectorIndex - 109] =
                            NextFreeSector();
                    }
                }
            }

            // Appends one overflow-sector mark per overflow sector to the allocation table.
            for (int i = 0; i < satMasterChainFreeSectors; i++)
            {
                this.m_CompoundDocument.GetFatSectors().Sectors().Add(FormatConstants.DifatSector);
            }

            // The overflow table is written from its first sector, and that id is recorded as its
            // start.
            this.m_Writer.BaseStream.Position = CalculatedPositionInFile(sectorIndexSatMasterChain);
            this.m_CompoundDocument.GetDifatSectors().SetFirstSector(sectorIndexSatMasterChain);

            for (int sectorIndex = 0; sectorIndex < this.m_CompoundDocument.GetDifatSectors().Sectors().Count; sectorIndex++)
            {
                this.m_Writer.Write(this.m_CompoundDocument.GetDifatSectors().Sectors()[sectorIndex]);
            }
        }

        public void WriteFat()
        {
            // Writes the whole table from the first sector recorded in the header, running on
            // through the following sectors.
            int firstSectorIndex = this.m_CompoundDocument.GetHeader().Difat[0];
            this.m_Writer.BaseStream.Position = CalculatedPositionInFile(firstSectorIndex);

            // Same count as WriteFatAllocation: 300 entries give 3 sectors, and 303 still give 3.
            int totalBATSize = ByteArrayUtils.DivideRoundUp(this.m_CompoundDocument.GetFatSectors().Sectors().Count, 128);
            //because the BAT sector need a BAT sector too, we will fix this here !
            totalBATSize = ByteArrayUtils.DivideRoundUp(this.m_CompoundDocument.GetFatSectors().Sectors().Count + totalBATSize, 128);
            while (this.m_CompoundDocument.GetFatSectors().Sectors().Count + totalBATSize > totalBATSize * 128)
                totalBATSize++;

            // The table's own sectors get table-sector marks; with 300 entries this makes 303,
            // then padding adds 81 to reach 384 entries, 1536 bytes.
            for (int sectorIndex = 0; sectorIndex < totalBATSize; sectorIndex++)
            {
                this.m_CompoundDocument.GetFatSectors().Sectors().Add(FormatConstants.FatSector);
            }

            // Pads the table with free-sector marks to a whole number of 128-entry sectors.
            int sectorsForWrites = totalBATSize * 128 - this.m_CompoundDocument.GetFatSectors().Sectors().Count;

            for (int sectorIndex = 0; sectorIndex < sectorsForWrites; sectorIndex++)
            {
                this.m_CompoundDocument.GetFatSectors().Sectors().Add(FormatConstants.FreeSector);
            }

            for (int sectorIndex = 0;
                 sectorIndex < this.m_CompoundDocument.GetFatSectors().Sectors().Count;
                 sectorIndex++)
            {
                this.m_Writer.Write(this.m_CompoundDocument.GetFatSectors().Sectors()[sectorIndex]);
            }
        }

        public int NextFreeSector()
        {
            // Ids are handed out once each, in increasing order, and never reused.
            return ++this.m_LastSector;
        }

        /// <summary>
        /// Returns -1 before any sector has been handed out.
        /// </summary>
        public int GetLastSectorIndex() { return this.m_LastSector; }

        private long CalculatedPositionInFile(int sectorIndex)
        {
            // The first 512 bytes hold the header; with 512-byte sectors, sector 3 starts at 512 *
            // 3 + 512 = 2048.
            return (this.m_CompoundDocument.GetHeader().SectorSize * sectorIndex) + 512;
        }
    }
}
