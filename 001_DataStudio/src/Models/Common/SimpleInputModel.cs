/*
 * Abstract base for small input dialogs: title, message, two button captions and the typed text,
 * plus an error message whose presence is exposed as IsError.
 */
namespace DataStudio.Models.Common
{
    #region Using Directives

    using DataStudio.Common.Utilities;

    #endregion

    public abstract class SimpleInputModel : ObservableContent
    {
        #region Private Fields

        private string errorMessage;

        private string input;

        #endregion

        #region Public Properties

        /// <summary>
        /// Title, Message and both button texts are plain auto-properties and raise no change
        /// notification.
        /// </summary>
        public string Title { get; set; }

        public string Message { get; set; }

        public string PositiveButtonText { get; set; }

        public string NegativeButtonText { get; set; }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
                // IsError is computed from ErrorMessage, so it must be announced alongside it.
                OnPropertyChanged(nameof(IsError));
            }
        }

        /// <summary>
        /// An empty string still counts as an error; only null clears it.
        /// </summary>
        public bool IsError => ErrorMessage != null;

        public string Input
        {
            get => input;
            set
            {
                input = value;
                OnPropertyChanged(nameof(Input));
            }
        }

        #endregion
    }
}
