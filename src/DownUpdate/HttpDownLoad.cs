/*
 * Downloads a queue of files over HTTP on one background thread, resuming each partly saved file
 * with a Range request and removing a task only after its MD5 check passes. Callers add tasks with
 * AddDownQueue, then StartDownloadTask records the success and failure callbacks and starts the
 * worker. The worker peeks at the head task, spends one try per attempt, and on failure retries
 * the same task after a short sleep. Pause and Resume toggle a flag that the write loop polls
 * between chunks. When the loop ends, the whole-run callback chosen depends on whether the queue
 * was emptied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.Util;
using UnityEngine;

namespace Assets.Plugins.Scripts.DownUpdate
{
    public class HttpDownLoad : Single<HttpDownLoad>
    {
        /// <summary>
        /// Static, so the queue is shared by every instance; changes to it go through _lockObj,
        /// though Count and the worker's loop test read it without that lock.
        /// </summary>
        private static Queue<DownTask> _downQueue = new Queue<DownTask>();
        private bool _isHaveThread;
        private object _lockObj = new object();
        private System.Action _callBack;
        private System.Action _failBack;
        private const int BUFF_SIZE = 1048576;
        /// <summary>
        /// Bytes of the current file on disk so far, counting bytes kept from an earlier partial
        /// download; other threads can read it for progress.
        /// </summary>
        public long curSize = 0;
        /// <summary>
        /// When true, the first task whose tries run out pauses and ends the worker; when false,
        /// that task's tries are reset and it is tried again.
        /// </summary>
        private bool _onceFailQuit = true;

        private bool _isPause = false;
        private readonly object _pauseLock = new object();

        private HttpWebRequest _webRequest = null;
        private HttpWebResponse _webResponse = null;

        public void SetOnceFailQuit(bool flag = false)
        {
            _onceFailQuit = flag;
        }

        public int Count
        {
            get { return _downQueue.Count; }
        }

        public bool IsPauseState()
        {
            return _isPause;
        }

        public void Pause()
        {
            lock (_pauseLock)
            {
                _isPause = true;
            }
        }

        public void Resume()
        {
            lock (_pauseLock)
            {
                _isPause = false;
            }
        }

        public void AddDownQueue(DownTask task)
        {
            lock (_lockObj)
            {
                // Duplicates are matched by url only, so a second task for the same url is dropped
                // even if its file name differs.
                bool isExsit = _downQueue.Any(p => string.Equals(p.url, task.url));
                if (!isExsit)
                {
                    _downQueue.Enqueue(task);
                }
            }
        }

        public DownTask DelDownQueueTask()
        {
            lock (_lockObj)
            {
                return _downQueue.Dequeue();
            }
        }

        public bool StartDownloadTask(System.Action succCallBack = null, System.Action failFun = null)
        {
            // Only one worker may run, so while one is active the call returns false and the new
            // callbacks are ignored.
            if (!_isHaveThread)
            {
                _callBack = succCallBack;
                _failBack = failFun;
                StartThread();
                return true;
            }
            return false;
        }

        public void RestartDownloadTask()
        {
            // The pause flag is cleared first, so a worker that stopped by pausing itself can run
            // again.
            Resume();
            if (!_isHaveThread)
            {
                StartThread();
            }
        }
        private void StartThread()
        {
            // An empty queue starts no thread and leaves _isHaveThread false, so the run callbacks
            // are never called.
            if (_downQueue.Count > 0)
            {
                Thread th = new Thread(DownloadTask);
                th.Start();
                _isHaveThread = true;
            }
        }

        private void DownloadTask()
        {
            while (_downQueue.Count > 0)
            {
                DownTask curDownTask;
                lock (_lockObj)
                {
                    // The task is only peeked here; DownComplete removes it after MD5 succeeds, so
                    // a failed task stays at the head and blocks the ones behind it.
                    curDownTask = _downQueue.Peek();
                }
                if (curDownTask.IsCheckTryTimesOk())
                {
                    curDownTask.ReduceTryTimes();
                    BreakPointDownload(curDownTask);
                }
                else
                {
                    // Once the tries are used up, the count is reset before FailFunc runs, so a
                    // later pass can try this task again.
                    curDownTask.ResetTryTimes();
                    if (curDownTask.FailFunc != null)
                    {
                        curDownTask.FailFunc(curDownTask);
                    }
                    // A Pause from another thread also ends the worker here, even with
                    // _onceFailQuit false.
                    if (_onceFailQuit || IsPauseState())
                    {
                        Pause();
                        break;
                    }
                }
            }
            // Any task left in the queue means the run did not finish, so _failBack is called
            // instead of _callBack.
            if (_downQueue.Count == 0)
            {
                if (_callBack != null)
                    _callBack();
            }
            else if (_failBack != null)
            {
                _failBack();
            }
            _isHaveThread = false;
        }

        public void BreakPointDownload(DownTask curDownTask)
        {
            try
            {
                string serverFileName = curDownTask.url;
                string savaFileName = curDownTask.fileName;
                long downFileLgth = 0;
                bool isWirteRight = true;

                // The file is opened in append mode only to read its length; that length is the
                // resume offset.
                if (File.Exists(savaFileName))
                {
                    using (FileStream fStream = new FileStream(savaFileName, FileMode.Append, FileAccess.Write, FileShare.Write))
                    {
                        downFileLgth = fStream.Length;
                        fStream.Close();
                    }
                }
                Uri uri = new Uri(serverFileName);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                // This first request is used only to read the full ContentLength and is closed
                // before any body is read.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                long contentLgth = response.ContentLength;
                curDownTask.TotalSize = contentLgth;
                response.Close();
                request.Abort();

                // If the saved file is already at least as long as the server copy, nothing is
                // fetched and it goes straight to the MD5 check. For example, saved 1000 and
                // server 1000 gives 0.
                if ((contentLgth - downFileLgth) > 0)
                {
                    _webRequest = (HttpWebRequest)WebRequest.Create(uri);
                    if (downFileLgth > 0)
                    {
                        // The Range header asks for bytes from the saved length to the end. With
                        // 300 bytes saved it requests from offset 300 onward, and that response's
                        // ContentLength is the remaining 700.
                        _webRequest.AddRange(Mathf.Max(0, (int)downFileLgth));
                    }
                    _webResponse = (HttpWebResponse)_webRequest.GetResponse();
                    long remainToGetFileLgth = _webResponse.ContentLength;
                    if (remainToGetFileLgth > 0)
                    {
                        isWirteRight = WirteFileFromResponse(curDownTask, _webResponse, downFileLgth, contentLgth);
                    }
                    _webResponse.Close();
                    _webRequest.Abort();
                }
                if (isWirteRight)
                {
                    DownComplete(curDownTask);
                }
                else
                {
                    // FailType 3 marks a body that ended short, 2 marks an exception, and 1 marks
                    // an MD5 mismatch.
                    curDownTask.FailType = 3;
                    DownFail(curDownTask);
                }
            }
            catch (System.Exception e)
            {
                // The response and request fields may still point at the previous task's objects,
                // which are closed again here.
                if (_webResponse != null)
                {
                    _webResponse.Close();
                }
                if (_webRequest != null)
                {
                    _webRequest.Abort();
                }
                GLog.Info(curDownTask.url + "下載異常：" + e.Message + ":" + e.StackTrace);
                curDownTask.FailType = 2;
                DownFail(curDownTask);
            }
        }

        private void DownComplete(DownTask curDownTask)
        {
            if (curDownTask.DownCompleteCheckMd5())
            {
                DelDownQueueTask();
                if (curDownTask.CompleteFunc != null)
                {
                    curDownTask.CompleteFunc(curDownTask);
                }
            }
            else
            {
                if (File.Exists(curDownTask.fileName))
                {
                    // Deleting the file makes the next try download it from byte zero instead of
                    // appending to bad data.
                    File.Delete(curDownTask.fileName);
                    GLog.Info("下載檔案校驗失敗md5 fail：" + curDownTask.fileName);
                }
                curDownTask.FailType = 1;
                DownFail(curDownTask);
            }
        }

        private void DownFail(DownTask curDownTask)
        {
            GLog.Info("下載失敗:" + curDownTask.url);
            // The 500 ms sleep spaces out retries, since the worker loops straight back to the
            // same head task.
            Thread.Sleep(500);
        }

        private bool WirteFileFromResponse(DownTask curDownTask, HttpWebResponse webResponse, long downFileLgth, long contentLgth)
        {
            string saveFilePath = curDownTask.fileName;
            long downLoadedSize = downFileLgth;
            // curSize starts from the bytes already on disk, so progress continues from the resume
            // point instead of restarting at zero.
            curSize = downLoadedSize;
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();   // Time.time只能在主线程读取
            float lastTime = 0;
            // 下载文件并写入本地目录
            using (Stream netStream = webResponse.GetResponseStream())
            {
                byte[] byContent = new byte[BUFF_SIZE];
                using (FileStream fsWrite = new FileStream(saveFilePath, FileMode.Append, FileAccess.Write, FileShare.Write))
                {
                    if (downFileLgth > 0)
                    {
                        fsWrite.Seek(downFileLgth, SeekOrigin.Begin);
                    }
                    int dataGotLgth = 0;// The number of bytes read
                    do
                    {
                        float CurrTime = (float)clock.Elapsed.TotalSeconds;
                        if (CurrTime - lastTime >= 0.2f)
                        {
                            lastTime = CurrTime;
                            curDownTask.ReshProgress(downLoadedSize, contentLgth);
                        }
                        if (netStream != null)
                            dataGotLgth = netStream.Read(byContent, 0, BUFF_SIZE);
                        if (dataGotLgth > 0)
                        {
                            fsWrite.Write(byContent, 0, dataGotLgth);
                            downLoadedSize += dataGotLgth;
                            curSize = downLoadedSize;
                        }
                        // A pause holds the thread here between chunks with the connection still
                        // open, and the loop reads again when Resume clears the flag.
                        while (IsPauseState())
                        {
                            Thread.Sleep(30);
                        }
                    } while (dataGotLgth > 0);
                    // A final progress report is sent because the timed report inside the loop may
                    // have skipped the last chunks.
                    curDownTask.ReshProgress(downLoadedSize, contentLgth);
                    fsWrite.Close();
                }
                if (netStream != null)
                    netStream.Close();
            }
            // The result is true only if bytes on disk reach the full length, for example 300 kept
            // plus 700 read against 1000; an early end of stream gives false.
            return downLoadedSize >= contentLgth;
        }
    }

}
