using Microsoft.Win32;

namespace EvdeVel.Common
{
    /// <summary>
    /// Reads and writes the default value of a link handler's command key, and the backup of the
    /// handler that was there before the launcher took the link over.
    /// </summary>
    public static class RegistryMethods
    {
        private const string BACKUP_VALUE_NAME = "PELROBEXClientLauncherBackup";

        /// <summary>
        /// The key's default value, or an empty string when it has none.
        /// </summary>
        public static string GetDefaultValue(RegistryKey key)
        {
            return (key.GetValue(string.Empty) as string) ?? string.Empty;
        }

        public static void SetDefaultValue(RegistryKey key, string value)
        {
            key.SetValue(string.Empty, value ?? string.Empty);
        }

        /// <summary>
        /// The saved handler, or an empty string when none was saved.
        /// </summary>
        public static string GetBackupValue(RegistryKey key)
        {
            return (key.GetValue(BACKUP_VALUE_NAME) as string) ?? string.Empty;
        }

        public static void SetBackupValue(RegistryKey key, string value)
        {
            key.SetValue(BACKUP_VALUE_NAME, value);
        }

        public static void DeleteBackupValue(RegistryKey key)
        {
            key.DeleteValue(BACKUP_VALUE_NAME, false);
        }
    }
}
