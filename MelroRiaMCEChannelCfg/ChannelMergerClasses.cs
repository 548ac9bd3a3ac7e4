/*
 * View-model types for the channel merge page. LogicalChannel holds PhysicalChannel wrappers in an
 * observable collection and raises change notifications for its name, number and selection;
 * PhysicalChannel exposes fields of a PhysicalChannelInfo read-only and hands that same object
 * back. DeviceContent and GroupContent pair a name with plain lists of groups and channels, and
 * the two list types are empty subclasses that give the collections their own type names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace MelroRiaMCEChannelCfg
{
    /// <summary>
    /// Only IsExpanded raises a change notification; Groups is a plain List, so adding to it is not
    /// announced.
    /// </summary>
    public class DeviceContent : INotifyPropertyChanged
    {
        private String _name;
        private int _number;
        private List<GroupContent> _groups;
        private bool _isExpanded;

        public DeviceContent(String name, int deviceNum)
        {
            _name = name;
            _number = deviceNum;
            _groups = new List<GroupContent>();
        }

        public String Name
        {
            get { return _name; }
        }

        public int Number
        {
            get { return _number; }
        }

        public List<GroupContent> Groups
        {
            get { return _groups; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsExpanded"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    public class GroupContent
    {
        private string _name;
        private List<PhysicalChannel> _channels;

        public GroupContent(String name)
        {
            _name = name;
            _channels = new List<PhysicalChannel>();
        }

        public String Name
        {
            get { return _name; }
        }

        public List<PhysicalChannel> Channels
        {
            get { return _channels; }
        }

        /// <summary>
        /// The channel count as text in parentheses; three channels give "(3)".
        /// </summary>
        public String Count
        {
            get { return String.Format("({0})", _channels.Count); }
        }
    }

    /// <summary>
    /// Read-only wrapper over a PhysicalChannelInfo; GetChannelInfo returns the wrapped object
    /// itself, so what the merge page passes on refers to the same info objects it started with.
    /// </summary>
    public class PhysicalChannel
    {
        private PhysicalChannelInfo _info;
        
        public PhysicalChannel(PhysicalChannelInfo info)
        {
            _info = info;            
        }

        public String Name
        {
            get { return _info.channelName; }
        }

        public int Number
        {
            get { return _info.channelNum; }
        }

        public int DeviceNumber
        {
            get { return _info.deviceIndex; }
        }

        public PhysicalChannelInfo GetChannelInfo()
        {
            return _info;
        }
    }

    public class LogicalChannel : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises collection change notifications on each add and remove made by the merge page's
        /// split and move handlers.
        /// </summary>
        private ObservableCollection<PhysicalChannel> _physicalChannels;
        private String _channelName;
        private int _channelNum;
        private long _channelId;
        private bool _isSelected;

        public LogicalChannel(String name, long id, int number)
        {
            _channelName = name;
            _channelNum = number;
            _channelId = id;
            _physicalChannels = new ObservableCollection<PhysicalChannel>();
        }

        public String Name
        {
            get { return _channelName; }
            set
            {
                _channelName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        public int Number
        {
            get { return _channelNum; }
            set
            {
                _channelNum = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Number"));
            }
        }

        /// <summary>
        /// No setter: the ID fixed at construction is how the merge page tells predefined channels
        /// (positive) from ones it created (negative).
        /// </summary>
        public long ID
        {
            get { return _channelId; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }

        public ObservableCollection<PhysicalChannel> PhysicalChannels
        {
            get { return _physicalChannels; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    public class DeviceList : List<DeviceContent>
    {
    }

    /// <summary>
    /// Empty subclass; the merge page takes an instance from its resources and casts it to this
    /// type.
    /// </summary>
    public class LogicalChannelList : ObservableCollection<LogicalChannel>
    {
    }
}
