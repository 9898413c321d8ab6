/*
 * Points per-user URL protocol handlers at the launcher executable, and registers or unregisters
 * COM DLLs by calling their exported registration entry points. The static constructor caches
 * writable command keys for three protocol names. The check, turn-on and turn-off methods work
 * through that cache, creating missing protocol keys and adding them to it, and keeping a backup
 * of a prior handler so it can be restored. Two other protocol keys, QCS and QC, are opened fresh
 * on each call instead of being cached. CloseRegistryKeys releases the cached handles, so it
 * belongs after the last use of the cached-key methods.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;

namespace EvdeVel.Common
{
    public class RegistryUtility
    {
        /// <summary>
        /// Cache of the writable per-user open-command keys for TDS, TD and TestDirector, filled
        /// once by the static constructor. An entry holds null when that protocol key did not exist
        /// at the time of opening, until TurnOnOneTDLink creates it.
        /// </summary>
        static Dictionary<string, RegistryKey> m_tdRegistryKeys = new Dictionary<string, RegistryKey>();

        static string TDXCommandKeyName = @"Software\Classes\TDX\shell\open\command";
        /// <summary>
        /// The QCS and QC command keys are not cached; IsLaunchLinkEnabled and TurnOnLaunchLink
        /// open them on each call.
        /// </summary>
        static string QCSCommandKeyName = @"Software\Classes\QCS\shell\open\command";
        static string QCCommandKeyName = @"Software\Classes\QC\shell\open\command";

        /// <summary>
        /// These three paths fill the cache under the short names "TDS", "TD" and "TestDirector",
        /// which are also the protocol key names passed to CreateUrlProtocolKey.
        /// </summary>
        static string TDSCommandKeyName = @"Software\Classes\TDS\shell\open\command";
        static string TDCommandKeyName = @"Software\Classes\TD\shell\open\command";
        static string TestDirectorCommandKeyName = @"Software\Classes\TestDirector\shell\open\command";

        /// <summary>
        /// For example, if the current directory is C:\X, this is C:\X\PELROBEXClientLauncher.exe "%1".
        /// The shell replaces %1 with the clicked link, so the launcher receives the full URL as
        /// its first argument.
        /// </summary>
        static string LauncherLinkValue = Utility.GetCurrentDirectory() + @"\PELROBEXClientLauncher.exe ""%1""";

        /// <summary>
        /// The runtime runs this before the first use of any static member, so the cache is filled
        /// before any public method reads it. OpenTdRegistryKeys catches and logs its own
        /// exceptions, so opening the keys cannot fail type initialization.
        /// </summary>
        static RegistryUtility()
        {
            OpenTdRegistryKeys();
        }

        #region generic method

        /// <summary>
        /// Opens the key read-only under HKEY_CURRENT_USER and returns the value converted with
        /// Convert.ToString. A missing key or a missing value yields string.Empty, so callers
        /// cannot tell an absent value from an empty one. A non-string value such as a DWORD of 5
        /// comes back as "5".
        /// </summary>
        public static String ReadStringValue(String keyName, String valueName)
        {
            RegistryKey command_key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName, false);

            if (command_key != null)
            {
                Logger.LogFormat("Open registry key {0} succeed.", keyName);
                object o = command_key.GetValue(valueName);
                if (o != null)
                {
                    Logger.LogFormat("Key has value {0} = {1}", valueName, Convert.ToString(o));
                    return Convert.ToString(o);
                }
                command_key.Close();
            }

            return string.Empty;
        }

        /// <summary>
        /// Opens the key writable under HKEY_CURRENT_USER, creating it if absent, and stores value
        /// as a string. Returns true only after SetValue completes. It returns false when the key
        /// cannot be obtained or when any step throws; the exception is logged, not rethrown.
        /// </summary>
        public static bool WriteStringValue(string keyName, String valueName, String value)
        {
            try
            {
                RegistryKey hive_key = Microsoft.Win32.Registry.CurrentUser;
                RegistryKey key = hive_key.OpenSubKey(keyName, true);
                if (key == null)
                {
                    // CreateSubKey builds every missing intermediate key along the path, so a deep
                    // keyName works even when its parents do not exist yet.
                    key = hive_key.CreateSubKey(keyName);
                }

                if (key != null)
                {
                    key.SetValue(valueName, value);
                    key.Close();
                    Logger.Log("Save config path to registry done.");
                    return true;
                }
                else
                {
                    Logger.LogFormat("Cannot open or create key {0}", keyName);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            Logger.Log("cannot save config path to registry.");
            return false;
        }

        /// <summary>
        /// Closes each non-null cached handle but leaves the entries in the dictionary. Because
        /// Count stays above zero, OpenTdRegistryKeys will not reopen them afterwards.
        /// </summary>
        public static void CloseRegistryKeys()
        {
            foreach (var item in m_tdRegistryKeys.Values)
            {
                if (item != null)
                {
                    item.Close();
                }
            }
        }

        static bool OpenTdRegistryKeys()
        {
            // The keys are opened only once per process. Later calls return true without
            // reopening; a key created afterwards joins the dictionary only when TurnOnOneTDLink
            // creates it.
            if (m_tdRegistryKeys.Count > 0)
            {
                return true;
            }

            Logger.Log("Open TD registry keys", LogLevel.Debug);
            RegistryKey regCurrentUser = Microsoft.Win32.Registry.CurrentUser;
            try
            {
                // The keys are opened writable because SetTDValue and TurnOffTDLink write through
                // these same handles. OpenSubKey returns null for a missing key, and that null is
                // cached as the marker for "protocol not present".
                RegistryKey tds_key = regCurrentUser.OpenSubKey(TDSCommandKeyName, true);
                m_tdRegistryKeys.Add("TDS", tds_key);

                RegistryKey td_key = regCurrentUser.OpenSubKey(TDCommandKeyName, true);
                m_tdRegistryKeys.Add("TD", td_key);

                RegistryKey testdirector_key = regCurrentUser.OpenSubKey(TestDirectorCommandKeyName, true);
                m_tdRegistryKeys.Add("TestDirector", testdirector_key);

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Uses the current directory as the match text. It is true only when the cache is
        /// available and some cached TD key's command line contains that directory. The overload it
        /// calls also re-points the remaining TD keys at the launcher as a side effect.
        /// </summary>
        public static bool IsEnabledTdForLauncher()
        {
            if (OpenTdRegistryKeys()
                && IsEnabledTdForLauncher(Utility.GetCurrentDirectory()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both QCS and QC must have a command line containing the current directory, and a missing
        /// key counts as off. For example, with the current directory C:\X, a QCS value of
        /// C:\X\PELROBEXClientLauncher.exe "%1" and no QC key, the result is false.
        /// </summary>
        public static bool IsLaunchLinkEnabled()
        {
            string folder = Utility.GetCurrentDirectory();

            Logger.Log("IsLaunchLinkEnabled check", LogLevel.Debug);
            RegistryKey regCurrentUser = Microsoft.Win32.Registry.CurrentUser;

            bool qcsEnabled = false;
            const string qcsKeyShortName = "QCS";
            var qcsKey = regCurrentUser.OpenSubKey(QCSCommandKeyName, false);
            if (qcsKey != null)
            {
                string value = RegistryMethods.GetDefaultValue(qcsKey);
                Logger.Log(string.Format("{0} is on, key={1} value={2}", qcsKeyShortName, qcsKey.Name, value), LogLevel.Debug);

                // The test is a substring match on the whole command line, not a path comparison.
                if (value.Contains(folder))
                {
                    qcsEnabled = true;
                }
                qcsKey.Close();
            }

            bool qcEnabled = false;
            const string qcKeyShortName = "QC";
            var qcKey = regCurrentUser.OpenSubKey(QCCommandKeyName, false);
            if (qcKey != null)
            {
                string value = RegistryMethods.GetDefaultValue(qcKey);
                Logger.Log(string.Format("{0} is on, key={1} value={2}", qcKeyShortName, qcKey.Name, value), LogLevel.Debug);

                if (value.Contains(folder))
                {
                    qcEnabled = true;
                }
                qcKey.Close();
            }

            // Both protocol links must point at this folder for the launch link to count as
            // enabled; either one alone gives false.
            bool isLaunchLinkEnabled = qcsEnabled && qcEnabled;
            Logger.Log(string.Format("IsLaunchLinkEnabled check result={0}", isLaunchLinkEnabled), LogLevel.Debug);
            return isLaunchLinkEnabled;
        }

        /// <summary>
        /// Scans the cache in dictionary order and stops at the first key whose command line
        /// contains compareValue. If one matches, every other cached key is turned on, with missing
        /// ones created, so a single enabled TD protocol brings the rest into line. The return
        /// value reflects only the scan; a failed turn-on does not change it.
        /// </summary>
        public static bool IsEnabledTdForLauncher(string compareValue)
        {
            Logger.Log("IsEnabledTdForLauncher", LogLevel.Debug);

            bool isEnabled = false;
            string enabledTDkeyName = string.Empty;
            foreach (var keyValue in m_tdRegistryKeys)
            {
                RegistryKey key = keyValue.Value;
                string keyShortName = keyValue.Key;
                if(key != null)
                {
                    string value = RegistryMethods.GetDefaultValue(key);
                    if (value.Contains(compareValue))
                    {
                        Logger.Log(string.Format("{0} is on, key={1} value={2}",
                            keyShortName, key.Name, value), LogLevel.Debug);
                        isEnabled = true;
                        enabledTDkeyName = keyValue.Key;
                        break;
                    }
                }
            }

            if (isEnabled)
            {
                // The list is a snapshot because TurnOnOneTDLink may assign
                // m_tdRegistryKeys[tdName] after creating a key. Changing a dictionary while
                // enumerating it directly throws InvalidOperationException.
                foreach (var keyValue in m_tdRegistryKeys.Where(kv=> kv.Key != enabledTDkeyName).ToList())
                {
                    string keyShortName = keyValue.Key;
                    RegistryKey key = keyValue.Value;
                    // The text "null" is only a log placeholder for a protocol whose key does not
                    // exist yet.
                    string keyName = "null";
                    if (key != null)
                    {
                        keyName = key.Name;
                    }
                    Logger.Log(string.Format("Turn on {0} in {1}.", keyShortName, keyName), LogLevel.Debug);
                    TurnOnOneTDLink(keyValue.Value, keyValue.Key);
                }
            }
            return isEnabled;
        }

        /// <summary>
        /// Restores each existing cached key from its backup; null entries are skipped. An
        /// exception ends the loop and returns false, leaving keys processed before it already
        /// restored.
        /// </summary>
        public static bool TurnOffTDLink()
        {
            Logger.Log("Turn Off TDlink.", LogLevel.Debug);
            try
            {
                foreach (var keyValue in m_tdRegistryKeys)
                {
                    RegistryKey key = keyValue.Value;
                    string keyName = keyValue.Key;
                    if(key != null)
                    {
                        // defaultValue is read before the restore, so the launcher test below sees
                        // the value that was active when the call began. Example: with a default
                        // of C:\X\PELROBEXClientLauncher.exe "%1" and a backup B, the default
                        // becomes B and the backup is removed. If the default was already B, B is
                        // written again and the backup stays.
                        string defaultValue = RegistryMethods.GetDefaultValue(key);
                        string backupValue = RegistryMethods.GetBackupValue(key);
                        Logger.Log(string.Format("set {0} key:{1}'s backup value:{2} to its default value",
                            keyName, key.Name, backupValue), LogLevel.Debug);
                        // The backup is written back as the default; a key with no backup keeps
                        // its handler. The backup is deleted only when both values are non-empty
                        // and the current default is the launcher.
                        if (!string.IsNullOrEmpty(backupValue))
                        {
                            RegistryMethods.SetDefaultValue(key, backupValue);
                        }

                        if (!string.IsNullOrEmpty(backupValue)
                            && !string.IsNullOrEmpty(defaultValue)
                            && defaultValue.Contains(@"PELROBEXClientLauncher.exe"))
                        {
                            RegistryMethods.DeleteBackupValue(key);
                        }
                    }
                }

                Logger.Log("Turn off TDLink succeed.", LogLevel.Debug);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("Turn off TDLink failed.", LogLevel.Debug);
                Logger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Attempts every cached protocol even after one fails, and returns false if any attempt
        /// failed. ToList is needed for the same reason as in IsEnabledTdForLauncher:
        /// TurnOnOneTDLink may replace dictionary entries.
        /// </summary>
        public static bool TurnOnTDLink()
        {
            Logger.Log("Turn On TDlink.", LogLevel.Debug);

            bool isSucceed = true;
            foreach (var keyValue in m_tdRegistryKeys.ToList())
            {
                RegistryKey key = keyValue.Value;
                string keyName = keyValue.Key;
                if (!TurnOnOneTDLink(key, keyName))
                {
                    isSucceed = false;
                }
            }

            if (isSucceed)
            {
                Logger.Log("Turn On TDlink succeed.", LogLevel.Debug);
            }
            else
            {
                Logger.Log("Turn On TDlink failed.", LogLevel.Debug);
            }
            return isSucceed;
        }

        /// <summary>
        /// A null tdKey means the protocol is absent, so it is created first. The new command
        /// subkey is then reopened writable and stored in the cache, and SetTDValue writes the
        /// launcher command line into it.
        /// </summary>
        static bool TurnOnOneTDLink(RegistryKey tdKey, string tdName)
        {
            Logger.Log(string.Format("Turn On TD Key for {0}", tdName));
            bool isSucceed = true;

            RegistryKey createdKey = null;
            if (tdKey == null)
            {
                // This creates the protocol root key Software\Classes\<name> with its
                // shell\open\command subkey. The command key is what SetTDValue then writes its
                // default into.
                isSucceed = CreateUrlProtocolKey(tdName, out createdKey);
            }

            if (isSucceed)
            {
                if (createdKey != null)
                {
                    Logger.Log(string.Format("Created TD Key {0}", createdKey.Name));
                    // The new command key joins the cache, so turning the link off finds it.
                    tdKey = createdKey.OpenSubKey(@"shell\open\command", true);
                    createdKey.Close();
                    m_tdRegistryKeys[tdName] = tdKey;
                }

                // For a freshly created key, CreateUrlProtocolKey has already written the launcher
                // command line, and this writes the same value again.
                isSucceed = SetTDValue(tdKey);
            }

            if (isSucceed)
            {
                Logger.Log(string.Format("Turn On TDlink for {0} key succeed.", tdName), LogLevel.Debug);
            }
            else
            {
                Logger.Log(string.Format("Turn On TDlink for {0} key failed.", tdName), LogLevel.Debug);
            }

            return isSucceed;
        }

        /// <summary>
        /// Creates or opens HKEY_CURRENT_USER\Software\Classes\keyName as a URL protocol, with an
        /// empty DefaultIcon subkey and shell\open\command set to LauncherLinkValue. For example,
        /// "TD" yields Software\Classes\TD\shell\open\command. The protocol root key is handed back
        /// open through createdKey, and the caller must close it. The method returns false when
        /// Software\Classes cannot be opened writable or when any step throws.
        /// </summary>
        static bool CreateUrlProtocolKey(string keyName, out RegistryKey createdKey)
        {
            Logger.Log(string.Format("Create {0} key.", keyName), LogLevel.Debug);
            createdKey = null;

            RegistryKey regRoot = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);

            bool isCreated = false;
            if (regRoot != null)
            {
                try
                {
                    RegistryKey tdKey = regRoot.CreateSubKey(keyName, RegistryKeyPermissionCheck.Default);

                    if (tdKey != null)
                    {
                        RegistryMethods.SetDefaultValue(tdKey, @"URL:Software\Classes\" + keyName + " Protocol");
                        // The Windows shell recognizes a class key as a URL protocol handler by
                        // this empty "URL Protocol" value.
                        tdKey.SetValue("URL Protocol", "");

                        //Add DefaultIcon
                        tdKey.CreateSubKey("DefaultIcon", RegistryKeyPermissionCheck.Default);

                        //Shell-Open-Command
                        RegistryKey shellKey = tdKey.CreateSubKey("shell");
                        if (shellKey != null)
                        {
                            RegistryKey openKey = shellKey.CreateSubKey("open");
                            if (openKey != null)
                            {
                                RegistryKey commandKey = openKey.CreateSubKey("command");
                                if (commandKey != null)
                                {
                                    RegistryMethods.SetDefaultValue(commandKey, LauncherLinkValue);
                                    commandKey.Close();
                                }
                                openKey.Close();
                            }
                            shellKey.Close();
                        }

                        // Ownership of this open handle passes to the caller; TurnOnOneTDLink
                        // closes it after opening the command subkey.
                        createdKey = tdKey;

                    }

                    Logger.Log(string.Format("Create {0} key succeed.", keyName), LogLevel.Debug);
                    isCreated = true;
                }
                catch (Exception ex)
                {
                    isCreated = false;
                    Logger.LogException(ex);
                }
                finally
                {
                    // The finally block closes the Software\Classes handle whether creation
                    // succeeded or threw.
                    if (regRoot != null)
                    {
                        regRoot.Close();
                    }
                }
            }

            return isCreated;
        }

        /// <summary>
        /// Saves the current default as the backup only when it contains the text TdComandProtocol,
        /// then overwrites the default with the launcher command line. Repeating the call therefore
        /// leaves the earlier backup in place, because the current value is by then the launcher
        /// line. Example: a default containing that text becomes the backup, and a second call sees
        /// the launcher line and keeps that backup. TurnOffTDLink relies on the backup to restore
        /// the handler.
        /// </summary>
        static bool SetTDValue(RegistryKey tdKey)
        {
            Logger.Log(string.Format("Set {0} default value.", tdKey.Name), LogLevel.Debug);
            bool isSucceed = false;
            if (tdKey != null)
            {
                try
                {
                    //backup current value
                    string currentValue = RegistryMethods.GetDefaultValue(tdKey);
                    if (!string.IsNullOrEmpty(currentValue) && currentValue.Contains(@"TdComandProtocol"))
                    {
                        Logger.Log(string.Format("Backup default value={0}.", currentValue), LogLevel.Debug);
                        RegistryMethods.SetBackupValue(tdKey, currentValue);
                    }

                    Logger.Log(string.Format("Set new default value={0}.", LauncherLinkValue), LogLevel.Debug);

                    //set default
                    RegistryMethods.SetDefaultValue(tdKey, LauncherLinkValue);

                    isSucceed = true;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    isSucceed = false;
                }
            }

            return isSucceed;
        }

        /// <summary>
        /// Opens the QCS and QC command keys writable on every call; a key that is missing is
        /// created. The results of TurnOnOneLaunchLink are logged there and not returned. No backup
        /// of the previous handler is kept for these two protocols.
        /// </summary>
        public static void TurnOnLaunchLink()
        {
            Logger.Log("Turn On Launch Key");

            RegistryKey regCurrentUser = Microsoft.Win32.Registry.CurrentUser;

            //QCS link
            RegistryKey qcsKey = regCurrentUser.OpenSubKey(QCSCommandKeyName, true);
            TurnOnOneLaunchLink(qcsKey, "QCS");

            //QC HTTP
            RegistryKey qcKey = regCurrentUser.OpenSubKey(QCCommandKeyName, true);
            TurnOnOneLaunchLink(qcKey, "QC");
        }

        /// <summary>
        /// Creates the protocol when its key is missing, then writes the launcher command line
        /// through SetLaunchLinkValue. Unlike TurnOnOneTDLink, it does not add the key to the TD
        /// cache.
        /// </summary>
        static bool TurnOnOneLaunchLink(RegistryKey key, string name)
        {
            Logger.LogFormat("Turn On Launch Key for {0}", name);

            bool isSucceed = true;

            RegistryKey createdKey = null;
            if (key == null)
            {
                isSucceed = CreateUrlProtocolKey(name, out createdKey);
            }

            if (isSucceed)
            {
                if (createdKey != null)
                {
                    Logger.LogFormat("Created launch Key {0}", createdKey.Name);
                    key = createdKey;
                }

                isSucceed = SetLaunchLinkValue(key);
            }

            if (isSucceed)
            {
                Logger.Log(string.Format("Turn On qclink for {0} key succeed.", name), LogLevel.Debug);
            }
            else
            {
                Logger.Log(string.Format("Turn On qclink for {0} key failed.", name), LogLevel.Debug);
            }

            return isSucceed;
        }

        /// <summary>
        /// Overwrites the default value with the launcher command line without saving the previous
        /// value. Returns true when the write completes and false when it throws.
        /// </summary>
        static bool SetLaunchLinkValue(RegistryKey key)
        {
            Logger.Log(string.Format("Set {0} default value.", key.Name), LogLevel.Debug);
            bool isSucceed = false;
            if (key != null)
            {
                try
                {
                    Logger.Log(string.Format("Set new default value={0}.", LauncherLinkValue), LogLevel.Debug);

                    //set default
                    RegistryMethods.SetDefaultValue(key, LauncherLinkValue);

                    isSucceed = true;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    isSucceed = false;
                }
            }

            return isSucceed;
        }

        /// <summary>
        /// Matches the COM registration exports, which take no arguments and return an HRESULT
        /// using the stdcall convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint DllRegUnRegApi();

        #endregion

        /// <summary>
        /// Registers three DLLs from folder independently, so one failure does not stop the others;
        /// the result is false if any registration failed. SharedLoginModule.dll is optional, and
        /// its absence still counts as success. A missing otaclient.dll or webclient.dll makes
        /// RegisterDll throw FileNotFoundException, which counts as a failure. perUser selects the
        /// per-user export instead of the standard one.
        /// </summary>
        public static bool RegOta(string folder, bool perUser)
        {
            bool regSucceed = true;

            // file starts as folder so the failure log has a value even when Path.Combine itself
            // throws.
            string file = folder;
            //register otaclient.dll
            try
            {
                file = Path.Combine(folder, "otaclient.dll");
                RegisterDll(file, perUser);
                Logger.LogFormat("Registering {0} succeed. ", file);
            }
            catch (Exception ex)
            {
                regSucceed = false;
                Logger.Log(string.Format("Registering {0} failed. ", file), true);
                Logger.LogException(ex);
            }

            //register webclient.dll
            try
            {
                file = Path.Combine(folder, "webclient.dll");
                RegisterDll(file, perUser);
                Logger.LogFormat("Registering {0} succeed. ", file);
            }
            catch (Exception ex)
            {
                regSucceed = false;
                Logger.Log(string.Format("Registering {0} failed. ", file), true);
                Logger.LogException(ex);
            }

            //register SharedLoginModule.dll
            try
            {
                file = Path.Combine(folder, "SharedLoginModule.dll");
                if (File.Exists(file))
                {
                    RegisterDll(file, perUser);
                }
                Logger.LogFormat("Registering {0} succeed. ", file);
            }
            catch (Exception ex)
            {
                regSucceed = false;
                Logger.Log(string.Format("Registering {0} failed. ", file), true);
                Logger.LogException(ex);
            }

            return regSucceed;
        }

        /// <summary>
        /// Mirrors RegOta: it handles the same three DLLs, each independently, with the same
        /// optional third file. Failures are logged and make the result false; successes are not
        /// logged here.
        /// </summary>
        public static bool UnregisterOta(string folder, bool perUser)
        {
            bool unregSucceed = true;
            string file = null;
            //Unregister otaclient.dll
            try
            {
                file = Path.Combine(folder, "otaclient.dll");
                UnregisterDll(file, perUser);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                unregSucceed = false;
            }

            //Unregister webclient.dll
            try
            {
                file = Path.Combine(folder, "webclient.dll");
                UnregisterDll(file, perUser);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                unregSucceed = false;
            }

            //Unregister SharedLoginModule.dll
            try
            {
                file = Path.Combine(folder, "SharedLoginModule.dll");
                if (File.Exists(file))
                {
                    UnregisterDll(file, perUser);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                unregSucceed = false;
            }

            return unregSucceed;
        }

        /// <summary>
        /// Loads the library, resolves HKCUDllRegisterServer when perUser is true and
        /// DllRegisterServer otherwise, and calls it. A missing file, a failed load, a missing
        /// export or a nonzero result each raises an exception.
        /// </summary>
        static void RegisterDll(string filePath, bool perUser)
        {
            Logger.LogFormat("Register {0}", filePath);

            if (!File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException("File is not found", Path.GetFileName(filePath));
            }

            //Load the library, which will load the dll,
            IntPtr dllHandle = NativeMethods.LoadLibrary(filePath);
            
            //Test whether the handle is valid or not
            if (dllHandle != IntPtr.Zero)
            {
                IntPtr functionPtr = IntPtr.Zero;
                //Get the address of the method into delegate
                if (perUser)
                {
                    functionPtr = NativeMethods.GetProcAddress(dllHandle, "HKCUDllRegisterServer");
                }
                else
                {
                    functionPtr = NativeMethods.GetProcAddress(dllHandle, "DllRegisterServer");
                }

                if (functionPtr == IntPtr.Zero)
                {
                    throw new Exception(string.Format("HKCR Reg function is not found in {0}", filePath));
                }

                DllRegUnRegApi d = (DllRegUnRegApi)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(DllRegUnRegApi));
                // In the default unchecked context the cast maps results above int.MaxValue to
                // negative values, which Win32Exception(int) accepts. {0:X} prints the hex of the
                // signed value, so -1 appears as FFFFFFFF.
                int result = (int)d.Invoke();
                if (result != 0)
                {
                    var message = new Win32Exception(result).Message;
                    throw new Exception(string.Format("Registration to failed: {0:X}:{1}", result, message));
                }

                // Releases the handle from LoadLibrary once registration has returned zero.
                NativeMethods.FreeLibrary(dllHandle);
            }
            else
            {
                // The error code is read straight after the failed load, before logging, so later
                // calls cannot replace it.
                uint errorCode = (uint)Marshal.GetLastWin32Error();
                Logger.LogFormat("LoadLibrary {0} failed with {1:x}", filePath, errorCode);
                throw new Exception(string.Format("LoadLibrary {0} failed with {1:x}", filePath, errorCode));
            }
        }

        /// <summary>
        /// Mirrors RegisterDll but calls HKCUDllUnregisterServer or DllUnregisterServer. A nonzero
        /// result is reported as lowercase hex with no system message text.
        /// </summary>
        static void UnregisterDll(string filePath, bool perUser)
        {
            Logger.LogFormat("Unregister {0}", filePath);
            if (!File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException("File is not found", Path.GetFileName(filePath));
            }

            //Load the library, which will load the dll,
            IntPtr dllHandle = NativeMethods.LoadLibrary(filePath);

            //Test whether the handle is valid or not
            if (dllHandle != IntPtr.Zero)
            {
                IntPtr functionPtr = IntPtr.Zero;
                //Get the address of the method into delegate
                if (perUser)
                {
                    functionPtr = NativeMethods.GetProcAddress(dllHandle, "HKCUDllUnregisterServer");
                }
                else
                {
                    functionPtr = NativeMethods.GetProcAddress(dllHandle, "DllUnregisterServer");
                }

                if (functionPtr == IntPtr.Zero)
                {
                    throw new Exception(string.Format("HKCR UnReg function is not found in {0}", filePath));
                }

                DllRegUnRegApi d = (DllRegUnRegApi)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(DllRegUnRegApi));
                uint result = d.Invoke();
                if (result != 0)
                {
                    throw new Exception(
                            string.Format("Unregistration from HKCU failed: {0:x}", result));
                }

                NativeMethods.FreeLibrary(dllHandle);
            }
            else
            {
                uint errorCode = (uint)Marshal.GetLastWin32Error();
                Logger.LogFormat("LoadLibrary for {0} failed with {1:x}", filePath, errorCode);
                throw new Exception(string.Format("LoadLibrary for {0} failed with {1:x}", filePath, errorCode));
            }
        }
    }
}
