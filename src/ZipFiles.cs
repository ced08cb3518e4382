using System.IO;
using System.IO.Compression;

namespace Resources
{
    /// <summary>
    /// کلاس عملیات فشرده سازی/از حالت فشردگی خارج کردن فایل
    /// </summary>
    public class ZipFiles
    {
        /// <summary>
        /// Zip نوع فشرده سازی
        /// </summary>
        public enum ZipModes { Zip, GZip, DeflateZip }

        /// <summary>
        /// These setters are internal, so the mode and file name are fixed at construction for
        /// callers outside this assembly.
        /// </summary>
        private ZipModes _zipmode;
        /// <summary>
        /// نوع فشرده سازی
        /// </summary>
        public ZipModes ZipMode
        {
            get { return _zipmode; }
            internal set { _zipmode = value; }
        }

        private string _ZipFileName;
        /// <summary>
        /// نام و مسیر فایل فشرده
        /// </summary>
        public string ZipFileName
        {
            get { return _ZipFileName; }
            internal set { _ZipFileName = value; }
        }

        /// <summary>
        /// سازنده عملیات فشرده سازی/از حالت فشردگی خارج کردن فایل
        /// </summary>
        /// <param name="ZipFileName">نام و مسیر فایل فشرده</param>
        public ZipFiles(string ZipFileName)
            : this(ZipFileName, ZipModes.Zip) { }

        /// <summary>
        /// سازنده عملیات فشرده سازی/از حالت فشردگی خارج کردن فایل
        /// </summary>
        /// <param name="ZipFileName">نام و مسیر فایل فشرده</param>
        /// <param name="zipMode">Zip نوع فشرده سازی</param>
        public ZipFiles(string ZipFileName, ZipModes zipMode)
        {
            this.ZipFileName = ZipFileName;
            this.ZipMode = zipMode;
        }

        /// <summary>
        /// فشرده سازی فایل یا پوشه داده شده
        /// </summary>
        /// <param name="FileOrDirectory">مسیر فایل یا پوشه که قرار است فشرده شود</param>
        public void Add(string FileOrDirectory)
        {
            // Wraps the single path in an array so it goes through the same multi-path overload.
            string[] files = { FileOrDirectory };
            Add(files);
        }

