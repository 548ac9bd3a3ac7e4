/*
 * Data holders shared between the wizard pages and the service mapper. WizardData carries the
 * device, channel and lineup lists by reference, so pages edit the same list objects.
 * LogicalChannelMap is the editable row for one new channel. ServiceMap is a read-only view of a
 * ServiceInfo tagged with its lineup name, and LineupMap groups those views under a lineup name.
 * The two list classes are ObservableCollection subclasses with parameterless constructors, which
 * lets them be declared as page resources and fetched by key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace MelroRiaMCEChannelCfg
{
    /// <summary>
    /// An immutable result and payload pair; Data is untyped, so receivers must cast it.
    /// </summary>
    public class WizardReturnEventArgs
    {
        private WizardResult _result;
        private object _data;
        
        public WizardReturnEventArgs(WizardResult result, object data)
        {
            _result = result;
            _data = data;
        }

        public WizardResult Result
        {
            get
            {
                return _result;
            }
        }

        public object Data
        {
            get
            {
                return _data;
            }
        }
    }
    
    public class WizardData
    {
        /// <summary>
        /// The lists are stored and returned as given, so every holder of this object sees the same
        /// list instances.
        /// </summary>
        private List<DeviceInfo> _devices;
        private List<LogicalChannelInfo> _logicalChannels;
        private List<LineupInfo> _services;

        public WizardData(List<DeviceInfo> devices, List<LogicalChannelInfo> logicalChannels, List<LineupInfo> services)
        {
            _devices = devices;
            _logicalChannels = logicalChannels;
            _services = services;
        }

        public List<DeviceInfo> Devices
        {
            get
            {
                return _devices;
            }
        }
        /// <summary>
        /// Callers change this list directly; ServiceMapper.OnFinish clears and refills it.
        /// </summary>
        public List<LogicalChannelInfo> LogicalChannels
        {
            get
            {
                return _logicalChannels;
            }
        }
        public List<LineupInfo> Services
        {
            get
            {
                return _services;
            }
        }
    }

    /// <summary>
    /// Row for one new channel. Only ChannelNumber, ServiceName and LineupName raise
    /// PropertyChanged; the ChannelName and WMISChannelID setters only store the value.
    /// </summary>
    public class LogicalChannelMap : INotifyPropertyChanged
    {
        private string _channelName;
        private int _channelNumber;
        private long _channelId;
        private string _serviceName;
        private long _wmisChannelId;
        private string _lineupName;
        /// <summary>
        /// Set once in the constructor and never changed; a negative value marks a channel without
        /// a number, which matching or a manual pick may fill from the service.
        /// </summary>
        private int _origChannelNumber;  // Used to get default value

        public string ChannelName
        {
            get
            {
                return this._channelName;
            }
            set
            {
                this._channelName = value;
            }
        }
        public int ChannelNumber
        {
            get
            {
                return this._channelNumber;
            }
            set
            {
                this._channelNumber = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ChannelNumber"));
            }
        }
        public int OrigChannelNumber
        {       
            get
            {
                return this._origChannelNumber;
            }
        }
        public string ServiceName
        {
            get
            {
                return this._serviceName;
            }
            set
            {
                this._serviceName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ServiceName"));
            }
        }
        public string LineupName
        {
            get
            {
                return this._lineupName;
            }
            set
            {
                this._lineupName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LineupName"));
            }
        }
        public long ID
        {
            get
            {
                return this._channelId;
            }
        }      
        public long WMISChannelID
        {
            get
            {
                return this._wmisChannelId;
            }
            set
            {
                this._wmisChannelId = value;
            }
        }
        
        /// <summary>
        /// A WMIS ID of -1 marks a row with no service; the remove handler restores the same value.
        /// </summary>
        public LogicalChannelMap(string channelName, int channelNumber, long channelId)
        {
            this._channelName = channelName;
            this._channelNumber = channelNumber;
            this._origChannelNumber = channelNumber;
            this._channelId = channelId;
            this._lineupName = null;
            this._serviceName = null;
            this._wmisChannelId = -1;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when no handler is subscribed.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
    }
    
    /// <summary>
    /// Values are read through from the wrapped ServiceInfo on each access, and no change
    /// notification is raised.
    /// </summary>
    public class ServiceMap
    {
        private ServiceInfo _serviceInfo;
        private string _lineupName;

        public string ServiceName
        {
            get
            {
                return this._serviceInfo.channelName;
            }
        }

        public int ServiceNumber
        {
            get
            {
                return this._serviceInfo.channelNumber;
            }
        }

        public long WMISChannelId
        {
            get
            {
                return this._serviceInfo.wmisChannelId;
            }
        }
        
        public string LineupName
        {
            get
            {
                return this._lineupName;
            }
        }

        /// <summary>
        /// lineupName is the owning LineupInfo's name, even for entries listed under the combined
        /// "All" lineup.
        /// </summary>
        public ServiceMap(ServiceInfo serviceInfo, string lineupName)
        {
            this._serviceInfo = serviceInfo;
            this._lineupName = lineupName;
        }
    }

    /// <summary>
    /// The Services collection is kept as given, so the same ServiceMap objects can belong to
    /// several LineupMaps.
    /// </summary>
    public class LineupMap
    {
        private string _lineupName;
        private ObservableCollection<ServiceMap> _services;

        public string LineupName
        {
            get
            {
                return this._lineupName;
            }
        }

        public ObservableCollection<ServiceMap> Services
        {
            get
            {
                return this._services;
            }
        }

        public LineupMap(string lineupName, ObservableCollection<ServiceMap> services)
        {
            this._lineupName = lineupName;
            this._services = services;
        }
    }

    public class LineupMapList : ObservableCollection<LineupMap>
    {
        public LineupMapList()
        {
        }
    }

    public class LogicalChannelMapList : ObservableCollection<LogicalChannelMap>
    {
        public LogicalChannelMapList()
        {
        }
    }
}
