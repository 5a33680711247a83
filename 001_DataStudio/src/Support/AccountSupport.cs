/*
 * Loads subscription details into one shared static model on a background thread: Initialize sets
 * the loading flag and clears the old error, then the fetch stores either the DAO object itself as
 * team info or its error message.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;
using DataStudio.Models.Common;

namespace DataStudio.Support;

public static class AccountSupport {
    public static readonly AccountModel Model = new();

    public static void Initialize() {
        Model.IsLoading = true;
        // An error of an earlier opening would hide the details loaded now.
        Model.ErrorMessage = null;
        
        ObjectHelper.RunBackgroundThread(() => {
            GetTeamInfo();
        });
    }
    
    private static void GetTeamInfo() {
        try {
            TeamInfoDao daoObj = new(MainWindowSupport.Model.ConnectModel.Connection);
            DataAccessResults results = daoObj.Get();

            if (!results.Success) {
                Model.ErrorMessage = results.ErrorMessage;
                results.PrintError("Could not load subscription details");
                return;
            }
        
            Model.TeamInfo = daoObj;
        } finally {
            Model.IsLoading = false;
        }
    }
}
