/*
 * Writes and reads a pack file: one Deflate-compressed stream holding a serialized PackHeader,
 * followed by each listed file's bytes back to back in header order. Pack builds the header from
 * the input files that exist and then streams their content. FromFile decodes only the header and
 * stores the path. DumpContent reopens that path, reads the header again and splits the rest of
 * the stream by each entry's ContentSize into files under a root folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Ionic.Zlib;

namespace SimpleArch
{
    [Serializable]
    public class SimplePack
    {
        /// <summary>
        /// A missing path gives null rather than an exception, so callers must check the result.
        /// </summary>
        public static SimplePack FromFile(string p_filepath)
        {
            if (!File.Exists(p_filepath))
            {
                return null;
            }
            SimplePack sp = new SimplePack();
            sp.m_path = p_filepath;
            BinaryFormatter formatter = new BinaryFormatter { Binder = new PackHeader.Binder() };
            using (FileStream file = File.OpenRead(p_filepath))
            {
                using (DeflateStream ds = new DeflateStream(file, CompressionMode.Decompress))
                {
                    sp.m_header = (PackHeader)formatter.Deserialize(ds);
                }
            }

            return sp;
        }
        /// <summary>
        /// Input paths that don't exist are skipped without error, the rest keep their order, and
        /// any file already at the pack path is replaced.
        /// </summary>
        public static void Pack(string p_pack_path, List<string> p_files)
        {
            PackHeader main_header = new PackHeader();
            main_header.Version = 1;
            main_header.CreationTime = PackHeader.PackTime.FromDateTime(DateTime.Now);
            // The query is deferred, so each enumeration below builds new FileInfo objects and
            // checks existence again.
            var fileInfos = from fileName in p_files
                            let fi = new FileInfo(fileName)
                            where fi.Exists
                            select fi;
            main_header.Files = new List<PackHeader.FileEntry>(
                from fi in fileInfos
                select new PackHeader.FileEntry
                {
                    // Only the bare name is stored; two inputs with the same name from different
                    // folders give two entries, and on unpack the later overwrites the earlier.
                    LocalName = fi.Name,
                    ContentSize = fi.Length
                }
            );
            if (File.Exists(p_pack_path))
            {
                File.Delete(p_pack_path);
            }
            BinaryFormatter formatter = new BinaryFormatter();
            using (FileStream fs = File.Create(p_pack_path))
            {
                using (DeflateStream ds = new DeflateStream(fs, CompressionMode.Compress, CompressionLevel.BestCompression))
                {
                    // The header comes first and the content follows with no separators, so the
                    // ContentSize values are the only boundaries between files.
                    formatter.Serialize(ds, main_header);
                    foreach (var fi in fileInfos)
                    {
                        using (FileStream input = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
                        {
                            var bytes = new byte[input.Length];
                            input.Read(bytes, 0, bytes.Length);
                            ds.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
        }

        public PackHeader Header
        {
            get
            {
                return m_header;
            }
        }
        /// <summary>
        /// Needs a pack made by FromFile, since only that sets m_path; every entry becomes a file
        /// directly inside p_root_path.
        /// </summary>
        public void DumpContent(string p_root_path)
        {
            var writeFile = new Action<KeyValuePair<string, byte[]>>(delegate(KeyValuePair<string, byte[]> p)
            {
                // Example: root "out" and key "a.txt" resolve to out/a.txt, whose directory equals
                // the root, so it is accepted; "sub/a.txt" or "../a.txt" resolves to another
                // directory and throws.
                var filePath = Path.GetFullPath(Path.Combine(p_root_path, p.Key));
                if (Path.GetDirectoryName(filePath) != Path.TrimEndingDirectorySeparator(Path.GetFullPath(p_root_path)))
                {
                    throw new IOException("Can't unpack '" + p.Key + "', because it is not a file name");
                }
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                using (var fs = File.Create(filePath))
                {
                    fs.Write(p.Value, 0, p.Value.Length);
                }
            });
            BinaryFormatter formatter = new BinaryFormatter { Binder = new PackHeader.Binder() };
            PackHeader header = null;
            using (FileStream fs = File.OpenRead(m_path))
            {
                using (DeflateStream ds = new DeflateStream(fs, CompressionMode.Decompress))
                {
                    header = (PackHeader)formatter.Deserialize(ds);
                    // The header is decoded again instead of using m_header because the content
                    // bytes follow it in this same stream.
                    foreach (var entry in header.Files)
                    {
                        var content = new MemoryStream();
                        var buffer = new byte[81920];
                        long left = entry.ContentSize;
                        while (left > 0)
                        {
                            // Each read is capped at what is left of the entry, so no bytes of the
                            // next entry are taken. Example: ContentSize 100000 reads 81920, then
                            // 18080.
                            int read = ds.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                            // A stream that ends before an entry's size is reached throws instead
                            // of writing a short file.
                            if (read <= 0)
                            {
                                throw new EndOfStreamException("Can't unpack '" + entry.LocalName + "', because the pack ends before its content");
                            }
                            content.Write(buffer, 0, read);
                            left -= read;
                        }
                        // The entry's whole content is held in memory before it is written out.
                        writeFile(new KeyValuePair<string, byte[]>(entry.LocalName, content.ToArray()));
                    }
                }
            }
        }
        private string m_path;
        private PackHeader m_header;
    }
}
