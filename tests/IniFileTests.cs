/*
 * Checks that IniFile, loading a section in which a key repeats, keeps the last value, and that
 * Flush writes a changed value back to the same file.
 */
using EvdeVel.Common;
using System;
using System.IO;
using Xunit;

namespace EvdeVel.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void LoadedFileTakesRepeatedKeysAndIsWrittenBack()
        {
            string file = Path.Combine(TestFolder.Create(), "Deployments.ini");
            File.WriteAllText(file, string.Join(Environment.NewLine, "[12.50]", "Folder=old", "Folder=new", ""));

            IniFile ini = new IniFile();
            ini.LoadFile(file);
            Section section = ini.Sections[0];
            Assert.Equal("new", section.GetValue("Folder"));

            section.SetValue("Folder", "moved");
            ini.Flush();
            Assert.StartsWith("[12.50]" + Environment.NewLine + "Folder=moved", File.ReadAllText(file));
            // string.Format calls ToString, whose text must match the flushed file exactly.
            Assert.Equal(File.ReadAllText(file), string.Format("{0}", ini));
        }
    }
}
