using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AdjustIISAspNetConfig;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>
    /// AdjustIISAspNetConfig run as a setup runs it, with "Foo" so that its dialogs are titled
    /// "Foo Setup", on the stand-in IIS with a registry of its own; every dialog is answered in the
    /// real dialog.
    /// </summary>
    public class AdjustIISAspNetConfigTests
    {
        private const string STR_TITLE = "Foo Setup";
        /// <summary>
        /// The tests treat the first comma-separated field as the one the program changes: an
        /// enabled entry is built as "1" plus the rest of the string.
        /// </summary>
        private const string STR_ASPNET4_32 = @"0,C:\Framework\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319";
        private const string STR_ASPNET4_64 = @"0,C:\Framework64\v4.0.30319\aspnet_isapi.dll,0,ASP.NET v4.0.30319,ASP.NET v4.0.30319 (64-bit)";
        private const string STR_ASPNET2 = @"0,C:\Framework\v2.0.50727\aspnet_isapi.dll,0,ASP.NET v2.0.50727,ASP.NET v2.0.50727";
        private const string STR_SSINC = @"1,C:\inetsrv\ssinc.dll,0,SSINC,Server Side Includes";

        /// <summary>
        /// Puts the stand-in IIS of a new folder in the given state and runs the program there,
        /// answering its dialogs with sKeys.
        /// </summary>
        private static int Run(string[] sState, List<int> iHeights, out string sErr, out string[] sList, params string[] sKeys)
        {
            string sDir = Mono.NewFolder();
            // Setup has to succeed first, so that any later failure comes from the program and not
            // from the state.
            Assert.Equal(0, Mono.Run(sDir, out sErr, "IIS.exe", sState));
            int iExitCode = Mono.RunAnswering(sDir, STR_TITLE, iHeights, sKeys, out sErr, "AdjustIISAspNetConfig.exe", "Foo");
            // Reads the W3SVC metabase key from the run's own registry folder: each string element
            // of its values.xml is one restriction list entry, and sList stays null when the file
            // is absent, as after "none".
            string sValues = Path.Combine(sDir, "registry/LocalMachine/software/microsoft/inetstp/metabase/localhost/w3svc/values.xml");
            sList = File.Exists(sValues) ? XDocument.Load(sValues).Descendants("string").Select(o => o.Value).ToArray() : null;
            return iExitCode;
        }

        [Fact]
        public void NoIISShowsOneDialogAndCancelsTheSetup()
        {
            List<int> iHeights = new List<int>();
            string sErr;
            string[] sList;
            // With no IIS at all, pressing OK on the one dialog still ends in 1602, compared
            // through its low byte, 66.
            Assert.Equal(Mono.ExitCode(1602), Run(new[] { "none" }, iHeights, out sErr, out sList, "Return"));
            Assert.Single(iHeights);
            Assert.True(iHeights[0] < 200, "the one-line dialog");
        }

        [Fact]
        public void MissingMetabaseComponentsAreReportedBeforeTheStoppedService()
        {
            List<int> iHeights = new List<int>();
            string sErr;
            string[] sList;
            Assert.Equal(Mono.ExitCode(1602), Run(new[] { "7.5", "nometabase", "stopped" }, iHeights, out sErr, out sList, "Return"));
            Assert.Single(iHeights);
            // A height over 200 tells the long metabase dialog from the short one. No "W3SVC" on
            // stderr shows that the service check is never reached when the components are
            // missing.
            Assert.True(iHeights[0] > 200, "the long metabase dialog");
            Assert.DoesNotContain("W3SVC", sErr);
        }

        [Fact]
        public void StoppedW3SVCShowsOneDialogAndCancelsTheSetup()
        {
            List<int> iHeights = new List<int>();
            string sErr;
            string[] sList;
            Assert.Equal(Mono.ExitCode(1602), Run(new[] { "8.0", "metabase", "stopped", STR_ASPNET4_32 }, iHeights, out sErr, out sList, "Return"));
            Assert.Single(iHeights);
            Assert.Contains("W3SVC Service Found, Status : Stopped", sErr);
            // The stopped service cancels the setup and leaves the restriction list untouched.
            Assert.Equal(new[] { STR_ASPNET4_32 }, sList);
        }

        [Fact]
        public void DisabledAspNet4IsEnabledAfterOneConfirmation()
        {
            string[] sState = { "8.0", "metabase", "running", STR_ASPNET2, STR_ASPNET4_32, STR_SSINC, STR_ASPNET4_64 };
            List<int> iHeights = new List<int>();
            string sErr;
            string[] sList;

            Assert.Equal(0, Run(sState, iHeights, out sErr, out sList, "Return"));
            Assert.Single(iHeights);
            // OK enables both ASP.NET v4 entries in place and leaves the v2 and SSINC entries, and
            // their order, as they were.
            Assert.Equal(new[] { STR_ASPNET2, "1" + STR_ASPNET4_32.Substring(1), STR_SSINC, "1" + STR_ASPNET4_64.Substring(1) }, sList);

            iHeights.Clear();
            // Run uses a new folder, so this second run starts from the same state; Cancel gives
            // 1602 and leaves every entry unchanged.
            Assert.Equal(Mono.ExitCode(1602), Run(sState, iHeights, out sErr, out sList, "Escape"));
            Assert.Single(iHeights);
            Assert.Equal(sState.Skip(3), sList);
        }

        [Fact]
        public void IIS75WarnsAboutTheClassicPipeline()
        {
            string sEnabled = "1" + STR_ASPNET4_32.Substring(1);
            string[] sState = { "7.5", "metabase", "running", sEnabled };
            List<int> iHeights = new List<int>();
            string sErr;
            string[] sList;

            Assert.Equal(0, Run(sState, iHeights, out sErr, out sList, "Return"));
            Assert.Single(iHeights);
            // With v4 already enabled, the one dialog still comes and OK changes nothing; Cancel
            // on it cancels the setup.
            Assert.Equal(new[] { sEnabled }, sList);

            iHeights.Clear();
            Assert.Equal(Mono.ExitCode(1602), Run(sState, iHeights, out sErr, out sList, "Escape"));
            Assert.Single(iHeights);
        }

        [Fact]
        public void KeyValueWrittenIsReadBackAndAMissingSubkeyReadsFalse()
        {
            // A Guid subkey keeps each run apart. The finally block removes the shared parent
            // tree, and its false argument lets that pass when nothing was created.
            string sKey = @"Software\AdjustIISAspNetConfigTests\" + System.Guid.NewGuid().ToString("N");
            object oValue = null;
            try
            {
                Assert.True(CUtil.SetKeyValue(Registry.CurrentUser, sKey, "Name", "Value"));
                Assert.True(CUtil.GetKeyValue(Registry.CurrentUser, sKey, "Name", ref oValue));
                Assert.Equal("Value", oValue);
                Assert.False(CUtil.GetKeyValue(Registry.CurrentUser, sKey + @"\Missing", "Name", ref oValue));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\AdjustIISAspNetConfigTests", false);
            }
        }
    }
}
