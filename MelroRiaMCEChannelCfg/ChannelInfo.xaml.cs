/*
 * Fills the DeviceList resource from the page's XAML with one expanded entry per device, each
 * holding five channel groups in a fixed order, built from WizardData. Next navigates to
 * ChannelMerger with the same data and passes its result back as this page's own. Cancel returns
 * Canceled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Navigation;

namespace MelroRiaMCEChannelCfg
{
    // The wizard's first page: each device with its channels grouped as All, Old, New, Changed and Deleted.
    public partial class ChannelInfo : PageFunction<WizardResult>
    {
        private WizardData _wizardData;

        public ChannelInfo(WizardData wizardData)
        {
            InitializeComponent();

            _wizardData = wizardData;
            DeviceList deviceList = this.Resources["DeviceList"] as DeviceList;
            foreach (DeviceInfo device in _wizardData.Devices)
            {
                DeviceContent content = new DeviceContent(device.Name, device.Number);
                content.Groups.Add(MakeGroup(Constants.AllGroup, device.allChannels));
                content.Groups.Add(MakeGroup(Constants.OldGroup, device.oldChannels));
                content.Groups.Add(MakeGroup(Constants.NewGroup, device.newChannels));
                content.Groups.Add(MakeGroup(Constants.ChangeGroup, device.changeChannels));
                content.Groups.Add(MakeGroup(Constants.DelGroup, device.delChannels));
                content.IsExpanded = true;
                deviceList.Add(content);
            }
        }

        /// <summary>
        /// Each PhysicalChannelInfo is wrapped in a PhysicalChannel, and an empty list still gives
        /// a group, shown empty.
        /// </summary>
        private static GroupContent MakeGroup(String name, List<PhysicalChannelInfo> channels)
        {
            GroupContent group = new GroupContent(name);
            foreach (PhysicalChannelInfo info in channels)
            {
                group.Channels.Add(new PhysicalChannel(info));
            }
            return group;
        }

        private void OnNext(Object sender, RoutedEventArgs e)
        {
            ChannelMerger merger = new ChannelMerger(_wizardData);
            // ChannelMerger's result comes back through WizardFinished and is returned unchanged,
            // so whoever started this page sees the last page's result.
            merger.Return += new ReturnEventHandler<WizardResult>(WizardFinished);
            this.NavigationService.Navigate(merger);
        }

        private void OnCancel(Object sender, RoutedEventArgs e)
        {
            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
        }

        private void WizardFinished(Object sender, ReturnEventArgs<WizardResult> e)
        {
            OnReturn(e);
        }
    }
}
