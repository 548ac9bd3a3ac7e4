using System;
using System.IO;
using Microsoft.Win32;

namespace MelroRia.Tests
{
    // A machine as MelroRia's installer leaves it for MelroRiaMCEChannelCfg (install path in the registry,
    // MCConfigProvider.dll in the install folder), with the server's tuners and channels in the
    // channel provider stand-in's file.
    public abstract class Server : Machine
    {
        /// <summary>
        /// A 64-bit test process writes under Wow6432Node, the key a 32-bit reader sees as
        /// SOFTWARE\TorteTix\MelroRia.
        /// </summary>
        protected static readonly string RegistryPath = IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node\TorteTix\MelroRia" : @"SOFTWARE\TorteTix\MelroRia";
        /// <summary>
        /// The path is relative to the test output folder, four levels up.
        /// </summary>
        protected static readonly string ProviderDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "stubs", "out", "MCConfigProvider.dll");
        private readonly string _channelsFile;

        protected Server()
        {
            _channelsFile = Path.Combine(InstallPath, "channels.txt");
            // The variable is process-wide; each test points it at the file in its own folder.
            Environment.SetEnvironmentVariable("MELRORIA_CHANNELS", _channelsFile);
        }

        protected void Install(bool withProvider = true)
        {
            Registry.LocalMachine.CreateSubKey(RegistryPath).SetValue("Install Path", InstallPath);
            // With false, the install folder has no provider DLL.
            if (withProvider)
                File.Copy(ProviderDll, Path.Combine(InstallPath, "MCConfigProvider.dll"));
        }

        // One line a tuner ("tuner|name|satellite|1 running, 0 stopped")
        // or a channel ("channel|tuner|name|frequency|0 TV, 1 radio|number")
        protected void Serve(params string[] lines)
        {
            // Each call replaces the whole file, dropping lines from earlier calls.
            File.WriteAllLines(_channelsFile, lines);
        }
    }
}
