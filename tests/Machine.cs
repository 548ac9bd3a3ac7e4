using System;
using System.IO;
using Microsoft.Win32;
using MelroRia.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelroRia.Tests
{
    // Each test starts on an empty MelroRia registry tree and an install folder of its own,
    // as a machine that MelroRia's installer has not yet touched.
    public abstract class Machine
    {
        protected readonly string InstallPath;

        protected Machine()
        {
            foreach (string key in new[] { General.GetRootRegistryPath(), @"SOFTWARE\Wow6432Node\TorteTix\MelroRia" })
                if (Registry.LocalMachine.OpenSubKey(key) != null)
                    Registry.LocalMachine.DeleteSubKeyTree(key);
            InstallPath = Path.Combine(Path.GetTempPath(), "melroria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(InstallPath);
            Registry.LocalMachine.CreateSubKey(General.GetRootRegistryPath()).Flush();
            General.SetInstallPath(InstallPath);
        }

        protected static void AddSinkKey(string sink, int priority)
        {
            Registry.LocalMachine.CreateSubKey(General.GetSinksRootRegPath() + @"\" + sink).SetValue("Priority", priority);
        }
    }
}
