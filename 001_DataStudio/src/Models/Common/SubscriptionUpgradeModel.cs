/*
 * Holds the state of a dialog shown when a subscription limit stops an action. The limit type is
 * set by the constructor and decides the dialog title; the message is set separately, and both
 * raise change notifications through ObservableContent.
 */
using DataStudio.Common.Utilities.Enumerations;
using DataStudio.Common.Utilities;
using DataStudio.Properties;

namespace DataStudio.Models.Common
{
    /// <summary>
    /// Subscription Upgrade Dialog Model
    /// </summary>
    public class SubscriptionUpgradeModel : ObservableContent
    {
        #region "Variables/Properties"

        private LogSubscriptionLimitType type;
        /// <summary>
        /// Type
        /// </summary>
        public LogSubscriptionLimitType Type
        {
            get { return type; }
            set
            {
                type = value;                
                OnPropertyChanged("Type");
                // Title has no backing field and is computed from Type, so this notification is
                // what refreshes a bound title when the type changes.
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Title
        /// </summary>
        public string Title

        {
            get
            {
                // Each limit type maps to fixed title text, except SignInRequired, which adds "
                // Required" to the sign-in resource string; a type not listed returns null.
                switch (Type)
                {
                    case LogSubscriptionLimitType.InactiveSubscription:
                        return "Inactive Subscription";
                    case LogSubscriptionLimitType.FileUploadRequired:
                        return "File Upload Required";
                    case LogSubscriptionLimitType.MaxSegmentsReached:
                        return "Max Segments Reached";
                    case LogSubscriptionLimitType.MaxSegmentsImport:
                        return "Project Segment Limit";
                    case LogSubscriptionLimitType.SignInRequired:
                        return Resources.TextSignIn + " Required";
                    case LogSubscriptionLimitType.CloudSyncRequired:
                        return "Cloud Sync Required";
                    case LogSubscriptionLimitType.ProjectUploadRequired:
                        return "Project Upload Required";
                }
                return null;
            }
        }

        private string message;
        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public SubscriptionUpgradeModel(LogSubscriptionLimitType logSubscriptionLimitType)
        {
            // Assigning through the property rather than the field raises the same notifications
            // as any later change of type.
            Type = logSubscriptionLimitType;
        }        
    }
}
