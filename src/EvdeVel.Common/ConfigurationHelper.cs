/*
 * Reads and writes named values under a registry path. Writes go only to the current user's hive,
 * while reads try the current user, then the local machine, then the caller's default. Booleans
 * are stored as the strings "Y" and "N". The typed getters read through GetRegStrValue or
 * GetValue, so an absent or wrongly typed value yields the default.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Security;

namespace EvdeVel.Common
{
    internal class ConfigurationHelper
    {
        public const string PELROBEX_CLIENT_LAUNCHER_PATH = @"Software\Mercury Interactive\TestDirector\PELROBEXClientLauncher";

        public const string ON = "Y";
        public const string OFF = "N";

        #region write

        public static void DeleteValue(string path, string key)
        {
            using (RegistryKey myKey = Registry.CurrentUser.OpenSubKey(path, true))
            {
                if (myKey != null)
                {
                    // Passing false means a missing value is ignored instead of raising an error;
                    // a missing key is ignored by the null check.
                    myKey.DeleteValue(key, false);
                }
            }
        }

        public static void SetStringValue(string path, string name, string value, bool overwrite)
        {
            SetValue(path, name, value, RegistryValueKind.String, overwrite);
        }

        /// <summary>
        /// Stored as "Y" or "N" text rather than a DWORD, matching what GetRegBoolValue parses.
        /// </summary>
        public static void SetBooleanValue(string path, string name, bool value, bool overwrite)
        {
            string stringValue;
            if (value)
            {
                stringValue = ON;
            }
            else
            {
                stringValue = OFF;
            }

            SetValue(path, name, stringValue, RegistryValueKind.String, overwrite);
        }

        /// <summary>
        /// Set value if it's not existing. If the key exists, overwrite it
        /// </summary>
        /// <param name="path">The registry path</param>
        /// <param name="name">The registry value name</param>
        /// <param name="value">The registry value</param>
        /// <param name="overwrite">true to overwrite existing value</param>
        public static void SetValue(string path, string name, object value, RegistryValueKind valueKind, bool overwrite)
        {
            // A null value writes nothing and creates no key.
            if (value == null)
            {
                return;
            }

            // The key opened here is closed once the value is written.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(path, true);
            if (key == null)
            {
                // A missing key is created so the first write succeeds on a fresh profile.
                key = Registry.CurrentUser.CreateSubKey(path);
            }
            if (key == null)
            {
                return;
            }

            // A missing value is always written; an existing one is replaced only when overwrite
            // is true.
            if (key.GetValue(name) == null)
            {
                key.SetValue(name, value, valueKind);
            }
            else
            {
                if (overwrite)
                {
                    key.SetValue(name, value, valueKind);
                }
            }
            key.Close();
        }

        /// <summary>
        /// This overload always overwrites.
        /// </summary>
        public static void SetValue(string path, string name, object value, RegistryValueKind valueKind)
        {
            SetValue(path, name, value, valueKind, true);
        }

        #endregion

        public static object GetValue(string path, string key, object defaultValue)
        {
            object results;
            using (RegistryKey myKey = Registry.CurrentUser.OpenSubKey(path, false))
            {
                if (myKey != null)
                {
                    // A non-null current-user value wins outright. Otherwise the local-machine key
                    // is consulted, and defaultValue is returned when the value or the key is
                    // missing there.
                    results = myKey.GetValue(key);
                    if (results != null)
                    {
                        return results;
                    }
                }
            }
            // overwrite default value for miss version
            using (RegistryKey myKey = Registry.LocalMachine.OpenSubKey(path, false))
            {
                if (myKey != null)
                {
                    results = myKey.GetValue(key, defaultValue);
                    return results;
                }
            }

            return defaultValue;
        }
        public static string GetRegStrValue(string path, string key, string defaultValue)
        {
            // The cast yields null for non-string kinds such as DWORD or binary data. That null,
            // like an empty string, returns defaultValue.
            string value = GetValue(path, key, defaultValue) as string;
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            else
            {
                return value;
            }
        }

        public static string GetRegStrValue(string path, string key)
        {
            return GetRegStrValue(path, key, string.Empty);
        }

        public static bool GetRegBoolValue(string path, string key, bool defaultValue)
        {
            string boolStrValue = GetRegStrValue(path, key, string.Empty);
            if (string.IsNullOrEmpty(boolStrValue))
            {
                return defaultValue;
            }
            else
            {
                // Only "Y", in any case, reads as true; any other non-empty text, including
                // "true", reads as false.
                return boolStrValue.Equals(ON, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public static int GetRegIntValue(string path, string key, int defaultValue)
        {
            string intStrValue = GetRegStrValue(path, key);
            int result = 0;
            // "42" returns 42, while "abc" or a missing value returns defaultValue.
            if (!string.IsNullOrEmpty(intStrValue) && int.TryParse(intStrValue, out result))
            {
                return result;
            }
            else
            {
                return defaultValue;
            }
        }

        public static byte[] GetRegByteArrayValue(string path, string key)
        {

            // The string.Empty default is not a byte array, so a missing or non-binary value comes
            // back as null.
            return GetValue(path, key, string.Empty) as byte[];

        }
    }
}
