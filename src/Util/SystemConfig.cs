/*
 * Holds the game's process-wide settings in static state, merged from a bundled JSON file and a
 * writable JSON file in persistent storage. AsyncLoadCfg or Init must run first. Init parses both
 * files, then derives debug mode, app version, resource path, log level and the asset-bundle
 * switches. Every getter afterwards reads those cached values or looks keys up in the two parsed
 * documents. GetAllCfg prefers the bundled value and falls back to the writable one, while writes
 * change the writable document in memory and reach disk only when the parameterless SaveExtCfg
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Scripts.Comlib;
using LitJson;
using UnityEngine;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.IO;
namespace Assets.Plugins.Scripts.Util
{
    public class SystemConfig
    {
        private static int _appVersion;
        private static JsonData _sysCfgJd; //游戏内配置
        private static JsonData _extCfgJd;//手机内可修改的配置
        /// <summary>
        /// Set by each keyed SaveExtCfg call and cleared after the parameterless SaveExtCfg writes
        /// the file, so an unchanged document is not rewritten.
        /// </summary>
        private static bool _isNeedWriteCfg;
        private static bool _isResFromAb;
        private static int _logLv;

        public static int AppVersion
        {
            get { return SystemConfig._appVersion; }
        }

        public static bool IsFirstInstall
        {
            get
            {
                return SystemConfig._isFirstInstall;
            }
        }

        /// <summary>
        /// Returns the larger of the bundled and saved versions, so bundled 5 with saved 7 gives 7,
        /// and bundled 9 with saved 7 gives 9. int.Parse throws if the bundled value is missing or
        /// not numeric.
        /// </summary>
        public static int ResVersion
        {
            get
            {
                string str = "ResVersion";
                string extCfg = GetExtCfg(str);
                if (string.IsNullOrEmpty(extCfg))
                {
                    return int.Parse(GetSysCfg(str));
                }
                else
                {
                    int sysV = int.Parse(GetSysCfg(str));
                    int extV = int.Parse(extCfg);
                    return extV > sysV ? extV : sysV;
                }
            }
        }

        public static string Account
        {
            get
            {
                return GetExtCfg("Account");
            }
            // Only changes the in-memory document; the value reaches extcfg.json on the next
            // parameterless SaveExtCfg call.
            set
            {
                SaveExtCfg("Account", value);
            }
        }

        public static string gmUrl = string.Empty;

        /// <summary>
        /// ServerID, AgentID and RoleId take the bundled value when it is non-empty, else the saved
        /// one, else an empty string.
        /// </summary>
        public static string ServerID
        {
            get
            {
                return GetAllCfg("ServerID");
            }
        }

        public static string AgentID
        {
            get
            {
                return GetAllCfg("AgentID");
            }
        }

        public static string RoleId
        {
            get 
            {
                return GetAllCfg("RoleID");
            }
        }

        public static bool IsDebug
        {
            get
            {
                return _isDebug;
            }
        }

        public static string mingGameLib = "Assembly-CSharp";


        public static string OutsideResPath
        {
            get
            {
                return _outsideResPath;
            }
        }

        #region ini param
        public static string RoleInfoLsFile
        {
            get
            {
                return Path.Combine(Application.streamingAssetsPath, "roleServer.xml");
            }
        }

        public static string SyscfgPath
        {
            get 
            {
                return Path.Combine(Application.streamingAssetsPath, "syscfg.json");
            }
        }

        public static string ExtSyscfgPath
        {
            get 
            {
                return Path.Combine(Application.persistentDataPath, "extcfg.json");
            }
        }

        public static string LogPath
        {
            get 
            {
                return Path.Combine(Application.persistentDataPath, "logs");
            }
        }

        public static string DownPath
        {
            get 
            {
                return Path.Combine(Application.persistentDataPath, "patch");
            }
        }

        public static string VoicePath
        {
            get 
            {
                return Path.Combine(Application.persistentDataPath, "voiceTemp");
            }
        }

        #endregion
        #region Method
        public static string RootPath
        {
            get
            {
                return Application.persistentDataPath + "/";
            }
        }

        public static bool IsResFromAB
        {
            get
            {
                return _isResFromAb;
            }
        }

        public static int LogLv
        {
            get
            {
                return _logLv;
            }
        }

        public static readonly string FirstLib = "Assembly-CSharp-firstpass";
        public static string mingGameLibForIos = "Assembly-CSharp";
        public static string mingUILib = "MingUI";
        public static string gameLib = "GameLib";
        public static string toluaLib = "ToLuaLib";

        private static bool _isDebug = false;
        private static string _outsideResPath = string.Empty;
        private static bool _isFirstInstall = false;
        /// <summary>
        /// 外部本地路径
        /// </summary>
        public static string LuaFilePath { private set; get; }
        public static string ConfigPath { private set; get; }

        public static bool IsLuaFromAb { private set; get; }

        public static bool IsCfgFromAb { private set; get; }
        
        /// <summary>
        /// 异步加载
        /// </summary>
        /// <param name="callBack"></param>
        /// <returns></returns>
        public static IEnumerator AsyncLoadCfg(Action callBack)
        {
            GLog.Info("初始化系统配置syscfg.json");
            string fileLoadPath = SyscfgPath;
            GLog.Info("==dddd==>"+fileLoadPath);
            // A path with a URL scheme cannot be opened with File, so it is fetched through WWW
            // and the coroutine yields until the download completes; plain file paths are read
            // synchronously.
            if (fileLoadPath.Contains("://"))
            {
                GLog.Info("====>"+fileLoadPath);
                WWW www = new WWW(fileLoadPath);
                yield return www;
                Init(www.text);
            }
            else
            {
                GLog.Info("==ddddxxx==>" + fileLoadPath);
                string fileData = File.ReadAllText(fileLoadPath);
                Init(fileData);
            }
            // Runs only after Init has finished, so the callback can read any setting.
            callBack();
            yield break;
        }

        /// <summary>
        /// Must run before any getter, since GetSysCfg and GetExtCfg dereference the parsed
        /// documents.
        /// </summary>
        public static void Init(string syscfg)
        {
            // Malformed bundled text makes JsonMapper throw here, and nothing below runs.
            _sysCfgJd = JsonMapper.ToObject(syscfg);

            if (File.Exists(ExtSyscfgPath))
            {
                //读取扩展配置
                try
                {
                    string extData = File.ReadAllText(ExtSyscfgPath);
                    _extCfgJd = JsonMapper.ToObject(extData);                
                }
                catch(Exception)
                {
                    // A saved file that cannot be read or parsed is deleted and replaced by an
                    // empty document, so settings fall back to bundled values and defaults; unlike
                    // a missing file, this path does not set IsFirstInstall.
                    File.Delete(ExtSyscfgPath);
                    _extCfgJd = new JsonData();
                }
            }
            else
            {
                // No saved file means IsFirstInstall reports true for this run.
                _isFirstInstall = true;
                _extCfgJd = new JsonData();
            }
            

            // Set before InitConfig because InitResPath checks IsDebug; only the exact text "true"
            // enables it.
            _isDebug = (GetSysCfg("DebugMode") == "true");
            // Convert.ToInt32 throws on the empty string GetSysCfg returns for a missing key, so
            // AppVersion must be present in the bundled config.
            _appVersion = Convert.ToInt32(GetSysCfg("AppVersion"));
            InitConfig();
        }

        private static void InitConfig()
        {
            InitResPath();
            InitLogLevel();
            InitResFromAb();
            InitCfgFromAb();
            InitLuaFromAb();
        }

        private static void InitResPath()
        {
            // An external resource root from the saved config is honoured only in debug mode;
            // otherwise resources live in "res" under persistent storage.
            string outsideRes = GetExtCfg("ResPath");

            if(string.IsNullOrEmpty(outsideRes) || !IsDebug)
            {
                _outsideResPath = Path.Combine(Application.persistentDataPath, "res");
            }
            else
            {
                // Example: ResPath "R" yields "R/android/resoutput", with Lua scripts at
                // "R/luascript/luascript" and configs at "R/config/config". LuaFilePath and
                // ConfigPath are assigned only in this branch, so otherwise they keep their prior
                // value, null unless set before.
                _outsideResPath = outsideRes+"/"+GetPlatForm()+ "/resoutput";
                
                LuaFilePath   = outsideRes+"/luascript/luascript";
                ConfigPath   = outsideRes + "/config/config";
            }
        }

        /// <summary>
        /// Returns "android" whatever platform is running; InitResPath uses it to build the debug
        /// resource path.
        /// </summary>
        public static string GetPlatForm()
        {
            return "android";
        }

        private static void InitLogLevel()
        {
            // Read through GetAllCfg, so a bundled value overrides a saved one. An empty value
            // falls back to LogLevel.Debug (1); any other text must parse as an integer or
            // Convert.ToInt32 throws.
            string logLv = GetAllCfg("LogLevel");
            if (string.IsNullOrEmpty(logLv))
            {
                _logLv = (int)LogLevel.Debug;
            }
            else
            {
                _logLv = Convert.ToInt32(logLv);
            }
        }

        private static void InitResFromAb()
        {
            string resFromAb = GetExtCfg("ResFromAB");
            // A missing value or exactly "true" turns bundle loading on; any other text, including
            // "True" or "false", turns it off. InitLuaFromAb and InitCfgFromAb apply the same rule
            // to their own keys.
            if (string.IsNullOrEmpty(resFromAb) || resFromAb == "true")
            {
                _isResFromAb = true;
            }
            else
            {
                _isResFromAb = false;
            }
        }

        private static void InitLuaFromAb()
        {
            string resFromAb = GetExtCfg("LuaFromAB");
            if (string.IsNullOrEmpty(resFromAb) || resFromAb == "true")
            {
                IsLuaFromAb = true;
            }
            else
            {
                IsLuaFromAb = false;
            }
        }

        private static void InitCfgFromAb()
        {
            string resFromAb = GetExtCfg("CfgFromAB");
            if (string.IsNullOrEmpty(resFromAb) || resFromAb == "true")
            {
                IsCfgFromAb = true;
            }
            else
            {
                IsCfgFromAb = false;
            }
        }

        /// <summary>
        /// An empty bundled value counts as missing, so the saved value is used; if neither exists
        /// the result is an empty string, not null.
        /// </summary>
        public static string GetAllCfg(string key)
        {
            string sysCfg = GetSysCfg(key);
            if (string.IsNullOrEmpty(sysCfg))
            {
                return GetExtCfg(key);
            }
            else
            {
                return sysCfg;
            }
        }

        public static string GetSysCfg(string key)
        {
            // Throws NullReferenceException if Init has not run, because the cast of a null
            // document yields null. An absent key gives string.Empty, and a present value is
            // rendered through JsonData.ToString.
            if (((IDictionary)_sysCfgJd).Contains(key))
            {
                return _sysCfgJd[key].ToString();
            }
            return string.Empty;
        }

        public static string GetExtCfg(string key)
        {
            // Same lookup against the writable document.
            if (((IDictionary)_extCfgJd).Contains(key))
            {
                return _extCfgJd[key].ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes to disk at once, unlike the keyed SaveExtCfg.
        /// </summary>
        public static void SaveResVersion(string newVersion)
        {
            SaveExtCfg("ResVersion", newVersion);
            SaveExtCfg();
        }

        public static void SaveNoticeCheck(int noticeState)
        {
            SaveExtCfg("ShowNoticeState", noticeState.ToString());
            // Stores a day marker made by adding the current year, month and day numbers, then
            // flushes both keys to disk.
            SaveExtCfg("NoticeLimitTime", (DateTime.Now.Year+DateTime.Now.Month+DateTime.Now.Day).ToString());
            SaveExtCfg();
        }

        public static void SaveExtCfg(string key, string value)
        {
            _isNeedWriteCfg = true;
            // Values are stored as JSON strings, so numbers saved here read back as text;
            // ResVersion parses them again.
            _extCfgJd[key] = value;
        }

        public static void SaveExtCfg()
        {
            if (_isNeedWriteCfg)
            {
                // Serialises the whole writable document over extcfg.json.
                string data = _extCfgJd.ToJson();
                File.WriteAllText(ExtSyscfgPath, data);
                _isNeedWriteCfg = false;
            }
        }



        /// <summary>
        /// These three are read from SystemInfo once, when the class is first used; the fields
        /// below start empty and are not assigned in this class.
        /// </summary>
        public static string deviceId = SystemInfo.deviceUniqueIdentifier;
        public static string ssVersion = SystemInfo.operatingSystem;
        public static string mMachine = SystemInfo.deviceModel;
        public static string macAddress = string.Empty;
        public static string ipAddress = string.Empty;
        public static string idfa = string.Empty;

        public static string resStaticAddr = string.Empty;

        #endregion
    }


}
