/*
 * Provides a list-based editor for channel numbers. The constructor copies the given channel
 * records into observable row objects held in a shared resource collection, then sorts them by
 * name. Clicking a column header re-sorts the default collection view and toggles the header
 * arrow. Digit or minus keys on an untouched row quick-assign its number, and EditBox handlers
 * switch cells into edit mode and advance the selection. Apply copies every row into new records
 * and raises ChannelNumEditorClosed with Finished. Cancel raises the same event with Canceled and
 * no data.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace PelvoNex
{
    /// <summary>
    /// One editable row: name and number raise PropertyChanged so bound cells refresh, while
    /// frequency is fixed at construction.
    /// </summary>
    class ChannelNumView : INotifyPropertyChanged
    {
        private string _channelName;
        private int _channelNumber;
        private ulong _channelFrequency;
        private bool _isEdited;

        public string Name { get => _channelName; set { _channelName = value; OnPropertyChanged(new PropertyChangedEventArgs("Name")); } }
        public int Number { get => _channelNumber; set { _channelNumber = value; OnPropertyChanged(new PropertyChangedEventArgs("Number")); } }
        /// <summary>
        /// There is no setter, so the frequency passes through the editor unchanged and is copied
        /// back as-is on apply.
        /// </summary>
        public ulong Frequency { get => _channelFrequency; }
        /// <summary>
        /// Marks a row whose number was already set by keyboard shortcut, which disables further
        /// shortcut handling for that row in ChannelKeyDown.
        /// </summary>
        public bool IsEdited { get => _isEdited; set { _isEdited = value; OnPropertyChanged(new PropertyChangedEventArgs("IsEdited")); } }

        public ChannelNumView(ulong frequency, string channelName, int channelNumber)
        {
            _channelFrequency = frequency;
            _channelName = channelName;
            _channelNumber = channelNumber;
            _isEdited = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }

    class Channels : ObservableCollection<ChannelNumView>
    {
    }

    public partial class ChannelNumEditor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Taken from the control's resources rather than created here, so the rows live in that
        /// shared instance.
        /// </summary>
        Channels _channelList;

        public event CloseChannelNumEditorHandler ChannelNumEditorClosed;

        /// <summary>
        /// The last clicked header and its direction drive the toggle: a repeat click on the same
        /// header flips direction, and a different header starts ascending.
        /// </summary>
        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;

        public ChannelNumEditor(List<ChannelEditorParam> channelParam)
        {
            InitializeComponent();

            _channelList = this.Resources["ChannelList"] as Channels;

            foreach (ChannelEditorParam cp in channelParam)
            {
                _channelList.Add(new ChannelNumView(cp.Frequency, cp.Name, cp.Number));
            }

            // Sorts the default view, not the collection itself. The header state is still null,
            // so a first click on Name yields Ascending again.
            Sort(_channelList, "Name", _lastDirection);
            channelListView.SelectedIndex = 0;
        }

        /// <summary>
        /// Example: clicking N sorts by Number ascending, clicking N again sorts descending, and
        /// then clicking Name sorts by Name ascending.
        /// </summary>
        private void ChannelListSorting(object sender, RoutedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            // Clicks that bubble up from anything other than a column header are ignored.
            if (headerClicked == null)
                return;
            // The padding header fills the space right of the last column and maps to no column.
            if (headerClicked.Role == System.Windows.Controls.GridViewColumnHeaderRole.Padding)
                return;

            ListSortDirection direction;

            if (headerClicked != _lastHeaderClicked)
                direction = ListSortDirection.Ascending;
            else
            {
                if (_lastDirection == ListSortDirection.Ascending)
                    direction = ListSortDirection.Descending;
                else
                    direction = ListSortDirection.Ascending;
            }

            // A header whose content is "N" sorts by Number; any other header sorts by Name.
            if ((string)headerClicked.Content == "N")
                Sort(lv.ItemsSource, "Number", direction);
            else
                Sort(lv.ItemsSource, "Name", direction);

            if (direction == ListSortDirection.Ascending)
                headerClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowUp"] as DataTemplate;
            else
                headerClicked.Column.HeaderTemplate = this.Resources["HeaderTemplateArrowDown"] as DataTemplate;

            // Clears the arrow from the previously sorted column so only one header shows a
            // direction.
            if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                _lastHeaderClicked.Column.HeaderTemplate = null;

            _lastHeaderClicked = headerClicked;
            _lastDirection = direction;

            // Re-sorting can move the selected row out of sight, so it is scrolled back into view.
            lv.ScrollIntoView(lv.SelectedItem);
        }

        /// <summary>
        /// A mouse press on an EditBox puts it into edit mode; EditBox ignores this when it is not
        /// editable.
        /// </summary>
        private void ChannelChanging(object sender, MouseButtonEventArgs e)
        {
            EditBox element = sender as EditBox;
            if (element != null)
                element.IsInEditMode = true;
        }

        /// <summary>
        /// Moves the selection one row down in the view's current order, so successive edits walk
        /// down the list.
        /// </summary>
        private void ChannelChanged(object sender, RoutedEventArgs args)
        {
            channelListView.SelectedIndex++;
        }

        /// <summary>
        /// Example: pressing NumPad4 on an untouched row sets Number to 4 and marks it edited, so a
        /// later 7 on that row is not handled here. D0/NumPad0 are outside the accepted ranges.
        /// Return marks the row edited without changing its number.
        /// </summary>
        private void ChannelKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ListViewItem element = sender as ListViewItem;
            ChannelNumView channel = element.Content as ChannelNumView;

            if (!channel.IsEdited)
            {
                if (e.Key == Key.Return ||
                    e.Key == Key.OemMinus || e.Key == Key.Subtract ||
                    e.Key >= Key.D1 && e.Key <= Key.D9 || e.Key >= Key.NumPad1 && e.Key <= Key.NumPad9)
                {
                    channel.IsEdited = true;

                    switch (e.Key)
                    {
                        case Key.D1:
                        case Key.NumPad1: channel.Number = 1; break;
                        case Key.D2:
                        case Key.NumPad2: channel.Number = 2; break;
                        case Key.D3:
                        case Key.NumPad3: channel.Number = 3; break;
                        case Key.D4:
                        case Key.NumPad4: channel.Number = 4; break;
                        case Key.D5:
                        case Key.NumPad5: channel.Number = 5; break;
                        case Key.D6:
                        case Key.NumPad6: channel.Number = 6; break;
                        case Key.D7:
                        case Key.NumPad7: channel.Number = 7; break;
                        case Key.D8:
                        case Key.NumPad8: channel.Number = 8; break;
                        case Key.D9:
                        case Key.NumPad9: channel.Number = 9; break;
                        case Key.Subtract:
                        // Minus assigns -1, the same lowest value EditBox accepts.
                        case Key.OemMinus: channel.Number = -1; break;
                    }

                    // Marking the key handled stops further routing of this key press.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Focusing the selected item directs keyboard input to that row's item.
        /// </summary>
        private void ChannelSelected(object sender, RoutedEventArgs e)
        {
            ListViewItem element = sender as ListViewItem;

            if (element != null)
                element.Focus();
        }

        /// <summary>
        /// Iterates the underlying collection, not the sorted view, so the output keeps insertion
        /// order regardless of the displayed sort.
        /// </summary>
        private void ApplyButtonClicked(object sender, RoutedEventArgs e)
        {
            ChannelNumData channels = new ChannelNumData();

            foreach (ChannelNumView c in _channelList)
            {
                ChannelEditorParam param = new ChannelEditorParam();
                
                param.Frequency = c.Frequency;
                param.Name = c.Name;
                param.Number = c.Number;

                channels.ChannelsParam.Add(param);
            }

            // The event is raised only when a handler is attached, with the apply button as
            // sender.
            if (ChannelNumEditorClosed != null)
                ChannelNumEditorClosed(sender, new ReturnEventArgs(Result.Finished, channels));
        }

        /// <summary>
        /// Data is null on cancel, so handlers must check Result before using it.
        /// </summary>
        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            if (ChannelNumEditorClosed != null)
                ChannelNumEditorClosed(sender, new ReturnEventArgs(Result.Canceled, null));
        }

        /// <summary>
        /// The parameter is the source collection, not a control. Its default view is shared by
        /// every control bound to it without its own view. Clearing first keeps a single sort key.
        /// </summary>
        private void Sort(object listView, string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(listView);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

    }
}
