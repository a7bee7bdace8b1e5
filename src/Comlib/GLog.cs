/*
 * Sends messages at three levels to Unity's Debug log. Write drops a message whose level number is
 * below SystemConfig.LogLv and, when asked, appends the current stack trace first.
 */
using System;
using Assets.Plugins.Scripts.Util;
using UnityEngine;

namespace Assets.Plugins.Scripts.Comlib
{
    /// <summary>
    /// 日志，低于SystemConfig.LogLv的级别不输出
    /// </summary>
    public static class GLog
    {
        public static void Info(string msg, bool withStack = false)
        {
            Write(LogLevel.Info, msg, withStack);
        }

        public static void Warning(string msg, bool withStack = false)
        {
            Write(LogLevel.Warning, msg, withStack);
        }

        public static void Error(string msg, bool withStack = false)
        {
            Write(LogLevel.Error, msg, withStack);
        }

        private static void Write(LogLevel level, string msg, bool withStack)
        {
            // Compares the enum's integer value, so raising LogLv silences the lower levels.
            if ((int)level < SystemConfig.LogLv)
            {
                return;
            }
            if (withStack)
            {
                // Environment.StackTrace also lists Write and the public wrapper that called it.
                msg += "\n" + Environment.StackTrace;
            }
            switch (level)
            {
                case LogLevel.Info:
                    Debug.Log(msg);
                    break;
                case LogLevel.Warning:
                    Debug.LogWarning(msg);
                    break;
                // Error and any other LogLevel value go to LogError.
                default:
                    Debug.LogError(msg);
                    break;
            }
        }
    }
}
