/*
 * Handles sign-in: Initialize reloads the saved user settings into the shared LoginModel, and
 * Login connects through the main window's shared connection using the model's server address and
 * user name.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.Common;
using System.Net;

namespace DataStudio.Support
{
    #region Public Static Classes

    public static class LoginSupport
    {
        public static readonly LoginModel Model = new LoginModel();

        /// <summary>
        /// Initialize Login Window
        /// </summary>
        public static void Initialize()
        {
            Model.RefreshUserSettings();
        }

        /// <summary>
        /// Login
        /// </summary>
        public static void Login(string pass, string proxyPass = "")
        {
            ConnectionDao connection = MainWindowSupport.Model.ConnectModel.Connection;

            // The proxy password defaults to an empty string when the caller passes none.
            DataAccessResults dataAccessResults = connection.Connect(Model.ServerAddress, Model.Username, pass, proxyPass);

            // There are three outcomes: success refreshes the system state; a 403 shows the server
            // message, marks the system Expired and deletes the "lockout" entry through
            // Encryption; any other failure shows an error toast with the message appended.
            if (dataAccessResults.Success)
            {
                LogManager.SuccessToast("Signed in");

                MainWindowSupport.RefreshSystemState();
            }
            else if (dataAccessResults.HttpStatusCode == HttpStatusCode.Forbidden)
            {
                LogManager.InfoToast(string.Format(dataAccessResults.ErrorMessage));

                MainWindowSupport.Model.ConnectModel.SystemState = Common.Utilities.Enumerations.SystemState.Expired;

                Encryption.Delete("lockout");
            }
            else
            {
                LogManager.ErrorToast("Sign in failed. " + dataAccessResults.ErrorMessage);
            }

        }
    }

    #endregion
}
