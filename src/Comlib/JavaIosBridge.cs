/*
 * Calls methods on the current Android activity through Unity's JNI wrappers; on any other
 * platform the calls do nothing or return default(T). The activity is fetched from
 * UnityPlayer.currentActivity on first use and kept for later calls.
 */
using UnityEngine;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// 调用Android游戏Activity的方法，其他平台不调用
    /// </summary>
    public class JavaIosBridge
    {
        private AndroidJavaObject _activity;

        public void CallJava(string method, params object[] args)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Activity.Call(method, args);
            }
        }

        public T CallJava<T>(string method, params object[] args)
        {
            if (Application.platform != RuntimePlatform.Android)
            {
                // default(T) is null for reference types, 0 or false for value types.
                return default(T);
            }
            return Activity.Call<T>(method, args);
        }

        private AndroidJavaObject Activity
        {
            get
            {
                if (_activity == null)
                {
                    // using disposes only the class wrapper; the activity object stays cached in
                    // _activity.
                    using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        _activity = player.GetStatic<AndroidJavaObject>("currentActivity");
                    }
                }
                return _activity;
            }
        }
    }
}
