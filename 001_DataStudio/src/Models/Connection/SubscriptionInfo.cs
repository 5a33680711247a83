/*
 * Holds a subscription record with a lockout date measured from the last open time, and can
 * persist it in two places: the record serialized to JSON and passed to Encryption.Protect under
 * the name "lockout", and a per-user registry value. The registry value's name is a user hash of a
 * fixed number, and its content is Key, a user hash of LastOpenDate. RefreshLockout and
 * UpdateLastOpenDate write both stores, while the Temporary variants change only in-memory fields.
 * GetRegistryKey reads the stored registry value back as a string.
 */
using DataStudio.Common.Utilities;
using DataStudio.DataAccess.DataTransferObjects;
using DataStudio.Support;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Text;

namespace DataStudio.Models.Connection
{
    public class SubscriptionInfo
    {
        /// <summary>
        /// Hashed to form the registry value name; SetRegistryKey and GetRegistryKey both derive
        /// the name from it, so they address the same value.
        /// </summary>
        private readonly int entropy = 154387867;

        const string REGISTRY_LOCATION = @"Software\Northwind Labs\Data Studio";
        /// <summary>
        /// Key is reassigned by SetRegistryKey from LastOpenDate, so it changes each time a
        /// persisting method runs.
        /// </summary>
        [JsonProperty(PropertyName = "key")]
        public Guid Key { get; private set; }
        [JsonProperty(PropertyName = "last_open_date")]
        public DateTime LastOpenDate { get; private set; }
        [JsonProperty(PropertyName = "lockout_date")]
        public DateTime LockoutDate { get; set; }

        [JsonProperty(PropertyName = "subscription_information")]
        public SubscriptionDto SubscriptionInformation { get; set; }

        /// <summary>
        /// Starts a 30-day window from now; for example, opened at noon UTC on day 1 gives a
        /// lockout at noon UTC on day 31. SetRegistryKey runs before serializing so the JSON
        /// carries the new Key. If Protect reports failure, the same subscription data is handed to
        /// MainWindowSupport.InitializeTemporarySubscription.
        /// </summary>
        public void RefreshLockout(SubscriptionDto subscriptionDto)
        {
            LastOpenDate = DateTime.UtcNow;
            LockoutDate = LastOpenDate.AddDays(30);
            SubscriptionInformation = subscriptionDto;
            SetRegistryKey();

            bool success = Encryption.Protect(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(this)), "lockout");

            if (!success)
            {
                MainWindowSupport.InitializeTemporarySubscription(SubscriptionInformation); 
            }
        }

        /// <summary>
        /// Gives a one-day window in memory only: no registry write, no protected copy, and Key is
        /// left unchanged.
        /// </summary>
        public void RefreshTemporaryLockout(SubscriptionDto subscriptionDto)
        {
            LastOpenDate = DateTime.UtcNow;
            LockoutDate = LastOpenDate.AddDays(1);
            SubscriptionInformation = subscriptionDto;
        }

        /// <summary>
        /// SetRegistryKey must run before serializing so the Key in the JSON matches the registry
        /// value; unlike RefreshLockout, the Protect result is ignored here.
        /// </summary>
        public void UpdateLastOpenDate(DateTime lastOpenDate)
        {
            LastOpenDate = lastOpenDate;
            SetRegistryKey();
            Encryption.Protect(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(this)), "lockout");
        }

        /// <summary>
        /// Only the in-memory date changes; Key, the registry and the protected copy keep their old
        /// values.
        /// </summary>
        public void UpdateTemporaryLastOpenDate(DateTime lastOpenDate)
        {
            LastOpenDate = lastOpenDate;
        }

        /// <summary>
        /// Key is set before the try block, so it is updated even when the registry write fails;
        /// registry errors are logged and not rethrown.
        /// </summary>
        private void SetRegistryKey()
        {
            Key = Encryption.GetUserHashGuid(LastOpenDate.ToString());

            try
            {
                Guid salt = Encryption.GetUserHashGuid(entropy.ToString());
                // CreateSubKey opens the key if it exists or creates it otherwise.
                RegistryKey user = Registry.CurrentUser.CreateSubKey(REGISTRY_LOCATION);
                user.SetValue(salt.ToString(), Key.ToString());
                user.Close();
            }
            catch (Exception e)
            {
                LogManager.ServerLog("SetRegistryKey", e);
            }
        }

        /// <summary>
        /// Returns null when the key or the value is absent, or on any exception, so callers cannot
        /// tell these cases apart.
        /// </summary>
        public string GetRegistryKey()
        {
            try
            {
                Guid salt = Encryption.GetUserHashGuid(entropy.ToString());
                RegistryKey user = Registry.CurrentUser.OpenSubKey(REGISTRY_LOCATION);

                if (user != null)
                {
                    var value = user.GetValue(salt.ToString());
                    if (value == null)
                    {
                        return null;
                    }

                    return value.ToString();
                }

                return null;
            }
            catch (Exception e)
            {
                LogManager.ServerLog("GetRegistryKey", e);
                return null;
            }
        }
    }
}
