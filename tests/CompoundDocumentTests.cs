/*
 * Checks a compound file writer and reader by round-tripping named streams through memory and
 * inspecting the raw bytes. Write fills a new document, optionally in interleaved pieces, Read
 * opens the bytes and collects every stream by name, and AssertReadBack compares them with
 * regenerated Data. Other tests read header fields, walk the directory tree or count FAT list
 * entries by offset in 512-byte sectors, and one builds a file by hand to test reading from the
 * mini stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Devart.DbForge.CompoundFile;
using Xunit;

namespace Tests
{
    public class CompoundDocumentTests
    {
        /// <summary>
        /// The pattern repeats every 251 bytes, which does not divide 512, and the seed shifts it
        /// per stream, so bytes read from the wrong sector or stream show up as a mismatch.
        /// </summary>
        static byte[] Data(int size, int seed) => Enumerable.Range(0, size).Select(i => (byte)(seed * 31 + i % 251)).ToArray();

        // Writes the streams one piece each in turn, so pieces smaller than a stream interleave them.
        static byte[] Write(string[] names, int[] sizes, int piece = int.MaxValue)
        {
            var document = new CompoundDocument();
            var file = new MemoryStream();
            document.CreateDocfile(file);
            OleStream[] streams = names.Select(document.CreateStream).ToArray();
            // With the default piece the loop runs once, since the next at is int.MaxValue; with
            // 512, each round writes one slice of every stream not yet finished.
            for (int at = 0; sizes.Any(size => size > at); at += piece)
                for (int k = 0; k < names.Length; k++)
                    if (sizes[k] > at) streams[k].Write(Data(sizes[k], k).Skip(at).Take(piece).ToArray());
            document.WriteDocFile();
            return file.ToArray();
        }

        static Dictionary<string, byte[]> Read(byte[] file)
        {
            var document = new CompoundDocument();
            document.OpenDocfile(new MemoryStream(file));
            return document.GetDirectories().ToDictionary(name => name, document.GetDirectoryData);
        }

        static void AssertReadBack(string[] names, int[] sizes, Dictionary<string, byte[]> read)
        {
            Assert.Equal(names.OrderBy(n => n), read.Keys.OrderBy(n => n));
            for (int k = 0; k < names.Length; k++)
                Assert.Equal(Data(sizes[k], k), read[names[k]]);
        }

        static int Int(byte[] file, int at) => BitConverter.ToInt32(file, at);

        [Fact]
        public void WritesStreamsAndReadsThemBack()
        {
            string[] names = { "Summary", "Data", "Log" };
            int[] sizes = { 4096, 5000, 12345 };
            AssertReadBack(names, sizes, Read(Write(names, sizes)));
        }

        // A reader that looks a name up by searching the directory tree (this writer keeps the directory sectors together).
        static bool FoundByTreeSearch(byte[] file, string name)
        {
            // Sector s starts at 512 + 512 * s after the header; the root is entry 0, so its field
            // at offset 76 gives the top of the tree.
            int directory = 512 + 512 * Int(file, 0x30), id = Int(file, directory + 76);
            while (id >= 0)
            {
                int at = directory + 128 * id;
                string entry = Encoding.Unicode.GetString(file, at, BitConverter.ToUInt16(file, at + 64) - 2);
                // Length decides first and upper-cased ordinal text only then, so "CC" sorts after
                // "E" and "a" is compared as "A"; offsets 68 and 72 are then the left and right
                // child.
                int order = name.Length != entry.Length ? name.Length - entry.Length : string.CompareOrdinal(name.ToUpperInvariant(), entry.ToUpperInvariant());
                if (order == 0) return true;
                id = Int(file, at + (order < 0 ? 68 : 72));
            }
            return false;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(5)]
        public void NoneOrFourAndMoreStreamsAreFoundAndReadBack(int count)
        {
            string[] names = new[] { "E", "D", "CC", "B", "a" }.Take(count).ToArray();
            int[] sizes = names.Select((n, k) => 4096 + k).ToArray();
            byte[] file = Write(names, sizes);
            AssertReadBack(names, sizes, Read(file));
            Assert.All(names, name => Assert.True(FoundByTreeSearch(file, name), name));
        }

        [Fact]
        public void SizesOnAndAcrossSectorBoundariesReadBack()
        {
            string[] names = { "Eight", "EightAndOne", "Nine", "NineAndOne" };
            int[] sizes = { 4096, 4097, 4608, 4609 };
            AssertReadBack(names, sizes, Read(Write(names, sizes)));
            // A shorter stream keeps its eight sectors: it reads back zero-padded to 4096 bytes.
            byte[] small = Read(Write(new[] { "Small" }, new[] { 100 }))["Small"];
            Assert.Equal(Data(100, 0).Concat(new byte[3996]), small);
        }

        [Theory]
        [InlineData(512)]
        [InlineData(700)]
        public void StreamsWrittenInTurnReadBack(int piece)
        {
            string[] names = { "A", "B", "C" };
            int[] sizes = { 5000, 6000, 4500 };
            AssertReadBack(names, sizes, Read(Write(names, sizes, piece)));
        }

        [Fact]
        public void ReadsSmallStreamsFromTheMiniStream()
        {
            // As other writers make it: sector 0 FAT, 1 directory, 2 mini FAT, 3 mini stream ("Small"), 4-13 "Large".
            byte[] small = Data(100, 0), large = Data(5000, 1);
            var w = new BinaryWriter(new MemoryStream());
            w.Write(0xE11AB1A1E011CFD0); w.Write(new byte[16]); w.Write(0x0009FFFE0003003E);
            // Twelve ints and 108 entries of -1 fill the header to 512 bytes, putting 1 at 0x2C
            // and 0x30, no list sectors at 0x48, and sector 0 as the first FAT entry at 0x4C.
            foreach (int v in new[] { 6, 0, 0, 1, 1, 0, 4096, 2, 1, -2, 0, 0 }.Concat(Enumerable.Repeat(-1, 108))) w.Write(v);
            int[] fat = Enumerable.Repeat(-1, 128).ToArray();
            // -2 ends a chain, so sectors 1, 2 and 3 hold one sector each, while 4 through 12 each
            // point to the next and Large spans 4 to 13, 5120 bytes.
            fat[0] = -3; fat[1] = fat[2] = fat[3] = fat[13] = -2;
            for (int i = 4; i < 13; i++) fat[i] = i + 1;
            foreach (int v in fat) w.Write(v);
            // Each entry is 128 bytes: 64 of name, length, two one-byte fields, left, right and
            // child ids, 36 zero bytes, start, size and a final 0; four entries fill one sector.
            foreach (var (name, type, left, child, start, size) in new[] { ("Root Entry", 5, -1, 1, 3, 128), ("Small", 2, 2, -1, 0, 100), ("Large", 2, -1, -1, 4, 5000), ("", 0, -1, -1, 0, 0) })
            {
                w.Write(Encoding.Unicode.GetBytes(name.PadRight(32, '\0')));
                w.Write((short)(name.Length == 0 ? 0 : name.Length * 2 + 2)); w.Write((byte)type); w.Write((byte)1);
                w.Write(left); w.Write(-1); w.Write(child); w.Write(new byte[36]); w.Write(start); w.Write(size); w.Write(0);
            }
            // Small's mini chain runs 0 then 1 and ends, two mini sectors of the root's 128-byte
            // mini stream holding its 100 bytes.
            foreach (int v in new[] { 1, -2 }.Concat(Enumerable.Repeat(-1, 126))) w.Write(v);
            w.Write(small); w.Write(new byte[512 - small.Length]); w.Write(large); w.Write(new byte[5120 - large.Length]);

            var read = Read(((MemoryStream)w.BaseStream).ToArray());
            Assert.Equal(small, read["Small"]);
            Assert.Equal(large, read["Large"]);
        }

        [Theory]
        [InlineData(13841)]
        [InlineData(13969)]
        [InlineData(29971)]
        public void FatSectorsPastTheHeaderAreCountedAndListed(int sectors)
        {
            byte[] file = Write(new[] { "Big" }, new[] { sectors * 512 - 100 });
            int fatSectors = Int(file, 0x2C), difatSectors = Int(file, 0x48);
            int listed = Enumerable.Range(0, 109).Count(i => Int(file, 0x4C + 4 * i) >= 0);
            // A list sector's last int, at 512 + 512 * s + 508 = 1020 + 512 * s, names the next
            // one; its other 127 ints are FAT entries.
            for (int n = 0, s = Int(file, 0x44); n < difatSectors; n++, s = Int(file, 1020 + 512 * s))
                listed += Enumerable.Range(0, 127).Count(i => Int(file, 512 + 512 * s + 4 * i) >= 0);
            Assert.Equal(fatSectors, listed);
            // Past the 109 header entries each list sector adds 127, rounded up: 110 FAT sectors
            // need 1, 236 need 1, 237 need 2.
            Assert.Equal(Math.Max(0, (fatSectors - 109 + 126) / 127), difatSectors);
            Assert.True(Data(sectors * 512 - 100, 0).SequenceEqual(Read(file)["Big"]));
        }
    }
}
