/*
 * Holds the account view's loading and error state plus a team-info record, and from that record
 * derives the subscription and purchased CPU and storage credit figures. Each credit figure is a
 * read-only property computed on every read from TeamInfo, so the TeamInfo setter raises change
 * notification for all of them at once. Every getter falls back to 0 when TeamInfo, the nested
 * usage object or the value is null. Used amounts are capped at their totals, and usage comes out
 * as a fraction from 0 to 1 rather than a percentage. Username and SubscriptionName are read
 * straight from the shared connect model.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.Cloud;

namespace DataStudio.Models.Common
{
    public class AccountModel : ObservableContent
    {
        private bool isLoading;
        private string errorMessage;
        /// <summary>
        /// Null until a record is assigned; every credit getter treats null as zero.
        /// </summary>
        private TeamInfoDao teamInfo;

        #region Observables
        public bool IsLoading
        {
            get { return this.isLoading; }
            set
            {
                this.isLoading = value;
                this.OnPropertyChanged("IsLoading");
                // ShowCreditsTable is computed from this flag, so it must be re-announced here or
                // bound views keep its old value.
                this.OnPropertyChanged("ShowCreditsTable");
            }
        }

        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set
            {
                this.errorMessage = value;
                this.OnPropertyChanged("ErrorMessage");
                // HasError and ShowCreditsTable both depend on the message and have no setters, so
                // they are re-announced here.
                this.OnPropertyChanged("HasError");
                this.OnPropertyChanged("ShowCreditsTable");
            }
        }

        public bool HasError
        {
            // Null and the empty string both count as no error.
            get { return !string.IsNullOrEmpty(this.ErrorMessage); }
        }

        public bool ShowCreditsTable
        {
            // Hidden while loading or whenever an error message is set; e.g. IsLoading false and
            // ErrorMessage null gives true.
            get { return !this.IsLoading && !this.HasError; }
        }

        public TeamInfoDao TeamInfo
        {
            get { return this.teamInfo; }
            set
            {
                // The names below are all computed from TeamInfo and have no setters, so bound
                // views only refresh them through these calls; any new derived property needs its
                // name added here.
                this.teamInfo = value;
                this.OnPropertyChanged("TeamInfo");
                this.OnPropertyChanged("SubscriptionCpuCredits");
                this.OnPropertyChanged("SubscriptionCpuCreditsUsed");
                this.OnPropertyChanged("SubscriptionCpuCreditsUsagePercent");
                this.OnPropertyChanged("SubscriptionStorageCredits");
                this.OnPropertyChanged("SubscriptionStorageCreditsUsed");
                this.OnPropertyChanged("SubscriptionStorageCreditsUsagePercent");
                this.OnPropertyChanged("HasSubscriptionCpuCredits");
                this.OnPropertyChanged("PurchasedCpuCredits");
                this.OnPropertyChanged("PurchasedCpuCreditsUsed");
                this.OnPropertyChanged("PurchasedCpuCreditsUsagePercent");
                this.OnPropertyChanged("PurchasedStorageCredits");
                this.OnPropertyChanged("PurchasedStorageCreditsUsed");
                this.OnPropertyChanged("PurchasedStorageCreditsUsagePercent");
                this.OnPropertyChanged("HasPurchasedStorageCredits");
                this.OnPropertyChanged("HasPurchasedCpuCredits");
                this.OnPropertyChanged("HasPurchasedCredits");
            }
        }
        #endregion Observables

        #region Api/User
        public string Username
        {
            // Read on each access from the shared main-window model; this class raises no
            // notification when that value changes.
            get { return DataStudio.Support.MainWindowSupport.Model.ConnectModel.DisplayUsername; }
        }

        public string SubscriptionName
        {
            get { return DataStudio.Support.MainWindowSupport.Model.ConnectModel.SubscriptionName; }
        }
        #endregion Api/User

        #region CPU
        public bool HasSubscriptionCpuCredits
        {
            // True only when the converted total is above zero, so a null record also gives false.
            get { return this.SubscriptionCpuCredits > 0.0d; }
        }

        public double SubscriptionCpuCredits
        {
            get
            {
                // Covers a null TeamInfo, a null usage object and a null value alike.
                if (this.TeamInfo?.CpuUsageSubscription?.Credits == null)
                    return 0.0d;
                // Divides the raw value by 60 twice, i.e. by 3600: a raw 7200 gives 2.0.
                return this.TeamInfo.CpuUsageSubscription.Credits.Value / 60.0d / 60.0d;
            }
        }

        public double SubscriptionCpuCreditsUsed
        {
            get
            {
                if (this.TeamInfo?.CpuUsageSubscription?.CreditsUsed == null)
                    return 0.0d;
                var value = this.TeamInfo.CpuUsageSubscription.CreditsUsed.Value / 60.0d / 60.0d;
                // Capping at the total keeps the usage fraction at most 1; e.g. raw total 7200 and
                // raw used 10800 convert to 2.0 and 3.0, so 2.0 is returned and the fraction
                // becomes 1.0.
                if (value > this.SubscriptionCpuCredits)
                    return this.SubscriptionCpuCredits;
                return value;
            }
        }

        public double SubscriptionCpuCreditsUsagePercent
        {
            get
            {
                // Guards the division: with a zero total, 0/0 would give NaN, so 0 is returned
                // instead.
                if (this.SubscriptionCpuCredits == 0.0d)
                    return 0.0d;
                // A fraction, not a percentage: 0.5 used of 2.0 gives 0.25.
                return this.SubscriptionCpuCreditsUsed / this.SubscriptionCpuCredits;
            }
        }

        public double SubscriptionStorageCredits
        {
            get
            {
                if (this.TeamInfo?.StorageUsageSubscription?.Credits == null)
                    return 0.0d;

                // Storage values are divided by 100 rather than by 3600: a raw 250 gives 2.5.
                return this.TeamInfo.StorageUsageSubscription.Credits.Value / 100.0d;
            }
        }

        public double SubscriptionStorageCreditsUsed
        {
            get
            {
                if (this.TeamInfo?.StorageUsageSubscription?.CreditsUsed == null)
                    return 0.0d;

                var value = this.TeamInfo.StorageUsageSubscription.CreditsUsed.Value / 100.0d;
                // Same cap as the CPU figures, applied against the storage total.
                if (value > this.SubscriptionStorageCredits)
                    return this.SubscriptionStorageCredits;
                return value;
            }
        }

        public double SubscriptionStorageCreditsUsagePercent
        {
            get
            {
                // A zero total returns 0 rather than dividing.
                if (this.SubscriptionStorageCredits == 0.0d)
                    return 0.0d;
                return this.SubscriptionStorageCreditsUsed / this.SubscriptionStorageCredits;
            }
        }
        #endregion CPU

        #region Purchased
        public bool HasPurchasedCpuCredits
        {
            get { return this.PurchasedCpuCredits > 0.0d; }
        }

        public double PurchasedCpuCredits
        {
            get
            {
                // Same null handling and 3600 divisor as the subscription CPU figures.
                if (this.TeamInfo?.CpuUsagePurchased?.Credits == null)
                    return 0.0d;

                return this.TeamInfo.CpuUsagePurchased.Credits.Value / 60.0d / 60.0d;
            }
        }

        public double PurchasedCpuCreditsUsed
        {
            get
            {
                if (this.TeamInfo?.CpuUsagePurchased?.CreditsUsed == null)
                    return 0.0d;

                var value = this.TeamInfo.CpuUsagePurchased.CreditsUsed.Value / 60.0d / 60.0d;
                // Capped at PurchasedCpuCredits, so the purchased CPU fraction stays at most 1.
                if (value > this.PurchasedCpuCredits)
                    return this.PurchasedCpuCredits;
                return value;
            }
        }

        public double PurchasedCpuCreditsUsagePercent
        {
            get
            {
                // A zero total returns 0 rather than dividing.
                if (this.PurchasedCpuCredits == 0.0d)
                    return 0.0d;
                return this.PurchasedCpuCreditsUsed / this.PurchasedCpuCredits;
            }
        }

        public bool HasPurchasedStorageCredits
        {
            get { return this.PurchasedStorageCredits > 0.0d; }
        }

        public bool HasPurchasedCredits
        {
            // True if either purchased kind has a total above zero; the TeamInfo setter announces
            // it together with both inputs.
            get { return this.HasPurchasedCpuCredits || this.HasPurchasedStorageCredits; }
        }

        public double PurchasedStorageCredits
        {
            get
            {
                if (this.TeamInfo?.StorageUsagePurchased?.Credits == null)
                    return 0.0d;

                // Divided by 100, like the subscription storage figures.
                return this.TeamInfo.StorageUsagePurchased.Credits.Value / 100.0d;
            }
        }

        public double PurchasedStorageCreditsUsed
        {
            get
            {
                if (this.TeamInfo?.StorageUsagePurchased?.CreditsUsed == null)
                    return 0.0d;
                var value = this.TeamInfo.StorageUsagePurchased.CreditsUsed.Value / 100.0d;
                // Capped at PurchasedStorageCredits, so the fraction below stays at most 1.
                if (value > this.PurchasedStorageCredits)
                    return this.PurchasedStorageCredits;
                return value;
            }
        }

        public double PurchasedStorageCreditsUsagePercent
        {
            get
            {
                // A zero total returns 0 rather than dividing.
                if (this.PurchasedStorageCredits == 0.0d)
                    return 0.0d;
                return this.PurchasedStorageCreditsUsed / this.PurchasedStorageCredits;
            }
        }
        #endregion Purchased
    }
}
