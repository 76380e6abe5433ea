/*
 * Shows the event list sorted newest first. When the view model adds the item it marks as
 * NextPageEvent, the page scrolls to that item and focuses it after layout. Columns resize to fit
 * when the list scrolls vertically. On unload, the page detaches its handlers and disposes and
 * clears its view model.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using sydavia.asdu.ui.ViewModel.Configuration;

namespace sydavia.asdu.ui.View.Configuration
{
    public partial class EventViewerPage
    {
        public EventViewerPage()
        {
            InitializeComponent();
            // ViewModel and the list's ItemsSource are read right after InitializeComponent, so
            // the DataContext must already be set by then.
            CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(EventListView.ItemsSource);
            view.SortDescriptions.Add(new SortDescription("Date", ListSortDirection.Descending));


            ViewModel.Events.CollectionChanged += Events_CollectionChanged;
            Unloaded += EventViewerPage_Unloaded;
        }

        private EventViewerViewModel ViewModel => DataContext as EventViewerViewModel;
        private void Events_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only an Add whose first new item is NextPageEvent leads to scrolling; all other
            // changes are ignored.
            if (e.Action != NotifyCollectionChangedAction.Add)
            {
                return;
            }

            if (ViewModel.NextPageEvent != e.NewItems[0])
            {
                return;
            }

            // Background priority defers the work until the new item has been laid out.
            // NextPageEvent is read again because it may have changed by then.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                if (ViewModel.NextPageEvent == null)
                {
                    return;
                }

                EventListView.ScrollIntoView(ViewModel.NextPageEvent);
                // If no container was generated for the item, focus is skipped.
                if (!(EventListView.ItemContainerGenerator.ContainerFromItem(ViewModel.NextPageEvent) is UIElement itemContainer))
                {
                    return;
                }

                itemContainer.Focus();
            }));
        }
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Horizontal-only scrolling leaves the column widths alone.
            if (e.VerticalChange != 0)
            {
                AutoResizeGridViewColumns(EventListView.View as GridView);
            }
        }

        private void EventViewerPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing both handlers keeps the view model's collection from holding on to this
            // page after it is unloaded.
            Unloaded -= EventViewerPage_Unloaded;

            ViewModel.Events.CollectionChanged -= Events_CollectionChanged;
            (DataContext as IDisposable)?.Dispose();
            DataContext = null;
        }

        private void AutoResizeGridViewColumns(GridView view)
        {
            foreach (GridViewColumn col in view?.Columns)
            {
                // Setting the actual width and then NaN makes the column measure again to fit its
                // content, even when its width was already NaN.
                col.Width = col.ActualWidth;
                col.Width = double.NaN;
            }
        }
    }
}
