/*
 * Holds one channel's frequency, number and name. The channel editor reads a list of these to
 * build its rows and fills new ones when changes are applied.
 */
namespace PelvoNex
{
    public class ChannelEditorParam
    {
        private ulong _frequency;
        private int _channelNumber;
        private string _channelName;

        public ulong Frequency
        {
            get { return _frequency; }
            set { _frequency = value; }
        }
        public int Number
        {
            get { return _channelNumber; }
            set { _channelNumber = value; }
        }
        public string Name
        {
            get { return _channelName; }
            set { _channelName = value; }
        }

        public ChannelEditorParam()
        {
        }
    }
}
