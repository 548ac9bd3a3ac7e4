/*
 * Builds the logical channel set a wizard will hand on, from the logical channels already in the
 * wizard data plus the new physical channels of every device, and lets the user regroup and sort
 * them in a tree. The constructor flattens each device's new channels into one list; the mode
 * handlers then rebuild the shared LogicalChannelList from scratch, and the sort handler sets a
 * sort on its default view. Mouse handlers split a physical channel into its own logical channel
 * or move it onto another one. Channels created here get negative IDs from a counting-down
 * counter; the code treats ID > 0 as a predefined channel and ID < 0 as one made on this page.
 * OnNext turns the list back into LogicalChannelInfo objects and navigates to ServiceMapper, whose
 * return result is passed up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Data;

using Microsoft.MediaCenter;
using Microsoft.MediaCenter.UI;


namespace MelroRiaMCEChannelCfg
{
    public partial class ChannelMerger : PageFunction<WizardResult>
    {
        private WizardData _wizardData;
        private List<LogicalChannelInfo> _logicalChannels;
        private List<PhysicalChannelInfo> _physicalChannels;

        /// <summary>
        /// Page resource collection that every mode handler rebuilds and the split and move
        /// handlers edit; Sort and ChannelChanged work on its default view.
        /// </summary>
        private LogicalChannelList _logicalChannelList;
        /// <summary>
        /// Source of IDs for logical channels created on this page; it starts at -1 and only counts
        /// down, so created channels get -1, -2, -3 and never share an ID with each other.
        /// </summary>
        private long _channelIdCount;

        public ChannelMerger(WizardData wizardData)
        {
            InitializeComponent();

            _wizardData = wizardData;
            _logicalChannels = _wizardData.LogicalChannels;
            _channelIdCount = -1;

            _logicalChannelList = this.Resources["LogicalChannelList"] as LogicalChannelList;

            // One flat list of the new physical channels of all devices, in device order, so the
            // modes need not walk devices.
            _physicalChannels = new List<PhysicalChannelInfo>();
            foreach (DeviceInfo device in _wizardData.Devices)
            {
                foreach (PhysicalChannelInfo channelInfo in device.newChannels)
                {
                    _physicalChannels.Add(channelInfo);
                }
            }

            // Default choices: sort by name and give each physical channel its own logical
            // channel.
            sortByName.IsChecked = true;
            separateMode.IsChecked = true;
        }

        /// <summary>
        /// Rebuilds the list for the chosen radio button, matched by its Name, then selects the
        /// first tree item; an unmatched name leaves the list as it was.
        /// </summary>
        private void MergeModeSelected(Object sender, RoutedEventArgs e)
        {
            RadioButton rb = e.Source as RadioButton;

            switch (rb.Name)
            {
            case "separateMode":
                SeparateModeSelected();
                break;
            case "combineModeName":
                CombineModeNameSelected();
                break;
            case "combineModeNumber":
                CombineModeNumberSelected();
                break;
            }

            // preselect first channel
            if (channelTreeView.Items.Count > 0)
            {
                (channelTreeView.Items.GetItemAt(0) as LogicalChannel).IsSelected = true;
            }
        }

        /// <summary>
        /// Restores every existing logical channel with no physical channels attached, then gives
        /// each physical channel a new logical channel named and numbered after it. The counter is
        /// never reset, so switching modes again hands out fresh IDs.
        /// </summary>
        private void SeparateModeSelected()
        {
            _logicalChannelList.Clear();

            foreach (LogicalChannelInfo logicalChannelInfo in _logicalChannels)
            {
                _logicalChannelList.Add(new LogicalChannel(logicalChannelInfo.Name, logicalChannelInfo.ID, logicalChannelInfo.Number));
            }

            foreach (PhysicalChannelInfo info in _physicalChannels)
            {
                LogicalChannel ch = new LogicalChannel(info.channelName, GetLogicalChannelId(), info.channelNum);
                _logicalChannelList.Add(ch);
                ch.PhysicalChannels.Add(new PhysicalChannel(info));
            }
        }

        /// <summary>
        /// Two passes: first each physical channel joins the first existing logical channel whose
        /// name is exactly equal (case-sensitive); the rest are then grouped among themselves. For
        /// example, unmatched channels named A, B, A give two new logical channels, A holding two
        /// physical channels and B one. A new channel takes the name and number of the first
        /// physical channel that made it.
        /// </summary>
        private void CombineModeNameSelected()
        {
            _logicalChannelList.Clear();

            // fill in all existing logical channels
            foreach (LogicalChannelInfo logicalChannelInfo in _logicalChannels)
            {
                _logicalChannelList.Add(new LogicalChannel(logicalChannelInfo.Name, logicalChannelInfo.ID, logicalChannelInfo.Number));
            }

            // combine physical chanels on name
            List<PhysicalChannelInfo> temporaryList = new List<PhysicalChannelInfo>();
            foreach (PhysicalChannelInfo info in _physicalChannels)
            {
                bool bAdded = false;
                foreach (LogicalChannel ch in _logicalChannelList)
                {
                    if (ch.Name == info.channelName)
                    {
                        ch.PhysicalChannels.Add(new PhysicalChannel(info));
                        bAdded = true;
                        break;
                    }
                }
                if (!bAdded)
                {
                    temporaryList.Add(info);
                }
            }

            // Only channels made in this second pass are searched, since the first pass already
            // found no existing channel for these.
            List<LogicalChannel> addedChannels = new List<LogicalChannel>();
            // process others
            foreach (PhysicalChannelInfo info in temporaryList)
            {
                bool bAdded = false;
                foreach (LogicalChannel ch in addedChannels)
                {
                    if (ch.Name == info.channelName)
                    {
                        ch.PhysicalChannels.Add(new PhysicalChannel(info));
                        bAdded = true;
                        break;
                    }
                }
                if (!bAdded)
                {
                    LogicalChannel ch = new LogicalChannel(info.channelName, GetLogicalChannelId(), info.channelNum);
                    _logicalChannelList.Add(ch);
                    ch.PhysicalChannels.Add(new PhysicalChannel(info));
                    addedChannels.Add(ch);
                }
            }
        }

        /// <summary>
        /// Same two passes as the name mode, but matching on channel number: in the first pass any
        /// physical channel with an existing logical channel's number joins it,
        /// Constants.SystemChannelNumber included.
        /// </summary>
        private void CombineModeNumberSelected()
        {
            _logicalChannelList.Clear();

            // fill in all existing logical channels
            foreach (LogicalChannelInfo logicalChannelInfo in _logicalChannels)
            {
                _logicalChannelList.Add(new LogicalChannel(logicalChannelInfo.Name, logicalChannelInfo.ID, logicalChannelInfo.Number));
            }

            // combine physical chanels on number
            List<PhysicalChannelInfo> temporaryList = new List<PhysicalChannelInfo>();
            foreach (PhysicalChannelInfo info in _physicalChannels)
            {
                bool bAdded = false;
                foreach (LogicalChannel ch in _logicalChannelList)
                {
                    if (ch.Number == info.channelNum)
                    {
                        ch.PhysicalChannels.Add(new PhysicalChannel(info));
                        bAdded = true;
                        break;
                    }
                }
                if (!bAdded)
                {
                    temporaryList.Add(info);
                }
            }

            // process others
            List<LogicalChannel> addedChannels = new List<LogicalChannel>();
            foreach (PhysicalChannelInfo info in temporaryList)
            {
                bool bAdded = false;
                foreach (LogicalChannel ch in addedChannels)
                {
                    // Here channels numbered Constants.SystemChannelNumber are never grouped, so
                    // each one gets its own new logical channel, while other channels sharing a
                    // number share one.
                    if (info.channelNum != Constants.SystemChannelNumber && ch.Number == info.channelNum)
                    {
                        ch.PhysicalChannels.Add(new PhysicalChannel(info));
                        bAdded = true;
                        break;
                    }
                }
                if (!bAdded)
                {
                    LogicalChannel ch = new LogicalChannel(info.channelName, GetLogicalChannelId(), info.channelNum);
                    _logicalChannelList.Add(ch);
                    ch.PhysicalChannels.Add(new PhysicalChannel(info));
                    addedChannels.Add(ch);
                }
            }
        }

        /// <summary>
        /// The strings passed to Sort must match the LogicalChannel property names Name and Number.
        /// </summary>
        private void SortModeSelected(Object sender, RoutedEventArgs e)
        {
            RadioButton rb = e.Source as RadioButton;

            switch (rb.Name)
            {
            case "sortByName":
                Sort("Name");
                break;
            case "sortByNumber":
                Sort("Number");
                break;
            }
        }

        /// <summary>
        /// On a left click on a physical channel, moves it into a new logical channel of its own.
        /// It moves if its logical channel holds others, or if it is the last one on a channel with
        /// ID &gt; 0, which then stays in the list empty; the last one on a channel made here is
        /// left alone, as splitting would just swap one single-channel logical channel for another.
        /// </summary>
        private void ChannelSplit(Object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                TreeViewItem item = sender as TreeViewItem;
                PhysicalChannel pch = item.Header as PhysicalChannel;
                if (pch != null)
                {
                    LogicalChannel treeViewLogicalChannel = GetTreeViewLogicalChannel(pch);
                    if (treeViewLogicalChannel != null)
                    {
                        if (treeViewLogicalChannel.PhysicalChannels.Count > 1)
                        {
                            // create new logical channel and move physical channel to it
                            treeViewLogicalChannel.PhysicalChannels.Remove(pch);
                            AddNewLogicalChannel(pch);
                        }
                        else if (treeViewLogicalChannel.ID > 0)
                        {   
                        // last physical channel on a predefined logical channel - move it to a new channel
                            treeViewLogicalChannel.PhysicalChannels.Remove(pch);
                            AddNewLogicalChannel(pch);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the tree's selected physical channel onto the logical channel whose item got the
        /// mouse event. A channel made here (ID &lt; 0) that is left empty is removed from the
        /// list; one with ID &gt; 0 stays, empty, and is still passed on by OnNext.
        /// </summary>
        private void ChannelCombine(Object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;

            LogicalChannel logicalChannel = item.Header as LogicalChannel;
            if (logicalChannel != null)
            {
                PhysicalChannel pch = channelTreeView.SelectedItem as PhysicalChannel;
                if (pch != null)
                {
                    LogicalChannel treeViewLogicalChannel = GetTreeViewLogicalChannel(pch);
                    if (treeViewLogicalChannel != null && logicalChannel != treeViewLogicalChannel)
                    {
                        // delete last physical channel on it
                        // if last physical channel on a predefined logical channel - position are the same, do nothing
                        // otherwise we have to delete it
                        treeViewLogicalChannel.PhysicalChannels.Remove(pch);
                        if (treeViewLogicalChannel.PhysicalChannels.Count == 0 && treeViewLogicalChannel.ID < 0)
                        {
                            _logicalChannelList.Remove(treeViewLogicalChannel);
                        }

                        // move physical channel to new channel
                        logicalChannel.PhysicalChannels.Add(pch);
                        // Selecting the target keeps the selection on the channel that just
                        // received the physical channel.
                        logicalChannel.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the clicked EditBox into edit mode only when its Tag equals the selected logical
        /// channel's ID and that channel was made here (ID &lt; 0), so predefined channels are not
        /// edited this way. Tag is unboxed as long, so it must hold a boxed long.
        /// </summary>
        private void ChannelChanging(Object sender, MouseButtonEventArgs e)
        {
            LogicalChannel selectedChannel = channelTreeView.SelectedItem as LogicalChannel;
            if (selectedChannel != null)
            {
                PelvoNex.EditBox tb = e.Source as PelvoNex.EditBox;
                if (tb != null)
                {
                    if (selectedChannel.ID == (long)tb.Tag)
                    {
                        if (selectedChannel.ID < 0 && tb.IsEditable)
                        {
                            tb.IsInEditMode = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// After an edit, refreshes the default view so the current sort takes the changed name or
        /// number into account, then selects the channel again.
        /// </summary>
        private void ChannelChanged(Object sender, RoutedEventArgs e)
        {
            LogicalChannel selectedChannel = channelTreeView.SelectedItem as LogicalChannel;
            if (selectedChannel != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(_logicalChannelList);
                view.Refresh();

                selectedChannel.IsSelected = true;
            }
        }

        private void ScrollItemSelected(Object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;
            if (item != null)
            {
                item.BringIntoView();
            }
        }

        /// <summary>
        /// Replaces any earlier sort with one ascending sort on the given property and refreshes
        /// the view at once.
        /// </summary>
        private void Sort(string sortBy)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(_logicalChannelList);
            view.SortDescriptions.Clear();

            SortDescription sorter = new SortDescription(sortBy, ListSortDirection.Ascending);
            view.SortDescriptions.Add(sorter);

            view.Refresh();
        }

        /// <summary>
        /// Copies each logical channel into a new LogicalChannelInfo in collection order, not the
        /// view's sort order, attaching the original info objects of its physical channels.
        /// ServiceMapper's return is routed through WizardFinished, so this page ends with whatever
        /// result the later pages give.
        /// </summary>
        private void OnNext(Object sender, RoutedEventArgs e)
        {
            List<LogicalChannelInfo> wizardLogicalChannels = new List<LogicalChannelInfo>();
            foreach (LogicalChannel ch in _logicalChannelList)
            {
                LogicalChannelInfo info = new LogicalChannelInfo(ch.Name, ch.ID, ch.Number);
                foreach (PhysicalChannel pch in ch.PhysicalChannels)
                {
                    info.physChannels.Add(pch.GetChannelInfo());
                }
                wizardLogicalChannels.Add(info);
            }

            ServiceMapper serviceMapper = new ServiceMapper(_wizardData, wizardLogicalChannels);
            serviceMapper.Return += new ReturnEventHandler<WizardResult>(WizardFinished);
            this.NavigationService.Navigate(serviceMapper);
        }

        /// <summary>
        /// Ends this page with Canceled and builds no channel data.
        /// </summary>
        private void OnCancel(Object sender, RoutedEventArgs e)
        {
            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
        }

        private void WizardFinished(Object sender, ReturnEventArgs<WizardResult> e)
        {
            OnReturn(e);
        }

        /// <summary>
        /// Linear scan for the first logical channel holding this exact object; PhysicalChannel
        /// does not override Equals, so Contains compares references. Returns null if none holds
        /// it.
        /// </summary>
        private LogicalChannel GetTreeViewLogicalChannel(PhysicalChannel pch)
        {
            foreach (LogicalChannel ch in _logicalChannelList)
            {
                if (ch.PhysicalChannels.Contains(pch))
                {
                    return ch;
                }
            }

            return null;
        }

        /// <summary>
        /// New logical channel named and numbered after the physical channel, with a fresh negative
        /// ID, selected so it is the current item.
        /// </summary>
        private void AddNewLogicalChannel(PhysicalChannel pch)
        {
            LogicalChannel ch = new LogicalChannel(pch.Name, GetLogicalChannelId(), pch.Number);
            _logicalChannelList.Add(ch);
            ch.PhysicalChannels.Add(pch);
            ch.IsSelected = true;
        }

        /// <summary>
        /// Post-decrement: returns the current value, for example -1, and leaves -2 for the next
        /// call.
        /// </summary>
        private long GetLogicalChannelId()
        {
            return _channelIdCount--;
        }
    }
}
