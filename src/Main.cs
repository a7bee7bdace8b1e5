/*
 * Start loads the settings in a coroutine, and OnCfgLoaded continues once they are in: it reads
 * platform info and the MAC address, sends the start, device and check-update logs, and asks
 * UpdateManager to check for updates with EnterGame as the callback that logs the step and shows
 * the entering label. Every frame, Update drives the shared MainDriver and then EventQueue. The
 * static router fields are read back by the startup test.
 */
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.DownUpdate;
using Assets.Plugins.Scripts.Login;
using Assets.Plugins.Scripts.PlatForm;
using Assets.Plugins.Scripts.SendLose;
using Assets.Plugins.Scripts.Util;
using UnityEngine;

namespace Assets.Plugins.Scripts
{
    /// <summary>
    /// 启动：加载配置，统计启动，检查更新后进入游戏
    /// </summary>
    public class Main : MonoBehaviour
    {
        public static string APP_ID = "YOUR_APP_ID";
        public static string APP_SECRET = "YOUR_APP_SECRET";

        // 检查更新返回的信息
        public static string clientIp = string.Empty;
        public static int REAL_PFNUM;
        public static string REAL_PFNAME = string.Empty;
        public static int REAL_AGENTID;
        public static string REAL_AGENTNAME = string.Empty;
        public static int UPF_NUM;

        // 设备信息，用到时才读取（引擎加载场景时不能读取）
        public static string deviceName { get { return SystemInfo.deviceName; } }
        public static string resolution { get { return Screen.currentResolution.width + "x" + Screen.currentResolution.height; } }
        public static string operatingSystem { get { return SystemInfo.operatingSystem; } }
        public static int systemMemorySize { get { return SystemInfo.systemMemorySize; } }

        public static int GetPfNum()
        {
            return REAL_PFNUM;
        }

        public static int GetAgentId()
        {
            return REAL_AGENTID;
        }

        void Start()
        {
            // Everything in OnCfgLoaded reads the loaded settings, so it runs only as this
            // coroutine's callback.
            StartCoroutine(SystemConfig.AsyncLoadCfg(OnCfgLoaded));
        }

        void Update()
        {
            Single<MainDriver>.Instance.Update();
            EventQueue.Update();
        }

        private void OnCfgLoaded()
        {
            PlatFormInfo.IniPlatInfo();
            SystemConfig.macAddress = UrlUtil.GetMacAddress();

            // The step table must be built and given to GameSendLose before any SendLose here, and
            // the telemetry test repeats the same order.
            LoseCodeFirstConst.InitLoseConst();
            GameSendLose.SetSendLoseDic(LoseCodeFirstConst.loseConstDic);
            GameSendLose.SendLose(LoseCodeFirstConst.START_GAME_SEND_LOSE);
            GameSendLose.SendDeviceLog();
            GameSendLose.SendLose(LoseCodeFirstConst.CHECK_UPDATE);

            Single<UpdateManager>.Instance.CheckUpdate(EnterGame);
        }

        private void EnterGame()
        {
            GameSendLose.SendLose(LoseCodeFirstConst.LOAD_MING_GAME);
            Single<ApkLoading>.Instance.ShowCenterLabel("正在进入游戏");
        }
    }
}
