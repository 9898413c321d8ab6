/*
 * Checks how LauncherOption finds and reads the XML configuration: from the folder given by
 * -configpath, from a file path kept in the registry when no folder is given, or not at all with
 * -readonly. CONFIG holds options, log settings and two servers, one of them marked default, and
 * has no ClientId. The first test therefore also saves it twice, to see that the ClientId made on
 * the first save is kept.
 */
using EvdeVel.Common;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace EvdeVel.Tests
{
    public class LauncherOptionTests
    {
        private const string CONFIG = @"<?xml version='1.0' encoding='utf-8'?>
<Configuration>
  <Options>
    <DefaultServerUrl>http://alm.example.com:8080/qcbin</DefaultServerUrl>
    <DefaultClientPath>c:\clients</DefaultClientPath>
    <UseLegacySpider>true</UseLegacySpider>
    <Log><DisableLog>true</DisableLog><LogLevel>Warning|Error</LogLevel></Log>
  </Options>
  <Urls>
    <Url url='http://old.example.com/qcbin' name='old' clientPath='' isDefault='n' lastVisit='1/1/2020 10:00:00 AM' />
    <Url url='http://alm.example.com:8080/qcbin' name='alm' clientPath='' isDefault='y' lastVisit='1/1/2024 10:00:00 AM' />
  </Urls>
</Configuration>";

        [Fact]
        public void ConfigIsLoadedAndClientIdKeptAcrossSaves()
        {
            string folder = TestFolder.Create();
            string configFile = Path.Combine(folder, Common.Constants.XML_CONFIG_FILENAME);
            File.WriteAllText(configFile, CONFIG);

            LauncherOption option = LauncherOption.Instance();
            option.LoadOptions(ArgumentParserTests.Parse("-configpath=" + folder));

            Assert.Equal(configFile, option.ConfigFile);
            Assert.False(option.NoConfig);
            Assert.Equal("Warning|Error", option.LogLevelString);
            // ServerUrls lists alm before old although the file lists old first; alm is both the
            // default and the more recently visited, so this order alone does not show which of
            // the two decides.
            Assert.Equal(new[] { "alm", "old" }, option.ServerUrls.Select(u => u.Name));
            // GetUrlByName matches the name attribute and returns the url attribute through its
            // out parameter.
            Assert.True(option.GetUrlByName("old", out string url));
            Assert.Equal("http://old.example.com/qcbin", url);

            option.SaveOptionsToConfig();
            // CONFIG has no ClientId element, so this save has to create one.
            string clientId = (string)XDocument.Load(configFile).Descendants("ClientId").Single();
            Assert.False(string.IsNullOrEmpty(clientId));
            // Both Url entries are still in the file after the save.
            Assert.Equal(2, XDocument.Load(configFile).Descendants("Url").Count());
            // Settings read from the file are written back.
            Assert.Equal("c:\\clients", (string)XDocument.Load(configFile).Descendants("DefaultClientPath").Single());
            Assert.True((bool)XDocument.Load(configFile).Descendants("UseLegacySpider").Single());

            // Reloading the file just written and saving again must keep the same ClientId rather
            // than make a new one.
            option.LoadOptions(ArgumentParserTests.Parse("-configpath=" + folder));
            option.SaveOptionsToConfig();
            Assert.Equal(clientId, (string)XDocument.Load(configFile).Descendants("ClientId").Single());
            Assert.Equal(clientId, option.ClientId);
        }

        [Fact]
        public void ConfigPathComesFromRegistryWhenNotGiven()
        {
            string folder = TestFolder.Create();
            string configFile = Path.Combine(folder, "FromRegistry.config");
            File.WriteAllText(configFile, CONFIG);
            // The registry value names the file itself, not a folder, so a file name other than
            // the usual one is accepted.
            RegistryUtility.WriteStringValue(Common.Constants.XML_CONFIG_PATH_REGISTRY_KEY_NAME,
                Common.Constants.XML_CONFIG_PATH_REGISTRY_VALUE_NAME, configFile);
            try
            {
                LauncherOption option = LauncherOption.Instance();
                option.LoadOptions(ArgumentParserTests.Parse("-url=http://alm.example.com:8080/qcbin"));
                Assert.Equal(configFile, option.ConfigFile);
                // This URL is both the -url given and the file's DefaultServerUrl.
                Assert.Equal("http://alm.example.com:8080/qcbin", option.DefaultUrl);
            }
            finally
            {
                // The value is emptied again so that later tests without -configpath do not pick
                // up this file.
                RegistryUtility.WriteStringValue(Common.Constants.XML_CONFIG_PATH_REGISTRY_KEY_NAME,
                    Common.Constants.XML_CONFIG_PATH_REGISTRY_VALUE_NAME, string.Empty);
            }
        }

        [Fact]
        public void ReadonlyReadsNoConfig()
        {
            LauncherOption option = LauncherOption.Instance();
            // With -readonly no config file is chosen, so ConfigFile stays empty.
            option.LoadOptions(ArgumentParserTests.Parse("-readonly"));
            Assert.True(option.NoConfig);
            Assert.Equal(string.Empty, option.ConfigFile);
        }
    }
}
