/*
 * Logging calls, each offered with a plain message or a format string with arguments. LogTickTock
 * also takes an id, and LogHexDump writes a byte array under a title. The serial and UDP devices
 * call methods with these names on their LogHelper base.
 */
using MqttSnUdpBridge;
using TelsaNo;

namespace MqttSnUdpBridge
{
    internal interface ILogHelper
    {
        void LogWriteLine(LogLevel level, string msg);
        void LogWrite(LogLevel level, string msg);
        /// <summary>
        /// The devices pass id 1 (serial) and 0 (UDP) for their idle reports.
        /// </summary>
        void LogTickTock(LogLevel level, int id, string msg);
        void LogInfo(string msg);
        void LogWarning(string msg);
        void LogError(string msg);
        void LogFatal(string msg);

        void LogWriteLine(LogLevel level, string format, params object[] args);
        void LogWrite(LogLevel level, string format, params object[] args);
        void LogTickTock(LogLevel level, int id, string format, params object[] args);
        void LogInfo(string format, params object[] args);
        void LogWarning(string format, params object[] args);
        void LogError(string format, params object[] args);
        void LogFatal(string format, params object[] args);
        void LogHexDump(LogLevel level, string title, byte[] arr);

    }
}
