/*
 * Severity levels from Off at 0 to All at 8, higher values being more verbose.
 */
namespace MqttSnUdpBridge
{
    public enum LogLevel
    {
        Off = 0,
        Always = 1,
        Fatal = 2,
        Error = 3,
        Warning = 4,
        Info = 5,
        Debug = 6,
        Trace = 7,
        All = 8,
    };

}
