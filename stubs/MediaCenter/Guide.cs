// Stand-in for Windows Media Center's guide (Microsoft.MediaCenter.Guide): lineups, channels, services,
// devices and their groups, as plain stored objects.
using System.Collections.Generic;
using System.Linq;
using Microsoft.MediaCenter.Satellites;
using Microsoft.MediaCenter.Store;
using Microsoft.MediaCenter.TV.Tuning;

namespace Microsoft.MediaCenter.Guide
{
    public enum ChannelType { Scanned, CalculatedScanned, UserAdded, Wmis }
    public enum ChannelVisibility { Visible, Hidden }
    public enum ScanMergePolicy { SelfMerge }
    [System.Flags]
    public enum InbandLoaderOptions { Off = 0, Immediate = 1, BackgroundPeriodic = 2 }
    public enum ScanMode { NoScan, FullScan }
    public enum SerializationFormat { String }

    public class Lineup : StoredObject
    {
        private readonly List<Channel> _channels = new List<Channel>();

        public string Name { get; set; }
        public Lineup PrimaryProvider { get; set; }
        public Lineup SecondaryProvider { get; set; }

        public IEnumerable<Channel> GetChannels()
        {
            return _channels.ToList();
        }

        public void AddChannel(Channel channel)
        {
            if (ObjectStore != null)
                ObjectStore.Add(channel);
            channel.Lineup = this;
            _channels.Add(channel);
        }

        public void RemoveChannel(Channel channel)
        {
            if (_channels.Remove(channel))
                channel.Lineup = null;
        }

        public void NotifyChannelAdded(Channel channel)
        {
        }

        public void NotifyChannelRemoved(Channel channel)
        {
        }
    }

    public class MergedLineup : Lineup
    {
        public IEnumerable<Channel> GetGridChannels()
        {
            return GetChannels().OfType<MergedChannel>();
        }

        public void FullMerge(bool full)
        {
        }
    }

    public class Channel : StoredObject
    {
        public Channel()
        {
            TuningInfos = new StoredObjectsList<TuningInfo>(this);
        }

        public string CallSign { get; set; }
        public int Number { get; set; }
        public int OriginalNumber { get; set; }
        public string MatchName { get; set; }
        public long UniqueId { get; set; }
        public ChannelType ChannelType { get; set; }
        public ChannelVisibility Visibility { get; set; }
        public Service Service { get; set; }
        public Lineup Lineup { get; internal set; }
        public StoredObjectsList<TuningInfo> TuningInfos { get; private set; }
    }

    // A guide channel: its primary channel and the channels merged into it, in the merged lineup.
    public class MergedChannel : Channel
    {
        private readonly List<Channel> _secondaryChannels = new List<Channel>();

        public MergedChannel(MergedLineup lineup, Channel primaryChannel, IEnumerable<Channel> secondaryChannels, IEnumerable<Channel> userChannels)
        {
            PrimaryChannel = primaryChannel;
            Service = primaryChannel.Service;
            AddSecondaryChannels(secondaryChannels);
            lineup.AddChannel(this);
        }

        public Channel PrimaryChannel { get; private set; }

        public IEnumerable<Channel> SecondaryChannels
        {
            get { return _secondaryChannels; }
        }

        public void AddSecondaryChannels(IEnumerable<Channel> channels)
        {
            _secondaryChannels.AddRange(channels);
        }

        public void FullMerge()
        {
        }
    }

    public class Service : StoredObject
    {
        public Service(string callSign, string name)
        {
            CallSign = callSign;
            Name = name;
        }

        public string CallSign { get; set; }
        public string Name { get; set; }
        public Affiliate Affiliate { get; set; }
    }

    public class Affiliate : StoredObject
    {
        public string Name { get; set; }
    }

    public class TuningInfo : StoredObject
    {
        public TuningInfo(Device device)
        {
            Device = device;
        }

        public Device Device { get; private set; }
    }

    public class DvbTuningInfo : TuningInfo
    {
        public DvbTuningInfo(Device device, SerializationFormat format, byte[] tuneRequestData, int networkId, TuneRequest tuneRequest)
            : base(device)
        {
            TuneRequest = tuneRequest;
        }

        public TuneRequest TuneRequest { get; private set; }
        public bool IsEncrypted { get; set; }
        public bool IsSuggestedBlocked { get; set; }
        public bool IsSubscribed { get; set; }
    }

    public class DeviceType
    {
        public TuningSpace TuningSpace { get; set; }
    }

    public class Device : StoredObject
    {
        private readonly List<Lineup> _wmisLineups = new List<Lineup>();

        public Device()
        {
            DeviceType = new DeviceType { TuningSpace = new DVBSTuningSpace() };
            ScanDeviceConfig = new ScanDeviceConfig();
            LowNoiseBlocks = new StoredObjectsList<LowNoiseBlock>(this);
        }

        public string Name { get; set; }
        public DeviceType DeviceType { get; set; }
        public Lineup ScannedLineup { get; set; }
        public ScanDeviceConfig ScanDeviceConfig { get; private set; }
        public StoredObjectsList<LowNoiseBlock> LowNoiseBlocks { get; private set; }

        public IEnumerable<Lineup> WmisLineups
        {
            get { return _wmisLineups; }
        }

        public void SubscribeToWmisLineup(Lineup lineup)
        {
            if (!_wmisLineups.Contains(lineup))
                _wmisLineups.Add(lineup);
        }
    }

    public class ScanDeviceConfig : StoredObject
    {
        public ScanDeviceConfig()
        {
            TransportLocators = new StoredObjectsList<TransportLocator>(this);
        }

        public ScanMergePolicy ScanMergePolicy { get; set; }
        public InbandLoaderOptions ParasiticScanOptions { get; set; }
        public InbandLoaderOptions PeriodicScanOptions { get; set; }
        public InbandLoaderOptions UserRunScanOptions { get; set; }
        public int PeriodicScanIntervalSeconds { get; set; }
        public ScanMode ScanMode { get; set; }
        public StoredObjectsList<TransportLocator> TransportLocators { get; private set; }
    }

    public class TransportLocator : StoredObject
    {
        public TransportLocator(Locator locator, string description, string tuningSpaceId)
        {
            Locator = locator;
            Description = description;
        }

        public Locator Locator { get; private set; }
        public string Description { get; private set; }
    }

    public class DeviceGroup : StoredObject
    {
        public DeviceGroup()
        {
            Devices = new StoredObjectsList<Device>(this);
        }

        public bool IsEnabled { get; set; }
        public MergedLineup Lineup { get; set; }
        public StoredObjectsList<Device> Devices { get; private set; }
    }

    public class DeviceGroups : StoredObjects<DeviceGroup>
    {
        public DeviceGroups(ObjectStore store) : base(store)
        {
        }
    }

    // A region of the guide's (WMIS) data, with its lineups.
    public class Region : StoredObject
    {
        public Region()
        {
            Lineups = new StoredObjectsList<Lineup>(this);
        }

        public StoredObjectsList<Lineup> Lineups { get; private set; }
    }

    public class Regions : StoredObjects<Region>
    {
        public Regions(ObjectStore store) : base(store)
        {
        }
    }
}
