using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using Obritix.MAXState;
using Obritix.MAXState.UI;
using Xunit;

namespace MAXState.Tests
{
    /// <summary>Jobs 1, 9 and 10 through Program.Main, as far as they run in one process (see NOTES on Mono).</summary>
    public class ProgramTests
    {
        private static string Log(string dir)
        {
            using (var reader = new StreamReader(new FileStream(dir + "/MAXState.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void CancelledFirstStart_Exits_SecondStartIsRefused_AndTheInstallerEndsTheRunningOne()
        {
            var blank = Stand.Config();
            blank.AccountId = 0;
            blank.Save();
            var dir = string.Format("{0}\\MelriLin Systems\\MAXState", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            File.Delete(dir + "/MAXState.log");
            var main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

            Stand.Answer<SettingsForm>(dialog => Stand.Click(dialog, "btnCancel"));
            main.Invoke(null, null);
            Assert.Equal(0u, Program.Config.AccountId);
            Assert.Null(Program.Manager);
            // Main has set up the per-user log folder and the log file in it.
            Assert.Equal(dir, log4net.ThreadContext.Properties["LogFileDir"].ToString());
            Assert.Contains("Request user for account configuration.", Log(dir));
            Assert.Contains("Account configuration undefined.", Log(dir));

            main.Invoke(null, null);
            Assert.Contains("Already started.", Log(dir));

            typeof(AppInstaller).GetMethod("OnBeforeInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AppInstaller(), new object[] { new Hashtable() });
            Assert.True(Stand.Until(() => Log(dir).Contains("Exit event")));
        }
    }
}

namespace MAXState.Tests
{
    /// <summary>
    /// Runs ProgramTests last: under Mono the exit event's Application.Exit leaves its pool thread
    /// with a quit pending, which would end the next dialog shown on that thread by another test.
    /// </summary>
    public class ProgramTestsLast : Xunit.ITestCollectionOrderer
    {
        public System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(System.Collections.Generic.IEnumerable<Xunit.Abstractions.ITestCollection> collections)
        {
            return System.Linq.Enumerable.OrderBy(collections, c => c.DisplayName.EndsWith("." + nameof(ProgramTests)) ? 1 : 0);
        }
    }
}
