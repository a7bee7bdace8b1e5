/*
 * Runs an HTTP GET on a thread-pool task and parses the body into JsonData. The result goes to
 * callBack; a network, timeout or parse failure is logged and error is called instead.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Assets.Plugins.Scripts.Comlib;
using LitJson;

namespace Assets.Plugins.Scripts.DataMgr
{
    public static class WebHttp
    {
        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// 在后台线程GET，返回的json在该线程回调
        /// </summary>
        public static void AsynHttpGet(string url, Action<JsonData> callBack, Action error)
        {
            // Both callbacks run off the main thread, so work on Unity objects has to be passed
            // back, for example through MainDriver.Invoke.
            Task.Run(delegate
            {
                JsonData json;
                try
                {
                    // .Result wraps failures in AggregateException, so the logged message is that
                    // wrapper's.
                    json = JsonMapper.ToObject(_client.GetStringAsync(url).Result);
                }
                catch (Exception e)
                {
                    GLog.Warning("http get fail: " + url + "\n" + e.Message);
                    error();
                    return;
                }
                // Called outside the try, so an exception from callBack never triggers error.
                callBack(json);
            });
        }
    }
}
