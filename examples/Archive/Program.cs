// Example for SimpleArch: packs the given files into an archive, lists its header, and unpacks it.
// Usage: dotnet run --project examples/Archive -- <archive> <outdir> <file>...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleArch;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("usage: SimpleArchExample <archive> <outdir> <file>...");
            return 1;
        }
        string archive = args[0], outDir = args[1];
        SimplePack.Pack(archive, args.Skip(2).ToList());

        SimplePack pack = SimplePack.FromFile(archive);
        PackHeader header = pack.Header;
        Console.WriteLine("version {0}, created {1:yyyy-MM-dd HH:mm:ss}",
            header.Version, PackHeader.PackTime.ToDateTime(header.CreationTime));
        foreach (PackHeader.FileEntry entry in header.Files)
            Console.WriteLine("  {0} ({1} bytes)", entry.LocalName, entry.ContentSize);

        Directory.CreateDirectory(outDir);
        pack.DumpContent(outDir);
        Console.WriteLine("unpacked {0} file(s) into {1}", header.Files.Count, outDir);
        return 0;
    }
}
