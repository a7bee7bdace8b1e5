/*
 * Runs the startup update check. CheckUpdate starts a dots animation timer and sends an async
 * request. CheckReturn stops the animation, starts a 5-second network watch timer, copies platform
 * fields into global config, and branches on the reply code: enter the game, download and unzip a
 * list of diff packages, or download a full app package for the platform installer. Download
 * callbacks are routed through MainDriver.Invoke before they touch UI or config. The check, diff
 * and app failure handlers each show an alert: confirm restarts from CheckUpdate with the stored
 * enter callback, and cancel quits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.Login;
using Assets.Plugins.Scripts.Util;
using LitJson;
using UnityEngine;
using Assets.Plugins.Scripts.Comlib.Tools;
using Assets.Plugins.Scripts.SendLose;

namespace Assets.Plugins.Scripts.DownUpdate
{
    /// <summary>
    /// 游戏更新管理类
    /// </summary>
    class UpdateManager : Single<UpdateManager>
    {
        /// <summary>
        /// Compared with the server's "code" field in CheckReturn; any other value takes the
        /// no-update branch.
        /// </summary>
        private const string CODE_DIFF = "302";
        private const string CODE_APP = "301";
        /// <summary>
        /// Compared with the "AppType" system config in UnZipFile; only the IPA value leads to
        /// per-file version saving.
        /// </summary>
        private const string APP_TYPE_APK = "1";
        private const string APP_TYPE_IPA = "2";

        /// <summary>
        /// Opened from the go-to-store alert only when the platform config name matches one value.
        /// </summary>
        private string _appStoreURL = "https://itunes.apple.com/app/apple-store/idYOUR_APP_ID?pt=YOUR_PROVIDER_TOKEN";

        /// <summary>
        /// Kept across retries: CheckUpdate only overwrites it for a non-null argument, and the
        /// retry alerts pass this stored value back in.
        /// </summary>
        private Action _enterGame;      // 进入游戏回调
        /// <summary>
        /// Both are set only on the full-app path, in CheckAppNetWork, and feed the remaining-size
        /// text when CheckNetWork pauses a download.
        /// </summary>
        private string _downFileName;   // 下载文件名
        private float _totalSize;       // 下载资源总大小

        /// <summary>
        /// Captured when the reply arrives and recaptured when the user confirms a download;
        /// CheckNetWork compares the live state against it.
        /// </summary>
        private NetworkReachability _netState;
        /// <summary>
        /// Makes CheckReturn handle only one reply per CheckUpdate call.
        /// </summary>
        private bool _checkUpdateTag = false;   // 检查更新获得响应
        /// <summary>
        /// Gates CheckNetWork, so the periodic watch does nothing until a download has been queued
        /// and started.
        /// </summary>
        private bool _readyDownLoad = false;    //是否准备下载(获取到需要更新的资源列表)
        
        /// <summary>
        /// Timer handles from EventQueue.AddTimer, kept so DelTimer can remove the same timers
        /// later.
        /// </summary>
        private uint _checkNetWorkKey;  // 检查网络计数器
        /// <summary>
        /// Cycles through 0 to 3 to set how many dots the checking label shows.
        /// </summary>
        private int _updateTime;        // 检查更新时间数量计数器
        private uint _updateKey;        // 检查更新计数器

        /// <summary>
        /// 检查更新版本
        /// </summary>
        /// <param name="enterGame">进入回调函数</param>
        public void CheckUpdate(Action enterGame)
        {
            // Starts a repeating timer for the dots animation; HideCenterLabel removes it on a
            // reply and CheckError on failure.
            _updateKey = EventQueue.AddTimer(0, 500, UpdateCenterLabel);
            // Reset on each attempt, so a retry after an error begins with no reply handled and no
            // download ready.
            _checkNetWorkKey = 0;
            _checkUpdateTag = false;
            _readyDownLoad = false;

            if(enterGame != null)
            {
                _enterGame = enterGame;
            }
            // Asynchronous: CheckReturn or CheckError runs later.
            string url = UrlUtil.GetUpdateUrl();
            UrlUtil.AsynGet(url, CheckReturn, CheckError);
        }

        /// <summary>
        /// 检查更新返回函数
        /// </summary>
        /// <param name="jsonData">返回的检查更新信息</param>
        private void CheckReturn(JsonData jsonData)
        {
            // Later replies for the same attempt are ignored; only CheckUpdate clears the flag.
            if (!_checkUpdateTag)
            {
                _checkUpdateTag = true;

                HideCenterLabel();                          //隐藏提示信息
                // Baseline for the Wi-Fi test in CheckDiffNetWork and the network-switch test in
                // CheckNetWork.
                _netState = Application.internetReachability;
                // The earlier watch timer is deleted first so retries do not stack timers. The new
                // one stays until CloseCheckNetWork.
                EventQueue.DelTimer(_checkNetWorkKey);
                _checkNetWorkKey = EventQueue.AddTimer(5000, 5000, CheckNetWork);

                // 更新结果信息
                string code = JsonUtil.GetJsonString(jsonData, "code", JsonUtil.jsonNotNull);
	            // These optional fields are stored before the branch, so they are set even when no
	            // update is needed. The upf number is also persisted to the ext config.
	            Main.clientIp = JsonUtil.GetJsonString(jsonData, "srcIp", JsonUtil.jsonOption);
                Main.REAL_PFNUM = Convert.ToInt32(JsonUtil.GetJsonString(jsonData, "pfId", JsonUtil.jsonOption));
                Main.REAL_PFNAME = JsonUtil.GetJsonString(jsonData, "pfName", JsonUtil.jsonOption);
                Main.REAL_AGENTID = Convert.ToInt32(JsonUtil.GetJsonString(jsonData, "agentId", JsonUtil.jsonOption));
                Main.REAL_AGENTNAME = JsonUtil.GetJsonString(jsonData, "agentName", JsonUtil.jsonOption);
                Main.UPF_NUM = Convert.ToInt32(JsonUtil.GetJsonString(jsonData, "upf", JsonUtil.jsonOption));
                SystemConfig.gmUrl = JsonUtil.GetJsonString(jsonData, "gmUrl", JsonUtil.jsonOption);
                SystemConfig.resStaticAddr = JsonUtil.GetJsonString(jsonData, "resStatic", JsonUtil.jsonOption);
                SystemConfig.SaveExtCfg("upfNum", Main.UPF_NUM.ToString());

                switch (code)
                {
                    case CODE_DIFF:
                        GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_DIFF);
                        // The download is wrapped in a delegate. CheckDiffNetWork can then run it
                        // at once on Wi-Fi, or wait until the user confirms the size alert.
                        CheckDiffNetWork(jsonData, delegate { DownDiffPackage(jsonData, DiffPackageComplete, DiffPackageError); });
                        break;
                    case CODE_APP:
                        GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_ALL);

                        // iPhone skips the download: the packet URL goes to InstallIpa, which only
                        // prompts the user or opens a link.
                        if (Application.platform == RuntimePlatform.IPhonePlayer)
                        {
                            string appURL = JsonUtil.GetJsonString(jsonData, "newPacket");
                            InstallIpa(appURL);
                        }
                        else
                        {
                            CheckAppNetWork(jsonData, delegate { DownApp(jsonData, AppDownComplete, AppDownError); });
                        }
                        break;
                    default:
                        GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_NONE);
                        // Enters the game directly. This needs _enterGame to have been set by this
                        // or an earlier CheckUpdate call.
                        CallEnterGame();
                        break;
                }
            }
        }

        /// <summary>
        /// 检查差异包网络连接状态
        /// </summary>
        private void CheckDiffNetWork(JsonData jsonData, Action downDiff)
        {
            // Makes sure the download folder exists before any task writes into it.
            FileUtils.CreateDirectory(SystemConfig.DownPath);
            JsonData jsonArr = JsonUtil.GetJsonData(jsonData, "UpdateList", JsonUtil.jsonNotNull);
            int len = jsonArr.Count;
            // An empty list means there is nothing to fetch, so the game is entered.
            if (len > 0)
            {
                // LAN reachability counts as Wi-Fi and downloads without asking. Any other state
                // sums the sizes and asks first.
                if (_netState == NetworkReachability.ReachableViaLocalAreaNetwork)
                {
					GameSendLose.SendLose(LoseCodeFirstConst.CHECK_NET_WIFI);
                    downDiff();
                }
                else
                {
                    float totalSize = 0;
                    for (int i = 0; i < len; ++i)
                    {
                        JsonData singleJsonData = JsonUtil.GetJsonDataByArr(jsonData, "UpdateList", i);
                        // The third element of each entry is read as its byte size. For example,
                        // entries of 600000 and 700000 bytes sum to 1300000, which shows as 1.2MB.
                        totalSize += Convert.ToInt32(singleJsonData[2].ToString());
                    }
                    string strTotalSize = AutoKbOrMb(totalSize);
					GameSendLose.SendLose(LoseCodeFirstConst.CHECK_NET_NOT_WIFI);
                    Single<SystemAlert>.Instance.Show("检测到新版本更新，总大小为" + strTotalSize + "，需要更新后才能进行游戏。\n建议使用WIFI网络下载新版本。", delegate
                        {
                            downDiff();
                            // Recaptured after the user accepts, so the watch compares against the
                            // network the user agreed to.
                            _netState = Application.internetReachability;
                        }, Application.Quit, "确定", "取消");
                }
				
            }
            else
            {
                CallEnterGame();
            }
        }

        /// <summary>
        /// 检查app网络连接状态
        /// </summary>
        private void CheckAppNetWork(JsonData jsonData, Action downApp)
        {
            FileUtils.CreateDirectory(SystemConfig.DownPath);
            string sizeJson = JsonUtil.GetJsonString(jsonData, "size", JsonUtil.jsonOption);
			GameSendLose.SendLose(LoseCodeFirstConst.CHECK_NEED_GOTO_SHOP);
            // A missing size (empty, or the text null/NULL) offers no in-app download. The alert
            // sends the user to the store, then quits.
            if (sizeJson == string.Empty || sizeJson == "null" || sizeJson == "NULL")
            {
                Single<SystemAlert>.Instance.Show("检测到有新版本，请前往商店进行更新！\n（错误码：1204502）", delegate
                {
                    // The store page opens only for one platform config name; every other platform
                    // just quits.
                    if (SystemConfig.GetSysCfg("pfName").Equals("mcios"))
                    {
						GameSendLose.SendLose(LoseCodeFirstConst.GOTO_SHOP);
						Application.OpenURL(_appStoreURL);
                    }
                    Application.Quit();
                }, "确定");
            }
            else
            {
                float appAllSize = Convert.ToInt32(sizeJson);
                _totalSize = appAllSize;
                _downFileName = GetFileNameByJsonData(jsonData);
                // A partial file from an earlier attempt switches the prompt to the remaining
                // size. For example, a total of 50000000 with 20000000 on disk shows 28.6MB.
                float downloadSize = FileUtils.GetFileSize(_downFileName);	// 存储在沙盒中大小，判别是否之前存在下载信息
                string strTotalSize;

                if (downloadSize > 0)
                {
                    strTotalSize = AutoKbOrMb(appAllSize - downloadSize);
                    Single<SystemAlert>.Instance.Show("当前有新的游戏版本，剩余" + strTotalSize + "资源等待下载,建议在WIFI环境下更新。\n确认下载？", 
                        delegate
                        {
                            _netState = Application.internetReachability;
                            downApp();
                        }, Application.Quit, "确定", "取消");
                }
                else
                {
                    strTotalSize = AutoKbOrMb(appAllSize);
                    Single<SystemAlert>.Instance.Show("检测到新版本更新，总大小为" + strTotalSize + "，需要更新后才能进行游戏。\n建议使用WIFI网络下载新版本。", 
                        delegate
                        {
                            _netState = Application.internetReachability;
                            downApp();
                        }, Application.Quit, "确定", "取消");
                }
            }
        }
        /// <summary>
        /// 检查更新失败回调函数
        /// </summary>
        private void CheckError()
        {
            GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_CONNECT_FAIL);
            // Stops the dots animation before the alert; a retry through CheckUpdate starts a new
            // one.
            EventQueue.DelTimer(_updateKey);
            string msg = "连接不到服务器，是否重新连接";
            NetworkReachability net = Application.internetReachability;
            // The message depends on current reachability: no network gets the unstable-network
            // wording, and otherwise the server is named as unreachable.
            if (net == NetworkReachability.NotReachable)
            {
                msg = "检测到本地网络不稳定，是否重新连接";
            }
            Single<SystemAlert>.Instance.Show(msg, delegate
            {
                CheckUpdate(_enterGame);
            }, Application.Quit, "确定", "取消");
        }

        /// <summary>
        /// 下载差异包
        /// </summary>
        private void DownDiffPackage(JsonData jsonData, Action<JsonData> downComplete, Action downError)
        {
			GameSendLose.SendLose(LoseCodeFirstConst.DOWN_DIFF);
            JsonData jsonArr = JsonUtil.GetJsonData(jsonData, "UpdateList", JsonUtil.jsonNotNull);
            int len = jsonArr.Count;
			GameSendLose.SendLose(LoseCodeFirstConst.CHECK_DIFF_LIST);
            for (int i = 0; i < len; ++i)
            {
                JsonData singleJsonData = jsonArr[i];
                string url = JsonUtil.GetJsonString(singleJsonData, "url");
                // The query string is cut off, so the local name comes from the URL path alone.
                // The same rule is used in DownApp, GetFileNameByJsonData and AppDownComplete.
                string fileName = FileUtils.GetFileName(url).Split('?')[0];
                string downFile = SystemConfig.DownPath + "/" + fileName;
                string md5 = JsonUtil.GetJsonString(singleJsonData, "sign", JsonUtil.jsonOption);
                DownTask task = new DownTask();
                task.url = url;
                task.fileName = downFile;
                task.Progress = OnProgress;
                // Position label such as 2/5 for this task within the batch.
                task.mLab = (i + 1) + "/" + len;
                // Each finished archive is unzipped by UnZipFile into the outside resource folder.
                task.CompleteFunc = UnZipFile;
                task.md5 = md5;
                Single<HttpDownLoad>.Instance.AddDownQueue(task);
            }

            // Starts only when tasks were queued; setting _readyDownLoad also turns on the network
            // watch.
            if (len > 0)
            {
                _readyDownLoad = true;
                Single<HttpDownLoad>.Instance.StartDownloadTask(
                    delegate
                    {
                        // Completion and failure from the downloader are routed through
                        // MainDriver.Invoke before the handlers update UI and config.
                        Single<MainDriver>.Instance.Invoke(delegate
                            {
                                downComplete(jsonData);
                            });
                    }, delegate
                    {
                        Single<MainDriver>.Instance.Invoke(downError);
                    });
            }
        }

        /// <summary>
        /// 下载安装包
        /// </summary>
        private void DownApp(JsonData jsonData, Action<JsonData> downComplete, Action downError)
        {
			// Queues one task for the full package. No CompleteFunc is set, so nothing is
			// unzipped; AppDownComplete installs the file instead.
			GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_DOWN_APP_START);

            string url = JsonUtil.GetJsonString(jsonData, "newPacket");
            string md5 = JsonUtil.GetJsonString(jsonData, "sign");
            string fileName = FileUtils.GetFileName(url).Split('?')[0];
            string downFile = SystemConfig.DownPath + "/" + fileName;

            DownTask task = new DownTask();
            task.url = url;
            task.fileName = downFile;
            task.Progress = OnProgress;
            task.mLab = "1/1";
            task.md5 = md5;
            _readyDownLoad = true;
            Single<HttpDownLoad>.Instance.AddDownQueue(task);

            Single<HttpDownLoad>.Instance.StartDownloadTask(
                delegate
                {
                    Single<MainDriver>.Instance.Invoke(delegate
                        {
                            downComplete(jsonData);
                        });
                }, delegate
                {
                    Single<MainDriver>.Instance.Invoke(downError);
                });
        }

        /// <summary>
        /// 获取下载文件名
        /// </summary>
        /// <param name="jsonData"></param>
        /// <returns></returns>
        private string GetFileNameByJsonData(JsonData jsonData)
        {
            // Builds the same path DownApp writes, so the size check in CheckAppNetWork and
            // CheckNetWork reads the file being downloaded.
            string url = JsonUtil.GetJsonString(jsonData, "newPacket");
            string fileName = FileUtils.GetFileName(url).Split('?')[0];
            string downFile = SystemConfig.DownPath + "/" + fileName;

            return downFile;
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="task"></param>
        private void UnZipFile(DownTask task)
        {
            string zipFile = task.fileName;
            string outPath = SystemConfig.OutsideResPath;
            FileUtils.CreateDirectory(outPath);
            // Progress ticks go through MainDriver to update the bar. For example, 30 of 120
            // entries gives a rate of 0.25.
            Zip.UnZip(zipFile, outPath, delegate(long total, long num)
            {
                Single<MainDriver>.Instance.Invoke(delegate
                {
                    float rate = (num * 1.0f / total);
                    Single<ApkLoading>.Instance.ShowProgress("正在安装游戏数据", rate);
                });
            }, delegate(List<string> files)
            {
                string AppType = SystemConfig.GetSysCfg("AppType");
                // Only the IPA app type records the unzipped files with a version number.
                if (AppType == APP_TYPE_IPA)
                {
                    Single<MainDriver>.Instance.Invoke(delegate
                    {
                        SaveResVersion(files, zipFile);
                    });
                }

            });
        }

        /// <summary>
        /// 文件版本存储
        /// </summary>
        /// <param name="files"></param>
        /// <param name="fileName"></param>
        private void SaveResVersion(List<string> files, string fileName)
        {
            try
            {
                // The version is the last underscore-separated part of the archive name, so
                // res_3_27.zip gives 27. Each extracted file path becomes a PlayerPrefs key
                // holding that number.
                string newFileName = Path.GetFileNameWithoutExtension(fileName);
                string[] strDatas = newFileName.Split('_');
                int version = int.Parse(strDatas[strDatas.Length - 1]);
                for (int i = 0; i < files.Count; i++)
                {
                    string file = files[i];
                    PlayerPrefs.SetInt(file, version);
                }
                PlayerPrefs.Save();
            }
            catch (Exception e)
            {
                // A name without a numeric tail makes int.Parse throw before any key is set, so
                // only this log entry results.
                GLog.Error("保存版本号错误" + fileName + "\n" + e.Message);
            }
        }
        /// <summary>
        /// 下载进度条更新回调
        /// </summary>
        /// <param name="rate">当前下载进度</param>
        private void OnProgress(float rate, string slab, string size)
        {
            Single<MainDriver>.Instance.Invoke(delegate
            {
                // SetNoUseInfoShow is false while downloading; the complete handlers set it back
                // to true.
                Single<ApkLoading>.Instance.SetNoUseInfoShow(false);
                Single<ApkLoading>.Instance.ShowProgress("正在下载资源：<color=#f2e6ceff>" + size + "</color>", rate);
            });
        }
        
        /// <summary>
        /// 差异包下载完成
        /// </summary>
        private void DiffPackageComplete(JsonData jsonData)
        {
            Single<ApkLoading>.Instance.SetNoUseInfoShow(true);
            // The network watch stops once downloads finish, before any version is saved.
            CloseCheckNetWork();
            JsonData jsonArr = JsonUtil.GetJsonData(jsonData, "UpdateList", JsonUtil.jsonNotNull);
            int len = jsonArr.Count;
            if (len > 0)
            {
                int version = 0;
                // The highest version among the entries becomes the resource version. For example,
                // entries 14, 16 and 15 save 16.
                for (int i = 0; i < len; ++i)
                {
                    JsonData singleJsonData = jsonArr[i];
                    var jsonVersion = singleJsonData["version"];
                    string strVersion = jsonVersion.ToString();
                    int vers = int.Parse(strVersion);
                    if (vers >= version)
                        version = vers;
                }
                SystemConfig.SaveResVersion(version.ToString());
				GameSendLose.SendLose(LoseCodeFirstConst.SAVE_APP_VER);
                GLog.Info("--->保存版本号：" + version);
                SystemConfig.SaveExtCfg();
                // The download folder is removed only after the version and ext config are saved.
                FileUtils.Delete(SystemConfig.DownPath);
            }
            // Reached for an empty list too, so the game is always entered here.
            CallEnterGame();
        }

        /// <summary>
        /// 差异包下载失败
        /// </summary>
        private void DiffPackageError()
        {
			GameSendLose.SendLose(LoseCodeFirstConst.DOWN_DIFF_ERROR);
            CloseCheckNetWork();
            Single<SystemAlert>.Instance.Show("下载差异包失败，是否重新下载", delegate
            {
                CheckUpdate(_enterGame);
            }, Application.Quit, "确定", "取消");
        }

        /// <summary>
        /// app下载完成
        /// </summary>
        private void AppDownComplete(JsonData jsonData)
        {
			GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_DOWN_APP_DONE);
            Single<ApkLoading>.Instance.SetNoUseInfoShow(true);
            CloseCheckNetWork();
            
            string url = JsonUtil.GetJsonString(jsonData, "newPacket");
            string fileName = FileUtils.GetFileName(url).Split('?')[0];
            string downFile = SystemConfig.DownPath + "/" + fileName;
            string extension = Path.GetExtension(fileName);

            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // A wrong extension is only logged; the file is still handed to the installer.
                if (extension.ToLower() != ".ipa")
                {
					GLog.Warning("此时应该安装IPA，但下载到的文件却不是IPA，检查一下文件类型：" + fileName);
                }
				GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_INSTALL_IPA);
                InstallIpa(downFile);
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                if (extension.ToLower() != ".apk")
                {
					GLog.Warning("此时应该安装APK，但下载到的文件却不是APK，检查一下文件类型：" + fileName);
                }
				GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_INSTALL_APK);

                InstallApk(downFile);
            }
            else
            {
				GLog.Warning("当前未支持该设备类型：" + Application.platform);
            }
        }

        /// <summary>
        /// app下载失败
        /// </summary>
        private void AppDownError()
        {
			GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE_DOWN_APP_ERROR);
            CloseCheckNetWork();
            Single<SystemAlert>.Instance.Show("下载完整包失败，是否重新下载", delegate
            {
                CheckUpdate(_enterGame);
            }, Application.Quit, "确定", "取消");
        }

        /// <summary>
        /// 安装apk
        /// </summary>
        private void InstallApk(string apkFilePath)
        {
            GLog.Info("开始安装：" + apkFilePath);
            Single<JavaIosBridge>.Instance.CallJava("InstallAPK", apkFilePath);

            // Schedules Application.Quit on a timer after the install call.
            EventQueue.AddTimer(1000, 0, Application.Quit);
        }

        /// <summary>
        /// 安装ipa
        /// </summary>
        private void InstallIpa(string ipaFilePath)
        {
            GLog.Info("开始安装：" + ipaFilePath);
            // Debug builds read the version after a ?v= suffix and build an install-manifest link
            // from it. For example, ?v=123 puts 123 into the link path. Without the suffix, the
            // user is told to install manually and the app quits. Release builds only point to the
            // store and quit.
            if (SystemConfig.IsDebug)
            {
                int index = ipaFilePath.LastIndexOf("?v=");
                if (index == -1)
                {
                    Single<SystemAlert>.Instance.Show("ios更新完整包，请到发版页面下载安装", Application.Quit, "确定");
                    return;
                }
                string version = ipaFilePath.Substring(index + 3);
                string url = "itms-services://?action=download-manifest&url=https://ios-static.example/" + version +
                    "/debug_debugios_test.plist";
                Single<SystemAlert>.Instance.Show("ios更新完整包，点击确定安装新版本！", delegate
                {
                    Application.OpenURL(url);
                }, "确定");
            }
            else
            {
                Single<SystemAlert>.Instance.Show("亲爱的玩家，我们已经发布了全新版本，请到AppStore下载最新版本，以获得更好的体验！", Application.Quit, "确定");
            }
        }

        /// <summary>
        /// 检查网络连接
        /// </summary>
        private void CheckNetWork()
        {
            if (_readyDownLoad)
            {
                NetworkReachability currentNetState = Application.internetReachability;
                // Pauses when the network drops, or when a download begun on Wi-Fi is now on
                // mobile data. && binds tighter than ||, so the switch test needs both parts.
                if (currentNetState == NetworkReachability.NotReachable ||
                    _netState == NetworkReachability.ReachableViaLocalAreaNetwork && currentNetState == NetworkReachability.ReachableViaCarrierDataNetwork)
                {
					GLog.Info("[bad network,we have to pause downloading]");
                    Single<HttpDownLoad>.Instance.Pause();
                    // Remaining size is the total minus what is on disk. For example, 40000000
                    // minus 10000000 shows 28.6MB.
                    float downloadSize = FileUtils.GetFileSize(_downFileName);
                    Single<SystemAlert>.Instance.Show("剩余" + AutoKbOrMb(_totalSize - downloadSize) + "资源等待下载，建议在wifi环境下更新。\n确认下载？", delegate
                    {
                        _netState = Application.internetReachability;
                        Single<HttpDownLoad>.Instance.RestartDownloadTask();
                    }, "确定");
                }
                else
                {
                    // On a good network any shown alert is hidden, and a paused download resumes
                    // without user action.
                    Single<SystemAlert>.Instance.Hide();
                    if (Single<HttpDownLoad>.Instance.IsPauseState())
                    {
						GLog.Info("[network resume,we try to resume download]");
                        Single<HttpDownLoad>.Instance.RestartDownloadTask();
                    }
                }
            }
        }

        /// <summary>
        /// Kb或者Mb自动转化输出
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string AutoKbOrMb(double size)
        {
            string str;
            // Below 1048576 bytes the size shows as whole KB, and otherwise as MB with one
            // decimal. For example, 1536 gives 2KB and 5242880 gives 5MB.
            if (size < 1048576)
            {
                size = Math.Round(size / 1024);
                str = size + "KB";
            }
            else
            {
                size = Math.Round(size / 1048576, 1);
                str = size + "MB";
            }
            return str;
        }

        /// <summary>
        /// 调用进入回调
        /// </summary>
        private void CallEnterGame()
        {
            // Invoking a null delegate throws, so a callback must have reached CheckUpdate at
            // least once.
            _enterGame();
        }

        /// <summary>
        /// 关闭检查网络计数器
        /// </summary>
        private void CloseCheckNetWork()
        {
            // Removes only the watch timer; HideCenterLabel and CheckError remove the dots timer.
            EventQueue.DelTimer(_checkNetWorkKey);
        }

        /// <summary>
        /// 检查更新时间提示信息
        /// </summary>
        private void UpdateCenterLabel()
        {
            string str = string.Empty;
            // After three dots the pre-increment reaches 4, which is above 3, so the count resets
            // to 0. The label cycles through zero to three dots.
            for (int i = 0; i < _updateTime; ++i)
            {
                str += ".";
            }
            Single<ApkLoading>.Instance.ShowCenterLabel("正在检查更新" + str);
            _updateTime = ++_updateTime > 3 ? 0 : _updateTime;
        }

        /// <summary>
        /// 隐藏检查更新提示信息
        /// </summary>
        private void HideCenterLabel()
        {
            // Deleting the timer first keeps a late tick from showing the label again after it is
            // hidden.
            EventQueue.DelTimer(_updateKey);
            Single<ApkLoading>.Instance.HideCenterLabel();
        }
    }
}