        /// <summary>
        /// فشرده سازی چند فایل باهم
        /// </summary>
        /// <param name="FilesOrDirectories">فایل ها یا فولدر ها</param>
        public void Add(string[] FilesOrDirectories)
        {
            switch (ZipMode)
            {
                case ZipModes.Zip:
                    // A folder goes in under its own name, with everything under it.
                    using (ZipArchive archive = new ZipArchive(File.Create(ZipFileName), ZipArchiveMode.Create))
                        foreach (string FileOrDirectory in FilesOrDirectories)
                        {
                            string path = Path.GetFullPath(FileOrDirectory).TrimEnd(Path.DirectorySeparatorChar);
                            string parent = Path.GetDirectoryName(path);
                            string[] files = Directory.Exists(path) ? Directory.GetFiles(path, "*", SearchOption.AllDirectories) : new string[] { path };
                            foreach (string file in files)
                                archive.CreateEntryFromFile(file, file.Substring(parent.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/'));
                        }
                    break;
                case ZipModes.GZip:
                    ZipInGZipMode(ZipFileName, FilesOrDirectories);
                    break;
                case ZipModes.DeflateZip:
                    // A deflate stream holds one file.
                    ZipInDeflateZipMode(FilesOrDirectories[0], ZipFileName);
                    break;
            }
        }

        /// <summary>
        /// از حالت فشرده خارج کردن یک فایل فشرده
        /// </summary>
        /// <param name="zipFileName">نام فایل فشرده</param>
        /// <param name="destinationPath">مسیر استخراج فایل ها</param>
        public void Extract(string zipFileName, string destinationPath)
        {
            // GZip and DeflateZip restore the file under the archive's name less its extension: a.txt.gz gives a.txt.
            string DestinationFileName = Path.Combine(destinationPath, Path.GetFileNameWithoutExtension(zipFileName));
            switch (ZipMode)
            {
                case ZipModes.Zip:
                    ZipFile.ExtractToDirectory(zipFileName, destinationPath);
                    break;
                case ZipModes.GZip:
                    Directory.CreateDirectory(destinationPath);
                    ExtractInGZipMode(zipFileName, DestinationFileName);
                    break;
                case ZipModes.DeflateZip:
                    Directory.CreateDirectory(destinationPath);
                    ExtractInDeflateZipMode(zipFileName, DestinationFileName);
                    break;
            }
        }


        private void ZipInGZipMode(string zipFileName, string[] sourceFiles)
        {
            byte[] iBuffer = null;

            using (FileStream NewStream = File.Create(zipFileName))
            {
                // The GZipStream must be disposed before NewStream so its final block is flushed into the file.
                using (GZipStream compressionStream = new GZipStream(NewStream, CompressionMode.Compress))
                {
                    // The files go one after another into the one compressed stream, as gzip joins them.
                    foreach (string SourceFileName in sourceFiles)
                    {
                        using (FileStream OriginalStream = File.Open(SourceFileName, FileMode.Open))
                        {
                            iBuffer = new byte[OriginalStream.Length];
                            int bytesRead;

                            while ((bytesRead = OriginalStream.Read(iBuffer, 0, iBuffer.Length)) != 0)
                            {
                                compressionStream.Write(iBuffer, 0, bytesRead);
                            }
                        }
                    }
                }
                iBuffer = null;
            }
        }

        private void ExtractInGZipMode(string SourceFileName, string DestinationFileName)
        {
            byte[] iBuffer = null;

            // FileMode.Open throws when the source is missing; File.Create overwrites any existing
            // destination.
            using (FileStream OriginalStream = File.Open(SourceFileName, FileMode.Open))
            {
                using (FileStream NewStream = File.Create(DestinationFileName))
                {
                    using (GZipStream decompressionStream = new GZipStream(OriginalStream, CompressionMode.Decompress))
                    {
                        // The buffer is sized to the compressed file length, so it grows with the
                        // archive, and decompression writes the output in chunks of that size. A
                        // zero-length source gives a zero-length buffer, so Read returns 0 at
                        // once.
                        iBuffer = new byte[OriginalStream.Length];

                        int bytesRead;

                        while ((bytesRead = decompressionStream.Read(iBuffer, 0, iBuffer.Length)) != 0)
                        {
                            // The stream is closed by the using blocks in the order decompressor,
                            // destination, source.
                            NewStream.Write(iBuffer, 0, bytesRead);
                        }
                    }
                    iBuffer = null;
                }
            }
        }

        private void ZipInDeflateZipMode(string SourceFileName, string DestinationFileName)
        {
            byte[] iBuffer = null;

            using (FileStream OriginalStream = File.Open(SourceFileName, FileMode.Open))
            {
                using (FileStream NewStream = File.Create(DestinationFileName))
                {

                    // The DeflateStream must be disposed before NewStream so its final compressed
                    // block is flushed into the file.
                    using (DeflateStream DeflateStream = new DeflateStream(NewStream, CompressionMode.Compress))
                    {
                        // The buffer holds the whole source file, so the loop normally runs once,
                        // and memory use grows with the file size.
                        iBuffer = new byte[OriginalStream.Length];
                        int byteRead = 0;

                        while ((byteRead = OriginalStream.Read(iBuffer, 0, iBuffer.Length)) != 0)
                        {
                            DeflateStream.Write(iBuffer, 0, byteRead);
                        }
                    }
                    iBuffer = null;
                }
            }
        }

        private void ExtractInDeflateZipMode(string SourceFileName, string DestinationFileName)
        {
            byte[] iBuffer = null;

            using (FileStream OriginalStream = File.Open(SourceFileName, FileMode.Open))
            {
                using (FileStream NewStream = File.Create(DestinationFileName))
                {

                    using (DeflateStream deflateStream = new DeflateStream(OriginalStream, CompressionMode.Decompress))
                    {
                        // The buffer is sized to the compressed input, so larger decompressed
                        // output is simply written in several chunks.
                        iBuffer = new byte[OriginalStream.Length];
                        int byteRead;

                        while ((byteRead = deflateStream.Read(iBuffer, 0, iBuffer.Length)) != 0)
                        {
                            NewStream.Write(iBuffer, 0, byteRead);
                        }
                    }
                    iBuffer = null;

                }
            }
        }
    }
}
