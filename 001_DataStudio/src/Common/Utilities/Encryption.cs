using DataStudio.Properties;
using DataStudio.Support;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DataStudio.Common.Utilities
{
    /// <summary>
    /// Data kept for the current Windows user only (DPAPI), one file per name under the user's
    /// local application data, and hashes that turn text into a Guid.
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// Encrypts the data for the current user and saves it under the name, replacing what was
        /// saved before. Returns false, after logging, when it could not be saved.
        /// </summary>
        public static bool Protect(byte[] data, string name)
        {
            try
            {
                var protectedData = ProtectedData.Protect(data, Encoding.UTF8.GetBytes(name), DataProtectionScope.CurrentUser);
                var path = GetFilePath(name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, protectedData);
                return true;
            }
            catch (Exception e)
            {
                LogManager.ServerLog("Protect", e);
                return false;
            }
        }

        /// <summary>
        /// The data saved under the name, decrypted; null when nothing is saved. Throws when the
        /// saved data cannot be decrypted for this user.
        /// </summary>
        public static byte[] Unprotect(string name)
        {
            var path = GetFilePath(name);
            if (!File.Exists(path))
            {
                return null;
            }
            return ProtectedData.Unprotect(File.ReadAllBytes(path), Encoding.UTF8.GetBytes(name), DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Removes the data saved under the name.
        /// </summary>
        public static void Delete(string name)
        {
            var path = GetFilePath(name);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// A Guid from the text and the signed-in user's domain and name: the same text gives
        /// another Guid for another user.
        /// </summary>
        public static Guid GetUserHashGuid(string value)
        {
            return GetGenericHashGuid($"{Environment.UserDomainName}\\{Environment.UserName}:{value}");
        }

        /// <summary>
        /// A Guid from the text alone (its MD5 hash), the same on every computer.
        /// </summary>
        public static Guid GetGenericHashGuid(string value)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(value)));
        }

        private static string GetFilePath(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Resources.CompanyName, name);
        }
    }
}
