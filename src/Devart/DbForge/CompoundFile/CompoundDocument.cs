/*
 * Parses and builds compound documents around one shared instance. OpenDocfile reads in this
 * order: header, DIFAT, FAT, mini FAT, directory stream, root entry, mini stream, then child
 * entries. Each step depends on tables filled by the steps before it. CreateDocfile instead sets
 * up an empty header, root entry and tables for the writer, and WriteDocFile flushes them. Helper
 * classes receive this instance and reach the shared header, tables, reader and writer through the
 * internal getters. A document is used either with a reader (opened) or a writer (created), and
 * Dispose releases only the reader.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using CompoundHeader;
using SectorAllocation;
using SectorAccess;
using SectorWriting;
using CompoundDirectory;
using DirectoryEntries;
using CompoundFileConstants;
namespace Devart.DbForge.CompoundFile
{
    /// <summary>
    /// Class, that implements methods of Compound Docfile format. 
    /// This is the main class of the library.
    /// </summary>
    public class CompoundDocument : IDisposable
    {
        #region Members
        /// <summary>
        /// Header of the compound file.
        /// </summary>
        private FileHeader header;
        /// <summary>
        /// DIFAT table.
        /// </summary>
        private SectorTable difatTable;
        /// <summary>
        /// File Allocation Table [collection of SectorIDs, sequence represents sector chain].
        /// File can consist of several sectors.
        /// Sector chains is represented by SFAT so:
        /// EntryStart sector value (from Directory entry) -> 
        /// -> SFAT contains this sector value and points to 
        /// the next sector so far. So we are getting full sector 
        /// chain of this file.
        /// </summary>
        private SectorTable fatTable;
        /// <summary>
        /// Mini File Allocation Table [collection of SectorIDs, sequence represents sector chain].
        /// Streams shorter than the mini stream cutoff are stored inside the mini stream
        /// as small fragments, and their chains are kept here.
        /// </summary>
        private SectorTable miniFatTable;
        /// <summary>
        /// Compound file's directory tree. 
        /// </summary>
        private DirectoryTree directoryTree;
        /// <summary>
        /// Document sector reader. 
        /// </summary>
        private SectorReader reader;
        /// <summary>
        /// Document writer. 
        /// </summary>
        private CompoundFileWriter writer;
        /// <summary>
        /// Mini stream. 
        /// </summary>
        private Stream miniStream;
        /// <summary>
        /// Directory stream. 
        /// </summary>
        private Stream directoryStream;
        #endregion
        #region Properties
        /// <summary>
        /// These getters return the live objects, not copies. Each stays null until OpenDocfile or
        /// CreateDocfile sets it: GetReader is null on a created document, GetWriter on an opened
        /// one, and GetMiniFatSectors after CreateDocfile.
        /// </summary>
        internal FileHeader GetHeader()
        {
            return header;
        }
        internal SectorTable GetDifatSectors()
        {
            return difatTable;
        }
        internal SectorTable GetFatSectors()
        {
            return fatTable;
        }
        internal SectorTable GetMiniFatSectors()
        {
            return miniFatTable;
        }
        internal DirectoryTree GetDirectoryTree()
        {
            return directoryTree;
        }
        internal SectorReader GetReader()
        {
            return reader;
        }
        internal CompoundFileWriter GetWriter()
        {
            return writer;
        }
        /// <summary>
        /// Null when the opened root entry has a stream length of 0, and always null on a created
        /// document.
        /// </summary>
        internal Stream GetMiniStream()
        {
            return miniStream;
        }
        #endregion
        /// <summary>
        /// Basic constructor.
        /// </summary>
        public CompoundDocument()
        { }
        /// <summary>
        /// Releases the reader used by the CompoundDocument instance. 
        /// </summary>
        public void Dispose()
        {
            // The writer is not released here; WriteDocFile closes it instead.
            Dispose(true);
        }
        private void Dispose(bool disposing)
        {
            // The reader is null for created documents and before OpenDocfile, so the null check
            // lets Dispose run in either case.
            if (disposing && reader != null)
            {
                reader.Dispose();
            }
        }
        /// <summary>
        /// Opens docFile from a stream. 
        /// </summary>
        /// <param name="stream">Stream holding the file user works with.</param>
        public void OpenDocfile(Stream stream)
        {
            //Initialize sector reader, used to read data from the file.
            this.reader = new SectorReader(stream, this);
            //Read header.
            header = FileHeader.ReadFrom(this.reader.Reader);
            // Validation must come first because every later step uses sector ids and sizes from
            // the header.
            if (!header.Validate())
            {
                throw new ArgumentException("Invalid compound file");
            }
            //Read DifatTable.
            ReadDifatTable();
            //Read FatTable.
            ReadFatTable();
            //Read mini FatTable.
            ReadMiniFatTable();
            //Initialize directory stream, used to read data from the directory objects.
            directoryStream = new MemoryStream(this.reader.ReadStreamBytes(header.FirstDirectorySector));
            //Read Directory Tree.
            directoryTree = new DirectoryTree(this);
            // The root is loaded before anything else in the tree because its first sector and
            // stream length locate the mini stream read next.
            directoryTree.LoadRoot(directoryStream, this.reader);
            if (directoryTree.Root.GetStreamLength() > 0)
            {
                // The mini stream is buffered in memory starting at the root's first sector and
                // limited to the root's stream length.
                miniStream = new MemoryStream(this.reader.ReadStreamBytesLimited(directoryTree.Root.GetFirstSectorId(), directoryTree.Root.GetStreamLength()));
            }
            //Initialize directory dictionary with actual data.
            directoryTree.LoadChildren(directoryStream, this.reader);
        }
        /// <summary>
        /// Creates docFile in a stream. 
        /// </summary>
        /// <param name="stream">Stream to create the file in. </param>
        public void CreateDocfile(Stream stream)
        {
            //Initialize writer object, used to write data in files.
            this.writer = new CompoundFileWriter(stream, this);
            //Create new file. So initialize the following data:
            header = new FileHeader();
            // The root entry is created before the tables. miniFatTable is not set here, so it
            // stays null for created documents.
            directoryTree = new DirectoryTree(this);
            directoryTree.CreateRootEntry();
            difatTable = new SectorTable();
            fatTable = new SectorTable();

        }
        /// <summary>
        /// Checks, that directory exists.
        /// </summary>
        /// <param name="directoryName">Directory name to check. </param>
        /// <returns>TRUE - if directory exists, FALSE - else. </returns>
        public bool IsDirectoryExist(string directoryName)
        {
            // Searches only the root's direct children, by the key under which each entry sits in
            // the root's dictionary.
            return directoryTree.Root.GetChildren().ContainsKey(directoryName);
        }
        /// <summary>
        /// Returns directory data by name.
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public byte[] GetDirectoryData(string directoryName)
        {
            // Throws KeyNotFoundException when the key is absent. The entry's data is read lazily
            // on the first call and cached for later calls.
            return directoryTree.Root.GetChildren()[directoryName].GetStreamData();
        }
        /// <summary>
        /// Gets list of the names of all directories. 
        /// </summary>
        /// <returns></returns>
        public string[] GetDirectories()
        {
            // The array is sized from the same dictionary it is filled from. Names come from each
            // entry's GetName, in the dictionary's enumeration order.
            string[] directories = new string[directoryTree.Root.GetChildren().Count];
            int i = 0;
            foreach (KeyValuePair<string, DirectoryEntry> pair in directoryTree.Root.GetChildren())
            {
                directories[i++] = pair.Value.GetName();
            }
            return directories;
        }
        /// <summary>
        /// Writes content to doc file. 
        /// </summary>
        public void WriteDocFile()
        {
            // The header is written last, at offset 0, because its FAT count, DIFAT count and
            // first DIFAT sector are read from the tables only after these writer steps have
            // filled them.
            writer.LinkStreamChains();
            writer.WriteDirectory();
            writer.WriteFatAllocation();
            writer.WriteFat();
            //Write data to header. 
            header.FatSectorCount = fatTable.FatSectorCount();
            header.DifatSectorCount = difatTable.FatSectorCount();
            header.FirstDifatSector = difatTable.GetFirstSector();
            // Rewinds so the header overwrites the start of the output after all sectors have been
            // written.
            writer.GetWriter().BaseStream.Position = 0;
            //And write header.
            header.WriteHeader(writer.GetWriter());
            //Close writer.
            writer.GetWriter().Close();
        }
        /// <summary>
        /// Creates OleStream instance.
        /// </summary>
        /// <returns></returns>
        public OleStream CreateStream(string name)
        {
            // Meant for created documents: every new DirectoryEntry builds its OleStream from
            // GetWriter(), which is null on an opened document.
            return directoryTree.CreateStream(name);
        }
        /// <summary>
        /// Reads DifatTable.
        /// </summary>
        private void ReadDifatTable()
        {
            // Starts from the DIFAT ids held inside the header. Ids from extra DIFAT sectors are
            // appended after them.
            difatTable = new SectorTable(header.Difat);
            // With no extra DIFAT sectors, the header's ids are the whole table.
            if (header.DifatSectorCount == 0)
                return;
            int currentDifatSectorId = header.FirstDifatSector;
            HashSet<int> visitedSectors = new HashSet<int>();
            // The visited set turns a chain that loops back on itself into an "Invalid compound
            // file" error instead of an endless loop.
            while ((currentDifatSectorId != FormatConstants.EndOfChain) &&  //Terminator of the sector chain.
                (currentDifatSectorId != FormatConstants.FreeSector))     //Free sector id.
            {
                //Each difat sector may appear only once in the chain.
                if (!visitedSectors.Add(currentDifatSectorId))
                {
                    throw new ArgumentException("Invalid compound file");
                }
                //Read next block of difat data.
                int[] ids = reader.ReadIntSector(currentDifatSectorId);
                //Set next readable block id.
                currentDifatSectorId = ids[ids.Length - 1];
                //Actual ids are 127 in ammount.
                ids[ids.Length - 1] = FormatConstants.EndOfChain;
                //Save readed ids
                difatTable.AddSectors(ids);
            }
        }
        /// <summary>
        /// Reads FatTable.
        /// </summary>
        private void ReadFatTable()
        {
            // The constructor gets FatSectorCount * SectorSize / 4, the number of 4-byte ids those
            // sectors hold. For example, 2 sectors of 512 bytes give 256.
            fatTable = new SectorTable((header.FatSectorCount * header.SectorSize) / 4);
            foreach (int id in difatTable.Sectors())
            {
                // Free slots and end-of-chain slots, including the replaced link slots, are
                // skipped. Every other id is read as a FAT sector, and its ids are appended in
                // DIFAT order.
                if ((id != FormatConstants.FreeSector) && (id != FormatConstants.EndOfChain))
                {
                    fatTable.Sectors().AddRange(reader.ReadIntSector(id));
                }
            }
            
        }
        /// <summary>
        /// Reads mini fat table.
        /// </summary>
        private void ReadMiniFatTable()
        {
            // sector chain that contains mini FAT table
            int[] sectorIds = reader.ReadIntChain(header.FirstMiniFatSector).ToArray();
            // Must run after ReadFatTable, since the mini FAT sectors are reached by following a
            // chain that starts at FirstMiniFatSector.
            miniFatTable = new SectorTable(sectorIds);
        }
    }
}
