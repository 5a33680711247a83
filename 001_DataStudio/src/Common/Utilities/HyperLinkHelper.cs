/*
 * Opens a web address in the default browser, and logs the error instead of throwing when that
 * fails.
 */
using DataStudio.Support;
using System;
using System.Diagnostics;

namespace DataStudio.Common.Utilities
{
    public static class HyperLinkHelper
    {
        /// <summary>
        /// Opens the address in the user's default browser.
        /// </summary>
        public static void OpenHyperlink(string url)
        {
            try
            {
                // UseShellExecute has the shell open the address with its default handler instead
                // of running it as a program.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                LogManager.Error($"Could not open '{url}'. {e.Message}");
            }
        }
    }
}
