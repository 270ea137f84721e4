/*
 * Code-behind for the reject messages container view. Clicking a grid view column header sorts the
 * list's default collection view by that column, toggling direction on repeated clicks and showing
 * an arrow template on the sorted header. Two handlers forward mouse wheel movement to the nearest
 * parent ScrollViewer. A right click on a data grid column header toggles that column between Auto
 * and a narrow width. A combo box drop-down closes when the mouse leaves its popup.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Converters;

namespace Quavoria.UP.Client.WPF.View
{
    /// <summary>
    /// Interaction logic for RejectMessagesContainerView.xaml
    /// </summary>

    public partial class RejectMessagesContainerView : UserControl
    {
        /// <summary>
        /// Static, so one dictionary is shared by every instance of this view.
        /// </summary>
        public static ResourceDictionary ResourceDic { get; set; }

        public RejectMessagesContainerView()
        {
            InitializeComponent();
        }

        // variables for gridview header clicked sorting events
        GridViewColumnHeader _lastHeaderClicked = null;
        /// <summary>
        /// Together with _lastHeaderClicked, remembers the last sort so a repeated click on the
        /// same header reverses it.
        /// </summary>
        ListSortDirection _lastDirection = ListSortDirection.Ascending;
      
        // gridview column headers sorting events
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is GridViewColumnHeader headerClicked &&
                headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {


                ListSortDirection direction;
                // A different header always starts Ascending; the same header alternates. Example:
                // click A gives Ascending, A again gives Descending, then B gives Ascending.
                if (headerClicked != _lastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (_lastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                // Uses the column's binding path when it has a plain DisplayMemberBinding;
                // otherwise falls back to the header's Tag string.
                var columnBinding = (headerClicked.Column.DisplayMemberBinding as System.Windows.Data.Binding)?.Path.Path ?? headerClicked.Tag as string;

                // Sort reads this ListView's ItemsSource, so the handler must be attached to the
                // ListView itself.
                var lview = sender as ListView;

                Sort(lview, columnBinding, direction);

                if (direction == ListSortDirection.Ascending)
                {
                    // The arrow templates are looked up in this control's own resources by key.
                    headerClicked.Column.HeaderTemplate =
                      Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate =
                      Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header  
                if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                {
                    // Clears the previous header's arrow so only one column shows a sort
                    // indicator.
                    _lastHeaderClicked.Column.HeaderTemplate = null;
                }

                _lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        private void Sort(ListView lView, string sortBy, ListSortDirection direction)
        {
            // The default view is shared by all controls bound to the same source, so they all see
            // this sort order.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(lView.ItemsSource);

            // Cleared first so the list is sorted by a single column at a time.
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // scrollvieweritem doesn't capture any mouse wheel events
        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Walks up the visual tree and scrolls the parent. A positive Delta (wheel up) lowers
            // the offset, scrolling toward the top.
            var scrollParent = Models.Utility.GetVisualParent<ScrollViewer>(sender as DependencyObject);
            if (scrollParent != null)
                scrollParent.ScrollToVerticalOffset(scrollParent.VerticalOffset - e.Delta);
        }

        //Maximizes and minimalizes reject messages column width from view
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a right click toggles the width: Auto becomes 25, and any other width returns
            // to Auto.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                var curcolumn = (sender as System.Windows.Controls.Primitives.DataGridColumnHeader).Column;
                if (curcolumn.Width.IsAuto)
                {
                    curcolumn.Width = 25;
                }
                else
                {
                    curcolumn.Width = DataGridLength.Auto;
                }
            }
        }

        //when mouse leaves popup area combobox will close
        private void Popup_MouseLeave(object sender, MouseEventArgs e)
        {
            // The popup belongs to a ComboBox template, so its TemplatedParent is the combo box to
            // close.
            var parent = (sender as System.Windows.Controls.Primitives.Popup).TemplatedParent as ComboBox;
            if (parent.IsDropDownOpen == true)
            {
                parent.IsDropDownOpen = false;
            }
        }

        // scrollvieweritem doesn't capture any mouse wheel events
        private void ComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Same forwarding as for the list view, so the surrounding ScrollViewer still scrolls
            // over a combo box.
            var scrollParent = Models.Utility.GetVisualParent<ScrollViewer>(sender as DependencyObject);
            if (scrollParent != null)
                scrollParent.ScrollToVerticalOffset(scrollParent.VerticalOffset - e.Delta);
        }
    }
}
