/*
 * Wraps the Media Center guide object store so DVB-S satellites, transponders, services and
 * channels can be set up and then read back by numeric store id. Public methods look objects up
 * through GetStoredObject, return success as a bool and keep exception text in m_lastError, which
 * GetLastError returns. AddChannel drives a build chain: service and affiliate, transponder, DVB-S
 * service, then CreateChannel. Each step finds or registers its object under a string UId, so
 * repeated calls reuse what already exists. Guide merging goes through the lineup of the first
 * enabled device group, which GetMainLineup finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MediaCenter.Guide;
using Microsoft.MediaCenter.Store;
using Microsoft.MediaCenter.Satellites;
using System.Globalization;
using Microsoft.MediaCenter.TV.Tuning;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace MelroRiaMCEChannelCfg
{
    /// <summary>
    /// Holds one object store taken at construction plus the last error text. Every lookup and
    /// creation below goes through that shared store.
    /// </summary>
    public class MCDatabase
    {
        /// <summary>
        /// Every transponder built here uses this symbol rate and the polarization below. They
        /// appear both in the transponder UId string and in the DvbsModulation, so the lookup key
        /// and the stored object always agree.
        /// </summary>
        private const uint m_MelroRiaSymbolRate = 20000;
        private const DvbsPolarization m_MelroRiaPolarization = DvbsPolarization.Vertical;

        /// <summary>
        /// Picked by AddChannel callers and mapped one-to-one onto DvbsServiceType in
        /// CreateDvbsService; any value other than Tv becomes Radio there.
        /// </summary>
        public enum ServiceType
	    {
            Tv = 0,
            Radio = 1
	    }; 

        /// <summary>
        /// Flat result filled by GetSatChannelParams. Every field is zeroed first, so a failed
        /// lookup still returns a fully initialised object carrying only channelId.
        /// </summary>
        public class SatChannelDesc
        {
            public long channelId;
            public string name;
            public int number;
            public long deviceId;
            public long satelliteId;
            public long lineupId;
            /// <summary>
            /// Holds the carrier value from the channel match name multiplied by 1000, which is the
            /// same scale AddChannel takes before dividing by 1000.
            /// </summary>
            public uint frequency;
            public ushort tsid;
            public ushort nid;
            /// <summary>
            /// The match name carries no separate original network id, so GetSatChannelParams
            /// copies nid into this field.
            /// </summary>
            public ushort onid;
            public ushort sid;
            public long serviceId;
        }

        /// <summary>
        /// Result of GetChannelParams and GetMergedChannelParams; name is empty and number and
        /// lineupId are 0 when the channel is not found.
        /// </summary>
        public class GenericChannelDesc
        {
            public long channelId;
            public string name;
            public int number;
            public long lineupId;
        }
        public class LineupDescription
        {
            public string Name;
        }
        /// <summary>
        /// Filled by GetDeviceParams. lineupId is 0 when the device has no scanned lineup.
        /// </summary>
        public class DeviceDescription
        {
            public string Name;
            public long lineupId;
        }

       
        /// <summary>
        /// The single store used for object lookups, UId creation and new objects. Only
        /// GetGlidChannelUId uses the lineup's own store instead.
        /// </summary>
        private Microsoft.MediaCenter.Store.ObjectStore m_objectStore;

        /// <summary>
        /// Set by several methods on failure and never cleared on success, so it can still hold an
        /// error from an earlier call.
        /// </summary>
        private string m_lastError;

        public MCDatabase()
        {
            // Binds to the default PVR object store at construction; nothing else assigns this
            // field.
            m_objectStore = Microsoft.MediaCenter.Pvr.Util.DefaultObjectStore;
            
        }

        /// <summary>
        /// Position is formatted invariantly, e.g. 1000 gives "DvbsSatellite[1000]", and this
        /// string is reused inside the satellite, transponder and service UIds.
        /// </summary>
        protected string GetSatelliteUidString(long positionEast)
        {
            return String.Format(CultureInfo.InvariantCulture, "DvbsSatellite[{0}]", positionEast);
        }

        /// <summary>
        /// FindOrCreate makes the call idempotent: 1000 always maps to the UId
        /// "!DvbsDataSet!DvbsSatellite[1000]", and CreateSatellite points it at the new satellite.
        /// </summary>
        protected Microsoft.MediaCenter.Store.UId GetSatelliteUId(long positionEast)
        {
            return m_objectStore.UIds.FindOrCreate(
                        String.Format(CultureInfo.InvariantCulture, "!DvbsDataSet!{0}", GetSatelliteUidString(positionEast))
                        );

        }

        /// <summary>
        /// The name is lowercased before building the key, so "News" and "NEWS" resolve to the same
        /// UId and therefore the same guide service.
        /// </summary>
        protected Microsoft.MediaCenter.Store.UId GetChannelServiceUId(string channelName)
        {
            return m_objectStore.UIds.FindOrCreate(
                        String.Format(CultureInfo.InvariantCulture, "!MelroRiaService!{0}", channelName.ToLower())
                        );
        }

        /// <summary>
        /// Only the frequency varies; polarization and symbol rate come from the class constants,
        /// e.g. 11778 gives "DvbsTransponder[11778,Vertical,20000]".
        /// </summary>
        protected string GetTransponderUIdString(uint carrierFrequency)
        {
            return String.Format(CultureInfo.InvariantCulture, "DvbsTransponder[{0},{1},{2}]",
                            carrierFrequency, m_MelroRiaPolarization, m_MelroRiaSymbolRate);
        }

        /// <summary>
        /// Nests the transponder under its satellite, e.g.
        /// "!DvbsDataSet!DvbsSatellite[1000]!DvbsTransponder[11778,Vertical,20000]". Transport
        /// stream and network ids are not part of the key, so a second transponder at the same
        /// frequency and position reuses the first.
        /// </summary>
        protected Microsoft.MediaCenter.Store.UId GetTransponderUId(uint carrierFrequency, uint positionEast)
        {

            return m_objectStore.UIds.FindOrCreate(
                    String.Format(CultureInfo.InvariantCulture, "!DvbsDataSet!{0}!{1}", GetSatelliteUidString(positionEast), GetTransponderUIdString(carrierFrequency))
                    );
            
        }

        protected string GetDvbsServiceUIdString(int sid)
        {
            return String.Format(CultureInfo.InvariantCulture, "DvbsService[{0}]", sid);
        }

        /// <summary>
        /// Keyed by satellite position, carrier frequency and service id; the transponder ids are
        /// not in the key.
        /// </summary>
        protected Microsoft.MediaCenter.Store.UId GetDvbsServiceUId(uint carrierFrequency, uint positionEast, int sid)
        {
            return m_objectStore.UIds.FindOrCreate(
                        String.Format(CultureInfo.InvariantCulture, "!DvbsDataSet!{0}!{1}!{2}", GetSatelliteUidString(positionEast), GetTransponderUIdString(carrierFrequency), GetDvbsServiceUIdString(sid))
                        );
        }

        /// <summary>
        /// Lowercases the name like GetChannelServiceUId, so affiliates are matched
        /// case-insensitively too.
        /// </summary>
        protected Microsoft.MediaCenter.Store.UId GetAffiliateUId(string affiliateName)
        {
            return m_objectStore.UIds.FindOrCreate(String.Format(CultureInfo.InvariantCulture, "!Loaders!Glid!Affiliates!{0}", affiliateName.ToLower()));
        }
        
        /// <summary>
        /// Created in the lineup's own store and keyed by the lineup's Guid, so the same transport
        /// gets a separate channel UId per lineup. Position is divided by 10.0 and shown with one
        /// decimal, and the frequency is multiplied back by 1000: position 1000, ids 1:2:3 and
        /// carrier 11778 give "...!1:2:3:Sat 100.0°E!11778000".
        /// </summary>
        protected Microsoft.MediaCenter.Store.UId GetGlidChannelUId(long positionEast, ushort nid, ushort tsid, ushort sid, uint carrierFrequency, Microsoft.MediaCenter.Guide.Lineup lineup)
        {
            return lineup.ObjectStore.UIds.FindOrCreate(String.Format(CultureInfo.InvariantCulture, "!Loaders!Glid!Channels for lineup {0}!{1}:{2}:{3}:Sat {4:F1}°E!{5}", lineup.StoredObjectGuid, nid, tsid, sid, positionEast/10.0, 1000 * carrierFrequency));
        }

        /// <summary>
        /// Stored as Channel.MatchName and parsed back by ParseChannelMatchName, so the field order
        /// (position, frequency, nid, tsid, sid) must stay in step with that regex, e.g.
        /// "DVBS:1000:11778:1:2:3".
        /// </summary>
        protected string CreateChannelMatchName(long positionEast, ushort nid, ushort tsid, ushort sid, uint carrierFrequency)
        {
            return String.Format(CultureInfo.InvariantCulture, "DVBS:{0}:{1}:{2}:{3}:{4}", positionEast, carrierFrequency, nid, tsid, sid);
        }

        /// <summary>
        /// Returns false and leaves every out value at 0 when the text does not match. A matched
        /// number too big for its target type makes Parse throw, which callers must catch.
        /// </summary>
        protected bool ParseChannelMatchName(string matchName, out long positionEast, out ushort nid, out ushort tsid, out ushort sid, out uint carrierFrequency)
        {
            bool success = false;
            positionEast = 0;
            carrierFrequency = 0;
            nid = 0;
            tsid = 0;
            sid = 0;
            // The pattern is not anchored, so the DVBS fields are found even when other text
            // surrounds them, and only digits are accepted, so negative positions never match.
            System.Text.RegularExpressions.Match mtc = System.Text.RegularExpressions.Regex.Match(
                        matchName,
                        "DVBS:(?<POS_EAST>\\d+):(?<FREQ>\\d+):(?<NID>\\d+):(?<TSID>\\d+):(?<SID>\\d+)");
            if (mtc.Success)
            {
                positionEast = Int64.Parse(mtc.Groups["POS_EAST"].Value);
                carrierFrequency = UInt32.Parse(mtc.Groups["FREQ"].Value);
                nid = UInt16.Parse(mtc.Groups["NID"].Value);
                tsid = UInt16.Parse(mtc.Groups["TSID"].Value);
                sid = UInt16.Parse(mtc.Groups["SID"].Value);
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Uses the same layout as the channel match name; the result becomes the description of
        /// the device's transport locator.
        /// </summary>
        protected string CreateTransportLocatorDescription(long positionEast, ushort nid, ushort tsid, ushort sid, uint carrierFrequency)
        {
            return String.Format(CultureInfo.InvariantCulture, "DVBS:{0}:{1}:{2}:{3}:{4}", positionEast, carrierFrequency, nid, tsid, sid);
        }

        /// <summary>
        /// Keyed only by satellite position, so every device shares one LNB UId per satellite; the
        /// same string is used for the device-local lookup and the global UId.
        /// </summary>
        protected string GetLowNoiseBlockUIdString(DvbsSatellite sat)
        {
            return String.Format(CultureInfo.InvariantCulture, "!MelroRiaLowNoiseBlock!{0}", sat.PositionEast);
        }

        protected Microsoft.MediaCenter.Store.UId GetLowNoiseBlockUId(DvbsSatellite sat)
        {
            return m_objectStore.UIds.FindOrCreate(
                        GetLowNoiseBlockUIdString(sat)
                        );
        }

        /// <summary>
        /// Turns the tune request into bytes for DvbTuningInfo. The stream is disposed after
        /// ToArray has copied its contents.
        /// </summary>
        private static byte[] SerializeTuneRequest(Microsoft.MediaCenter.TV.Tuning.TuneRequest tuneRequest)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, tuneRequest);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Typed lookup used by nearly every method: returns default(T), which is null for the
        /// store classes used here, when the id is missing, the lookup throws or the object is of
        /// another type. Callers therefore only need a null check.
        /// </summary>
        private T GetStoredObject<T>(long objectId)
        {
            StoredObject obj = null;
            T res = default(T);
            try
            {
                // Exceptions from the indexer are swallowed so that a bad id behaves the same as a
                // wrong type.
                obj = m_objectStore[objectId];
            }
            catch (Exception) {}
            // The double cast through Object is needed because T is unconstrained and StoredObject
            // cannot be cast to it directly.
            if (obj is T )
                res = (T)(Object)obj;
            return res;
        }

        /// <summary>
        /// Counterpart of DeleteSatellite: clears the Exclude flag and persists it. Returns false
        /// with a message when the id is not a satellite.
        /// </summary>
        public bool ActivateSatellite(long satelliteId)
        {
            bool success = false;
            DvbsSatellite sat = null;
            try
            {
                sat = GetStoredObject<DvbsSatellite>(satelliteId);
                if (sat != null)
                {
                    sat.Exclude = false;
                    sat.Update();
                    success = true;
                }
                else
                {
                    m_lastError = "Satellite id " + satelliteId + " was not found in database";
                }
            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
                success = false;
            }
            return success;
        }



        /// <summary>
        /// Only the lineup name is copied; on failure the returned description is still non-null
        /// with a null Name.
        /// </summary>
        public bool GetLineupParams(long lineupId, out LineupDescription lineupDesc)
        {
            bool success = false;
            lineupDesc = new LineupDescription();
            try
            {
                Microsoft.MediaCenter.Guide.Lineup lineup = GetStoredObject<Microsoft.MediaCenter.Guide.Lineup>(lineupId);
                if (lineup != null)
                {
                    lineupDesc.Name = lineup.Name;
                    success = true;
                }
                else
                {
                    m_lastError = "Lineup id " + lineupId + " was not found in database";
                }
            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Collects ids of every lineup in every region. It returns true only if at least one
        /// region had a non-null Lineups collection, so an empty store returns false without
        /// setting m_lastError.
        /// </summary>
        public bool GetWmisLineups(out List<long> lineupIds)
        {
            bool success = false;
            lineupIds = new List<long>();
            try
            {
                Regions regions = new Regions(m_objectStore);
                foreach (Region reg in regions)
                {
                    if (reg.Lineups != null)
                    {
                        foreach (Microsoft.MediaCenter.Guide.Lineup loop_lineup in reg.Lineups)
                        {
                            lineupIds.Add(loop_lineup.Id);
                        }
                        success = true;
                    }
                }
            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
            }
            return success;
        }


        /// <summary>
        /// Returns the first satellite whose name matches case-insensitively under the current
        /// culture. When none matches it returns false with satelliteId 0 and leaves m_lastError
        /// unchanged.
        /// </summary>
        public bool FindSatellite(string name, out long satelliteId)
        {
            bool success = false;
            DvbsSatellites sats = null;
            satelliteId = 0;
            try
            {
                sats = new DvbsSatellites(m_objectStore);

                foreach (DvbsSatellite sat in sats)
                {

                    if (sat.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        satelliteId = sat.Id;
                        success = true;

                        break;
                    }
                }

            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
            }
            return success;
        }

        /// <summary>
        /// Find-or-create: an existing satellite with the same name is returned without being
        /// reactivated. Otherwise a new one is placed at the first free position and registered in
        /// the first data set.
        /// </summary>
        public bool CreateSatellite(string name, out long satelliteId)
        {
            bool success = false;
            satelliteId = 0;
            if (FindSatellite(name, out satelliteId))
            {
                success = true;
            }
            else
            {
                try
                {
                    DvbsSatellite sat;
                    //create satellite
                    DvbsSatellites sats = new DvbsSatellites(m_objectStore);
                    // Records every occupied position so the loop below can skip them.
                    Dictionary<uint, bool> s_dict = new Dictionary<uint, bool>();
                    foreach (DvbsSatellite sat2 in sats)
                    {
                        s_dict[sat2.PositionEast] = true;
                    }
                    // Positions start at 1000 and step by 10, e.g. with 1000 and 1010 taken the
                    // new satellite gets 1020.
                    uint position = 1000;

                    while (s_dict.ContainsKey(position))
                    {
                        position += 10;
                    }

                    sat = new DvbsSatellite(position, name);
                    sat.Name = name;
                    sat.Exclude = false; //if application tries to create the satellite it means it is going to use it
                    // The satellite is attached to the first DVB-S data set only; a store without
                    // one makes First fail and the catch records the error.
                    DvbsDataSets dset = new DvbsDataSets(m_objectStore);
                    dset.First.AllSatellites.Add(sat);
                    dset.First.Update();
                    sat.Update();

                    // Binds the position-based UId to the new satellite so later transponder and
                    // service keys built from the same position refer to it.
                    UId uid = GetSatelliteUId(position);
                    if (uid != null)
                    {
                        uid.Target = sat;
                        uid.Update();
                    }

                    satelliteId = sat.Id;
                    success = true;

                }
                catch (Exception x)
                {
                    m_lastError = x.ToString();
                }

            }
            return success;
        }


        /// <summary>
        /// Ids that do not resolve to a Channel are skipped silently. If the merged channel id is
        /// not a MergedChannel, nothing happens and no error is recorded.
        /// </summary>
        public void AddChannelToGuide(long mergedchannelId, List<long> channelsToAdd)
        {
            List<Channel> channelsToMerge = new List<Channel>();
            foreach (long ch in channelsToAdd)
            {
                Channel wmisChannel = GetStoredObject<Channel>(ch);
                if (wmisChannel != null)
                {
                    channelsToMerge.Add(wmisChannel);
                }
            }

            MergedChannel mcChannel = GetStoredObject<MergedChannel>(mergedchannelId);
            if (mcChannel != null)
            {
                // The secondaries are added, then FullMerge runs before Update so the persisted
                // state includes the merge result.
                mcChannel.AddSecondaryChannels(channelsToMerge);
                mcChannel.FullMerge();
                mcChannel.Update();
            }

            return;
        }

        /// <summary>
        /// Builds a new MergedChannel in the main lineup from the given channels. wmisChannelId,
        /// when it resolves, serves as the primary channel; otherwise the first resolved channel
        /// does. If none of channelsToAdd resolves, nothing is created even when the template
        /// exists.
        /// </summary>
        public void AddNewGuideChannel(long wmisChannelId, int channelNumber, string channelName, List<long> channelsToAdd)
        {
            List<Channel> channelsToMerge = new List<Channel>();
            foreach (long ch in channelsToAdd)
            {
                Channel channelToMerge = GetStoredObject<Channel>(ch);
                if (channelToMerge != null)
                {
                    channelsToMerge.Add(channelToMerge);
                }
            }

            Channel mainChannelTemplate = GetStoredObject<Channel>(wmisChannelId);
            if (channelsToMerge.Count > 0)
            {
                Channel mainChannelReplacement = null;
                //if main channel template exist use it for merged channel creation otherwise use one of the given channels
                if (mainChannelTemplate != null)
                    mainChannelReplacement = mainChannelTemplate;
                else
                {
                    
                    // The first channel is promoted to primary and removed from the secondary list
                    // so it is not merged in twice.
                    mainChannelReplacement = channelsToMerge[0];
                    channelsToMerge.RemoveAt(0);
                }
                long mainLineupId;
                // Without an enabled device group whose lineup is a MergedLineup, no channel is
                // created, but device subscription below can still run.
                if (GetMainLineup(out mainLineupId))
                {
                    MergedLineup mergedLineup = GetStoredObject<MergedLineup>(mainLineupId);
                    if (mergedLineup != null)
                    {
                        MergedChannel mergedChannel = new MergedChannel(mergedLineup, mainChannelReplacement, channelsToMerge, null);
                        mergedChannel.CallSign = channelName;
                        // Zero or negative numbers leave the channel numbering to the merged
                        // channel itself.
                        if (channelNumber > 0)
                        {
                            mergedChannel.Number = channelNumber;
                            mergedChannel.OriginalNumber = channelNumber;
                        }
                        mergedChannel.Update();
                        mergedLineup.NotifyChannelAdded(mergedChannel);
                    }

                }
                // Subscription only happens when a template channel exists; each device tuning one
                // of the added channels is subscribed to the template's lineup.
                if (mainChannelTemplate != null)
                {
                    //devices should be subscribed to the merged lineup
                    Microsoft.MediaCenter.Guide.Lineup lineup = mainChannelTemplate.Lineup;
                    foreach (long ch in channelsToAdd)
                    {
                        Channel channelToMerge = GetStoredObject<Channel>(ch);
                        if (channelToMerge != null)
                        {
                            if (lineup != null)
                            {
                                foreach (Microsoft.MediaCenter.Guide.TuningInfo tuningInfo in channelToMerge.TuningInfos)
                                {
                                    // This can run several times for the same device when it tunes
                                    // more than one of the channels; each call repeats the
                                    // subscription and a full merge.
                                    SubscribeDeviceToLineup(tuningInfo.Device.Id, lineup.Id);
                                }
                            }
                        }
                    }

                }


            }
        }


        /// <summary>
        /// Builds or reuses the whole object chain for one satellite channel on a device's scanned
        /// lineup. The steps run in order service, transponder, DVB-S service, channel, each
        /// stopping the chain with false when it fails. On success channelId is the guide channel
        /// id.
        /// </summary>
        public bool AddChannel(string channelName, long deviceId, long satelliteId, uint frequency, int number, ushort tsid, ushort nid, ushort onid, ushort sid, ServiceType serviceType, out long channelId)
        {

            bool success = false; 
            // Integer division truncates: 11778000 gives 11778 and so does 11778500, and
            // GetSatChannelParams later reports 11778000.
            uint carrierFrequency = frequency / 1000 ; 
            Device device = null;
            channelId = 0;
            try
            {
               device = GetStoredObject<Device>(deviceId); 
                if (device != null)
                {
                    Microsoft.MediaCenter.Guide.Lineup lineup = device.ScannedLineup;
                    long serviceId;
                    // A device with no scanned lineup stops here before any object is created.
                    if (lineup != null && CreateChannelService(channelName, out serviceId))
                    {

                        Microsoft.MediaCenter.Guide.Service service = GetStoredObject<Microsoft.MediaCenter.Guide.Service>(serviceId);
                        long transponderId;
                        if (service != null && 
                            CreateTransponder(satelliteId, tsid, onid, nid, carrierFrequency, out transponderId))
                        {
                            // Each helper returns only an id, so the object is fetched back from
                            // the store before the next step uses it.
                            DvbsTransponder transponder = GetStoredObject<DvbsTransponder>(transponderId);
                            long serviceDvbsId;
                            if (transponder != null && CreateDvbsService(satelliteId, transponderId, carrierFrequency, serviceType, sid, channelName, out serviceDvbsId))
                            {
                                DvbsService dvbsService = GetStoredObject<DvbsService>(serviceDvbsId);
                                if (dvbsService != null)
                                {
                                    // The satellite is known to exist here, since
                                    // CreateTransponder already needed it.
                                    DvbsSatellite sat = GetStoredObject<DvbsSatellite>(satelliteId);
                                    if (CreateChannel(device, sat, lineup, service, transponder, dvbsService, channelName, number, out channelId))
                                    {
                                        success = true;
                                    }
                                }

                            }
                        }

                    }
                }
            }
            catch (Exception x)
            {
                m_lastError = x.ToString(); 
            }
            return success;
        }

        /// <summary>
        /// Returns true on both branches. When the lineup-scoped UId already has a target, that
        /// channel is renamed, renumbered and re-linked to the service. Otherwise an LNB, a tune
        /// request, tuning info, a new channel and a transport locator are built for the device.
        /// </summary>
        protected bool CreateChannel(Device device, DvbsSatellite satellite, Microsoft.MediaCenter.Guide.Lineup lineup, Microsoft.MediaCenter.Guide.Service service, DvbsTransponder transponder, DvbsService dvbsService, string channelName, int channelNumber, out long channelId)
        {
            channelId = 0;
            // Ids are taken from the transponder, so a reused transponder with other network or
            // stream ids yields those ids in the key rather than the ones passed to AddChannel.
            Microsoft.MediaCenter.Store.UId glid_uid = GetGlidChannelUId(
                    satellite.PositionEast,
                    (ushort)transponder.NetworkId,
                    (ushort)transponder.TransportStreamId,
                    dvbsService.ServiceId,
                    transponder.Modulation.CarrierFrequency,
                    lineup);
            Channel chanGlid;
            // An existing channel keeps its tuning info; only call sign, numbers and service are
            // refreshed, and it is re-added only if it has lost its lineup.
            if (glid_uid.Target != null)
            {
                chanGlid = (Channel)glid_uid.Target;
                channelId = chanGlid.Id;
                chanGlid.CallSign = channelName;
                chanGlid.Number = channelNumber;
                chanGlid.OriginalNumber = channelNumber;
                chanGlid.Service = service;
                chanGlid.Update();
                if (chanGlid.Lineup == null)
                {
                    lineup.AddChannel(chanGlid);
                }
                
            }
            else
            {
                LowNoiseBlock lnb;
                // The device's own LNB list is checked first; the store-wide UId is consulted only
                // when the device lacks one for this satellite.
                lnb = device.LowNoiseBlocks.WithUId(GetLowNoiseBlockUIdString(satellite));

                if (lnb == null)
                {
                    // A single LNB per satellite position is shared by all devices; a new one is
                    // created only when the UId has no target.
                    Microsoft.MediaCenter.Store.UId lnb_uid = GetLowNoiseBlockUId(satellite);
                    if (lnb_uid.Target == null)
                    {
                        lnb = new LowNoiseBlock(0, satellite);
                        m_objectStore.Add(lnb);
                        // The UId is locked while its target is set and saved, then unlocked.
                        lnb_uid.Lock();
                        lnb_uid.Target = lnb;
                        lnb_uid.Update();
                        lnb_uid.Unlock();
                    }
                    else
                    {
                        lnb = (LowNoiseBlock)lnb_uid.Target;
                    }

                    //update device
                    device.LowNoiseBlocks.Add(lnb);
                }
                // Assumes the device's tuning space is DVB-S; the cast throws otherwise, and
                // AddChannel's catch records it.
                DVBTuneRequest tuneRequest = dvbsService.GetTuneRequest((DVBSTuningSpace)device.DeviceType.TuningSpace);
                // The locator ties the request to this transponder's modulation as seen through
                // the chosen LNB.
                tuneRequest.Locator = transponder.Modulation.GetLocator(lnb);
                
                // The tuning info carries both the serialized bytes and the live request, plus the
                // transponder's network id.
                DvbTuningInfo ti = new DvbTuningInfo(device, SerializationFormat.String, SerializeTuneRequest(tuneRequest), (int)transponder.NetworkId, tuneRequest);
                ti.IsEncrypted = false;
                ti.IsSuggestedBlocked = false;
                ti.IsSubscribed = true;

                // The channel is added to the store first; UniqueId is copied from Id afterwards.
                Channel cha = new Channel();
                m_objectStore.Add(cha);
                cha.CallSign = channelName;
                cha.MatchName = CreateChannelMatchName(satellite.PositionEast, (ushort)transponder.NetworkId, (ushort)transponder.TransportStreamId, dvbsService.ServiceId, transponder.Modulation.CarrierFrequency);
                cha.ChannelType = ChannelType.CalculatedScanned;
                cha.Visibility = ChannelVisibility.Visible;
                cha.Number = channelNumber;
                cha.OriginalNumber = channelNumber;
                cha.Service = service;
                // Clearing first ensures the new channel has exactly one tuning info, the one for
                // this device.
                cha.TuningInfos.Clear();
                cha.TuningInfos.Add(ti);
                cha.UniqueId = cha.Id;
                cha.Update();
                // Binding the UId makes the next call with the same position, ids, frequency and
                // lineup take the update branch instead of creating a second channel.
                glid_uid.Target = cha;
                glid_uid.Update();
                DVBSLocator lDetails = transponder.Modulation.GetLocator(lnb);
                // A fresh locator object is requested for the transport locator; its description
                // uses the same layout as the match name.
                TransportLocator tl = new TransportLocator(lDetails, CreateTransportLocatorDescription(satellite.PositionEast, (ushort)transponder.NetworkId, (ushort)transponder.TransportStreamId, dvbsService.ServiceId, transponder.Modulation.CarrierFrequency), "00000000004294967296");
                // Adds the transport to the device's scan configuration alongside creating the
                // channel.
                device.ScanDeviceConfig.TransportLocators.Add(tl);
                lineup.AddChannel(cha);
                channelId = cha.Id;

                
            }
            return true;
        }

        /// <summary>
        /// Find-or-create keyed by satellite position, frequency and sid. Returns true whenever the
        /// satellite exists, even if the transponder id does not resolve.
        /// </summary>
        protected bool CreateDvbsService(long satelliteId, long transponderId, uint carrierFrequency, ServiceType serviceType, ushort sid, string dvbsserviceName, out long dvbsserviceId)
        {
            bool success = false;
            dvbsserviceId = 0;
            DvbsServiceType dvbtype = serviceType == ServiceType.Tv
                                ? DvbsServiceType.Tv
                                : DvbsServiceType.Radio;
            DvbsSatellite sat = GetStoredObject<DvbsSatellite>(satelliteId);
            if (sat != null)
            {
                Microsoft.MediaCenter.Store.UId dvbsservice_uid = GetDvbsServiceUId(carrierFrequency, (uint)sat.PositionEast, sid);
                // An existing service is renamed and retyped on every call. It is reattached to
                // the given transponder only when it currently has none.
                if (dvbsservice_uid.Target != null)
                {
                    dvbsserviceId = dvbsservice_uid.Target.Id;
                    DvbsService dvserv = (DvbsService)dvbsservice_uid.Target;
                    dvserv.Name = dvbsserviceName;
                    dvserv.ServiceType = dvbtype;
                    dvserv.Update();
                    //validate transponder is set
                    if (dvserv.Transponder == null)
                    {
                        DvbsTransponder trans = GetStoredObject<DvbsTransponder>(transponderId);
                        if (trans != null)
                        {
                            trans.Services.Add(dvserv);
                            trans.Update();
                        }
                    }
                }
                else
                {
                    // The new service is attached to the transponder when found, then bound to its
                    // UId; its Id is read after both steps.
                    DvbsService dvbsservice = new DvbsService(dvbsserviceName, sid, dvbtype, false);
                    DvbsTransponder trans = GetStoredObject<DvbsTransponder>(transponderId);
                    if (trans != null)
                    {
                        trans.Services.Add(dvbsservice);
                        trans.Update();
                    }
                    dvbsservice_uid.Target = dvbsservice;
                    dvbsservice_uid.Update();
                    dvbsserviceId = dvbsservice.Id;
                }
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Always returns true. An existing service found by lowercased name is reused unchanged. A
        /// new one is registered, bound to the UId and linked to an affiliate of the same name.
        /// </summary>
        protected bool CreateChannelService(string channelName, out long serviceId)
        {
            serviceId = 0;
            Microsoft.MediaCenter.Store.UId uid = GetChannelServiceUId(channelName);
            if (uid.Target != null)
            {
                serviceId = uid.Target.Id;
            }
            else
            {
                //service not found -> create it and also create affiliate
                Microsoft.MediaCenter.Guide.Service serv = new Microsoft.MediaCenter.Guide.Service(channelName, channelName);
                // The service is bound to its UId before the affiliate step so it is reused even
                // if that step adds nothing.
                m_objectStore.Add(serv);
                uid.Target = serv;
                uid.Update();
                long affiliId;
                if (CreateAffiliate(channelName, out affiliId))
                {
                    Microsoft.MediaCenter.Guide.Affiliate affiliate = GetStoredObject<Microsoft.MediaCenter.Guide.Affiliate>(affiliId);
                    if (affiliate != null)
                    {
                        serv.Affiliate = affiliate;
                        serv.Update();
                    }


                }
                serviceId = serv.Id;
            }
            return true;
        }

        /// <summary>
        /// Always returns true. Reuses the affiliate bound to the lowercased name or registers a
        /// new one with the name as given.
        /// </summary>
        protected bool CreateAffiliate(string affiliateName, out long affiliateId)
        {

            Microsoft.MediaCenter.Store.UId uid = GetAffiliateUId(affiliateName);
            if (uid.Target != null)
            {
                affiliateId = uid.Target.Id;
            }
            else
            {
                Microsoft.MediaCenter.Guide.Affiliate affiliate = new Microsoft.MediaCenter.Guide.Affiliate();
                affiliate.Name = affiliateName;
                m_objectStore.Add(affiliate);
                uid.Target = affiliate;
                uid.Update();
                affiliateId = affiliate.Id;
            }

            return true;
        }

        /// <summary>
        /// Returns false only when the satellite id does not resolve. An existing transponder at
        /// this position and frequency is returned as is, so tsid, onid and nid are only applied on
        /// creation.
        /// </summary>
        protected bool CreateTransponder(long satelliteId, ushort tsid, ushort onid, ushort nid, uint carrierFrequency, out long transponderId)
        {
            bool success = false;
            transponderId = 0;
            DvbsSatellite sat = GetStoredObject<DvbsSatellite>(satelliteId);
            if (sat != null)
            {

                Microsoft.MediaCenter.Store.UId uid = GetTransponderUId(carrierFrequency, sat.PositionEast);
                if (uid.Target != null)
                {
                    transponderId = uid.Target.Id;
                }
                else
                {

                    // Modulation uses the class constants, matching the transponder UId string.
                    DvbsModulation modi = new DvbsModulation(carrierFrequency, m_MelroRiaPolarization, m_MelroRiaSymbolRate);
                    //create transponder in database
                    DvbsTransponder trans = new DvbsTransponder(modi, tsid, onid, nid);
                    // Adding to the satellite's collection is the only registration here; the Id
                    // is read after this and the UId binding.
                    sat.Transponders.Add(trans);
                    uid.Target = trans;
                    uid.Update();

                    transponderId = trans.Id;
                }
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Reads the guide channel and recovers transport details from its match name. Success
        /// needs the channel, a first tuning info with a device, and a match name in the DVBS
        /// layout.
        /// </summary>
        public bool GetSatChannelParams(long channelId, out SatChannelDesc channelDescriptor)
        {
            bool success = false;
            channelDescriptor = new SatChannelDesc();
            channelDescriptor.channelId = channelId;
            channelDescriptor.name = String.Empty;
            channelDescriptor.number = 0;
            channelDescriptor.deviceId = 0;
            channelDescriptor.lineupId = 0;
            channelDescriptor.serviceId = 0;
            channelDescriptor.frequency = 0;
            channelDescriptor.tsid = 0;
            channelDescriptor.nid = 0;
            channelDescriptor.onid = 0;
            channelDescriptor.sid = 0;
            channelDescriptor.satelliteId = 0;

            try
            {
                Microsoft.MediaCenter.Guide.Channel channel = GetStoredObject<Microsoft.MediaCenter.Guide.Channel>(channelId);
                if (channel != null)
                {
                    channelDescriptor.name = channel.CallSign;
                    channelDescriptor.number = channel.Number;
                    if (channel.Lineup != null)
                    {
                        channelDescriptor.lineupId = channel.Lineup.Id;
                    }
                    if (channel.Service != null)
                    {
                        channelDescriptor.serviceId = channel.Service.Id;
                    }
                    // Only the first tuning info is consulted; deviceId reflects that one device
                    // even if the channel has more.
                    if (channel.TuningInfos.First != null)
                    {
                        if (channel.TuningInfos.First.Device != null)
                        {
                            Device device = channel.TuningInfos.First.Device;
                            channelDescriptor.deviceId = device.Id;
                            long positionEast;
                            // The parsed values go straight into the descriptor fields, with
                            // position kept local for the satellite search.
                            if (ParseChannelMatchName(channel.MatchName, out positionEast, out channelDescriptor.nid, out channelDescriptor.tsid, out channelDescriptor.sid, out channelDescriptor.frequency))
                            {
                                // Restores the scale AddChannel took in, e.g. 11778 becomes
                                // 11778000.
                                channelDescriptor.frequency *= 1000;
                                channelDescriptor.onid = channelDescriptor.nid;
                                // The first satellite at the parsed position is used; if none
                                // exists, satelliteId stays 0 but the call still succeeds.
                                DvbsSatellites dbSatellites = new DvbsSatellites(m_objectStore);
                                foreach (DvbsSatellite loop_satellite in dbSatellites)
                                {
                                    if (loop_satellite.PositionEast == positionEast)
                                    {
                                        //found right satellite
                                        channelDescriptor.satelliteId = loop_satellite.Id;
                                        break;
                                    }
                                }
                                success = true;

                            }

                        }
                    }
                }
            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
                success = false;
            }
            return success;

        }

        /// <summary>
        /// Succeeds only for objects whose runtime type is exactly MergedChannel; derived types and
        /// plain channels return false.
        /// </summary>
        public bool GetMergedChannelParams(long channelId, out GenericChannelDesc channelDescriptor)
        {
            bool success = false;
            channelDescriptor = new GenericChannelDesc();
            channelDescriptor.channelId = channelId;
            channelDescriptor.name = String.Empty;
            channelDescriptor.number = 0;
            channelDescriptor.lineupId = 0;
            Channel chann = GetStoredObject<Channel>(channelId);
            if (chann != null && chann.GetType() == typeof(MergedChannel))
            {

                channelDescriptor.name = chann.CallSign;
                // A blank call sign falls back to the service's call sign when a service is
                // linked.
                if (String.IsNullOrWhiteSpace(channelDescriptor.name) && chann.Service != null)
                {
                    //if service is defined use its name
                    channelDescriptor.name = chann.Service.CallSign;
                }
                channelDescriptor.number = chann.Number;
                if (chann.Lineup != null)
                {
                    channelDescriptor.lineupId = chann.Lineup.Id;
                }
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Unlike GetMergedChannelParams, this accepts any Channel, merged or not, and has no call
        /// sign fallback.
        /// </summary>
        public bool GetChannelParams(long channelId, out GenericChannelDesc channelDescriptor)
        {
            bool success = false;
            channelDescriptor = new GenericChannelDesc();
            channelDescriptor.channelId = channelId;
            channelDescriptor.name = String.Empty;
            channelDescriptor.number = 0;
            channelDescriptor.lineupId = 0;
            Channel chann = GetStoredObject<Channel>(channelId);
            if ( chann != null)
            {
                channelDescriptor.name = chann.CallSign;
                channelDescriptor.number = chann.Number;
                if (chann.Lineup != null)
                {
                    channelDescriptor.lineupId = chann.Lineup.Id;
                }
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Always switches the device to self-merge. A positive period turns on immediate and
        /// background periodic scans at that interval. Zero or negative disables every scan option
        /// and sets a fixed interval.
        /// </summary>
        public void UpdateDeviceScanProperties(long deviceId, int scan_period_seconds)
        {
            Device device = GetStoredObject<Device>(deviceId);
            if (device != null)
            {
                device.ScanDeviceConfig.ScanMergePolicy = ScanMergePolicy.SelfMerge;
                if (scan_period_seconds > 0)
                {
                    device.ScanDeviceConfig.ParasiticScanOptions = InbandLoaderOptions.BackgroundPeriodic | InbandLoaderOptions.Immediate;
                    device.ScanDeviceConfig.PeriodicScanOptions = InbandLoaderOptions.BackgroundPeriodic | InbandLoaderOptions.Immediate;
                    device.ScanDeviceConfig.UserRunScanOptions = InbandLoaderOptions.BackgroundPeriodic | InbandLoaderOptions.Immediate;
                    device.ScanDeviceConfig.PeriodicScanIntervalSeconds = scan_period_seconds;
                    device.ScanDeviceConfig.ScanMode = ScanMode.FullScan;
                }
                else
                {
                    device.ScanDeviceConfig.ParasiticScanOptions = InbandLoaderOptions.Off;
                    device.ScanDeviceConfig.PeriodicScanOptions = InbandLoaderOptions.Off;
                    device.ScanDeviceConfig.UserRunScanOptions = InbandLoaderOptions.Off;
                    device.ScanDeviceConfig.PeriodicScanIntervalSeconds = 15552000;
                    device.ScanDeviceConfig.ScanMode = ScanMode.NoScan;
                }
                // The scan config is saved before the device so the device update sees the stored
                // settings.
                device.ScanDeviceConfig.Update();
                device.Update();
            }
        }

        /// <summary>
        /// Removes the channel from the device's scanned lineup and notifies the lineup. It returns
        /// false when the device, channel or scanned lineup is missing.
        /// </summary>
        public bool DeleteChannel(long deviceId, long channelId)
        {
            bool res = false;
            try
            {
                Device device = GetStoredObject<Device>(deviceId);
                if (device != null)
                {
                    Channel channel = GetStoredObject<Channel>(channelId);
                    if (channel != null)
                    {
                        {
                            Microsoft.MediaCenter.Guide.Lineup lineup = device.ScannedLineup;
                            if (lineup != null)
                            {
                                lineup.RemoveChannel(channel);
                                lineup.NotifyChannelRemoved(channel);
                                res = true;
                            }

                        }
                    }
                }

            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Always returns true, even with no main lineup, in which case the list is empty. Only
        /// scanned, calculated-scanned and user-added channels from the main lineup's grid are
        /// listed.
        /// </summary>
        public bool GetMainChannels(out List<long> channelIds)
        {
            channelIds = new List<long>();
            long lineupId;
            if (GetMainLineup(out lineupId))
            {

                MergedLineup mainLineup = GetStoredObject<MergedLineup>(lineupId);
                if (mainLineup != null)
                {
                    foreach (Channel ch in mainLineup.GetGridChannels())
                    {
                        
                        if (ch.ChannelType == ChannelType.Scanned || ch.ChannelType == ChannelType.CalculatedScanned || ch.ChannelType == ChannelType.UserAdded)
                        {
                            channelIds.Add(ch.Id);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Lists channels of the device's scanned lineup that have at least one tuning info for
        /// this device. Success means the lineup was read, even if the list is empty.
        /// </summary>
        public bool GetDeviceChannels(long deviceId, out List<long> channelIds)
        {
            bool success = false;
            channelIds = new List<long>();
            try
            {

                Device dev = GetStoredObject<Device>(deviceId);
                if (dev != null)
                {
                    Microsoft.MediaCenter.Guide.Lineup lineup = dev.ScannedLineup;
                    if (lineup != null)
                    {
                        foreach (Channel ch in lineup.GetChannels())
                        {
                            if( ch.TuningInfos != null ) 
                            {
                                
                                foreach (Microsoft.MediaCenter.Guide.TuningInfo ti in ch.TuningInfos)
                                {
                                      // Stops at the first matching tuning info so each channel id
                                      // is added once.
                                      if (ti.Device.Id == deviceId)
                                      {
                                          channelIds.Add(ch.Id);
                                          break;
                                      }

                                }
                            }
                        }
                        success = true;
                    }
                }
            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Lists every channel of the lineup without filtering; false only when the id is not a
        /// Lineup.
        /// </summary>
        public bool GetLineupChannels(long lineupId, out List<long> channelIds)
        {
            bool success = false;
            channelIds = new List<long>();
            Microsoft.MediaCenter.Guide.Lineup lineup = GetStoredObject<Microsoft.MediaCenter.Guide.Lineup>(lineupId);
            if (lineup != null)
            {
                foreach (Channel ch in lineup.GetChannels())
                {
                    channelIds.Add(ch.Id);
                }
                success = true;
            }

            return success;

        }


        /// <summary>
        /// Marks the satellite excluded and saves it; ActivateSatellite reverses this. Nothing is
        /// removed from the store.
        /// </summary>
        public bool DeleteSatellite(long satelliteId)
        {
            bool success = false;
            DvbsSatellite sat = GetStoredObject<DvbsSatellite>(satelliteId);
            if (sat != null)
            {
                sat.Exclude = true;
                sat.Update();
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Exports the whole object store as MXF to the given path; any failure, including creating
        /// the writer, returns false with the error saved.
        /// </summary>
        public bool ExportMxf(string path)
        {
            try
            {
                using (System.Xml.XmlWriter dest = System.Xml.XmlWriter.Create(path))
                {
                    Microsoft.MediaCenter.Store.MXF.MxfExporter.Export(m_objectStore, dest, true);
                }
            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Searches devices only in enabled device groups and returns the first case-insensitive
        /// name match.
        /// </summary>
        public bool FindDevice(string name, out long deviceId)
        {
            bool success = false;
            bool deviceFound = false;
            DeviceGroups dgs = null;
            deviceId = 0;
            try
            {
                dgs = new DeviceGroups(m_objectStore);

                foreach(DeviceGroup dg in dgs)
                {
                    if (dg.IsEnabled)
                    {
                       foreach( Device dev in dg.Devices)
                       {
                            if (dev.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                            {
                                deviceId = dev.Id;
                                success = true;
                                deviceFound = true;
                                break;
                            }
                        }
                    }
                    // The inner break only leaves the device loop, so this flag ends the group
                    // loop as well.
                    if (deviceFound)
                    {
                        break;
                    }

                }

            }
            catch (Exception x )
            {
                m_lastError = x.ToString();
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Returns the name and scanned lineup id, using 0 when the device has no scanned lineup.
        /// </summary>
        public bool GetDeviceParams(long deviceId, out DeviceDescription deviceDesc)
        {
            deviceDesc = new DeviceDescription();
            try
            {
                Device device = GetStoredObject<Device>(deviceId);
                if (device == null)
                {
                    m_lastError = "Device id " + deviceId + " was not found in database";
                    return false;
                }
                deviceDesc.Name = device.Name;
                deviceDesc.lineupId = device.ScannedLineup == null ? 0 : device.ScannedLineup.Id;
            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns whatever the most recent failing call stored; it is null if no error has
        /// occurred since construction.
        /// </summary>
        public string GetLastError()
        {
            return m_lastError;
        }

        /// <summary>
        /// On failure name is empty and excluded is true, so a missing satellite reads as excluded.
        /// </summary>
        public bool GetSatelliteParams(long satelliteId, out string name, out bool excluded)
        {
            DvbsSatellite sat = null;
            name = String.Empty;
            excluded = true;
            try
            {
                sat = GetStoredObject<DvbsSatellite>(satelliteId);
                if (sat == null)
                {
                    m_lastError = "Satellite id " + satelliteId + " was not found in database";
                    return false;
                }
                name = sat.Name;
                excluded = sat.Exclude;
            }
            catch (Exception x)
            {
                m_lastError = x.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns silently, without recording an error, when the main lineup, device or lineup is
        /// missing. Otherwise the device is subscribed, the main lineup is set as primary provider
        /// of each WMIS lineup and as secondary provider of its scanned lineup, and a full merge
        /// runs.
        /// </summary>
        public void SubscribeDeviceToLineup(long deviceId, long lineupId)
        {
            long mainLineupId;
            if (GetMainLineup(out mainLineupId))
            {
                MergedLineup mainLineup = GetStoredObject<MergedLineup>(mainLineupId);
                if (mainLineup != null)
                {
                    Device device = GetStoredObject<Device>(deviceId);
                    if (device != null)
                    {
                        Microsoft.MediaCenter.Guide.Lineup lineup = GetStoredObject<Microsoft.MediaCenter.Guide.Lineup>(lineupId);
                        if (lineup != null)
                        {
                            // Subscribing first adds the lineup to WmisLineups, so the loop below
                            // includes it.
                            device.SubscribeToWmisLineup(lineup);
                            device.Update();
                            if (mainLineup != null)
                            {

                                if (device.WmisLineups != null)
                                {

                                    // Each provider change is made inside the lineup's Update
                                    // callback.
                                    foreach (Microsoft.MediaCenter.Guide.Lineup l in device.WmisLineups)
                                    {
                                        l.Update(() => l.PrimaryProvider = mainLineup);

                                    }
                                }
                                if (device.ScannedLineup != null)
                                {
                                    device.ScannedLineup.Update(() => { device.ScannedLineup.SecondaryProvider = mainLineup; });

                                }
                                device.Update();
                                // The merge runs last, after every provider link has been saved.
                                mainLineup.FullMerge(false);

                            }
                        }
                    }


                }
            }
        }


        /// <summary>
        /// The main lineup is the lineup of the first enabled device group in store order. There is
        /// no try block, so store exceptions reach the caller.
        /// </summary>
        protected bool GetMainLineup(out long lineupId)
        {
            bool success = false;
            lineupId = 0;
            DeviceGroups dgs = null;
            DeviceGroup mainDeviceGroup = null;
            dgs = new DeviceGroups(m_objectStore);

            foreach (DeviceGroup dg in dgs)
            {
                if (dg.IsEnabled)
                {
                    mainDeviceGroup = dg;
                    break;
                }
            }
            // An enabled group without a lineup also yields false; later enabled groups are not
            // tried.
            if (mainDeviceGroup != null && mainDeviceGroup.Lineup != null)
            {
                lineupId = mainDeviceGroup.Lineup.Id;
                success = true;
            }
            return success;
        }
    }
}
