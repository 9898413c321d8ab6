// Stand-in for the Windows Script Host object model (IWshRuntimeLibrary) that the launcher uses
// to make Start Menu shortcuts: only the members it calls. Save writes the shortcut's fields to
// the shortcut's file, one "name=value" line each.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        string Arguments { get; set; }
        string Description { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new Shortcut(pathLink);
        }

        private class Shortcut : IWshShortcut
        {
            private readonly string m_path;

            public Shortcut(string path)
            {
                m_path = path;
            }

            public string TargetPath { get; set; }
            public string IconLocation { get; set; }
            public string Arguments { get; set; }
            public string Description { get; set; }

            public void Save()
            {
                File.WriteAllLines(m_path, new[]
                {
                    "TargetPath=" + TargetPath, "Arguments=" + Arguments,
                    "IconLocation=" + IconLocation, "Description=" + Description
                });
            }
        }
    }
}
