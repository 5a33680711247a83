using System;
using System.Collections.Generic;
using System.Text;

namespace MqttSnUdpBridge
{
    /// <summary>
    /// Base of the packets and devices: lines at or below Level go to Writer, which is shared by
    /// the whole process. Nothing is written while Writer is null.
    /// </summary>
    public class LogHelper : ILogHelper
    {
        public static LogLevel Level = LogLevel.Info;
        public static LogWriteDelegate Writer;

        // tick or tock, by id
        static readonly Dictionary<int, bool> tickTock = new Dictionary<int, bool>();

        // text from LogWrite waiting for the rest of its line
        string partLine = "";

        static bool Enabled(LogLevel level) => level != LogLevel.Off && level <= Level && Writer != null;

        public void LogWriteLine(LogLevel level, string msg)
        {
            if (Enabled(level))
            {
                Writer?.Invoke(level + ": " + partLine + msg);
            }
            partLine = "";
        }

        public void LogWrite(LogLevel level, string msg)
        {
            if (Enabled(level))
            {
                partLine += msg;
            }
        }

        /// <summary>
        /// Each repeat of a message alternates "tick" and "tock", so a reader sees the repeats go by.
        /// </summary>
        public void LogTickTock(LogLevel level, int id, string msg)
        {
            bool tick;
            lock (tickTock)
            {
                tickTock.TryGetValue(id, out tick);
                tickTock[id] = !tick;
            }
            LogWriteLine(level, (tick ? "tock " : "tick ") + msg);
        }

        public void LogInfo(string msg) => LogWriteLine(LogLevel.Info, msg);
        public void LogWarning(string msg) => LogWriteLine(LogLevel.Warning, msg);
        public void LogError(string msg) => LogWriteLine(LogLevel.Error, msg);
        public void LogFatal(string msg) => LogWriteLine(LogLevel.Fatal, msg);

        public void LogWriteLine(LogLevel level, string format, params object[] args) => LogWriteLine(level, String.Format(format, args));
        public void LogWrite(LogLevel level, string format, params object[] args) => LogWrite(level, String.Format(format, args));
        public void LogTickTock(LogLevel level, int id, string format, params object[] args) => LogTickTock(level, id, String.Format(format, args));
        public void LogInfo(string format, params object[] args) => LogInfo(String.Format(format, args));
        public void LogWarning(string format, params object[] args) => LogWarning(String.Format(format, args));
        public void LogError(string format, params object[] args) => LogError(String.Format(format, args));
        public void LogFatal(string format, params object[] args) => LogFatal(String.Format(format, args));

        /// <summary>
        /// The title, then the bytes in hex, 16 to a line.
        /// </summary>
        public void LogHexDump(LogLevel level, string title, byte[] arr)
        {
            if (!Enabled(level))
            {
                return;
            }
            var sb = new StringBuilder(title);
            for (int n = 0; n < arr.Length; n++)
            {
                if (n % 16 == 0)
                {
                    sb.AppendFormat("{0}{1:x4}:", Environment.NewLine, n);
                }
                sb.AppendFormat(" {0:x2}", arr[n]);
            }
            LogWriteLine(level, sb.ToString());
        }
    }
}
