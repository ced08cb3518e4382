/*
 * Round-trip tests for ZipFiles: each test builds an archive in a fresh temporary folder, extracts
 * it into an out subfolder and compares the extracted bytes or text with the originals. xUnit
 * constructs and disposes the class once per test, so the 5000-byte data.bin written in the
 * constructor and the folder removed in Dispose are never shared between tests.
 */
using System;
using System.IO;
using Xunit;

namespace Resources.Tests
{
    public class ZipFilesTests : IDisposable
    {
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly byte[] data = new byte[5000];

        public ZipFilesTests()
        {
            // Seed 7 makes the content the same on every run, so a failure can be reproduced.
            new Random(7).NextBytes(data);
            File.WriteAllBytes(Path.Combine(folder, "data.bin"), data);
        }

        public void Dispose()
        {
            // The delete must be recursive because tests leave archives, out and docs subfolders
            // behind.
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData(ZipFiles.ZipModes.GZip, "data.bin.gz")]
        [InlineData(ZipFiles.ZipModes.DeflateZip, "data.bin.deflate")]
        [InlineData(ZipFiles.ZipModes.Zip, "data.zip")]
        public void FileComesBackFromItsArchive(ZipFiles.ZipModes mode, string archive)
        {
            ZipFiles zip = new ZipFiles(Path.Combine(folder, archive), mode);
            zip.Add(Path.Combine(folder, "data.bin"));

            zip.Extract(zip.ZipFileName, Path.Combine(folder, "out"));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "out", "data.bin")));
        }

        [Fact]
        public void ZipHoldsFoldersWithTheirSubfolders()
        {
            // Creating docs/letters makes both levels at once; Parent then yields the docs path.
            string docs = Directory.CreateDirectory(Path.Combine(folder, "docs", "letters")).Parent.FullName;
            File.WriteAllText(Path.Combine(docs, "a.txt"), "a");
            File.WriteAllText(Path.Combine(docs, "letters", "b.txt"), "b");

            ZipFiles zip = new ZipFiles(Path.Combine(folder, "all.zip"));
            // The asserts below expect docs with its subfolder under out/docs and data.bin at the
            // top of out.
            zip.Add(new[] { docs + Path.DirectorySeparatorChar, Path.Combine(folder, "data.bin") });
            zip.Extract(zip.ZipFileName, Path.Combine(folder, "out"));

            Assert.Equal("a", File.ReadAllText(Path.Combine(folder, "out", "docs", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "out", "docs", "letters", "b.txt")));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(folder, "out", "data.bin")));
        }

        [Fact]
        public void MissingArchiveIsNotExtracted()
        {
            ZipFiles zip = new ZipFiles(Path.Combine(folder, "none.gz"), ZipFiles.ZipModes.GZip);
            Assert.Throws<FileNotFoundException>(() => zip.Extract(zip.ZipFileName, Path.Combine(folder, "out")));
        }
    }
}
