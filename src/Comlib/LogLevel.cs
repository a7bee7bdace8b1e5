/*
 * Bit flags for log levels that combine with OR; for example, Warning|Error equals 12.
 */
using System;
using UnityEngine;


namespace Assets.Plugins.Scripts.Comlib
{
    [Flags]
    public enum LogLevel
    {
        None = 0x0,
        Debug = 0x1,
        Info = 0x2,
        Warning = 0x4,
        Error = 0x8,
        Except = 0x10
    }
}
