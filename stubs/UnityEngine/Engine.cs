// Stand-in for Unity's Time, Mathf, Debug, WWW, PlayerPrefs and Texture2D.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>Seconds since the player started; as in Unity, only on the thread that runs the frames.</summary>
        public static float time
        {
            get
            {
                // Before the first frame any thread may read it, unlike Unity.
                if (Player.mainThread != 0 && Player.mainThread != Environment.CurrentManagedThreadId)
                {
                    throw new InvalidOperationException("get_time can only be called from the main thread.");
                }
                return (float)_clock.Elapsed.TotalSeconds;
            }
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("[warning] " + message); }
        public static void LogError(object message) { Console.WriteLine("[error] " + message); }
    }

    /// <summary>Fetches the url (file:// or http://) when made, so it is done when first yielded.</summary>
    public class WWW
    {
        public WWW(string url)
        {
            using (WebClient client = new WebClient())
            {
                text = client.DownloadString(url);
            }
        }

        public string text { get; private set; }

        public static string EscapeURL(string s)
        {
            return WebUtility.UrlEncode(s);
        }
    }

    /// <summary>Saved as key=value lines in PlayerPrefs.txt in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> _ints = new Dictionary<string, int>();

        public static void SetInt(string key, int value)
        {
            _ints[key] = value;
        }

        public static void DeleteAll()
        {
            _ints.Clear();
        }

        public static void Save()
        {
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"), _ints.Select(p => p.Key + "=" + p.Value));
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    /// <summary>No renderer here: a texture only takes its image bytes.</summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
        }

        public bool LoadImage(byte[] data)
        {
            // Any non-empty bytes pass; Unity returns false for data that isn't PNG or JPG.
            return data.Length > 0;
        }
    }
}
