/*
 * Holds one file download: source URL, local path, expected md5, a label, total size, a failure
 * code, and callbacks a downloader uses to report progress, success and failure. It also counts
 * retries, which start at three and go down once per ReduceTryTimes call. Once the file is
 * written, the md5 check decides whether it is kept.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Assets.Plugins.Scripts.DownUpdate
{
    /// <summary>
    /// 下载任务
    /// </summary>
    public class DownTask
    {
        private const int MAX_TRY_TIMES = 3;

        public string url;
        public string fileName;
        public string md5;
        public string mLab;
        public long TotalSize;
        public int FailType;    // 1:md5校验失败 2:下载异常 3:写入不完整

        public Action<float, string, string> Progress;  // (进度, mLab, 已下载/总大小)
        public Action<DownTask> CompleteFunc;
        public Action<DownTask> FailFunc;

        /// <summary>
        /// After three ReduceTryTimes calls this reaches 0 and IsCheckTryTimesOk returns false;
        /// ResetTryTimes restores 3.
        /// </summary>
        private int _tryTimes = MAX_TRY_TIMES;

        public bool IsCheckTryTimesOk()
        {
            return _tryTimes > 0;
        }

        public void ReduceTryTimes()
        {
            _tryTimes--;
        }

        public void ResetTryTimes()
        {
            _tryTimes = MAX_TRY_TIMES;
        }

        /// <summary>
        /// 校验下载文件的md5，没有md5时不校验
        /// </summary>
        public bool DownCompleteCheckMd5()
        {
            if (string.IsNullOrEmpty(md5))
            {
                return true;
            }
            // A missing file throws FileNotFoundException rather than returning false.
            using (FileStream stream = File.OpenRead(fileName))
            {
                // The comparison ignores case, so an expected md5 in upper or lower case hex both
                // match.
                return string.Equals(Convert.ToHexString(MD5.HashData(stream)), md5, StringComparison.OrdinalIgnoreCase);
            }
        }

        public void ReshProgress(long downSize, long totalSize)
        {
            // Skips when totalSize is 0 or less, which would make the rate NaN or infinite.
            if (Progress != null && totalSize > 0)
            {
                // For example, 524288 of 2097152 bytes gives a rate of 0.25.
                Progress(downSize * 1.0f / totalSize, mLab, UpdateManager.AutoKbOrMb(downSize) + "/" + UpdateManager.AutoKbOrMb(totalSize));
            }
        }
    }
}
