/*
 * Checks MCDatabase directly on the object store from TvSetupStore: device and satellite lookup,
 * adding, reading back and deleting a channel, and MXF export.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MelroRiaMCEChannelCfg;
using Microsoft.MediaCenter.Guide;
using Xunit;

namespace MelroRia.Tests
{
    public class MCDatabaseTests
    {
        [Fact]
        public void ChannelAddedToADeviceOnASatelliteIsReadBackAndDeleted()
        {
            TvSetupStore tv = new TvSetupStore("Tuner A");
            DeviceGroup disabled = new DeviceGroup { IsEnabled = false };
            tv.Store.Add(disabled);
            disabled.Devices.Add(new Device { Name = "Tuner B" });
            MCDatabase db = new MCDatabase();

            long devId, satId, sameSatId, channelId;
            // FindDevice ignores case, so "tuner a" finds Tuner A. It passes over devices of a
            // disabled group, so Tuner B is not found.
            Assert.True(db.FindDevice("tuner a", out devId));
            Assert.Equal(tv.Devices["Tuner A"].Id, devId);
            Assert.False(db.FindDevice("Tuner B", out _));
            Assert.True(db.CreateSatellite("MelroRia 1", out satId));
            Assert.True(db.FindSatellite("MelroRia 1", out sameSatId));
            Assert.Equal(satId, sameSatId);

            // GetSatChannelParams returns the name, number, frequency (unsigned), satellite and
            // device as given to AddChannel. After DeleteChannel, GetDeviceChannels fills an empty
            // list.
            Assert.True(db.AddChannel("News", devId, satId, 11720000, 7, 1172, 1172, 1172, 1172, MCDatabase.ServiceType.Tv, out channelId));
            List<long> channels;
            Assert.True(db.GetDeviceChannels(devId, out channels));
            Assert.Equal(new[] { channelId }, channels);
            MCDatabase.SatChannelDesc desc;
            Assert.True(db.GetSatChannelParams(channelId, out desc));
            Assert.Equal("News", desc.name);
            Assert.Equal(7, desc.number);
            Assert.Equal(11720000u, desc.frequency);
            Assert.Equal(satId, desc.satelliteId);
            Assert.Equal(devId, desc.deviceId);

            Assert.True(db.DeleteChannel(devId, channelId));
            db.GetDeviceChannels(devId, out channels);
            Assert.Empty(channels);
        }

        [Fact]
        public void ExportMxfWritesTheStore()
        {
            TvSetupStore tv = new TvSetupStore("Tuner A");
            string path = Path.GetTempFileName();
            // ExportMxf overwrites the given temporary file with XML whose MXF root holds a Device
            // element named after the store's device.
            Assert.True(new MCDatabase().ExportMxf(path));
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            File.Delete(path);
            Assert.Equal("Tuner A", doc.SelectSingleNode("/MXF/Device").Attributes["Name"].Value);
        }
    }
}
