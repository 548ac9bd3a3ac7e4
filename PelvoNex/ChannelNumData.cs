/*
 * Wraps a list of channel records. The editor fills it on apply and hands it out as the close
 * event's data.
 */
using System.Collections.Generic;

namespace PelvoNex
{
    public class ChannelNumData
    {
        private List<ChannelEditorParam> _channelsParam;

        public ChannelNumData()
        {
            _channelsParam = new List<ChannelEditorParam>();
        }

        public List<ChannelEditorParam> ChannelsParam
        {
            get { return _channelsParam; }
        }
    }
}
