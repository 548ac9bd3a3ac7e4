// Stand-in for Windows Media Center's satellite data (Microsoft.MediaCenter.Satellites): satellites,
// transponders, services and low noise blocks, as plain stored objects.
using Microsoft.MediaCenter.Store;
using Microsoft.MediaCenter.TV.Tuning;

namespace Microsoft.MediaCenter.Satellites
{
    public enum DvbsPolarization { Horizontal, Vertical }
    public enum DvbsServiceType { Tv, Radio }

    public class DvbsDataSet : StoredObject
    {
        public DvbsDataSet()
        {
            AllSatellites = new StoredObjectsList<DvbsSatellite>(this);
        }

        public StoredObjectsList<DvbsSatellite> AllSatellites { get; private set; }
    }

    public class DvbsDataSets : StoredObjects<DvbsDataSet>
    {
        public DvbsDataSets(ObjectStore store) : base(store)
        {
        }
    }

    public class DvbsSatellite : StoredObject
    {
        public DvbsSatellite(uint positionEast, string name)
        {
            PositionEast = positionEast;
            Name = name;
            Transponders = new StoredObjectsList<DvbsTransponder>(this);
        }

        public string Name { get; set; }
        public uint PositionEast { get; private set; }
        public bool Exclude { get; set; }
        public StoredObjectsList<DvbsTransponder> Transponders { get; private set; }
    }

    public class DvbsSatellites : StoredObjects<DvbsSatellite>
    {
        public DvbsSatellites(ObjectStore store) : base(store)
        {
        }
    }

    public class DvbsModulation
    {
        public DvbsModulation(uint carrierFrequency, DvbsPolarization polarization, uint symbolRate)
        {
            CarrierFrequency = carrierFrequency;
            Polarization = polarization;
            SymbolRate = symbolRate;
        }

        public uint CarrierFrequency { get; private set; }
        public DvbsPolarization Polarization { get; private set; }
        public uint SymbolRate { get; private set; }

        public DVBSLocator GetLocator(LowNoiseBlock lnb)
        {
            return new DVBSLocator(CarrierFrequency, Polarization, SymbolRate, lnb.Satellite.PositionEast);
        }
    }

    public class DvbsTransponder : StoredObject
    {
        public DvbsTransponder(DvbsModulation modulation, int transportStreamId, int originalNetworkId, int networkId)
        {
            Modulation = modulation;
            TransportStreamId = transportStreamId;
            OriginalNetworkId = originalNetworkId;
            NetworkId = networkId;
            Services = new DvbsServices(this);
        }

        public DvbsModulation Modulation { get; private set; }
        public int TransportStreamId { get; private set; }
        public int OriginalNetworkId { get; private set; }
        public int NetworkId { get; private set; }
        public StoredObjectsList<DvbsService> Services { get; private set; }

        // a service added to a transponder knows its transponder
        private class DvbsServices : StoredObjectsList<DvbsService>
        {
            private readonly DvbsTransponder _transponder;

            public DvbsServices(DvbsTransponder transponder) : base(transponder)
            {
                _transponder = transponder;
            }

            public override void Add(DvbsService item)
            {
                base.Add(item);
                item.Transponder = _transponder;
            }
        }
    }

    public class DvbsService : StoredObject
    {
        public DvbsService(string name, ushort serviceId, DvbsServiceType serviceType, bool isEncrypted)
        {
            Name = name;
            ServiceId = serviceId;
            ServiceType = serviceType;
        }

        public string Name { get; set; }
        public ushort ServiceId { get; private set; }
        public DvbsServiceType ServiceType { get; set; }
        public DvbsTransponder Transponder { get; internal set; }

        public DVBTuneRequest GetTuneRequest(DVBSTuningSpace tuningSpace)
        {
            return new DVBTuneRequest(tuningSpace, ServiceId);
        }
    }

    public class LowNoiseBlock : StoredObject
    {
        public LowNoiseBlock(int index, DvbsSatellite satellite)
        {
            Satellite = satellite;
        }

        public DvbsSatellite Satellite { get; private set; }
    }
}
