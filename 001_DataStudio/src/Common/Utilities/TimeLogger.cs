/*
 * Logs wall-clock times and durations through two shared static marks. Reset sets both; every
 * start, end or elapsed log moves the lap mark to now, so LogElapsedTime reports time since the
 * previous such call, while LogTotalTimeElapsed measures from the last Reset.
 */
using System;
using DataStudio.Support;

namespace DataStudio.Common.Utilities
{
    static public class TimeLogger
    {
        /// <summary>
        /// Until Reset runs, this holds DateTime.MinValue, so totals are measured from that.
        /// </summary>
        private static DateTime StartDateTime;
        private static DateTime LastDateTime;

        static public void Reset()
        {
            StartDateTime = DateTime.Now;
            LastDateTime = DateTime.Now;
        }

        static public void RefreshLastTime()
        {
            LastDateTime = DateTime.Now;
        }

        static public void LogStartTime(string tag = "")
        {
            LogManager.Info(tag + " Start: " + DateTime.Now.ToString("hh:mm:ss.fff"));
            LastDateTime = DateTime.Now;
        }

        static public void LogEndTime(string tag = "")
        {
            LogManager.Info(tag + " End: " + DateTime.Now.ToString("hh:mm:ss.fff"));
            LastDateTime = DateTime.Now;
        }

        /// <summary>
        /// Example: lap mark at 10:00:00.000 and now 10:00:01.500 logs 1.50000 seconds.
        /// </summary>
        static public void LogElapsedTime(string tag = "")
        {
            LogManager.Info(tag + " Time elapsed: " + (DateTime.Now - LastDateTime).TotalSeconds.ToString("0.00000") + " seconds");
            LastDateTime = DateTime.Now;
        }

        static public void LogTotalTimeElapsed(string tag = "")
        {
            LogManager.Info(tag + " Total Time elapsed: " + (DateTime.Now - StartDateTime).TotalSeconds.ToString("0.00000") + " seconds");
        }

        static public void LogAllTimeElapsed(string tag = "")
        {
            LogElapsedTime(tag);
            LogTotalTimeElapsed(tag);
        }
    }
}
