using System.Collections.Generic;
using Xunit;

namespace Tests
{
    /// <summary>
    /// AdjustIISAspNetConfig run as a setup runs it, with "Foo" so that its dialogs are titled
    /// "Foo Setup", each run with a registry of its own; every dialog is answered in the real dialog.
    /// </summary>
    public class AdjustIISAspNetConfigTests
    {
        private const string STR_TITLE = "Foo Setup";

        [Fact]
        public void NoIISShowsOneDialogAndCancelsTheSetup()
        {
            List<int> iHeights = new List<int>();
            Assert.Equal(Mono.ExitCode(1602), Mono.RunAnswering(Mono.NewFolder(), STR_TITLE, iHeights, new[] { "Return" }, "AdjustIISAspNetConfig.exe", "Foo"));
            Assert.Single(iHeights);
        }
    }
}
