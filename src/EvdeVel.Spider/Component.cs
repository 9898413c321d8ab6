/*
 * Turns one parsed configuration section into a component: a file that can be downloaded,
 * registered or installed under a shared client folder. The constructor maps the known keys to
 * typed properties and keeps the unknown ones in AdditionalData. The path properties join the
 * static ClientPath with the folder part of Name. DoDownload fetches Url through the static
 * HttpHelper events and records DownloadResult, which IsInstallable and GetMSIElement later
 * require. ClientPath is static and the same for every instance, so it must be set before any path
 * property, HasRegFile or DoDownload is used.
 */
using EvdeVel.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace EvdeVel.Spider
{
    public class Component
    {
        public string Url { get; set; }

        public bool Register { get; set; }

        public bool RegisterIsolated { get; set; }

        public bool Setup { get; set; }

        public string RegFile { get; set; }

        public string MSI { get; set; }

        public string Name { get; set; }

        public bool DotNet { get; set; }

        public string ProgID { get; set; }
        public string SetupOptions { get; set; }

        public string Description { get; set; }

        public bool Extract { get; set; }

        public string ContentFlavor { get; set; }

        public bool IsManifest { get; set; }

        public bool IsFile { get; set; }

        public bool IsRegistry { get; set; }

        public bool IsRequireAdmin { get; set; }

        public int CheckSize { get; set; }

        public bool CheckMD5 { get; set; }

        public string MD5HashString { get; set; }

        public string ExitCode { get; set; }

        public string ForceDownload { get; set; }

        public string NETSP { get; set; }

        public bool SetupHidden { get; set; }

        public string TargetDir { get; set; }

        public bool Main { get; set; }

        public string Version { get; set; }

        public bool IsParam { get; set; }

        public bool IsCommonData { get; set; }

        public bool IsEmptyComponent { get; set; }

        public bool DownloadResult { get; set; }

        /// <summary>
        /// Holds every section key the constructor does not map, with its raw value; Add throws
        /// ArgumentException if the same unmapped key arrives twice.
        /// </summary>
        public IDictionary<string, string> AdditionalData { get; set; }

        /// <summary>
        /// Created empty by the constructor; nothing in this class adds to it.
        /// </summary>
        public IDictionary<string, string> AdditionalParams { get; set; }

        /// <summary>
        /// Root folder shared by all instances; FullPath, HasRegFile and the containment check all
        /// resolve against it.
        /// </summary>
        public static string ClientPath { get; set; }

        /// <summary>
        /// File part of Name, e.g. "bin\\a.dll" gives "a.dll"; used as the Description fallback and
        /// by FullPathFileName.
        /// </summary>
        public string ShortName
        {
            get
            {
                return Path.GetFileName(Name);
            }
        }

        public string UrlFileName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.Url))
                {
                    string name = this.Url.Replace(".lld", ".dll")
                        .Replace(".xxx", ".exe")
                        .Replace(".xco", ".ocx");

                    return Path.GetFileName(name);
                }
                else
                {
                    return string.Empty;
                }
            }
        }



        /// <summary>
        /// Folder for this component: ClientPath plus the folder part of Name, e.g. Name
        /// "bin\\a.dll" gives ClientPath\bin. A folder part is checked to stay inside ClientPath;
        /// with no folder part ClientPath itself is returned.
        /// </summary>
        public string FullPath
        {
            get
            {
                string dir = Path.GetDirectoryName(Name);
                if (!string.IsNullOrEmpty(dir))
                {
                    string path = Path.Combine(ClientPath, dir);
                    EnsureWithinClientPath(path);
                    return path;
                }
                else
                {
                    return ClientPath;
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form, strips trailing separators and adds exactly one,
        /// so the case-insensitive prefix test compares whole folder names: root C:\c\ does not
        /// match C:\cx\. Name "..\\a.dll" gives folder "..", which resolves above ClientPath and
        /// throws InvalidDataException. An empty ClientPath is treated as the current directory.
        /// </summary>
        private static void EnsureWithinClientPath(string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string root = Path.GetFullPath(string.IsNullOrEmpty(ClientPath) ? "." : ClientPath).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException(string.Format("path {0} is outside the client folder", path));
            }
        }

        /// <summary>
        /// Download target: FullPath plus UrlFileName, or empty when Url yields no file name;
        /// FullPath may throw if Name leaves the client folder.
        /// </summary>
        public string FullPathUrlFileName
        {
            get
            {
                if (string.IsNullOrEmpty(UrlFileName))
                {
                    return string.Empty;
                }
                else
                {
                    return Path.Combine(FullPath, UrlFileName);
                }
            }
        }

        /// <summary>
        /// Path of the installed file taken from Name; it differs from FullPathUrlFileName whenever
        /// the URL's file name is not the same as ShortName.
        /// </summary>
        public string FullPathFileName
        {
            get
            {
                if (string.IsNullOrEmpty(this.ShortName))
                {
                    return string.Empty;
                }
                else
                {
                    return Path.Combine(FullPath, this.ShortName);
                }
            }
        }

        public event EventHandler<StatusEventArgs> StatusChanged;

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        public event EventHandler<EventArgs> DownloadCompleted;

        /// <summary>
        /// Flags come from the section name first and ignore case; "file" matches anywhere in the
        /// name, so more than one flag can be set. Each known key is then copied, and key matching
        /// in the switch is case-sensitive.
        /// </summary>
        public Component(Section section)
        {
            this.IsEmptyComponent = false;
            this.AdditionalData = new Dictionary<string, string>();
            this.AdditionalParams = new Dictionary<string, string>();
            if (section.Name.Equals("Common Data", StringComparison.InvariantCultureIgnoreCase))
            {
                this.IsCommonData = true;
            }
            if (section.Name.Equals("Registry", StringComparison.InvariantCultureIgnoreCase))
            {
                this.IsRegistry = true;
            }
            if (section.Name.ToLower().Contains("manifest_"))
            {
                this.IsManifest = true;
            }
            if (section.Name.ToLower().Contains("file"))
            {
                this.IsFile = true;
            }
            foreach (KeyValuePair<string, string> item in section.Data)
            {
                switch (item.Key)
                {
                    case "ShortName":
                        // Stored with backslashes only, so the path properties and the MSI Id see
                        // a single separator style.
                        this.Name = item.Value.Replace('/', '\\');
                        break;

                    case "URLName":
                        this.Url = item.Value;
                        break;

                    case "Register":
                        this.Register = GetBooleanValue(item.Value);
                        break;

                    case "REGFile":
                        this.RegFile = item.Value;
                        break;

                    case "MSI":
                        this.MSI = item.Value;
                        break;

                    case "Setup":
                        this.Setup = GetBooleanValue(item.Value);
                        break;

                    case "SetupHidden":
                        this.SetupHidden = GetBooleanValue(item.Value);
                        break;

                    case "SetupOptions":
                        this.SetupOptions = item.Value;
                        break;

                    case "ExitCode":
                        this.ExitCode = item.Value;
                        break;

                    case "DotNet":
                        this.DotNet = GetBooleanValue(item.Value);
                        break;

                    case "ProgID":
                        this.ProgID = item.Value;
                        break;

                    case "ContentFlavor":
                        this.ContentFlavor = item.Value;
                        break;

                    case "TARGETDIR":
                        this.TargetDir = item.Value;
                        break;

                    case "Description":
                        this.Description = item.Value;
                        break;

                    case "Extract":
                        this.Extract = GetBooleanValue(item.Value);
                        break;

                    case "Main":
                        this.Main = GetBooleanValue(item.Value);
                        break;

                    case "CheckSize":
                        this.CheckSize = GetIntValue(item.Value);
                        break;

                    case "ForceDownload":
                        this.ForceDownload = item.Value;
                        break;

                    case "NETSP":
                        this.NETSP = item.Value;
                        break;

                    case "CheckMD5":
                        // The key's presence alone turns checking on; its value is kept as the
                        // expected hash text.
                        this.CheckMD5 = true;
                        this.MD5HashString = item.Value;
                        break;

                    case "RequiresAdminRights":
                        this.IsRequireAdmin = GetBooleanValue(item.Value);
                        break;

                    case "RegisterIsolated":
                        this.RegisterIsolated = GetBooleanValue(item.Value);
                        break;

                    case "Version":
                        Version = item.Value;
                        break;

                    default:
                        this.AdditionalData.Add(item.Key, item.Value);
                        break;
                }
            }
            // A section with no entries becomes an empty component, which ShouldDownload,
            // ShouldRegister and IsInstallable all reject.
            if (section.Data.Count == 0)
            {
                this.IsEmptyComponent = true;
                Name = string.Empty;
            }
            // Runs before the null fix below, so without a ShortName key Description stays null,
            // because Path.GetFileName(null) returns null.
            if (string.IsNullOrEmpty(Description))
            {
                Description = ShortName;
            }
            // Ensures the extension properties below can call EndsWith on Name.
            if (Name == null)
            {
                Name = string.Empty;
            }
        }

        /// <summary>
        /// Only "Y" in any case is true; "yes", "1" or an empty string give false.
        /// </summary>
        static bool GetBooleanValue(string value)
        {
            if (value.Equals("Y", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Text that does not parse gives 0: "512" yields 512, "12kb" yields 0.
        /// </summary>
        static int GetIntValue(string value)
        {
            var ret = 0;
            int.TryParse(value, out ret);
            return ret;
        }

        /// <summary>
        /// These extension checks read Name, not the URL file name, and ignore case, so "Setup.EXE"
        /// counts as executable.
        /// </summary>
        public bool IsCommand
        {
            get
            {
                if (!Name.EndsWith(".cmd", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsExecutable
        {
            get
            {
                if (!Name.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsCab
        {
            get
            {
                if (!Name.EndsWith(".cab", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsMsi
        {
            get
            {
                if (!Name.EndsWith(".msi", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsInf
        {
            get
            {
                if (!Name.EndsWith(".inf", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True for .dll, .ocx or .tlb, so a type library also counts as a library in the
        /// registration dispatch.
        /// </summary>
        public bool IsLibrary
        {
            get { return Name.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase) || Name.EndsWith(".ocx", StringComparison.InvariantCultureIgnoreCase) || Name.EndsWith(".tlb", StringComparison.InvariantCultureIgnoreCase); }
        }

        public bool IsDll
        {
            get
            {
                if (!Name.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsTlb
        {
            get
            {
                if (!Name.EndsWith(".tlb", StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Uses the configured RegFile, otherwise Name plus .reg (e.g. "bin\\a.dll" gives
        /// "bin\\a.dll.reg"). Existence is checked under ClientPath, not FullPath, and the out
        /// value stays relative.
        /// </summary>
        public bool HasRegFile(out string regFile)
        {
            regFile = string.Empty;

            if (!string.IsNullOrEmpty(RegFile))
            {
                regFile = RegFile;
            }
            else
            {
                regFile = this.Name + ".reg";
            }

            if (File.Exists(Path.Combine(ClientPath, regFile)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handlers are attached to the static HttpHelper events only while this call runs and are
        /// removed on both exits. Returns the local file path on success or an empty string on
        /// failure, and sets DownloadResult to match. Url is read before the try block, so it must
        /// be non-empty.
        /// </summary>
        public async Task<string> DoDownload()
        {
            this.DownloadResult = false;
            HttpHelper.DownloadProgress += HttpHelper_DownloadProgress;
            HttpHelper.DownloadDataCompleted += HttpHelper_DownloadDataCompleted;

            // handle differences in update.spi and .rsp
            var url = Url.Replace(".lld", ".dll");
            url = url.Replace(".xxx", ".exe");
            url = url.Replace(".xco", ".ocx");
            string localName;

            // The mapped url only feeds this status message; the request uses Url unchanged, while
            // the local name comes from UrlFileName, which applies the same mapping.
            if (StatusChanged != null)
            {
                StatusChanged(this, new StatusEventArgs(string.Format("downloading {0}", url)));
            }
            try
            {
                // Computing the path inside the try means a Name that escapes ClientPath is
                // reported through StatusChanged and returns empty rather than throwing to the
                // caller.
                localName = FullPathUrlFileName;
                Utility.EnsureDirectoryExists(Path.GetDirectoryName(localName));
                await HttpHelper.DownloadFileTaskAsync(Url, localName);
                if (StatusChanged != null)
                {
                    StatusChanged(this, new StatusEventArgs("complete"));
                }
                this.DownloadResult = true;
            }
            catch (Exception ex)
            {
                if (StatusChanged != null)
                {
                    StatusChanged(this, new StatusEventArgs(ex.Message));
                }
                this.DownloadResult = false;
                // Removed here as well because this early return skips the removal at the end.
                HttpHelper.DownloadProgress -= HttpHelper_DownloadProgress;
                HttpHelper.DownloadDataCompleted -= HttpHelper_DownloadDataCompleted;
                return string.Empty;
            }

            HttpHelper.DownloadProgress -= HttpHelper_DownloadProgress;
            HttpHelper.DownloadDataCompleted -= HttpHelper_DownloadDataCompleted;
            return localName;
        }

        public void UpdateStatus(string status)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, new StatusEventArgs(status));
            }
        }

        /// <summary>
        /// Forwards completion with HttpHelper's sender rather than this component.
        /// </summary>
        void HttpHelper_DownloadDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e)
        {
            if (DownloadCompleted != null)
            {
                DownloadCompleted(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Passes HttpHelper's sender through; ProgressEventArgs clamps the percentage to 0–100.
        /// </summary>
        void HttpHelper_DownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(sender, new ProgressEventArgs(e.ProgressPercentage));
            }
        }

        /// <summary>
        /// Only a component from a file section, not empty, whose download succeeded and that has
        /// both Name and Url qualifies; DownloadResult starts false, so DoDownload must succeed
        /// first.
        /// </summary>
        public bool IsInstallable
        {
            get
            {
                if (IsFile && !IsEmptyComponent && this.DownloadResult && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Url))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns null for anything not installable. The Id is Name made XML-name safe with
        /// hyphens turned into underscores, e.g. "bin\\a-b.dll" becomes "bin_x005C_a_b.dll", and
        /// Component and File share it. Each call creates a new Guid, so repeated calls give
        /// different values.
        /// </summary>
        public XElement GetMSIElement(XNamespace ns)
        {
            if (!this.IsInstallable)
            {
                return null;
            }

            var id = System.Xml.XmlConvert.EncodeName(Name);
            id = id.Replace('-', '_');
            return new XElement(
                ns + "Component",
                new XAttribute("Id", id),
                new XAttribute("Guid", System.Guid.NewGuid()),
                new XElement(ns + "File",
                    new XAttribute("Id", id),
                    new XAttribute("Source", FullPathFileName),
                    new XAttribute("KeyPath", "yes"))
                );
        }
    }
}
