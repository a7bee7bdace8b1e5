/*
 * Thin wrappers over System.IO for folders, file sizes, names taken from URLs, and deletion.
 */
using System.IO;

namespace Assets.Plugins.Scripts.Comlib.Tools
{
    public static class FileUtils
    {
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// 文件大小，没有文件时为0
        /// </summary>
        public static long GetFileSize(string fileName)
        {
            // Callers cannot tell a missing file from an empty one, since both give 0.
            return File.Exists(fileName) ? new FileInfo(fileName).Length : 0;
        }

        public static string GetFileName(string url)
        {
            return url.Substring(url.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// 删除文件或整个目录
        /// </summary>
        public static void Delete(string path)
        {
            // Deletes a directory with all its contents; a path that is neither a file nor a
            // directory is ignored.
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
