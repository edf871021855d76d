using System;
using System.IO;
using System.Text;
using Devart.DbForge.CompoundFile;

namespace Examples
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "compound":
                    return Compound(args[1]);
                default:
                    Console.WriteLine("usage: Examples.exe compound <file>");
                    return 1;
            }
        }

        /// <summary>
        /// Writes a compound file with a few streams, opens it again and prints each stream's name
        /// and size. The writer keeps every stream at eight sectors (4096 bytes) or more, so a
        /// stream of a few bytes reads back as 4096 bytes, zero-padded.
        /// </summary>
        private static int Compound(string path)
        {
            CompoundDocument document = new CompoundDocument();
            document.CreateDocfile(new FileStream(path, FileMode.Create));
            document.CreateStream("Title").Write(Encoding.UTF8.GetBytes("Back end"));
            OleStream rows = document.CreateStream("Rows");
            for (int i = 0; i < 700; i++)
            {
                rows.Write(Encoding.UTF8.GetBytes(string.Format("row {0:D3}\n", i)));
            }
            document.CreateStream("Image").Write(new byte[10000]);
            document.WriteDocFile();

            using (CompoundDocument reopened = new CompoundDocument())
            {
                reopened.OpenDocfile(File.OpenRead(path));
                foreach (string name in reopened.GetDirectories())
                {
                    Console.WriteLine("{0}\t{1} bytes", name, reopened.GetDirectoryData(name).Length);
                }
            }
            return 0;
        }
    }
}
