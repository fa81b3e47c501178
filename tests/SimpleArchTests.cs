/*
 * Exercises the SimplePack archive through its public calls, checking packing, header reading and
 * unpacking against files written into a private temporary folder. xUnit builds a new class
 * instance for each test, so the constructor gives every test its own folder, and Dispose deletes
 * it recursively along with everything the test wrote. Each test packs first, then opens the
 * archive with FromFile, then unpacks with DumpContent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleArch;
using Xunit;

namespace NDBook.Tests
{
    // SimplePack: Pack writes a deflated header + file bytes, FromFile reads the header, DumpContent unpacks.
    public class SimpleArchTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form is 32 hex digits with no dashes, so folders from separate runs or
        /// classes never share a name.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "simplearch-" + Guid.NewGuid().ToString("N"));

        public SimpleArchTests() { Directory.CreateDirectory(m_root); }
        public void Dispose() { Directory.Delete(m_root, true); }

        /// <summary>
        /// Returns the full path, which the tests pass straight to Pack, while the header is
        /// expected to store only the bare file name.
        /// </summary>
        private string Write(string name, byte[] bytes)
        {
            var path = Path.Combine(m_root, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private string NewDir(string name)
        {
            return Directory.CreateDirectory(Path.Combine(m_root, name)).FullName;
        }

        [Fact]
        public void PackReadHeaderAndDumpRoundTrips()
        {
            var binary = new byte[5000];
            // The fixed seed gives the same 5000 bytes on every run, so a failing comparison can
            // be reproduced.
            new Random(7).NextBytes(binary);
            var a = Write("data.bin", binary);
            var b = Write("empty.txt", new byte[0]);
            var archive = Path.Combine(m_root, "files.pack");
            // The window runs from one second before packing to one second after, so the
            // creation-time check tolerates up to a second of difference at either end.
            var before = DateTime.Now.AddSeconds(-1);

            SimplePack.Pack(archive, new List<string> { a, b });

            var pack = SimplePack.FromFile(archive);
            var header = pack.Header;
            Assert.Equal(1, header.Version);
            var created = PackHeader.PackTime.ToDateTime(header.CreationTime);
            Assert.InRange(created, before, DateTime.Now.AddSeconds(1));
            Assert.Equal(2, header.Files.Count);
            // Entries are expected in the same order as the input list.
            Assert.Equal("data.bin", header.Files[0].LocalName);
            Assert.Equal(5000L, header.Files[0].ContentSize);
            Assert.Equal("empty.txt", header.Files[1].LocalName);
            Assert.Equal(0L, header.Files[1].ContentSize);

            var outDir = NewDir("out");
            pack.DumpContent(outDir);
            Assert.Equal(binary, File.ReadAllBytes(Path.Combine(outDir, "data.bin")));
            Assert.Empty(File.ReadAllBytes(Path.Combine(outDir, "empty.txt")));
            // Exactly two files means unpacking writes nothing beyond the listed entries.
            Assert.Equal(2, Directory.GetFiles(outDir).Length);
        }

        [Fact]
        public void HeaderConvertsToBytesAndBack()
        {
            var header = new PackHeader { Version = 1, CreationTime = PackHeader.PackTime.FromDateTime(new DateTime(2024, 5, 6, 7, 8, 9)),
                Files = new List<PackHeader.FileEntry> { new PackHeader.FileEntry { LocalName = "a.txt", ContentSize = 3 } } };

            var back = PackHeader.FromBytes(PackHeader.ToBytes(header));

            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), PackHeader.PackTime.ToDateTime(back.CreationTime));
            Assert.Equal("a.txt", Assert.Single(back.Files).LocalName);
            // Assert.Throws passes only for exactly Exception, not a subclass, when the input is a
            // single zero byte.
            Assert.Throws<Exception>(() => PackHeader.FromBytes(new byte[1]));
        }

        [Fact]
        public void DumpOfCutPackFailsInsteadOfPadding()
        {
            var binary = new byte[5000];
            new Random(3).NextBytes(binary);
            var archive = Path.Combine(m_root, "files.pack");
            SimplePack.Pack(archive, new List<string> { Write("data.bin", binary) });
            var whole = File.ReadAllBytes(archive);
            // Cutting the last 1000 bytes leaves a truncated archive; because the lambda covers
            // both calls, either FromFile or DumpContent may throw any IOException subtype.
            File.WriteAllBytes(archive, whole.AsSpan(0, whole.Length - 1000).ToArray());

            Assert.ThrowsAny<IOException>(() => SimplePack.FromFile(archive).DumpContent(NewDir("out")));
        }

        [Fact]
        public void MissingInputFileIsLeftOut()
        {
            var a = Write("a.txt", new byte[] { 1, 2, 3 });
            var missing = Path.Combine(m_root, "missing.txt");
            var b = Write("b.txt", new byte[] { 4, 5 });
            var archive = Path.Combine(m_root, "files.pack");

            // The missing path sits between two real ones, so Pack must skip it without throwing
            // and keep the order of the rest.
            SimplePack.Pack(archive, new List<string> { a, missing, b });

            var pack = SimplePack.FromFile(archive);
            Assert.Equal(new[] { "a.txt", "b.txt" }, pack.Header.Files.ConvertAll(f => f.LocalName));
            var outDir = NewDir("out");
            pack.DumpContent(outDir);
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(outDir, "b.txt")));
            Assert.False(File.Exists(Path.Combine(outDir, "missing.txt")));
        }

        [Fact]
        public void FromFileOfMissingArchiveReturnsNull()
        {
            Assert.Null(SimplePack.FromFile(Path.Combine(m_root, "nothing.pack")));
        }

        [Fact]
        public void DumpOverwritesExistingFile()
        {
            var a = Write("a.txt", new byte[] { 1, 2 });
            var archive = Path.Combine(m_root, "files.pack");
            SimplePack.Pack(archive, new List<string> { a });
            var outDir = NewDir("out");
            var target = Path.Combine(outDir, "a.txt");
            // The existing file is longer than the packed one: writing 1,2 without truncating
            // would leave 1,2,9,9,9, so the assertion proves the file is replaced.
            File.WriteAllBytes(target, new byte[] { 9, 9, 9, 9, 9 });

            SimplePack.FromFile(archive).DumpContent(outDir);

            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(target));
        }
    }
}
