/*
 * Shared helpers: a Trace-based info logger and an immutable page range.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace CommonLibrary.Log
{
    public static class Logger
    {
        public static void LogInfo(string message, object extra = null)
        {
            // Writes the local time, then the message, then a space and extra serialized as JSON
            // when extra is not null.
            Trace.TraceInformation("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, message, extra == null ? string.Empty : " " + JsonConvert.SerializeObject(extra));
        }
    }
}

namespace CommonLibrary.Models
{
    /// <summary>
    /// 页码范围
    /// </summary>
    public class Range
    {
        public Range(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }

        public int End { get; }
    }
}
