/*
 * Zips a whole folder into one file, and extracts a zip into a folder, overwriting files already
 * there.
 */
using System.IO;
using System.IO.Compression;

namespace Utility
{
    public static class ZipHelper
    {
        /// <summary>
        /// 压缩目录
        /// </summary>
        public static void ExeComp(string folder, string zipPath)
        {
            if (File.Exists(zipPath))
            {
                // CreateFromDirectory throws if the zip already exists, so an old one is removed
                // first.
                File.Delete(zipPath);
            }
            ZipFile.CreateFromDirectory(folder, zipPath);
        }

        /// <summary>
        /// 解压到目录，覆盖同名文件
        /// </summary>
        public static bool ExeAllDeComp(string zipPath, string folder)
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string path = Path.Combine(folder, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        // Entries with an empty Name are directories; their folder was just
                        // created, so nothing is extracted.
                        if (entry.Name.Length > 0)
                        {
                            entry.ExtractToFile(path, true);
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any error ends extraction with false, leaving the entries already written in
                // place.
                return false;
            }
        }
    }
}
