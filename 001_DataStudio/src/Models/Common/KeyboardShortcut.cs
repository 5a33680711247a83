/*
 * Plain bindable record of one shortcut: key text, description and group. Its auto-properties
 * raise no change notifications.
 */
namespace DataStudio.Models.Common
{
    #region Using Directives

    using DataStudio.Common.Utilities;

    #endregion

    public class KeyboardShortcut : ObservableContent
    {
        #region Public Properties

        public string Description { get; set; }

        public string Shortcut { get; set; }

        public string Group { get; set; }

        #endregion
    }
}
