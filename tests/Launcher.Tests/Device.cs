/*
 * New resets the shared static state a previous test leaves behind, gives persistent data,
 * StreamingAssets and the server folder new temp directories, starts GameServer on a free loopback
 * port and writes a syscfg.json aimed at it. Launch adds Shell, RunUntil runs frames on the
 * calling thread until a condition holds, and Screen and Log read what reached the console and the
 * log server. Console output is gathered in one writer for the whole run, and the assembly
 * attribute runs the tests one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Assets.Plugins.Scripts;
using Assets.Plugins.Scripts.Comlib;
using Assets.Plugins.Scripts.DownUpdate;
using Assets.Plugins.Scripts.Util;
using LitJson;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests
{
    /// <summary>A fresh device (persistent data, StreamingAssets/syscfg.json) and a stand-in game server over a fresh folder.</summary>
    static class Device
    {
        private static readonly StringWriter _screen = new StringWriter();
        private static GameObject _shell;

        static Device()
        {
            Console.SetOut(_screen);
        }

        public static string Folder { get; private set; }

        public static string Server { get; private set; }

        public static void New(RuntimePlatform platform = RuntimePlatform.LinuxPlayer, int kbPerSecond = 0, string router = null, string debug = "false")
        {
            // Destroy takes the old shell out of the frame list, so its behaviours stop getting
            // frames before the state below is reset.
            if (_shell)
            {
                UnityEngine.Object.Destroy(_shell);
            }
            // Time.time compares against this thread id, so the test thread can read it after this
            // frame.
            Player.Frame();   // the frames run on this test's thread from here on
            // Server threads may print at any moment, so both clearing and reading hold the lock
            // on Console.Out.
            lock (Console.Out)
            {
                _screen.GetStringBuilder().Clear();
            }
            // what a new process would not have: the timers, the download queue, a pause, a quit
            uint lastTimer = EventQueue.AddTimer(0, 0, delegate { });
            // The dummy timer's key is taken as the highest key in use, and every key from 1 up to
            // it, the dummy's own included, is deleted.
            for (uint key = 1; key <= lastTimer; key++)
            {
                EventQueue.DelTimer(key);
            }
            while (Single<HttpDownLoad>.Instance.Count > 0)
            {
                Single<HttpDownLoad>.Instance.DelDownQueueTask();
            }
            Single<HttpDownLoad>.Instance.Resume();
            PlayerPrefs.DeleteAll();
            Player.HasQuit = false;
            Application.platform = platform;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Application.persistentDataPath = NewDir();
            Application.streamingAssetsPath = NewDir();
            Folder = NewDir();
            File.WriteAllText(Path.Combine(Folder, "agent.json"),
                "{\"pfId\":3,\"pfName\":\"debugandroid\",\"agentId\":7,\"agentName\":\"debug\",\"upf\":2,\"gmUrl\":\"http://gm\",\"resStatic\":\"http://res\"}");
            // Port 0 lets the system pick a free port; the probe is stopped so that GameServer can
            // bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            GameServer.Start(Folder, port, kbPerSecond);
            Server = "http://127.0.0.1:" + port;
            JsonData cfg = JsonMapper.ToObject(File.ReadAllText("syscfg.json"));
            // The template is the syscfg.json in the working folder. GameServer logs any POST
            // whatever its path, so /log only serves as the log address.
            cfg["Router"] = router ?? Server;
            cfg["LogServer"] = Server + "/log";
            cfg["DebugMode"] = debug;
            cfg["AppType"] = "2";
            File.WriteAllText(SystemConfig.SyscfgPath, cfg.ToJson());
        }

        /// <summary>Loads the settings as Main does, for tests that start below it.</summary>
        public static void LoadSettings()
        {
            SystemConfig.Init(File.ReadAllText(SystemConfig.SyscfgPath));
        }

        /// <summary>Puts Shell on a GameObject, as the first scene does.</summary>
        public static void Launch()
        {
            _shell = new GameObject("Shell");
            _shell.AddComponent<Shell>();
        }

        public static void RunUntil(Func<bool> done, int seconds = 20)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                // This is checked before each frame, so a condition that never holds fails the
                // test with the whole screen in the message.
                Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out; the screen:\n" + Screen);
                Player.Frame();
                Thread.Sleep(10);
            }
        }

        public static string Screen
        {
            get
            {
                lock (Console.Out)
                {
                    return _screen.ToString();
                }
            }
        }

        /// <summary>What reached the log server.</summary>
        public static string Log
        {
            // This gives an empty string until the first POST, so Contains checks fail instead of
            // throwing.
            get { string path = Path.Combine(Folder, "lose.log"); return File.Exists(path) ? File.ReadAllText(path) : ""; }
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "launcher-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A zip of the named files, each holding its name and a version, or size random bytes.</summary>
        public static string MakeZip(string path, string version, int size, params string[] names)
        {
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (string name in names)
                {
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name, CompressionLevel.NoCompression).Open()))
                    {
                        // When size is above 0, the entry holds random bytes as Base64 and is
                        // stored uncompressed, so the zip stays large: a size of 1200000 gives
                        // 1600000 characters.
                        writer.Write(size > 0 ? Convert.ToBase64String(RandomNumberGenerator.GetBytes(size)) : name + " " + version);
                    }
                }
            }
            return path;
        }
    }
}
