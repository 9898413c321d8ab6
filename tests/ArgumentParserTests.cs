/*
 * Checks how ArgumentParser turns one or more arguments into an Argument: launch links in path and
 * query form, TD links, testdirector links, password-reset links, command-line switches with a
 * URL, and input it must reject. Parse is the shared helper that LauncherOptionTests and
 * LauncherTests also call, so a parse that fails shows up as a failed assertion in whichever test
 * called it.
 */
using EvdeVel.Common;
using Xunit;

namespace EvdeVel.Tests
{
    public class ArgumentParserTests
    {
        internal static Argument Parse(params string[] args)
        {
            Argument argument;
            // ParseArgument reports success through its return value and fills the out parameter,
            // so callers of Parse never get back an Argument from a failed parse.
            Assert.True(new ArgumentParser().ParseArgument(args, out argument));
            return argument;
        }

        [Fact]
        public void LaunchLinkBecomesServerUrlWithToken()
        {
            Argument argument = Parse("qcs://alm.example.com:8443/qcbin/start_a.jsp");
            Assert.True(argument.IsLaunchLink);
            // The qcs scheme gives an https URL, the port is kept and the start_a.jsp page after
            // qcbin is dropped.
            Assert.Equal("https://alm.example.com:8443/qcbin", argument.URL);

            // query form: every value is Base64, TDRootUrl names the server
            argument = Parse("qc://alm.example.com/qcbin?TDRootUrl=aHR0cDovL2FsbS5leGFtcGxlLmNvbS9xY2Jpbg==&launcher_uuid=dG9rZW4tMQ==");
            Assert.True(argument.IsLaunchLink);
            // In query form the server URL is the decoded TDRootUrl value, not the link's own
            // host, and launcher_uuid becomes Token.
            Assert.Equal("http://alm.example.com/qcbin", argument.URL);
            Assert.Equal("token-1", argument.Token);
        }

        [Fact]
        public void TdLinkDropsProjectAndDomain()
        {
            Argument argument = Parse("tds://Proj.Dom.alm.example.com:8443/qcbin/TestLabModule-000000003649890581?EntityType=ITestSet");
            Assert.True(argument.IsTDLink);
            Assert.False(argument.IsPasswordResetLink);
            // The first two host labels, Proj and Dom here, are removed to leave the server host,
            // and tds gives https.
            Assert.Equal("https://alm.example.com:8443/qcbin", argument.URL);
            // TDLink keeps the whole link, with project and domain still in it.
            Assert.StartsWith("tds://Proj.Dom.alm.example.com", argument.TDLink);
        }

        [Fact]
        public void TestDirectorLinkKeepsItsHeader()
        {
            Argument argument = Parse("testdirector:[S]alm.example.com/qcbin,Dom,Proj,req=1");
            Assert.True(argument.IsTestDirectorLink);
            // TDLink is the argument unchanged, with the bracketed header and every
            // comma-separated field.
            Assert.Equal("testdirector:[S]alm.example.com/qcbin,Dom,Proj,req=1", argument.TDLink);
        }

        [Fact]
        public void PasswordResetLinkCarriesGoToUrl()
        {
            Argument argument = Parse("td://_ANY_._ANY_.alm.example.com/qcbin/reset?token=1");
            // GoToUrl keeps the whole link, while URL still drops the _ANY_ labels and the path
            // after qcbin.
            Assert.True(argument.IsPasswordResetLink);
            Assert.Equal("td://_ANY_._ANY_.alm.example.com/qcbin/reset?token=1", argument.GoToUrl);
            Assert.Equal("http://alm.example.com/qcbin", argument.URL);
        }

        [Fact]
        public void CommandLineSwitchesAndUrl()
        {
            // The - and / prefixes are both accepted, -cp sets ClientPath, and -bogus does not
            // fail the parse here, unlike the plain word in MalformedArgumentsAreRejected.
            Argument argument = Parse("-url=http://alm.example.com:8080/qcbin", "/noconfig", "-cp=c:\\client", "-bogus");
            Assert.False(argument.IsCommand);
            Assert.Equal("http://alm.example.com:8080/qcbin", argument.URL);
            Assert.True(argument.HasArg("noconfig"));
            Assert.Equal("c:\\client", argument.ClientPath);

            // A lone -reg counts as a command, while a URL with switches does not.
            Assert.True(Parse("-reg").IsCommand);

            // A query key that repeats one and a token without a name are ignored.
            argument = Parse("-url=http://alm.example.com/qcbin?url=x&flag&mode=1");
            // StartsWith, because the URL may still carry its query string.
            Assert.StartsWith("http://alm.example.com/qcbin", argument.URL);
            Assert.Equal("1", argument.GetArg("mode"));
        }

        [Fact]
        public void MalformedArgumentsAreRejected()
        {
            Argument argument;
            ArgumentParser parser = new ArgumentParser();
            // An ftp scheme, a bare word after an unknown switch, and a launch link whose host has
            // a space each make ParseArgument return false.
            Assert.False(parser.ParseArgument(new[] { "-url=ftp://alm.example.com/qcbin" }, out argument));
            Assert.False(parser.ParseArgument(new[] { "-unknown", "plain" }, out argument));
            Assert.False(parser.ParseArgument(new[] { "qc://not a server" }, out argument));
        }
    }
}
