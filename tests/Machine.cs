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
    public abstract class Machine : IDisposable
    {
        protected readonly string InstallPath;

        /// <summary>
        /// Tests share these HKLM keys, which is why the assembly turns off parallel test runs.
        /// </summary>
        protected Machine()
        {
            // Both registry views are cleared, so neither a 32-bit nor a 64-bit reader finds keys
            // left by an earlier test.
            foreach (string key in new[] { General.GetRootRegistryPath(), @"SOFTWARE\Wow6432Node\TorteTix\MelroRia" })
                if (Registry.LocalMachine.OpenSubKey(key) != null)
                    Registry.LocalMachine.DeleteSubKeyTree(key);
            // A fresh GUID gives each test its own folder, so files from earlier tests never
            // collide.
            InstallPath = Path.Combine(Path.GetTempPath(), "melroria-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(InstallPath);
            General.SetInstallPath(InstallPath);
            // a config DLL's own AppDomain reads the registry from disk
            Registry.LocalMachine.OpenSubKey(General.GetRootRegistryPath()).Flush();
        }

        public void Dispose()
        {
            // Only the folder is removed here; the next test's constructor clears the registry.
            Directory.Delete(InstallPath, true);
        }

        // Puts a template in place as its installer would: the config DLL into its folder, the key's Type.
        protected void PutTemplate(string template, string dllPath)
        {
            string folder = Path.Combine(InstallPath, "Templates", "Sources", template);
            Directory.CreateDirectory(folder);
            // File.Copy throws if the target exists, so each template can be put in place once per
            // test.
            File.Copy(dllPath, Path.Combine(folder, General.MakeConfigDLLName(template)));
            // The Type value equals the template name.
            Registry.LocalMachine.CreateSubKey(General.GetSourcesTemplatesRegPath() + @"\" + template).SetValue("Type", template);
        }

        protected string SourceFolder(string source)
        {
            return Path.Combine(InstallPath, "Sources", source);
        }

        protected static bool SourceKeyExists(string source)
        {
            return Registry.LocalMachine.OpenSubKey(General.GetSourceRegPath(source)) != null;
        }

        protected static void AddSinkKey(string sink, int priority)
        {
            Registry.LocalMachine.CreateSubKey(General.GetSinksRootRegPath() + @"\" + sink).SetValue("Priority", priority);
        }
    }
}
