/*
 * Builds signed GET URLs for the game's HTTP backend and runs requests with retries. Base
 * arguments come from SystemConfig lookups and the device id. GetUpdateUrl adds version and
 * channel arguments and hands the dictionary to FormatGetUrl. FormatGetUrl sorts the keys,
 * URL-escapes them into a query string, and appends a timestamp and a signature over the same
 * pairs. AsynGet sends requests through WebHttp and passes both results and final failure to
 * Single<MainDriver>.Instance.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.DataMgr;
using Assets.Plugins.Scripts.DownUpdate;
using Assets.Plugins.Scripts.PlatForm;
using LitJson;
using UnityEngine;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;

namespace Assets.Plugins.Scripts.Util
{
    public class UrlUtil
    {
        public static void CheckAndroidAddChannelParam(Dictionary<string, string> dict)
        {
            // Uses Dictionary.Add, so it throws if channelID is already present.
            dict.Add("channelID", PlatFormInfo.GetGameChannelId()); 
        }


        public static string GetUpdateUrl()
        {
            // The request goes to the Router base address plus the fixed GetAgentConfig path;
            // resVersion is the larger of the bundled and saved versions.
            string gateWayUrl = SystemConfig.GetSysCfg("Router");//http请求地址
            Dictionary<string, string> urlDict = GetUrlBaseArgv();
            string apkVersion = SystemConfig.AppVersion.ToString();
            string resVersion = SystemConfig.ResVersion.ToString();
            urlDict.Add("apkVersion", apkVersion);
            urlDict.Add("resVersion", resVersion);
            UrlUtil.CheckAndroidAddChannelParam(urlDict);
            return FormatGetUrl(gateWayUrl + "/client_api/GetAgentConfig.php", urlDict);
        }

        public static Dictionary<string, string> GetUrlBaseArgv()
        {
            Dictionary<string, string> urlDict = new Dictionary<string, string>();
            string agentName = SystemConfig.GetAllCfg("AgentName");
            string pfName = SystemConfig.GetAllCfg("PfName");
            string gameNameEn = SystemConfig.GetSysCfg("GameNameEn");
            string oid = SystemConfig.GetSysCfg("OID");
            // Uses the indexer, so a missing config key still appears as a pair with an empty
            // value rather than being skipped.
            urlDict["agentName"] = agentName;
            urlDict["pfName"] = pfName;
            urlDict["gameName"] = gameNameEn;
            urlDict["deviceID"] = SystemConfig.deviceId;
            urlDict["oid"] = oid;
            return urlDict;
        }

        /// <summary>
        /// Same as GetUrlBaseArgv minus deviceID and oid.
        /// </summary>
        public static Dictionary<string, string> GetUrlBaseArgvSpec()
        {
            Dictionary<string, string> urlDict = new Dictionary<string, string>();
            string agentName = SystemConfig.GetAllCfg("AgentName");
            string pfName = SystemConfig.GetAllCfg("PfName");
            string gameNameEn = SystemConfig.GetSysCfg("GameNameEn");
            urlDict["agentName"] = agentName;
            urlDict["pfName"] = pfName;
            urlDict["gameName"] = gameNameEn;
            return urlDict;
        }

        /// <summary>
        /// Makes at most three attempts: the error handler counts failures and re-sends while the
        /// count is below 3. So the first two failures retry, and the third calls error if one was
        /// given, otherwise nothing happens.
        /// </summary>
        public static void AsynGet(string url, Action<JsonData> action, Action error = null)
        {
            int tryTime = 0;
            Action<JsonData> callBack = delegate(JsonData json)
                {
                    // Success is not delivered directly but handed to
                    // Single<MainDriver>.Instance.Invoke.
                    Single<MainDriver>.Instance.Invoke(delegate 
                    {
                        action(json);
                    });
                };

            // Declared before it is assigned so the lambda can pass itself as the error handler of
            // each retry.
            Action errorAction = null;
            errorAction = delegate 
            {
                if(++tryTime < 3) 
                {
                    WebHttp.AsynHttpGet(url, callBack, errorAction);
                }
                else if(error != null)
                {
                    Single<MainDriver>.Instance.Invoke(error);
                }
            };

            WebHttp.AsynHttpGet(url, callBack, errorAction);
        }

        /// <summary>
        /// Example: args {b:"2", a:"1"} and time T give url?a=1&amp;b=2&amp;time=T&amp;md5=S, where
        /// S is Md5Util.CreateMd5 of the fixed prefix followed by "#T#a|1#b|2". An empty dictionary
        /// yields url?&amp;time=T&amp;md5=S.
        /// </summary>
        public static string FormatGetUrl(string url, Dictionary<string, string> argvLs)
        {
            string time = TimeUtil.TimeStamp();
            string sign = "Router:CLIENT_API:YOUR_CLIENT_API_KEY#" + time;
            string sGet = url + "?";

            List<string> keyList = argvLs.Keys.ToList();
            // Sorting makes both the query order and the signed text independent of insertion
            // order; the signature uses the raw, unescaped keys and values.
            keyList.Sort();
            for(int i = 0; i< keyList.Count; i++)
            {
                string k = keyList[i];
                string v = argvLs[k];
                if(i==0) {
                    sGet += WWW.EscapeURL(k) + "=" + WWW.EscapeURL(v);
                }
                else {
                    sGet += "&" + WWW.EscapeURL(k) + "=" + WWW.EscapeURL(v);
                }
                sign += "#" + k + "|" + v;
            }

            sign = Md5Util.CreateMd5(sign);

            sGet += "&time=" + time + "&md5=" + sign;

            GLog.Info("=======build http str : "+sGet);

            return sGet;
        }

        /// <summary>
        /// 获取本地IP
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIp()
        {
            string hostName = Dns.GetHostName();
            IPHostEntry ipEntry = Dns.GetHostEntry(hostName);
            // Takes the last address DNS lists for this host, which may be IPv4 or IPv6; an empty
            // list throws IndexOutOfRangeException.
            return ipEntry.AddressList[ipEntry.AddressList.Length - 1].ToString();
        }

        /// <summary>
        /// 获取本地mac 地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            string mac = string.Empty;
            NetworkInterface[] nis = NetworkInterface.GetAllNetworkInterfaces();
            // Only the first interface returned is read, whatever its kind or state; with no
            // interfaces the result stays empty.
            foreach (NetworkInterface ni in nis)
            {
                mac = ni.GetPhysicalAddress().ToString();
                break;
            }
            
            return mac;
        }
    }
}
