/*
 * Extracts a zip archive into a folder synchronously: each entry's resolved path must lie under
 * that folder or an IOException stops the run, file entries overwrite existing files and are
 * listed by their archive path, progress follows each entry, and complete gets the list once the
 * archive is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Assets.Plugins.Scripts.Comlib.Tools
{
    public static class Zip
    {
        /// <summary>
        /// 解压到outPath，解压完才返回
        /// </summary>
        /// <param name="progress">(总文件数, 已解压数)</param>
        /// <param name="complete">解压出的文件（相对路径）</param>
        public static void UnZip(string zipFile, string outPath, Action<long, long> progress, Action<List<string>> complete)
        {
            List<string> files = new List<string>();
            using (ZipArchive archive = ZipFile.OpenRead(zipFile))
            {
                long total = archive.Entries.Count;
                long num = 0;
                // The trailing separator keeps the prefix test exact: with outPath /data/res, an
                // entry ../res2/x resolves to /data/res2/x, which starts with /data/res but not
                // with /data/res/.
                string outDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(outPath)) + Path.DirectorySeparatorChar;
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string outFile = Path.GetFullPath(Path.Combine(outPath, entry.FullName));
                    if (!outFile.StartsWith(outDir))
                    {
                        throw new IOException("解压路径不在目录内：" + entry.FullName);
                    }
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(outFile);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(outFile));
                        entry.ExtractToFile(outFile, true);
                        files.Add(entry.FullName);
                    }
                    progress(total, ++num);
                }
            }
            complete(files);
        }
    }
}
