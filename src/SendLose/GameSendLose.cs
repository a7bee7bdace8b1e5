/*
 * Builds client loss and activation log records and hands them to HttpToServer for upload. On
 * first use of the class, the static constructor snapshots fixed device, version and platform data
 * into _infoJson and builds a reusable client_loss header. Each SendLose call then copies selected
 * snapshot fields into the caller's record and adds live memory, disk, timing and account values.
 * It wraps the record as headers plus a one-element logs array. SendDeviceLog follows the same
 * shape with an activation header built per call. LoseCodeFirstConst supplies step codes and a
 * code-to-name table of the kind SetSendLoseDic accepts.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.Util;
using Assets.Plugins.Scripts.PlatForm;
using LitJson;

namespace Assets.Plugins.Scripts.SendLose
{
  public static class GameSendLose
  {

    /// <summary>
    /// Time of the previous DoSendLose in milliseconds (Ticks / 10000); starting at 0 makes the
    /// first report's time_diff the full millisecond count since the start of DateTime's range
    /// rather than a gap.
    /// </summary>
    private static long _lastSendTime = 0;

    private static JsonData _headerJson;
    private static JsonData _infoJson;

    private static Dictionary<string, string> _loseConstDic = null;

    /// <summary>
    /// Captured once at type initialization: 1 when no account was set yet, 0 otherwise; later
    /// account changes do not update it.
    /// </summary>
    private static int _isFirst = -1;

    static GameSendLose()
    {
      if (_isFirst == -1)
      {
        _isFirst = string.IsNullOrEmpty(SystemConfig.Account) ? 1 : 0;
      }

      _headerJson = new JsonData();
      _headerJson["app_id"] = Main.APP_ID;
      _headerJson["log_type"] = "client_loss";
      _headerJson["app_key"] = Main.APP_SECRET;
      _headerJson["v"] = "v1";


      _infoJson = new JsonData();
      _infoJson["platform"] = Main.GetPfNum();
      _infoJson["device_id"] = SystemConfig.deviceId;
      _infoJson["device"] = Main.deviceName;
      _infoJson["resolution"] = Main.resolution;
      _infoJson["os"] = Main.operatingSystem;
      _infoJson["memeory"] = Main.systemMemorySize;
      _infoJson["is_first"] = SystemConfig.IsFirstInstall ? 1 : 0;
      _infoJson["apk_version"] = SystemConfig.AppVersion.ToString();
      _infoJson["res_version"] = SystemConfig.ResVersion.ToString();
      _infoJson["idfa"] = SystemConfig.idfa;
      _infoJson["mac"] = SystemConfig.macAddress;
      _infoJson["ip"] = SystemConfig.ipAddress;
      _infoJson["agent_id"] = Main.GetAgentId();
      // An empty ServerID is sent as 0; any other value must parse as an integer, or
      // Convert.ToInt32 throws and type initialization fails.
      _infoJson["server_id"] = Convert.ToInt32(SystemConfig.ServerID == string.Empty ? "0" : SystemConfig.ServerID);

      _infoJson["device_name"] = SystemConfig.mMachine;
      _infoJson["memory"] = UnityEngine.SystemInfo.systemMemorySize;
      _infoJson["cpu_name"] = UnityEngine.SystemInfo.processorType;
      _infoJson["cpu_count"] = UnityEngine.SystemInfo.processorCount;
      _infoJson["cpu_frequency"] = UnityEngine.SystemInfo.processorFrequency;
      // Total disk size is queried through the Java bridge only here, so it stays fixed for the
      // process, while DoSendLose asks for remaining disk on every send.
      _infoJson["disk_size"] = PlatFormInfo.GetTotalInternalMemorySize();
      _infoJson["gd_device"] = UnityEngine.SystemInfo.graphicsDeviceName;
      _infoJson["gd_memory"] = UnityEngine.SystemInfo.graphicsMemorySize;
      _infoJson["gd_driver"] = UnityEngine.SystemInfo.graphicsDeviceVersion;
      _infoJson["shader_level"] = UnityEngine.SystemInfo.graphicsShaderLevel;

    }

    /// <summary>
    /// Replaces the table that GetStepNameByStep reads; passing null makes every step name a single
    /// space.
    /// </summary>
    public static void SetSendLoseDic(Dictionary<string, string> constDic)
    {
      _loseConstDic = constDic;
    }

    /// <summary>
    /// 统计发包异常
    /// </summary>
    public static void SendLose(string step, JsonData json = null, string type = "loseCode")
    {
      DoSendLose(step, json, type);
    }

    /// <summary>
    /// A record passed in by the caller is filled in place, and the keys set below overwrite any
    /// the caller already put there.
    /// </summary>
    public static void SendDeviceLog(string step = "1", JsonData json = null)
    {
      if (json == null)
      {
        json = new JsonData();
      }

      json["platform"] = Main.GetPfNum();
      json["device_id"] = _infoJson["device_id"];
      GLog.Info("======> send device_id to web : " + _infoJson["device_id"], false);
      json["device"] = _infoJson["device"];
      json["resolution"] = _infoJson["resolution"];
      json["os"] = _infoJson["os"];
      json["memeory"] = _infoJson["memeory"];
      json["is_first"] = _infoJson["is_first"];
      json["apk_version"] = _infoJson["apk_version"];
      json["res_version"] = _infoJson["res_version"];
      json["idfa"] = _infoJson["idfa"];
      json["mac"] = _infoJson["mac"];
      json["ip"] = _infoJson["ip"];
      json["agent_id"] = _infoJson["agent_id"];
      json["server_id"] = _infoJson["server_id"];
      json["mtime"] = TimeUtil.TimeStamp();
      // GetDateStr pads month and day, so month 3 and day 9 give the suffix "-03-09".
      json["dt"] = DateTime.Now.Year + "-" + GetDateStr(DateTime.Now.Month) + "-" + GetDateStr(DateTime.Now.Day);

      // DoSendLose reuses the shared _headerJson, but activation records get a fresh header whose
      // log_type is activation.
      JsonData headerJson = new JsonData();
      headerJson["app_id"] = Main.APP_ID;
      headerJson["log_type"] = "activation";
      headerJson["app_key"] = Main.APP_SECRET;
      headerJson["v"] = "v1";

      JsonData wholeJson = new JsonData();
      wholeJson["headers"] = headerJson;
      wholeJson["logs"] = new JsonData();
      wholeJson["logs"].Add(json);

      Single<HttpToServer>.Instance.SendLose(step, wholeJson);
    }

    private static void DoSendLose(string step, JsonData json = null, string type = "loseCode")
    {
      if (json == null)
      {
        json = new JsonData();
      }

      // With the default type, the step is treated as a code: it is sent as step and translated to
      // step_name through the installed table. Any other type sends the raw step string as
      // step_name and adds no step field.
      if (type == "loseCode")
      {
        json["step"] = step;
        json["step_name"] = GetStepNameByStep(step);
      }
      else
      {
        json["step_name"] = step;
      }

      json["project"] = Main.APP_ID;
      json["mac"] = _infoJson["mac"];
      json["os"] = _infoJson["os"];
      json["device_name"] = _infoJson["device_name"];
      json["memory"] = _infoJson["memory"];
      // Remaining memory and disk are queried fresh on each send, whereas the totals come from the
      // snapshot.
      json["remain_memory"] = PlatFormInfo.GetAvailableMemory();
      json["cpu_name"] = _infoJson["cpu_name"];
      json["cpu_count"] = _infoJson["cpu_count"];
      json["cpu_frequency"] = _infoJson["cpu_frequency"];
      json["disk_size"] = _infoJson["disk_size"];
      json["remain_disk_size"] = PlatFormInfo.GetAvailableInternalMemorySize();
      json["gd_device"] = _infoJson["gd_device"];
      json["gd_memory"] = _infoJson["gd_memory"];
      json["gd_driver"] = _infoJson["gd_driver"];
      json["shader_level"] = _infoJson["shader_level"];
      json["device_id"] = _infoJson["device_id"];
      json["mtime"] = TimeUtil.TimeStamp();
      json["pf"] = Main.GetPfNum();
      json["account_name"] = SystemConfig.Account;
      json["version"] = SystemConfig.AppVersion;
      // The IP comes from Main.clientIp, not from the snapshotted SystemConfig.ipAddress that
      // SendDeviceLog uses.
      json["ip"] = Main.clientIp;
      json["is_first"] = _isFirst;
      // Milliseconds since the previous DoSendLose: if the last one ran at 5000 ms and this one at
      // 6500 ms, time_diff is 1500.
      json["time_diff"] = DateTime.Now.Ticks / 10000 - _lastSendTime;
      json["first_install"] = SystemConfig.IsFirstInstall ? 1 : 0;

      json["role_id"] = SystemConfig.RoleId;
      json["resolution"] = UnityEngine.Screen.currentResolution.width + "x" + UnityEngine.Screen.currentResolution.height;
      json["agent_id"] = Main.GetAgentId();
      json["server_id"] = Convert.ToInt32(SystemConfig.ServerID == string.Empty ? "0" : SystemConfig.ServerID);
      json["dt"] = DateTime.Now.Year + "-" + GetDateStr(DateTime.Now.Month) + "-" + GetDateStr(DateTime.Now.Day);

      // Updated after time_diff is written, so the next report measures from this one.
      _lastSendTime = DateTime.Now.Ticks / 10000;

      JsonData wholeJson = new JsonData();
      // The same _headerJson instance goes into every envelope, so changing it would alter all
      // later reports.
      wholeJson["headers"] = _headerJson;
      wholeJson["logs"] = new JsonData();
      wholeJson["logs"].Add(json);

      Single<HttpToServer>.Instance.SendLose(step, wholeJson);
    }

    private static string GetDateStr(int da)
    {
      // Two-digit zero padding for day and month: 7 gives "07", and 12 stays "12".
      return da < 10 ? "0" + da : da.ToString();
    }

    /// <summary>
    /// Returns the table's name for the code, or a single space when no table is installed or the
    /// code is absent, so step_name is never empty.
    /// </summary>
    private static string GetStepNameByStep(string step)
    {
      if (_loseConstDic == null)
      {
        return " ";
      }
      else if (_loseConstDic.ContainsKey(step))
      {
        return _loseConstDic[step];
      }

      return " ";
    }

  }

  /// <summary>
  /// Step codes for the startup and update flow, plus a lazily filled map from each code to a
  /// readable name.
  /// </summary>
  public class LoseCodeFirstConst
  {
    /// <summary>
    /// Null until InitLoseConst runs.
    /// </summary>
    public static Dictionary<string, string> loseConstDic;

    private static bool _hasInit = false;

    public const string START_GAME_SEND_LOSE = "10101";

    public const string DEL_OLD_RES_START = "10102";

    public const string DEL_OLD_RES_END = "10103";

    public const string DEL_OLD_RES_ERROR = "10104";

    public const string CHECK_UPDATE = "10201";

    public const string CHECK_UPDATE_DIFF = "10202";

    public const string CHECK_UPDATE_NONE = "10203";

    public const string CHECK_UPDATE_ALL = "10204";

    public const string CHECK_UPDATE_CODE_FAIL = "10205";

    public const string CHECK_UPDATE_CONNECT_FAIL = "10206";

    public const string CHECK_UPDATE_DOWN_APP_START = "10207";

    public const string CHECK_UPDATE_DOWN_APP_DONE = "10208";

    public const string CHECK_UPDATE_DOWN_APP_ERROR = "10209";

    public const string CHECK_UPDATE_INSTALL_APK = "10210";

    public const string CHECK_UPDATE_INSTALL_IPA = "10211";

    public const string CHECK_NEED_GOTO_SHOP = "10301";

    public const string GOTO_SHOP = "10302";

    public const string CHECK_NET_WIFI = "10402";

    public const string CHECK_NET_NOT_WIFI = "10403";

    public const string CHECK_DIFF_LIST = "10404";

    public const string DOWN_DIFF = "10405";

    public const string SAVE_APP_VER = "10406";

    public const string LOAD_MING_GAME = "10407";

    public const string DOWN_DIFF_ERROR = "10408";

    public const string JSON_EXCEPTION = "3102";

    /// <summary>
    /// Fills loseConstDic on the first call only; later calls return at once because _hasInit is
    /// already true, so the same dictionary instance stays in place.
    /// </summary>
    public static void InitLoseConst()
    {
      if (_hasInit)
      {
        return;
      }
      _hasInit = true;

      loseConstDic = new Dictionary<string, string>();
      loseConstDic[START_GAME_SEND_LOSE] = "启动流失率统计";

      loseConstDic[DEL_OLD_RES_START] = "开始删除旧资源";
      loseConstDic[DEL_OLD_RES_END] = "删除旧资源结束";
      loseConstDic[DEL_OLD_RES_ERROR] = "删除旧资源出错";

      loseConstDic[CHECK_UPDATE] = "检查更新";
      loseConstDic[CHECK_UPDATE_DIFF] = "差异包";
      loseConstDic[CHECK_UPDATE_NONE] = "不更新";
      loseConstDic[CHECK_UPDATE_ALL] = "整包更新";
      loseConstDic[CHECK_UPDATE_CODE_FAIL] = "检查更新代码执行失败";
      loseConstDic[CHECK_UPDATE_CONNECT_FAIL] = "检查更新请求router失败";
      loseConstDic[CHECK_UPDATE_DOWN_APP_START] = "开始下载app";
      loseConstDic[CHECK_UPDATE_DOWN_APP_DONE] = "下载app结束";
      loseConstDic[CHECK_UPDATE_DOWN_APP_ERROR] = "下载app失败";
      loseConstDic[CHECK_UPDATE_INSTALL_APK] = "安卓apk";
      loseConstDic[CHECK_UPDATE_INSTALL_IPA] = "app跳转商店";

      loseConstDic[CHECK_NEED_GOTO_SHOP] = "检测是否跳转商店";
      loseConstDic[GOTO_SHOP] = "跳转商店";

      loseConstDic[CHECK_NET_WIFI] = "WIFI";
      loseConstDic[CHECK_NET_NOT_WIFI] = "非wifi环境弹窗";
      loseConstDic[CHECK_DIFF_LIST] = "解析差异包列表";
      loseConstDic[DOWN_DIFF] = "下载差异包";
      loseConstDic[SAVE_APP_VER] = "保存版本号";
      loseConstDic[LOAD_MING_GAME] = "加载主程序";
      loseConstDic[DOWN_DIFF_ERROR] = "下载差异包失败";

      loseConstDic[JSON_EXCEPTION] = "JSON_EXCEPTION";
    }
  }
}
