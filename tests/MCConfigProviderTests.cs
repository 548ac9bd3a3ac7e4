/*
 * Drives MCConfigProvider through initialization, channel synchronization, EPG scan settings and
 * satellite removal. Each test builds a Media Center store with TvSetupStore and may seed earlier
 * channels through MCDatabase. It writes the install path and provider DLL with Install and lists
 * the server's tuners and channels with Serve. The test then checks that Initialize succeeds
 * before any other call and ends the run with CleanupSystem.
 */
using System.Collections.Generic;
using System.Linq;
using MelroRiaMCEChannelCfg;
using Microsoft.MediaCenter.Guide;
using Microsoft.Win32;
using Xunit;

namespace MelroRia.Tests
{
    // MCConfigProvider's jobs as Application calls them, on the channel provider and Media Center stand-ins.
    public class MCConfigProviderTests : Server
    {
        /// <summary>
        /// Fails the test at once when Initialize's result differs from expected, so a caller can
        /// read ErrorMessage from a provider whose outcome is known.
        /// </summary>
        static MCConfigProvider Initialized(bool expected)
        {
            MCConfigProvider provider = new MCConfigProvider();
            Assert.Equal(expected, provider.Initialize());
            return provider;
        }

        [Fact]
        public void InitializeNamesWhatIsMissing()
        {
            TvSetupStore tv = new TvSetupStore("Tuner A", "Tuner B");
            // Each step fixes one problem and the next message appears, in this order: no install
            // path, no provider library, no running source ("|0" marks a stopped tuner), and
            // finally two tuners sharing one scanned lineup.
            Assert.Equal("MelroRia installation path was not found in registry", Initialized(false).ErrorMessage);

            Install(withProvider: false);
            Assert.StartsWith("Library file '", Initialized(false).ErrorMessage);

            Install();
            Serve("tuner|Tuner A|Astra|0");
            Assert.StartsWith("No running MelroRia sources were found.", Initialized(false).ErrorMessage);

            Serve("tuner|Tuner A|Astra|1", "tuner|Tuner B|Hotbird|1");
            tv.Devices["Tuner B"].ScannedLineup = tv.Devices["Tuner A"].ScannedLineup;
            Assert.StartsWith("MelroRia configuration error.", Initialized(false).ErrorMessage);

            // With a scanned lineup of its own, Tuner B no longer shares Tuner A's, and Initialize
            // succeeds.
            tv.Devices["Tuner B"].ScannedLineup = new Lineup();
            Initialized(true).CleanupSystem();
        }

        [Fact]
        public void SynchronizeAddsNewChannelsToTheGuideAndRemovesDeletedOnes()
        {
            TvSetupStore tv = new TvSetupStore("Tuner A");
            Lineup region = tv.AddWmisLineup("Region", "BBC", 101, "Sport", 20);
            MergedChannel bbc = tv.AddGuideChannel(region.GetChannels().First());
            // a channel synchronized before, and one that the server no longer has
            MCDatabase before = new MCDatabase();
            long devId, satId, newsId, goneId;
            before.FindDevice("Tuner A", out devId);
            before.CreateSatellite("Astra", out satId);
            before.AddChannel("News", devId, satId, 11720000, 7, 1172, 1172, 1172, 1172, MCDatabase.ServiceType.Tv, out newsId);
            before.AddChannel("Gone", devId, satId, 11900000, 9, 1190, 1190, 1190, 1190, MCDatabase.ServiceType.Tv, out goneId);
            // one whose ids do not match its frequency is dropped; a satellite removed before comes back
            before.AddChannel("Wrong", devId, satId, 11950000, 3, 1, 1, 1, 1, MCDatabase.ServiceType.Tv, out _);
            // satId stays readable through GetSatelliteParams after this delete. After Synchronize
            // it is expected to be no longer excluded.
            before.DeleteSatellite(satId);
            Install();
            Serve("tuner|Tuner A|Astra|1",
                "channel|Tuner A|News|11720000|0|7",
                "channel|Tuner A|Sport HD|11760000|0|8",
                "channel|Tuner A|Radio X|11800000|1|-1");

            MCConfigProvider provider = Initialized(true);
            WizardData data;
            // Served channels are split against the database. News, already there, is old. Sport
            // HD and Radio X are new, and Radio X has type 1, which becomes Radio. Gone, no longer
            // served, is to be deleted.
            Assert.True(provider.PrepareSynchronize(out data));
            DeviceInfo device = data.Devices.Single();
            Assert.Equal(new[] { "News" }, device.oldChannels.Select(c => c.channelName));
            Assert.Equal(new[] { "Sport HD", "Radio X" }, device.newChannels.Select(c => c.channelName));
            Assert.Equal(MCDatabase.ServiceType.Radio, device.newChannels[1].channelType);
            Assert.Equal(new[] { goneId }, device.delChannels.Select(c => c.channelId));
            Assert.Equal(4, device.allChannels.Count);
            // The guide offers one logical channel, BBC 101 on the existing merged channel. The
            // region lineup lists both of its WMIS channels.
            LogicalChannelInfo guide = data.LogicalChannels.Single();
            Assert.Equal(new object[] { "BBC", 101, bbc.Id }, new object[] { guide.Name, guide.Number, guide.ID });
            LineupInfo lineup = data.Services.Single();
            Assert.Equal("Region", lineup.Name);
            Assert.Equal(new[] { "BBC:101", "Sport:20" }, lineup.services.Select(s => s.channelName + ":" + s.channelNumber));

            // as the wizard hands it on: Sport HD bound to the existing guide channel, Radio X to a new one
            guide.physChannels.Add(device.newChannels[0]);
            // Radio X goes into a LogicalChannelInfo not taken from the guide, and Synchronize
            // turns it into a new guide channel numbered 50.
            LogicalChannelInfo radio = new LogicalChannelInfo("Radio X", -1, 50);
            radio.physChannels.Add(device.newChannels[1]);
            data.LogicalChannels.Add(radio);
            Dictionary<string, string> added, deleted;
            Assert.True(provider.Synchronize(data, out added, out deleted));
            provider.CleanupSystem();

            string satName;
            bool excluded;
            before.GetSatelliteParams(satId, out satName, out excluded);
            Assert.False(excluded);
            // Counts come back per tuner as strings: two added (Sport HD, Radio X) and one deleted
            // (Gone). The scanned lineup then holds News and both new channels.
            Assert.Equal("2", added["Tuner A"]);
            Assert.Equal("1", deleted["Tuner A"]);
            Dictionary<string, Channel> scanned = tv.Devices["Tuner A"].ScannedLineup.GetChannels().ToDictionary(c => c.CallSign);
            Assert.Equal(new[] { "News", "Radio X", "Sport HD" }, scanned.Keys.OrderBy(k => k));
            Assert.Contains(scanned["Sport HD"], bbc.SecondaryChannels);
            MergedChannel newGuideChannel = tv.Main.GetGridChannels().OfType<MergedChannel>().Single(c => c != bbc);
            Assert.Equal(new object[] { "Radio X", 50, scanned["Radio X"] }, new object[] { newGuideChannel.CallSign, newGuideChannel.Number, newGuideChannel.PrimaryChannel });
        }

