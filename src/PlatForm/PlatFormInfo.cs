/*
 * Wraps native platform queries for device info, memory, battery, images and app restart, mostly
 * by calling named Java methods through the JavaIosBridge singleton. IniPlatInfo fills
 * SystemConfig fields: the device id on Android, then the IP and idfa through InitInfo.
 * GameSendLose's static constructor snapshots those fields on its first use, so this
 * initialization has to run before any loss report for the values to appear there. Several queries
 * guard against the editor or catch bridge failures and fall back to a default value instead of
 * throwing.
 */
using System;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.Util;
using UnityEngine;

namespace Assets.Plugins.Scripts.PlatForm
{
  /// <summary>
  /// 调用平台功能
  /// </summary>
  public static class PlatFormInfo
  {
    /// <summary>
    /// 游戏对接的平台对象
    /// </summary>
    private static AndroidJavaObject mAndroidJavaUser;

    public static void IniPlatInfo()
    {
      // Only Android fetches a device id here; other platforms keep whatever SystemConfig.deviceId
      // already holds before InitInfo runs.
      switch (Application.platform)
      {
        case RuntimePlatform.Android:
          SystemConfig.deviceId = Single<JavaIosBridge>.Instance.CallJava<string>("GetSystemInfo", new object[] { 1 });
          break;
        case RuntimePlatform.IPhonePlayer:
          break;
      }
      InitInfo();
    }

    public static void InitInfo()
    {
      // Failures are logged and swallowed; because the IP lookup runs first, an exception there
      // also leaves idfa unassigned.
      try
      {
        SystemConfig.ipAddress = UrlUtil.GetLocalIp();
        SystemConfig.idfa = GetIdfa();
      }
      catch (Exception e)
      {
        GLog.Info("platForm init error:" + e.Message, false);
      }
    }

    /// <summary>
    /// 获取可用内存
    /// </summary>
    /// <returns></returns>
    public static long GetAvailableInternalMemorySize()
    {
      return Single<JavaIosBridge>.Instance.CallJava<long>("getAvailableInternalMemorySize");
    }

    /// <summary>
    /// 获取设备PhoneModel
    /// </summary>
    /// <returns></returns>
    public static string GetPhoneModel()
    {
      return Single<JavaIosBridge>.Instance.CallJava<string>("getPhoneModel");
    }

    /// <summary>
    /// 获取设备OSVersion
    /// </summary>
    /// <returns></returns>
    public static string GetOSVersion()
    {
      return Single<JavaIosBridge>.Instance.CallJava<string>("getOSVersion");
    }

    /// <summary>
    /// 检查是否为Iphonex手机
    /// </summary>
    /// <returns></returns>
    public static bool IsIphoneX()
    {
      return false;
    }

    /// <summary>
    /// 获取平台游戏包id
    /// </summary>
    /// <returns></returns>
    public static string GetGameChannelId()
    {
      string gameId = string.Empty;
      // The Java user object is obtained once and cached in the static field, so later calls reuse
      // it without another getInstance lookup.
      if (null == mAndroidJavaUser)
      {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.zensatia.comsdk.JoinPlatform.MCGClientUser"))
        {
          mAndroidJavaUser = jc.CallStatic<AndroidJavaObject>("getInstance", new object[] { });
        }
      }

      try
      {
        // The channel id is read through the generic getExtFunc entry with an empty HashMap as its
        // argument; if this call fails, the error is logged and the empty string is returned.
        gameId = mAndroidJavaUser.Call<string>("getExtFunc", new object[] { "getGameChannelId", new AndroidJavaObject("java.util.HashMap") });
      }
      catch (Exception e)
      {
        GLog.Error(e.Message, true);
      }

      return gameId;
    }



    /// <summary>
    /// 获取总内存
    /// </summary>
    /// <returns></returns>
    public static long GetTotalInternalMemorySize()
    {
      return Single<JavaIosBridge>.Instance.CallJava<long>("getTotalInternalMemorySize");
    }


    /// <summary>
    /// 获取可用内存
    /// </summary>
    /// <returns></returns>
    public static long GetAvailableExternalMemorySize()
    {
      return Single<JavaIosBridge>.Instance.CallJava<long>("getAvailableExternalMemorySize");
    }

    /// <summary>
    /// 获取总内存
    /// </summary>
    /// <returns></returns>
    public static long GetTotalMemorySize()
    {
      return Single<JavaIosBridge>.Instance.CallJava<long>("getTotalMemorySize");
    }

    /// <summary>
    /// 获取系统剩余内存
    /// </summary>
    /// <returns></returns>
    public static long GetAvailableMemory()
    {
      long availableMemory = 0;
      // The editor has no Java side, so it reports 0 instead of calling the bridge.
      if (!Application.isEditor)
      {
        availableMemory = Single<JavaIosBridge>.Instance.CallJava<long>("getAvailableMemory");
      }

      return availableMemory;
    }

    /// <summary>
    /// 跳转通知app界面
    /// </summary> 
    public static void OutOpenAppWithId()
    {

    }

    /// <summary>
    /// 获取android 图片
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public static byte[] GetImage(string name)
    {
      byte[] bytes = null;
      try
      {
        // A missing or failing Java method leaves bytes null, which GetJavaTexture2D treats as no
        // image.
        bytes = Single<JavaIosBridge>.Instance.CallJava<byte[]>("getImage", new object[] { name });
      }
      catch (Exception)
      {
        GLog.Info("----------> has no getImage java func", false);
      }

      return bytes;
    }

    /// <summary>
    /// 获取java送的纹理资源
    /// </summary>
    /// <param name="picName"></param>
    /// <returns></returns>
    public static Texture2D GetJavaTexture2D(string picName, int width, int height)
    {
      // Images are looked up under the mc_image folder with a .png suffix, so picName "logo"
      // requests "mc_image/logo.png".
      byte[] bytes = GetImage("mc_image/" + picName + ".png");

      if (null == bytes || bytes.Length <= 0)
      {
        return null;
      }
      // LoadImage resizes the texture to the decoded image, so width and height only size the
      // placeholder; if decoding throws, the error is logged and the texture is still returned.
      Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
      try
      {
        texture.LoadImage(bytes);
      }
      catch (Exception)
      {
        GLog.Error("--------->load " + picName + " fail , check plugin mc_img res", true);
      }

      return texture;
    }


    /// <summary>
    /// 重启应用.
    /// </summary>
    public static void RestartApp()
    {
      Single<JavaIosBridge>.Instance.CallJava("restartApp");
    }


    public static float GetBatteryLevel()
    {

      // The editor reports a full battery of 1; on a device the Java side returns a percentage
      // that is scaled to 0–1, so 85 becomes 0.85, and any bridge failure reports 0.
      float level = 1;
      if (!Application.isEditor)
      {
        try
        {
          level = Single<JavaIosBridge>.Instance.CallJava<int>("getBatterLevel");
          level = level / 100f;
        }
        catch (Exception)
        {
          level = 0;
        }
      }
      return level;

    }



    public static string GetIdfa()
    {
      return string.Empty;
    }

    /// <summary>
    ///  打开外开网站
    /// </summary>
    /// <param name="url"></param>
    public static void OpenUrl(string url)
    {
    }
  }
}
