/*
 * Adds the download, registration and setup steps that act on a Component, driven by static mode
 * flags shared by every component. Each step first asks its matching Should check and returns
 * quietly when the answer is no. Download calls DoDownload; Register picks a .reg file, an
 * executable or a library; Setup picks a runner by file extension. CommonMode, SharedMode,
 * DebugMode, TargetDir and ServerUrl must be set before these run, since they change which
 * components are acted on and how.
 */
using EvdeVel.Common;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace EvdeVel.Spider
{
    public static class ComponentExtension
    {
        public static bool CommonMode { get; set; }

        public static bool SharedMode { get; set; }

        public static bool DebugMode { get; set; }

        public static string TargetDir { get; set; }

        public static string ServerUrl { get; set; }

        /// <summary>
        /// Empty components and those without a Url are rejected first; Url must be non-empty
        /// because DoDownload reads it outside its try block.
        /// </summary>
        internal static bool ShouldDownload(this Component component)
        {
            if (component.IsEmptyComponent)
            {
                return false;
            }

            if (string.IsNullOrEmpty(component.Url))
            {
                return false;
            }

            // In DebugMode, an existing local file whose FileVersion ends with the tag below is
            // kept instead of being downloaded again.
            if (DebugMode && File.Exists(component.FullPathFileName))
            {
                var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(component.FullPathFileName).FileVersion;
                var debugTag = "9.9.9999";
                if (!string.IsNullOrEmpty(version) && version.EndsWith(debugTag))
                {
                    Logger.LogFormat("debug mode, ignore {0}", component.FullPathFileName);
                    return false;
                }
            }

            // Admin-only components are skipped with a log entry when the current user is not an
            // administrator.
            if (component.IsRequireAdmin)
            {
                if (!Utility.IsAdministrator())
                {
                    Logger.LogFormat("{0} requires admin right, while current user is not admin, skip it", component.Name);
                    return false;
                }
            }

            return true;

        }

        /// <summary>
        /// Returns the local path, or an empty string when the component is skipped or the download
        /// fails.
        /// </summary>
        internal static async Task<string> Download(this Component c)
        {
            var path = string.Empty;
            if (c.ShouldDownload())
            {
                path = await c.DoDownload();
            }
            return path;
        }

        /// <summary>
        /// Order of precedence: .reg file, then executable, then library. A .dll with a matching
        /// .reg file under ClientPath is imported and never self-registered; other extensions do
        /// nothing.
        /// </summary>
        internal static void Register(this Component c)
        {
            if (!c.ShouldRegister())
            {
                return;
            }

            string regFile;
            if (c.HasRegFile(out regFile))
            {
                c.UpdateRegistry();
            }
            else if (c.IsExecutable)
            {
                c.RegisterExe();
            }
            else if (c.IsLibrary)
            {
                c.RegisterLibrary();
            }
        }

        /// <summary>
        /// SharedMode and empty components never register, and components marked Setup are left to
        /// Setup. Otherwise CommonMode reads Register and isolated mode reads RegisterIsolated:
        /// CommonMode false with Register Y and RegisterIsolated N gives false.
        /// </summary>
        internal static bool ShouldRegister(this Component c)
        {
            if (c.IsEmptyComponent)
            {
                return false;
            }
            if (SharedMode)
            {
                return false;
            }

            if (!c.Setup)
            {
                if (CommonMode && c.Register)
                {
                    return true;
                }
                else if (!CommonMode && c.RegisterIsolated)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Repeats the HasRegFile lookup and passes the relative name, together with TargetDir, to
        /// ExecuteRegistryFile.
        /// </summary>
        internal static void UpdateRegistry(this Component c)
        {
            string regFile;
            if (c.HasRegFile(out regFile))
            {
                Utility.ExecuteRegistryFile(regFile, TargetDir);
            }
        }

        /// <summary>
        /// DotNet executables go through the regasm branch of RegisterLibrary; all others run from
        /// their own folder with -regserver or -unregserver and 5000 as the wait limit.
        /// </summary>
        internal static void RegisterExe(this Component c, bool register = true)
        {
            if (c.DotNet)
            {
                c.RegisterLibrary(register);
            }
            else
            {
                string args;
                if (register)
                {
                    args = "-regserver";
                }
                else
                {
                    args = "-unregserver";
                }
                c.UpdateStatus(string.Format("reugstering {0}", c.Name));
                Logger.Log(string.Format("Registering executable: {0} commandline: {1}", c.FullPathFileName, args));

                Utility.RunExeAndWait(c.FullPathFileName, c.FullPath, args, 5000);
            }
        }

        internal static void RegisterLibrary(this Component c, bool register = true)
        {
            // Matches names ending in lowercase "tlb" only, unlike the case-insensitive IsLibrary.
            if (c.Name.EndsWith("tlb"))
            {
                c.RegisterTlb(register);
                return;
            }

            if (c.DotNet)
            {
                var regasmName = "regasm.exe";

                // regasm comes from the .NET Framework install folder; /codebase records the
                // file's location in the registry for COM clients.
                var regasmPath = Path.Combine(Utility.GetNetFrameworkInstallPath(), regasmName);

                string args;
                if (register)
                {
                    args = string.Format("/codebase /silent \"{0}\"", c.FullPathFileName);
                }
                else
                {
                    args = string.Format("/unregister \"{0}\"", c.FullPathFileName);
                }
                Logger.Log(string.Format("Registering .NET library: {0}, commandline: {1}", c.FullPathFileName, args));

                Utility.RunExeAndWait(regasmPath, c.FullPath, args, 10000);
            }
            else
            {
                // Native libraries are loaded into this process, and their exported
                // DllRegisterServer or DllUnregisterServer is called directly. If the load or the
                // export lookup fails, nothing runs and no error is raised.
                var pdll = NativeMethods.LoadLibrary(c.FullPathFileName);
                if (pdll != IntPtr.Zero)
                {
                    IntPtr dllEntryPoint = IntPtr.Zero;
                    if (register)
                    {
                        dllEntryPoint = NativeMethods.GetProcAddress(pdll, "DllRegisterServer");
                    }
                    else
                    {
                        dllEntryPoint = NativeMethods.GetProcAddress(pdll, "DllUnregisterServer");
                    }

                    if (dllEntryPoint != IntPtr.Zero)
                    {
                        var dllDelegate =
                              System.Runtime.InteropServices.Marshal
                                .GetDelegateForFunctionPointer(dllEntryPoint, typeof(NativeMethods.DllRegUnRegAPI))
                                    as NativeMethods.DllRegUnRegAPI;

                        Logger.Log(string.Format("Registering native library: {0}", c.FullPathFileName));
                        dllDelegate();
                    }
                }
            }

            // Raised after both the .NET and native branches, including when nothing was
            // registered.
            c.UpdateStatus(string.Format("reugstering {0}", c.Name));
        }

        internal static void RegisterTlb(this Component c, bool register = true)
        {
            var regTlbName = "regtlbv12.exe";
            var regTlbPath = Path.Combine(Utility.GetNetFrameworkInstallPath(), regTlbName);
        }

        internal static void Setup(this Component c)
        {
            if (!c.ShouldSetup())
            {
                return;
            }

            if (c.IsExecutable || c.IsCommand)
            {
                c.SetupExecutable();
            }
            else if (c.IsCab)
            {
                c.SetupCab();
            }
            else if (c.IsMsi)
            {
                c.SetupMsi();
            }
            else if (c.IsInf)
            {
                c.SetupInf();
            }
        }

        /// <summary>
        /// True only when Setup is set, either not in CommonMode or RegisterIsolated is set, and
        /// SharedMode is off.
        /// </summary>
        internal static bool ShouldSetup(this Component c)
        {
            if (c.Setup)
            {
                if (!CommonMode || c.RegisterIsolated)
                {
                    if (!SharedMode)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static void SetupExecutable(this Component c)
        {
            var options = string.Empty;
            if (!string.IsNullOrEmpty(c.SetupOptions))
            {
                // %IsolatedDeployment% becomes "N" in CommonMode and "Y" otherwise; int.MaxValue
                // is passed below as the wait limit.
                options = c.SetupOptions.Replace("%IsolatedDeployment%", CommonMode ? "N" : "Y");
            }

            Logger.Log(string.Format("Setup {0}, commandline: {1}", c.ShortName, options));

            Utility.RunExeAndWait(c.FullPathFileName, c.FullPath, options, int.MaxValue);
        }

        internal static void SetupCab(this Component c)
        {
            // Expects an .inf with the cab's base name beside it, e.g. bin\x.cab uses bin\x.inf;
            // without that file nothing is installed.
            var inf = Path.ChangeExtension(c.FullPathFileName, ".inf");
            if (File.Exists(inf))
            {
                var args = string.Format("setupapi.dll, InstallHinfSection DefaultInstall 132 \"{0}\"", inf);
                Logger.Log(string.Format("rundll32.exe {0}, commandline: {1}", c.ShortName, args));
                Utility.RunExeAndWait("rundll32.exe", c.FullPath, args, int.MaxValue);
            }
        }

        internal static void SetupMsi(this Component c)
        {
            // msiexec is taken from the system directory rather than found through PATH.
            var fullPath = Path.Combine(Environment.SystemDirectory, "msiexec.exe");
            var args = string.Format("/i \"{0}\"", c.FullPathFileName);
            Logger.Log(string.Format("{0}, commandline{1}", fullPath, args));
            Utility.RunExeAndWait(fullPath, c.FullPath, args, int.MaxValue);
        }

        internal static void SetupInf(this Component c)
        {
            var inf = new IniFile(c.FullPathFileName);
            foreach (var section in inf.Sections)
            {
                // ToList takes a snapshot so that SetValue can change the section while it is
                // being iterated.
                foreach (var item in section.Data.ToList())
                {
                    // Every %URL% in every value is replaced with ServerUrl before the file is
                    // passed to rundll32.
                    section.SetValue(item.Key, item.Value.Replace("%URL%", ServerUrl));
                }
            }
            inf.Close();
            var args = string.Format("setupapi.dll,InstallHinfSection DefaultInstall 132 \"{0}\"", c.FullPathFileName);
            Logger.Log(string.Format("rundll32.ex {0}, commandline {1}", c.Name, args));
            Utility.RunExeAndWait("rundll32.exe", c.FullPath, args, int.MaxValue);
        }
    }
}
