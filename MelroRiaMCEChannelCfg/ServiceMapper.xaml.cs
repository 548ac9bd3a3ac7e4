/*
 * Lets the user link each new logical channel to a broadcast service, either automatically by name
 * or number or by hand. The constructor builds one entry per lineup plus an extra "All" entry that
 * holds every service. It keeps the new channels (negative ID) apart from the full channel list.
 * The match-mode handlers rebuild the shared channel map list from the new channels, and the mouse
 * handlers then attach or detach a service on single rows. Header clicks and lineup changes
 * re-sort through the collections' default views, and finishing copies the chosen WMIS IDs back
 * into the wizard data before returning to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Navigation;
using System.Windows.Media.Animation;

namespace MelroRiaMCEChannelCfg
{
    public partial class ServiceMapper : PageFunction<WizardResult>
    {
        #region private members
        /// <summary>
        /// Shared with the caller; OnFinish clears and refills its LogicalChannels list in place.
        /// </summary>
        private WizardData _wizardData = null;
        /// <summary>
        /// Both map lists are instances declared in the page resources and fetched by key in the
        /// constructor; the channel list is the row source that every match mode clears and
        /// refills.
        /// </summary>
        private LogicalChannelMapList _logicalChannelMapList = null;
        private LineupMapList _lineupMapList = null;
        /// <summary>
        /// Subset of _allLogicalChannels with negative IDs; only these channels get rows that can
        /// be mapped.
        /// </summary>
        private List<LogicalChannelInfo> _newLogicalChannels = null;
        private List<LogicalChannelInfo> _allLogicalChannels = null;
        private List<LineupInfo> _services = null;
        /// <summary>
        /// Header that currently shows a sort arrow, together with its direction; a repeated click
        /// on the same header flips the direction.
        /// </summary>
        private GridViewColumnHeader _channelsLastHeaderClicked;
        private ListSortDirection _channelsLastDirection;
        private GridViewColumnHeader _servicesLastHeaderClicked;
        /// <summary>
        /// Property path of the last services sort, kept so the same sort can be applied again to
        /// another lineup's collection after the combo box changes.
        /// </summary>
        private string _servicesLastPath;
        private ListSortDirection _servicesLastDirection;
        #endregion
        #region .ctor
        public ServiceMapper(WizardData wizardData, List<LogicalChannelInfo> logicalChannel)
        {
            InitializeComponent();
            
            _wizardData = wizardData;
            _services = _wizardData.Services;
            _allLogicalChannels = logicalChannel;            

            _channelsLastHeaderClicked = null;
            _channelsLastDirection = ListSortDirection.Ascending;

            _servicesLastHeaderClicked = null;
            _servicesLastDirection = ListSortDirection.Ascending;
            _servicesLastPath = "ServiceName";

            // Fetched before the loops below, because those loops fill the lineup list.
            _logicalChannelMapList = this.Resources["LogicalChannelMapList"] as LogicalChannelMapList;
            _lineupMapList = this.Resources["LineupMapList"] as LineupMapList;

            // Filter only new channels
            _newLogicalChannels = new List<LogicalChannelInfo>();
            foreach (LogicalChannelInfo newChannel in logicalChannel)
            {
                // Example: channels with IDs 5, -1 and -3 leave two entries here, for -1 and -3.
                if (newChannel.ID < 0L)
                {
                    _newLogicalChannels.Add(newChannel);
                }
            }

            // Build the list with all lineups, containing their
            // services
            ObservableCollection<ServiceMap> lineups = new ObservableCollection<ServiceMap>();
            foreach (LineupInfo lineupInfo in _services)
            {
                // Each ServiceMap goes into its own lineup's collection and into the combined
                // collection, so the same object appears under its lineup and under "All".
                ObservableCollection<ServiceMap> services = new ObservableCollection<ServiceMap>();
                foreach (ServiceInfo serviceInfo in lineupInfo.services)
                {
                    ServiceMap map = new ServiceMap(serviceInfo, lineupInfo.Name);
                    services.Add(map);
                    lineups.Add(map);
                } // foreach

                _lineupMapList.Add(new LineupMap(lineupInfo.Name, services));
            }

            // The combined lineup is added last and selected by default, so matching first
            // searches every service of every lineup.
            LineupMap lineupMap = new LineupMap(Constants.AllLineup, lineups);
            _lineupMapList.Add(lineupMap);

            // Default settings
            comboBox.SelectedItem = lineupMap;
            // Name matching is the initial mode.
            matchNameMode.IsChecked = true; 
            
            // Each sort description is attached to the collection's default view, so later Clear
            // and Add calls on the same collection keep this order.
            Sort(this._lineupMapList, "LineupName", ListSortDirection.Ascending);
            Sort(this._logicalChannelMapList, "ChannelName", this._channelsLastDirection);
            // Applies the initial ascending ServiceName sort to whatever collection the services
            // list view currently shows.
            Sort(this.servicesListView.ItemsSource, this._servicesLastPath, this._servicesLastDirection);            
        }
        #endregion
        #region event handlers
        /// <summary>
        /// Match rule handler.
        /// </summary>
        private void MatchModeSelected(object sender, RoutedEventArgs e)
        {
            RadioButton src = e.Source as RadioButton;
            // Dispatch is keyed on the control's Name; a source with any other name does nothing.
            switch (src.Name)
            {
                case "matchNameMode":
                    MatchNameSelected();
                    break;

                case "matchNumberMode":
                    MatchNumberSelected();
                    break;

                case "noMatchMode":
                    NoMatchSelected();
                    break;

                default:
                    break;
            }
        }

        private void MatchNameSelected()
        {        
            // Only the lineup chosen in the combo box is searched, so picking a single lineup
            // narrows the candidates.
            LineupMap currentSelected = comboBox.SelectedItem as LineupMap;           
            // Clearing discards any manual assignments, and every new channel gets a fresh,
            // unmapped row.
            this._logicalChannelMapList.Clear();
            
            foreach (LogicalChannelInfo channel in _newLogicalChannels)
            {              
                LogicalChannelMap chMap = new LogicalChannelMap(channel.Name, channel.Number, channel.ID);
                _logicalChannelMapList.Add(chMap);

                foreach (ServiceMap service in currentSelected.Services)
                {
                    // Plain string equality, so the match is case-sensitive: "News" matches "News"
                    // but not "news". The break means the first matching service in the lineup
                    // wins.
                    if (channel.Name == service.ServiceName)
                    {                      
                        chMap.ServiceName = service.ServiceName;
                        chMap.WMISChannelID = service.WMISChannelId;
                        chMap.LineupName = service.LineupName;
                        // Only a channel without its own number (original below zero, e.g. -1)
                        // takes the service's number; a channel numbered 7 keeps 7.
                        if (chMap.OrigChannelNumber < 0)
                        {
                            chMap.ChannelNumber = service.ServiceNumber;
                        }
                        break;
                    } // if
                } // foreach
            } // foreach           
        }

        private void MatchNumberSelected()
        {
            LineupMap currentSelected = comboBox.SelectedItem as LineupMap;
            this._logicalChannelMapList.Clear();
            
            foreach (LogicalChannelInfo channel in _newLogicalChannels)
            {                
                LogicalChannelMap chMap = new LogicalChannelMap(channel.Name, channel.Number, channel.ID);
                _logicalChannelMapList.Add(chMap);

                // Channels numbered 0 or below are never matched by number and keep empty service
                // fields.
                if (channel.Number > 0)
                {
                    foreach (ServiceMap service in currentSelected.Services)
                    {
                        // The channel number is not copied here, because on a match it already
                        // equals the service number.
                        if (channel.Number == service.ServiceNumber)
                        {                        
                            chMap.ServiceName = service.ServiceName;
                            chMap.WMISChannelID = service.WMISChannelId;
                            chMap.LineupName = service.LineupName;
                            break;
                        } // if
                    } // foreach
                } // if
            } // foreach
        }

        private void NoMatchSelected()
        {
            this._logicalChannelMapList.Clear();
            
            // Rows keep the constructor defaults: null service and lineup names and WMIS ID -1.
            foreach (LogicalChannelInfo channel in _newLogicalChannels)
            {
                LogicalChannelMap chMap = new LogicalChannelMap(channel.Name, channel.Number, channel.ID);
                _logicalChannelMapList.Add(chMap);
            }
        }

        /// <summary>
        /// Put double-clicked service to the list box "Name" of Service To Channel Mapping group box
        /// and assign the appropriate values to the matched logical channel
        /// </summary>
        private void AddServiceToChannelMapList(object sender, MouseButtonEventArgs e)
        {
            // Only the left button acts. The target is the row selected in the channels list, so a
            // channel must be selected before a service is clicked.
            if (e.ChangedButton == MouseButton.Left)
            {               
                LogicalChannelMap chTarget = this.channelsListView.SelectedItem as LogicalChannelMap;
                if (chTarget != null)
                {
                    // The handler is attached to the service list items; sender is the clicked
                    // ListViewItem and its Content is the service data item.
                    ServiceMap service = (sender as ListViewItem).Content as ServiceMap;
                    if (service != null)
                    {                       
                        chTarget.ServiceName = service.ServiceName;
                        chTarget.WMISChannelID = service.WMISChannelId;
                        chTarget.LineupName = service.LineupName;

                        // Same rule as name matching: only a channel with no original number takes
                        // the service's number.
                        if (chTarget.OrigChannelNumber < 0)
                        {
                            chTarget.ChannelNumber = service.ServiceNumber;                            
                        }    
                    } // if
                } // if               
            } // if
        }
        
        /// <summary>
        /// Reset the cell "Name" for the selected logical element to its default value
        /// </summary>
        private void RemoveServiceFromChannelMapList(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Unlike the add handler, this resets the clicked row itself, whatever row is
                // selected.
                LogicalChannelMap chSource = (sender as ListViewItem).Content as LogicalChannelMap;
                if (chSource != null)
                {
                    // Restores the state set at construction: the original number, null names and
                    // WMIS ID -1, which OnFinish then writes back as -1.
                    chSource.ChannelNumber = chSource.OrigChannelNumber;
                    chSource.ServiceName = null;
                    chSource.WMISChannelID = -1L;
                    chSource.LineupName = null;                                
                } // if
            } // if
        }

        /// <summary>
        /// Lineup dropdown selection changed
        /// </summary>
        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.servicesListView.ItemsSource != null)
            {
                // Each collection has its own default view, so a sort set on the previous lineup's
                // collection does not carry over; the remembered path and direction are applied
                // again here.
                Sort(this.servicesListView.ItemsSource, this._servicesLastPath, this._servicesLastDirection);
                // Scroll to top after comboBox.SelectionChanged
                if (this.servicesListView.Items.Count > 0)
                {
                    this.servicesListView.ScrollIntoView(this.servicesListView.Items.GetItemAt(0));                
                }
            }
        }

        /// <summary>
        /// Sort the elements displayed in the channels list view
        /// </summary>
        private void ChannelsListViewSorting(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
           
            if (header != null)
            {
                // The padding header is the filler to the right of the last column and has no
                // column to sort.
                if (header.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    // Example: the first click on Name sorts ascending, a second click on Name
                    // sorts descending, and a later click on Number starts again at ascending.
                    if (header != this._channelsLastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (this._channelsLastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // The sort key is the column's DisplayMemberBinding path, such as
                    // "ChannelName", so it must name a property of the row items.
                    Binding columnBinding = header.Column.DisplayMemberBinding as Binding;
                    string sortBy = columnBinding.Path.Path;

                    Sort(this.channelsListView.ItemsSource, sortBy, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        header.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        header.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header  
                    if (this._channelsLastHeaderClicked != null && this._channelsLastHeaderClicked != header)
                    {
                        // Clearing the template removes the arrow, so only the active sort column
                        // shows one.
                        this._channelsLastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    this._channelsLastHeaderClicked = header;
                    this._channelsLastDirection = direction;
                }
            }
        }
        
        /// <summary>
        /// Sort the elements displayed in the services list view
        /// </summary>
        private void ServicesListViewSorting(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;

            if (header != null)
            {
                if (header.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    // Same toggle rule as the channels list, with separate state so the two lists
                    // sort independently.
                    if (header != this._servicesLastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (this._servicesLastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    Binding columnBinding = header.Column.DisplayMemberBinding as Binding;                    
                    // Stored before sorting so that a later lineup change can apply this column
                    // again.
                    this._servicesLastPath = columnBinding.Path.Path;
                    Sort(this.servicesListView.ItemsSource, this._servicesLastPath, direction);                    

                    if (direction == ListSortDirection.Ascending)
                    {
                        header.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        header.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header  
                    if (this._servicesLastHeaderClicked != null && this._servicesLastHeaderClicked != header)
                    {
                        this._servicesLastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    this._servicesLastHeaderClicked = header;
                    this._servicesLastDirection = direction;
                }
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Discard the changes
        /// </summary> 
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Returns Canceled to the page that navigated here, without touching the wizard data.
            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
        }

        /// <summary>
        ///  Fill WizardData structure and return flow
        /// </summary> 
        private void OnFinish(object sender, RoutedEventArgs e)
        {           
            // The list is rebuilt from _allLogicalChannels, so its order follows that list.
            _wizardData.LogicalChannels.Clear();// Delete any existing first(there might have been new channels matches added)
           
            // Update WMIS ID only for channels which are in the mapping list
            foreach (LogicalChannelInfo channel in _allLogicalChannels)
            {
                foreach (LogicalChannelMap channelMap in _logicalChannelMapList)
                {
                    // Rows are matched to channels by ID; only new channels have rows.
                    if (channel.ID == channelMap.ID)
                    {
                        channel.WMISChannelID = channelMap.WMISChannelID;
                        break;
                    }
                }

                // Every channel is added back, matched or not. Channels without a row keep their
                // existing WMISChannelID, and unmatched new channels carry -1 from their row.
                _wizardData.LogicalChannels.Add(channel);
            }

            // Hands Finished to the calling page; the result data travels in the shared
            // WizardData.
            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Finished));
        }

        /// <summary>
        /// Sort the elements displayed in the list view
        /// </summary>
        private void Sort(object listView, string sortBy, ListSortDirection direction)
        {
            // The default view is the one WPF shares for this collection, so sorting it changes
            // what every control bound to that collection shows.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(listView);

            // Clearing first keeps a single sort key; otherwise each call would add another,
            // lower-priority key.
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }        

        #endregion


    } // class
} // namespace
