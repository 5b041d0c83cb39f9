/*
 * Extracts each entry of a zip archive into a target folder with ZipStorer, skipping any entry
 * whose resolved path would land outside that folder. Entries ending in '/' become directories,
 * others are written as files, and each outcome is logged to the console. It returns true once the
 * loop finishes, even if some extractions reported failure. It returns false when opening, reading
 * or extracting throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Tallelio.Shared
{
    public class ZipOpenHelper
    {
        public ZipOpenHelper()
        {
        }

        /* Extraindo o arquivo ZIP */
        public static bool OpenZip(string filePath, string targetPath)
        {
			ZipStorer zip = null;
			try
            {
                zip = ZipStorer.Open(filePath, FileAccess.Read);

				/* Read the central directory collection */
				List<ZipStorer.ZipFileEntry> dir = zip.ReadCentralDir();

				foreach (ZipStorer.ZipFileEntry entry in dir)
				{
					string outFilepath = Path.Combine(targetPath, entry.FilenameInZip);

					// The combined path is resolved to a full path, so names such as "../x", or
					// rooted names that Path.Combine keeps as they are, fall outside the target
					// and are skipped.
					if (!IsInsideFolder(targetPath, outFilepath))
					{
						Console.WriteLine($"{outFilepath} (error)");
						continue;
					}

					if (entry.FilenameInZip.EndsWith("/"))
					{
						Directory.CreateDirectory(outFilepath);
						continue;
					}

					bool result = zip.ExtractFile(entry, outFilepath);

					Console.WriteLine($"{outFilepath}" + (result ? "" : " (error)"));

				}

				// Close is also called in each catch, so the archive is released on every path.
				zip.Close();
				Console.WriteLine("Source file processed with success.");

				return true;
			}
            catch (InvalidDataException)
            {
				Console.WriteLine("Error: Invalid or not supported Zip file.");
				zip?.Close();

				return false;
			}
            catch (Exception ex)
            {
				Console.WriteLine("Error while processing source file.\n" + ex.StackTrace);
				zip?.Close();

				return false;
			}
        }

        private static bool IsInsideFolder(string basePath, string path)
        {
            // An empty or null base means the current directory. The trailing separator stops a
            // sibling such as "/data/out2" from passing as inside "/data/out", and the second test
            // accepts the target folder itself.
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.Ordinal)
                || (full + Path.DirectorySeparatorChar) == root;
        }
    }
}
