using System.Collections.Generic;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Satellites;
using Microsoft.MediaCenter.Store;

namespace MelroRia.Tests
{
    // A Media Center store as TV Setup leaves it: an enabled device group with its merged lineup and its
    // devices, each with its scanned lineup; the satellite data set; WMIS regions are added by AddWmisLineup.
    public class TvSetupStore
    {
        public readonly ObjectStore Store = new ObjectStore();
        public readonly MergedLineup Main = new MergedLineup { Name = "Main" };
        public readonly Dictionary<string, Device> Devices = new Dictionary<string, Device>();

        public TvSetupStore(params string[] deviceNames)
        {
            // This is global state: each new TvSetupStore replaces the store that earlier ones
            // set.
            Microsoft.MediaCenter.Pvr.Util.DefaultObjectStore = Store;
            Store.Add(new DvbsDataSet());
            Store.Add(Main);
            // The group is enabled and merges into Main, the lineup that guide channels are added
            // to.
            DeviceGroup group = new DeviceGroup { IsEnabled = true, Lineup = Main };
            Store.Add(group);
            foreach (string name in deviceNames)
            {
                Lineup scanned = new Lineup { Name = "Scanned " + name };
                Store.Add(scanned);
                // A repeated name replaces the dictionary entry, but the group still gets both
                // devices.
                Devices[name] = new Device { Name = name, ScannedLineup = scanned };
                group.Devices.Add(Devices[name]);
            }
        }

        // A WMIS lineup of a region, with its channels (call sign and number, in turn)
        public Lineup AddWmisLineup(string name, params object[] callSignsAndNumbers)
        {
            Region region = new Region();
            Store.Add(region);
            Lineup lineup = new Lineup { Name = name };
            region.Lineups.Add(lineup);
            // Arguments go in pairs of a string and a boxed int; an odd count makes the i + 1
            // index throw, and a wrong type fails the cast.
            for (int i = 0; i < callSignsAndNumbers.Length; i += 2)
                lineup.AddChannel(new Channel { CallSign = (string)callSignsAndNumbers[i], Number = (int)callSignsAndNumbers[i + 1] });
            return lineup;
        }

        // A channel of the guide (a merged channel of the main lineup) over a WMIS channel
        public MergedChannel AddGuideChannel(Channel wmisChannel)
        {
            // The call sign and number are copied from the WMIS channel.
            return new MergedChannel(Main, wmisChannel, new List<Channel>(), null) { CallSign = wmisChannel.CallSign, Number = wmisChannel.Number };
        }
    }
}
