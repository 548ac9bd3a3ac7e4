// Stand-in for Windows Media Center's tuning types (Microsoft.MediaCenter.TV.Tuning): a tune request and
// what it holds, serializable as MelroRiaMCEChannelCfg stores it.
using System;
using Microsoft.MediaCenter.Satellites;

namespace Microsoft.MediaCenter.TV.Tuning
{
    [Serializable]
    public class TuningSpace
    {
    }

    [Serializable]
    public class DVBSTuningSpace : TuningSpace
    {
    }

    [Serializable]
    public class Locator
    {
    }

    [Serializable]
    public class DVBSLocator : Locator
    {
        public DVBSLocator(uint carrierFrequency, DvbsPolarization polarization, uint symbolRate, uint orbitalPosition)
        {
            CarrierFrequency = carrierFrequency;
            Polarization = polarization;
            SymbolRate = symbolRate;
            OrbitalPosition = orbitalPosition;
        }

        public uint CarrierFrequency { get; private set; }
        public DvbsPolarization Polarization { get; private set; }
        public uint SymbolRate { get; private set; }
        public uint OrbitalPosition { get; private set; }
    }

    [Serializable]
    public class TuneRequest
    {
        public TuneRequest(TuningSpace tuningSpace)
        {
            TuningSpace = tuningSpace;
        }

        public TuningSpace TuningSpace { get; private set; }
        public Locator Locator { get; set; }
    }

    [Serializable]
    public class DVBTuneRequest : TuneRequest
    {
        public DVBTuneRequest(TuningSpace tuningSpace, int sid) : base(tuningSpace)
        {
            SID = sid;
        }

        public int SID { get; private set; }
    }
}

namespace Microsoft.MediaCenter.UI
{
    // Media Center's UI namespace, which MelroRiaMCEChannelCfg imports and does not call: present so that the import resolves.
    internal static class NamespaceAnchor
    {
    }
}
