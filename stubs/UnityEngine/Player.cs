// Stand-in for the Unity player's frame loop: Start before a behaviour's first frame, Update every frame,
// coroutines stepped, until Application.Quit. A line on standard input that equals the label of an active
// button presses it; "net <NetworkReachability>" changes Application.internetReachability.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        private static readonly ConcurrentQueue<string> _typed = new ConcurrentQueue<string>();

        public static bool HasQuit { get; set; }

        internal static int mainThread;

        public static void Run()
        {
            new Thread(delegate()
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        _typed.Enqueue(line.Trim());
                    }
                }
            }) { IsBackground = true }.Start();

            while (!HasQuit)
            {
                Frame();
                Thread.Sleep(16);
            }
        }

        public static void Frame()
        {
            mainThread = Environment.CurrentManagedThreadId;
            string line;
            while (_typed.TryDequeue(out line))
            {
                Input(line);
            }
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    // Every MonoBehaviour on an active object runs here, since Behaviour has no
                    // enabled flag; Unity skips disabled behaviours.
                    foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
                    {
                        behaviour.Frame();
                    }
                }
            }
        }

        public static void Input(string line)
        {
            NetworkReachability net;
            if (line.StartsWith("net ") && Enum.TryParse(line.Substring(4), out net))
            {
                Application.internetReachability = net;
                Console.WriteLine("[net] " + net);
                return;
            }
            Button button = GameObject.all.Where(go => go.activeInHierarchy && go.GetComponent<Button>() != null)
                .Select(go => go.GetComponent<Button>())
                .FirstOrDefault(b => b.GetComponent<Text>() != null && b.GetComponent<Text>().text == line);
            if (button != null)
            {
                button.onClick.Invoke();
            }
            else
            {
                Console.WriteLine("[no active button] " + line);
            }
        }
    }
}
