namespace DataStudio.Support
{
    /// <summary>
    /// Logs a message; each LogManager instance decides the level and whether a toast shows it.
    /// </summary>
    public delegate void LogToast(string message);
}
