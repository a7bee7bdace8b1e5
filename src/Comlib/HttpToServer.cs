/*
 * Chains each POST onto the previous send's task, so requests leave one at a time in call order. A
 * failed request is only logged as a warning and does not stop later sends.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Assets.Plugins.Scripts.Util;
using LitJson;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// 统计数据按顺序POST到syscfg.json的LogServer
    /// </summary>
    public class HttpToServer
    {
        private readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private Task _sending = Task.CompletedTask;

        public void SendLose(string step, JsonData json)
        {
            // The URL and the body are read at call time, so later edits to json do not change
            // what is sent.
            string url = SystemConfig.GetSysCfg("LogServer");
            string body = json.ToJson();
            // ContinueWith runs even after a faulted predecessor, and the catch keeps this link
            // from faulting.
            _sending = _sending.ContinueWith(delegate
            {
                try
                {
                    // Blocks a pool thread until the response arrives or the 10-second timeout
                    // ends it.
                    _client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
                }
                catch (Exception e)
                {
                    GLog.Warning("send lose " + step + " fail: " + e.Message);
                }
            });
        }
    }
}
