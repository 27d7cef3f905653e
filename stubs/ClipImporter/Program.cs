// Stand-in for ClipImporter.exe, the product's importer program that a clip export (020 ClipArchive)
// packs into its self-extracting package and names as the command run after extraction; it is not in
// this repo. The project only packs the file: this stand-in imports nothing.
using System;

namespace ClipImporter
{
    class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("ClipImporter stand-in: no clips are imported");
            return 0;
        }
    }
}
