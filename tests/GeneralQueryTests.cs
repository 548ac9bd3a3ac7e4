/*
 * Checks General's sink queries and the install path setter on the empty registry tree that
 * Machine sets up.
 */
using Microsoft.Win32;
using MelroRia.Config;
using Xunit;

namespace MelroRia.Tests
{
    public class GeneralQueryTests : Machine
    {
        [Fact]
        public void UsedAndUnusedSinksAndPriorityOrder()
        {
            AddSinkKey("low", 1);
            AddSinkKey("high", 9);
            AddSinkKey("mid", 5);
            AddSinkKey("off", 0);
            Registry.LocalMachine.CreateSubKey(General.GetSourceRegPath("sat1")).SetValue("Type", "nortemex");
            General.AddSink("mid", "sat1");

            Assert.Equal(new[] { "mid" }, General.GetAllUsedSinks());
            string[] unused = General.GetAllUnusedSinks();
            Assert.Equal(3, unused.Length);
            Assert.DoesNotContain("mid", unused);
            // Sorting is by descending Priority, and the priority 0 sink drops out. unused holds
            // high, low and off, but only high (9) and low (1) come back.
            Assert.Equal(new[] { "high", "low" }, General.SortSinksOnPriority(unused));
            Assert.Equal(new[] { "high", "mid", "low" }, General.SortSinksOnPriority(General.GetSinkNames()));
        }

        [Fact]
        public void InstallPathLosesItsTrailingBackslash()
        {
            // set before MelroRia's root key exists
            Registry.LocalMachine.DeleteSubKeyTree(General.GetRootRegistryPath());
            // With the root key deleted, SetInstallPath must create it. The trailing backslash is
            // trimmed, and the templates directory is built on the trimmed path.
            General.SetInstallPath(@"C:\MelroRia\");
            Assert.Equal(@"C:\MelroRia", General.GetInstallPath());
            Assert.Equal(@"C:\MelroRia\Templates\Sources", General.GetSourceTemplatesDirectory());
        }
    }
}
