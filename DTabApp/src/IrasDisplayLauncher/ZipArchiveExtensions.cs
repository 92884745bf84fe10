/*
 * Extracts each entry of a zip archive below one folder and creates folders as needed. It can
 * overwrite existing files, and it throws on the first entry whose resolved path leaves that
 * folder; entries before that one stay extracted.
 */
using System.IO;
using System.IO.Compression;

namespace IrasDisplayLauncher
{
    public static class ZipArchiveExtensions
    {
        /// <summary>
        /// Like ZipFileExtensions.ExtractToDirectory, with the overwrite form that net48 lacks.
        /// Entries leading outside the destination are refused.
        /// </summary>
        public static void ExtractToDirectory(this ZipArchive _archive, string _destination, bool _overwrite)
        {
            // The trailing separator makes the prefix check exact: with root "C:\out\", a path
            // resolving to "C:\outer\x" does not pass.
            string root = Path.GetFullPath(_destination + Path.DirectorySeparatorChar);
            foreach (ZipArchiveEntry entry in _archive.Entries)
            {
                string path = Path.GetFullPath(Path.Combine(root, entry.FullName));
                if (!path.StartsWith(root, StringComparison.Ordinal))
                {
                    throw new IOException("Der Eintrag liegt außerhalb des Zielordners: " + entry.FullName);
                }
                // An empty Name marks a directory entry, whose FullName ends in a slash, so only
                // the folder is created.
                if (entry.Name == "")
                {
                    Directory.CreateDirectory(path);
                    continue;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.ExtractToFile(path, _overwrite);
            }
        }
    }
}
