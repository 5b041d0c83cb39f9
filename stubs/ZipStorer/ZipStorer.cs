// Stand-in for the ZipStorer class, which is not served here: the members ZipOpenHelper calls,
// handing on to System.IO.Compression.ZipArchive.
using System.Collections.Generic;
using System.IO;

namespace System.IO.Compression
{
    /// <summary>
    /// Lists a zip file's entries and extracts them through ZipArchive, which Open always opens for
    /// reading whatever FileAccess it is given, unlike ZipStorer, whose ReadWrite access also lets
    /// files be added.
    /// </summary>
    public class ZipStorer : IDisposable
    {
        public class ZipFileEntry
        {
            public string FilenameInZip;
            internal ZipArchiveEntry Entry;
        }

        private ZipArchive archive;

        public static ZipStorer Open(string filename, FileAccess access)
        {
            FileStream stream = new FileStream(filename, FileMode.Open, access);
            try
            {
                return new ZipStorer { archive = new ZipArchive(stream, ZipArchiveMode.Read) };
            }
            catch
            {
                stream.Dispose();
                throw;
            }
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            List<ZipFileEntry> result = new List<ZipFileEntry>();
            foreach (ZipArchiveEntry entry in archive.Entries)
                result.Add(new ZipFileEntry { FilenameInZip = entry.FullName, Entry = entry });
            return result;
        }

        public bool ExtractFile(ZipFileEntry zfe, string filename)
        {
            string folder = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            zfe.Entry.ExtractToFile(filename, true);
            return File.Exists(filename);
        }

        public void Close()
        {
            archive?.Dispose();
            archive = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
