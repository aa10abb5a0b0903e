/*
 * Writes each log call as one Trace line: local time to the millisecond, a tag, then the message.
 * The overloads differ only in how they pick the tag and the message.
 */
using System;
using System.Diagnostics;

namespace ObbeRio.Util
{
    /// <summary>
    /// Debug log: one line per call, tagged with the sender's type or a tag string
    /// </summary>
    public static class HsLog
    {
        public static void Log(this object sender, string message)
        {
            // With a null sender the tag is null, which concatenates as an empty string in Write.
            Write(sender?.GetType().ToString(), message);
        }

        public static void Log(string tag, string message)
        {
            Write(tag, message);
        }

        public static void Log(Exception e)
        {
            Write(e?.GetType().ToString(), e?.ToString());
        }

        public static void Log(Exception e, string message)
        {
            // The exception's text follows the message on a new line.
            Write(e?.GetType().ToString(), message + Environment.NewLine + e);
        }

        private static void Write(string tag, string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + tag + ": " + message);
        }
    }
}