        [Fact]
        public void EpgBackgroundScanIsSwitchedOffAndOn()
        {
            TvSetupStore tv = new TvSetupStore("Tuner A");
            Install();
            Serve("tuner|Tuner A|Astra|1");
            MCConfigProvider provider = Initialized(true);
            // the scan period never saved: the scan is on
            Assert.True(provider.IsEPGBackgroundScanEnabled);

            Assert.True(provider.SetEPGScanProperties(Constants.EPGDisableBackgroundScan));
            Assert.False(provider.IsEPGBackgroundScanEnabled);
            // Disabling stores -1 as the scan period and sets the device's scan mode to NoScan.
            // Enabling sets FullScan again.
            Assert.Equal(-1, Registry.LocalMachine.OpenSubKey(RegistryPath + @"\EPG").GetValue("MCEEPGScanPeriod"));
            Assert.Equal(ScanMode.NoScan, tv.Devices["Tuner A"].ScanDeviceConfig.ScanMode);

            provider.SetEPGScanProperties(Constants.EPGEnableBackgroundScan);
            Assert.True(provider.IsEPGBackgroundScanEnabled);
            Assert.Equal(ScanMode.FullScan, tv.Devices["Tuner A"].ScanDeviceConfig.ScanMode);
            provider.CleanupSystem();
        }

        [Fact]
        public void SatelliteInUseIsRemovedWithItsChannels()
        {
            TvSetupStore tv = new TvSetupStore("Tuner A", "Tuner B");
            tv.Devices["Tuner B"].ScannedLineup = new Lineup();
            MCDatabase before = new MCDatabase();
            long devId, satId, channelId;
            before.FindDevice("Tuner A", out devId);
            before.CreateSatellite("Astra", out satId);
            before.AddChannel("News", devId, satId, 11720000, 7, 1172, 1172, 1172, 1172, MCDatabase.ServiceType.Tv, out channelId);
            Install();
            Serve("tuner|Tuner A|Astra|1", "tuner|Tuner B|Hotbird|1");
            MCConfigProvider provider = Initialized(true);

            // Only Tuner A, whose News channel sits on Astra, is listed. After
            // DeleteSatelliteForTuner its scanned lineup is empty, the satellite is excluded, and
            // no tuner is listed.
            Assert.Equal(new[] { "Tuner A" }, provider.GetAllTunersWithActiveSats().Cast<string>());
            provider.DeleteSatelliteForTuner("Tuner A");
            Assert.Empty(tv.Devices["Tuner A"].ScannedLineup.GetChannels());
            string name;
            bool excluded;
            before.GetSatelliteParams(satId, out name, out excluded);
            Assert.True(excluded);
            Assert.Empty(provider.GetAllTunersWithActiveSats());
            provider.CleanupSystem();
        }
    }
}
