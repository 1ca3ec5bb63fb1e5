/*
 * Stores string values under string keys in a password-protected Java KeyStore file in the app's
 * ApplicationData folder, and is registered as a Xamarin.Forms dependency. Each value is UTF-8
 * encoded into a SecretValue and saved as a secret key entry; reading decodes that entry's encoded
 * bytes back to text. Every call reloads the whole store from disk, and every write rewrites the
 * whole file, so the file is the only state shared between calls. Failures of any kind are
 * swallowed and reported only through the bool result.
 */
using VelneNia.DependencyInterfaces;
using System;

using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Security;
using Javax.Crypto;

using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.DataVaultUtility))]

namespace Shared.DependencyServices
{
    public class DataVaultUtility : IDataVaultUtility
    {
        private readonly string _keyStoreFileName = @"_key_store_passwords";
        private readonly object _keyStoreLock = new object();
        private readonly char[] _passwordChars = "KEYSTORE_PASSWORD_PLACEHOLDER".ToCharArray();

        public bool SetValueForKey(string vaultKey, string value)
        {
            bool setValue = false;
            try
            {
                var keyStorePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), _keyStoreFileName);
                var keyStore = KeyStore.GetInstance(KeyStore.DefaultType);
                // On the first write there is no file yet, so an empty store is initialised
                // instead of being loaded.
                if (!File.Exists(keyStorePath))
                {
                    keyStore.Load(null);
                }
                else
                {
                    using (var fileStream = new FileStream(keyStorePath, FileMode.Open, FileAccess.ReadWrite))
                    {
                        keyStore.Load(fileStream, _passwordChars);
                    }
                }

                var secretKeyEntry = new KeyStore.SecretKeyEntry(new SecretValue(value));

                var password = new KeyStore.PasswordProtection(_passwordChars);
                // SetEntry overrides any existing entry with the same alias, so writing a key
                // twice keeps only the last value.
                keyStore.SetEntry(vaultKey, secretKeyEntry, password);

                // overwrite key store file
                using (var fileStream = new FileStream(keyStorePath, FileMode.Create, FileAccess.ReadWrite))
                {
                    // FileMode.Create truncates the old file, so the saved store holds the entries
                    // loaded above plus the new one.
                    keyStore.Store(fileStream, _passwordChars);
                }
                // Reached only when loading, setting and storing all succeeded; any exception
                // leaves the result false.
                setValue = true;
            }
            catch (System.Exception)
            {
            }

            return setValue;
        }

        public bool GetValueForKey(string vaultKey, out string value)
        {
            bool getValue = false;
            // value stays null whenever false is returned: when the file is missing, the alias is
            // unknown, or an exception occurs.
            value = null;
            var keyStorePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), _keyStoreFileName);
            try
            {
                // try to check if key exists before loading the store
                if (File.Exists(keyStorePath))
                {
                    var keyStore = KeyStore.GetInstance(KeyStore.DefaultType);
                    using (var fileStream = new FileStream(keyStorePath, FileMode.Open, FileAccess.ReadWrite))
                    {
                        keyStore.Load(fileStream, _passwordChars);
                    }

                    var password = new KeyStore.PasswordProtection(_passwordChars);
                    var secretKeyEntry = (KeyStore.SecretKeyEntry)keyStore.GetEntry(vaultKey, password);
                    // GetEntry gives null for an unknown alias, which is reported as false rather
                    // than thrown.
                    if (secretKeyEntry != null)
                    {
                        // The stored bytes are the UTF-8 bytes written by SecretValue, so "abc" is
                        // stored as 0x61 0x62 0x63 and read back as "abc".
                        value = System.Text.Encoding.UTF8.GetString(secretKeyEntry.SecretKey.GetEncoded());
                        getValue = true;
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return getValue;
        }

        /// <summary>
        /// Adapts a string to Java's secret key interface so that KeyStore can hold it. The key
        /// material is the string's UTF-8 bytes, and both the algorithm and the format are reported
        /// as "RAW".
        /// </summary>
        public class SecretValue : Java.Lang.Object, Javax.Crypto.ISecretKey
        {
            private byte[] _bytes;
            public SecretValue(string secretValue)
            {
                this._bytes = System.Text.Encoding.UTF8.GetBytes(secretValue);
            }

            public byte[] GetEncoded()
            {
                return _bytes;
            }

            public string Algorithm
            {
                get
                {
                    return "RAW";
                }
            }

            public string Format
            {
                get
                {
                    return "RAW";
                }
            }
        }
    }
}
