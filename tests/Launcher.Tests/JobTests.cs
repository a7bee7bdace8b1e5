/*
 * These are end-to-end launcher tests. Each one builds a fresh Device, puts files in GameServer's
 * folder, then either launches Shell or calls one piece directly. It then runs frames until a log
 * step or some screen text appears, and checks the console, the lines in lose.log and the files on
 * disk. Buttons are pressed by passing their labels to Player.Input, and network changes by "net"
 * lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Plugins.Scripts;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.DownUpdate;
using Assets.Plugins.Scripts.PlatForm;
using Assets.Plugins.Scripts.SendLose;
using Assets.Plugins.Scripts.Util;
using UnityEngine;
using Xunit;

namespace Launcher.Tests
{
    public class JobTests
    {
        /// <summary>
        /// This matches the exact JSON fragment of a step, so asking for 1040 does not match the
        /// line for 10407, where a 7 follows instead of a quote.
        /// </summary>
        private static bool Reported(string step)
        {
            return Device.Log.Contains("\"step\":\"" + step + "\"");
        }

        /// <summary>
        /// This is where a download of that name is kept; tests place a partial file there first or
        /// check the finished one.
        /// </summary>
        private static string Patch(string name)
        {
            return Path.Combine(SystemConfig.DownPath, name);
        }

        [Fact]
        public void Start_WithNothingToUpdate_ReportsStepsStoresTheRouterAnswerAndEntersTheGame()
        {
            Device.New();
            Device.Launch();
            Device.RunUntil(() => Reported("10407"));

            // The query keys come out sorted because FormatGetUrl sorts them.
            Assert.Contains("GET /client_api/GetAgentConfig.php?agentName=debug&apkVersion=1&channelID=&deviceID=", Device.Screen);
            string log = Device.Log;
            int[] order = new[] { "\"step\":\"10101\"", "\"log_type\":\"activation\"", "\"step\":\"10201\"", "\"step\":\"10203\"", "\"step\":\"10407\"" }
                .Select(entry => log.IndexOf(entry)).ToArray();
            // Both checks are needed: a missing entry gives -1, and that can still look sorted
            // when it comes first, as in [-1, 12, 40, 80, 95].
            Assert.Equal(order.OrderBy(i => i), order);
            Assert.DoesNotContain(-1, order);
            Assert.Contains("[CenterLabel] 正在进入游戏", Device.Screen);
            Assert.Equal("127.0.0.1 3 debugandroid 7 debug 2 http://gm http://res 2",
                string.Join(" ", Main.clientIp, Main.REAL_PFNUM, Main.REAL_PFNAME, Main.REAL_AGENTID, Main.REAL_AGENTNAME, Main.UPF_NUM,
                    SystemConfig.gmUrl, SystemConfig.resStaticAddr, SystemConfig.GetExtCfg("upfNum")));
        }

        [Fact]
        public void ResourcePatches_OnLan_ResumeUnzipSaveTheVersionAndEnter()
        {
            Device.New();
            // Both patches are above the client's resource version: res_2 writes a.txt and
            // ui/b.txt, res_3 writes only a.txt, and each file holds its name and its patch
            // version.
            string zip = Device.MakeZip(Path.Combine(Device.Folder, "res_2.zip"), "2", 0, "a.txt", "ui/b.txt");
            Device.MakeZip(Path.Combine(Device.Folder, "res_3.zip"), "3", 0, "a.txt");
            byte[] bytes = File.ReadAllBytes(zip);
            Directory.CreateDirectory(SystemConfig.DownPath);
            // Half of res_2 is already on disk, so its download must resume from that byte; for a
            // 600-byte zip the request would carry bytes=300-.
            File.WriteAllBytes(Patch("res_2.zip"), bytes.Take(bytes.Length / 2).ToArray());

            Device.Launch();
            Device.RunUntil(() => Reported("10407"));

            Assert.Contains("GET /res_2.zip bytes=" + bytes.Length / 2 + "-", Device.Screen);
            Assert.Contains("[ProgressText] 正在安装游戏数据", Device.Screen);
            // a.txt holds 3 because res_3 is unzipped after res_2 and overwrites it, while
            // ui/b.txt comes only from res_2.
            Assert.Equal("a.txt 3", File.ReadAllText(Path.Combine(SystemConfig.OutsideResPath, "a.txt")));
            Assert.Equal("ui/b.txt 2", File.ReadAllText(Path.Combine(SystemConfig.OutsideResPath, "ui", "b.txt")));
            Assert.Contains("\"ResVersion\":\"3\"", File.ReadAllText(SystemConfig.ExtSyscfgPath));
            // The prefs file lists each unzipped path with the version of the patch that last
            // wrote it, saved as key=value lines.
            Assert.Equal(new[] { "a.txt=3", "ui/b.txt=2" }, File.ReadAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));
            Assert.False(Directory.Exists(SystemConfig.DownPath));
            Assert.True(Reported("10402") && Reported("10405") && Reported("10406"));
        }

        [Fact]
        public void ResourcePatches_OnMobileData_AskFirstAndOfferAgainWhenTheMd5Fails()
        {
            Device.New();
            string zip = Device.MakeZip(Path.Combine(Device.Folder, "res_2.zip"), "2", 0, "a.txt");
            // On mobile data the launcher asks before it downloads; this zip is well under 1 KB,
            // so the size shown is 0KB.
            Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
            Device.Launch();
            Device.RunUntil(() => Device.Screen.Contains("[show] SystemAlert"));
            Assert.Contains("检测到新版本更新，总大小为0KB", Device.Screen);

            // The router computed the MD5 when it answered, so growing the file now makes the
            // downloaded copy's MD5 differ.
            File.AppendAllText(zip, "changed after the router signed it");
            Player.Input("确定");
            Device.RunUntil(() => Device.Screen.Contains("下载差异包失败，是否重新下载"));
            // The test expects three download attempts, counted as two screen matches for each
            // attempt.
            Assert.Equal(3, Regex.Matches(Device.Screen, "GET /res_2.zip").Count / 2);
            // Cancel sets the quit flag at once, with no further frame needed.
            Player.Input("取消");
            Assert.True(Player.HasQuit);
            Device.RunUntil(() => Reported("10408"));
            Assert.True(Reported("10403"));
        }

        [Fact]
        public void WholePackage_OnAndroid_AskDownloadInstallAndQuit()
        {
            Device.New(RuntimePlatform.Android);
            File.WriteAllBytes(Path.Combine(Device.Folder, "game_2.apk"), new byte[5000]);
            Device.Launch();
            Device.RunUntil(() => Device.Screen.Contains("[show] SystemAlert"));
            Assert.Contains("总大小为5KB", Device.Screen);

            Player.Input("确定");
            Device.RunUntil(() => Player.HasQuit);
            // On Android the finished download ends in the device's InstallAPK call with the
            // file's path under DownPath, and then the app quits.
            Assert.Contains("[device] currentActivity.InstallAPK(" + Patch("game_2.apk") + ")", Device.Screen);
            Assert.True(Reported("10204") && Reported("10207") && Reported("10208"));
        }

        [Fact]
        public void WholePackage_OnIphoneInDebug_OffersTheInstallLink()
        {
            Device.New(RuntimePlatform.IPhonePlayer, debug: "true");
            File.WriteAllBytes(Path.Combine(Device.Folder, "game_2.ipa"), new byte[100]);
            Device.Launch();
            // The test checks only that pressing OK opens the itms-services manifest URL.
            Device.RunUntil(() => Device.Screen.Contains("ios更新完整包，点击确定安装新版本！"));

            Player.Input("确定");
            Assert.Contains("[open url] itms-services://?action=download-manifest&url=https://ios-static.example/2/debug_debugios_test.plist", Device.Screen);
        }

        [Fact]
        public void WholePackage_WithAPartialFile_AsksForTheRestResumesAndWarnsOnOtherPlatforms()
        {
            Device.New();
            byte[] apk = RandomNumberGenerator.GetBytes(300000);
            File.WriteAllBytes(Path.Combine(Device.Folder, "game_2.apk"), apk);
            Directory.CreateDirectory(SystemConfig.DownPath);
            // 100000 of the 300000 bytes are present, which leaves 200000 bytes; 200000 / 1024 ≈
            // 195.3, shown in the prompt as 195KB.
            File.WriteAllBytes(Patch("game_2.apk"), apk.Take(100000).ToArray());
            Device.Launch();
            Device.RunUntil(() => Device.Screen.Contains("[show] SystemAlert"));
            Assert.Contains("剩余195KB资源等待下载", Device.Screen);

            Player.Input("确定");
            // LinuxPlayer gets no install, so a finished download ends in this warning.
            Device.RunUntil(() => Device.Screen.Contains("[warning] 当前未支持该设备类型：LinuxPlayer"));
            Assert.Contains("bytes=100000-", Device.Screen);
            Assert.Equal(apk, File.ReadAllBytes(Patch("game_2.apk")));
        }

        [Fact]
        public void UpdateCheck_RouterDown_TriesThreeTimesThenAsksToConnectAgain()
        {
            // Nothing listens on loopback port 1, so every router request fails.
            Device.New(router: "http://127.0.0.1:1");
            Device.Launch();
            Device.RunUntil(() => Device.Screen.Contains("连接不到服务器，是否重新连接"));
            Assert.Equal(3, Regex.Matches(Device.Screen, "http get fail").Count);

            Player.Input("确定");
            // After OK, frames run until step 10206 has been logged a second time, by which point
            // six failed gets are on screen.
            Device.RunUntil(() => Regex.Matches(Device.Log, "\"step\":\"10206\"").Count == 2);
            Assert.Equal(6, Regex.Matches(Device.Screen, "http get fail").Count);
            Player.Input("取消");
            Assert.True(Player.HasQuit);
        }

        [Fact]
        public void NetworkWatch_PausesADownloadWhenTheNetworkIsLostOrTurnsToMobileData()
        {
            // At 100 KB a second, GameServer sleeps 16384 * 1000 / 102400 = 160 ms after each 16
            // KB chunk. The 1600000-character entry therefore takes over 15 s to send, so it is
            // still arriving while the network changes.
            Device.New(kbPerSecond: 100);
            Device.MakeZip(Path.Combine(Device.Folder, "res_2.zip"), "2", 1200000, "big.bin");
            Device.Launch();
            Device.RunUntil(() => File.Exists(Patch("res_2.zip")));

            // from Wi-Fi to mobile data: asked once, then the download goes on there
            Player.Input("net ReachableViaCarrierDataNetwork");
            Device.RunUntil(() => Device.Screen.Contains("资源等待下载，建议在wifi环境下更新"));
            Player.Input("确定");
            // After six more seconds there must still be only one alert shown, so the switch to
            // mobile data is asked about just once.
            DateTime nextCheck = DateTime.Now.AddSeconds(6);
            Device.RunUntil(() => DateTime.Now > nextCheck);
            Assert.Single(Regex.Matches(Device.Screen, @"\[show\] SystemAlert"));

            Player.Input("net NotReachable");
            Device.RunUntil(() => Regex.Matches(Device.Screen, @"\[show\] SystemAlert").Count == 2);
            // After the second alert, the file size must stay the same over half a second while
            // the network is down.
            Thread.Sleep(300);
            long held = new FileInfo(Patch("res_2.zip")).Length;
            Thread.Sleep(500);
            Assert.Equal(held, new FileInfo(Patch("res_2.zip")).Length);

            Player.Input("net ReachableViaLocalAreaNetwork");
            // Back on LAN, the download must finish and the game must start; the 40-second limit
            // leaves room for the throttled transfer.
            Device.RunUntil(() => Reported("10407"), 40);
            Assert.Equal(3, Regex.Matches(Device.Screen, @"\[hide\] SystemAlert").Count);
        }

        [Fact]
        public void Telemetry_SendsTheStepItsNameTheDeviceAndTheServerId()
        {
            Device.New();
            // ServerID is a string in this file, but it must reach the log as the number 5.
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "extcfg.json"), "{\"ServerID\":\"5\"}");
            // The settings and the step table are set up as Main does, without launching Shell.
            Device.LoadSettings();
            LoseCodeFirstConst.InitLoseConst();
            GameSendLose.SetSendLoseDic(LoseCodeFirstConst.loseConstDic);

            GameSendLose.SendLose(LoseCodeFirstConst.CHECK_NET_WIFI);
            Device.RunUntil(() => Reported("10402"));
            Assert.Contains("\"logs\":[{\"step\":\"10402\",\"step_name\":\"WIFI\"", Device.Log);
            Assert.Contains("\"os\":\"" + SystemInfo.operatingSystem + "\"", Device.Log);
            Assert.Contains("\"server_id\":5,", Device.Log);
        }

        [Fact]
        public void Settings_LoadTakeTheLargerResVersionAndSaveToExtCfg()
        {
            Device.New();
            // The ext file says 4 and the settings text says 6, so the larger value wins; with
            // DebugMode true the resources go under the ext file's ResPath.
            File.WriteAllText(SystemConfig.ExtSyscfgPath, "{\"ResVersion\":\"4\",\"Account\":\"tom\",\"ResPath\":\"/dev/res\"}");
            SystemConfig.Init("{\"AppVersion\":\"1\",\"ResVersion\":\"6\",\"DebugMode\":\"true\"}");
            Assert.Equal(6, SystemConfig.ResVersion);
            Assert.Equal("tom", SystemConfig.Account);
            Assert.Equal("/dev/res/android/resoutput", SystemConfig.OutsideResPath);

            SystemConfig.SaveResVersion("8");
            // The saved 8 beats the 1 here, and without DebugMode the resources go to
            // persistentDataPath/res.
            SystemConfig.Init("{\"AppVersion\":\"1\",\"ResVersion\":\"1\"}");
            Assert.Equal(8, SystemConfig.ResVersion);
            Assert.Equal(Path.Combine(Application.persistentDataPath, "res"), SystemConfig.OutsideResPath);
        }

        [Fact]
        public void Settings_ABrokenExtCfgIsDeletedAndStartedAfresh()
        {
            Device.New();
            // A file that is not valid JSON is deleted and the settings start empty; saving
            // afterwards writes only the one key that was set.
            File.WriteAllText(SystemConfig.ExtSyscfgPath, "{broken");
            SystemConfig.Init("{\"AppVersion\":\"1\",\"ResVersion\":\"1\"}");
            Assert.False(File.Exists(SystemConfig.ExtSyscfgPath));
            Assert.Equal("", SystemConfig.Account);

            SystemConfig.Account = "amy";
            SystemConfig.SaveExtCfg();
            Assert.Equal("{\"Account\":\"amy\"}", File.ReadAllText(SystemConfig.ExtSyscfgPath));
        }

        [Fact]
        public void FormatGetUrl_SortsAndEscapesTheKeysAndSignsThem()
        {
            // agentName sorts before pfName; values are escaped in the URL (& becomes %26, a space
            // becomes +) but are signed unescaped.
            string url = UrlUtil.FormatGetUrl("http://r/x.php", new Dictionary<string, string> { { "pfName", "a b" }, { "agentName", "x&y" } });
            Match match = Regex.Match(url, @"^http://r/x\.php\?agentName=x%26y&pfName=a\+b&time=(\d+)&md5=(\w+)$");
            Assert.True(match.Success, url);
            // The signed text is the prefix, '#', the time, then '#key|value' for each sorted key;
            // md5 is the lower-case hex MD5 of that text.
            string signed = "Router:CLIENT_API:YOUR_CLIENT_API_KEY#" + match.Groups[1] + "#agentName|x&y#pfName|a b";
            Assert.Equal(Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(signed))), match.Groups[2].Value);
        }

        [Fact]
        public void PlatformCalls_ReachTheDeviceOnAndroidAndGiveDefaultsElsewhere()
        {
            Device.New(RuntimePlatform.Android);
            // On Android each call reaches the device, which prints it and returns a default:
            // null, 0 or an empty string.
            Assert.Null(PlatFormInfo.GetJavaTexture2D("logo", 4, 4));
            PlatFormInfo.RestartApp();
            Assert.Equal(0, PlatFormInfo.GetBatteryLevel());
            Assert.Equal("", PlatFormInfo.GetGameChannelId());
            foreach (string call in new[] { "getImage(mc_image/logo.png)", "restartApp()", "getBatterLevel()", "getExtFunc(getGameChannelId, java.util.HashMap)" })
            {
                Assert.Contains("." + call, Device.Screen);
            }

            // A new Linux device clears the screen, so RestartApp must print no device call there,
            // and the memory reads give 0.
            Device.New();
            Assert.Equal(0, PlatFormInfo.GetTotalMemorySize() + PlatFormInfo.GetAvailableMemory());
            PlatFormInfo.RestartApp();
            Assert.DoesNotContain("[device]", Device.Screen);
        }

        [Fact]
        public void DownloadQueue_SkipsADuplicateUrlAndHoldsTheTransferWhilePaused()
        {
            Device.New();
            byte[] data = RandomNumberGenerator.GetBytes(200000);
            File.WriteAllBytes(Path.Combine(Device.Folder, "f_1.bin"), data);
            bool completed = false, done = false;
            DownTask task = new DownTask { url = Device.Server + "/f_1.bin", fileName = Path.Combine(Device.NewDir(), "f_1.bin"), md5 = Convert.ToHexString(MD5.HashData(data)) };
            task.CompleteFunc = delegate { completed = true; };
            HttpDownLoad queue = Single<HttpDownLoad>.Instance;
            queue.AddDownQueue(task);
            queue.AddDownQueue(new DownTask { url = task.url });
            Assert.Equal(1, queue.Count);

            // Paused before it starts, the queue must not finish within half a second; Resume lets
            // the transfer run.
            queue.Pause();
            queue.StartDownloadTask(delegate { done = true; });
            Thread.Sleep(500);
            Assert.False(done);
            queue.Resume();
            Device.RunUntil(() => done);
            Assert.True(completed);
            Assert.Equal(data, File.ReadAllBytes(task.fileName));
        }

        [Fact]
        public void DownloadQueue_ATaskThatFailsItsTriesCallsItsFailFuncAndTheFailCallback()
        {
            Device.New();
            int failFuncs = 0;
            bool failed = false;
            // The file does not exist on the server, so every try gets a 404.
            DownTask task = new DownTask { url = Device.Server + "/missing_1.bin", fileName = Path.Combine(Device.NewDir(), "missing_1.bin") };
            task.FailFunc = delegate { failFuncs++; };
            Single<HttpDownLoad>.Instance.AddDownQueue(task);
            Single<HttpDownLoad>.Instance.StartDownloadTask(null, delegate { failed = true; });

            Device.RunUntil(() => failed);
            // FailFunc runs once even though three requests were made.
            Assert.Equal(1, failFuncs);
            Assert.Equal(3, Regex.Matches(Device.Screen, "GET /missing_1.bin").Count);
        }
    }
}
