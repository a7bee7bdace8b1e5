/*
 * Reads named members of LitJSON objects. When a required member is missing, it logs an error and
 * reports JSON_EXCEPTION through GameSendLose before returning null, or an empty string from
 * GetJsonString; optional members return the same way without a report.
 */
using System.Collections;
using Assets.Plugins.Scripts.SendLose;
using LitJson;

namespace Assets.Plugins.Scripts.Comlib.Tools
{
    /// <summary>
    /// 读取json字段，必需字段缺失时记录并统计JSON_EXCEPTION
    /// </summary>
    public static class JsonUtil
    {
        /// <summary>
        /// Pass jsonNotNull for a required key, jsonOption for an optional one.
        /// </summary>
        public const bool jsonNotNull = true;
        public const bool jsonOption = false;

        public static string GetJsonString(JsonData jd, string key, bool flag = jsonNotNull)
        {
            JsonData data = GetJsonData(jd, key, flag);
            // A present non-string member comes back as its ToString text.
            return data == null ? string.Empty : data.ToString();
        }

        public static JsonData GetJsonData(JsonData jd, string key, bool flag)
        {
            // A null jd counts as a missing key.
            if (jd != null && ((IDictionary)jd).Contains(key))
            {
                return jd[key];
            }
            if (flag == jsonNotNull)
            {
                GLog.Error("json缺少字段：" + key);
                GameSendLose.SendLose(LoseCodeFirstConst.JSON_EXCEPTION);
            }
            return null;
        }

        public static JsonData GetJsonDataByArr(JsonData jd, string key, int index)
        {
            // A missing key is reported, and then indexing the null result throws
            // NullReferenceException.
            return GetJsonData(jd, key, jsonNotNull)[index];
        }
    }
}
