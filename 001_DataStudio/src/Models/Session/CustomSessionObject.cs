/*
 * Wraps a session with an optional display name that takes precedence over the session's own name.
 * The primary and secondary flags read through to the session and are false when no session is
 * set.
 */
using DataStudio.BusinessAccess;
using DataStudio.Common.Utilities;

namespace DataStudio.Models.Session
{
    public class CustomSessionObject : ObservableContent
    {
        public CustomSessionObject(DataStudio.BusinessAccess.Session session, string customName)
        {
            Session = session;
            CustomName = customName;
        }
        public DataStudio.BusinessAccess.Session Session { get; set; }
        public string CustomName { get; set; }

        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(CustomName))
                {
                    return CustomName;
                }

                // Null when there is neither a custom name nor a session.
                return Session?.Name;
            }
        }

        public bool IsPrimary => Session?.IsPrimary ?? false;
        public bool IsSecondary => Session?.IsSecondary ?? false;
    }
}
