using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace sydavia.asdu.ui.View.Configuration
{
    /// <summary>
    /// Attached property that lets columns with an automatic width share the free width of a
    /// ListView.
    /// </summary>
    public class ListViewColumns : DependencyObject
    {
        // Using a DependencyProperty as the backing store for Stretch.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.RegisterAttached("Stretch", typeof(bool), typeof(ListViewColumns), new UIPropertyMetadata(true, null, OnCoerceStretch));

        public static bool GetStretch(DependencyObject obj)
        {
            return (bool)obj.GetValue(StretchProperty);
        }

        public static void SetStretch(DependencyObject obj, bool value)
        {
            obj.SetValue(StretchProperty, value);
        }

        /// <summary>
        /// Coercion is used as the hook to attach handlers; it throws for anything but a ListView,
        /// and each coercion adds the handlers again.
        /// </summary>
        public static object OnCoerceStretch(DependencyObject source, object value)
        {
            if (!(source is ListView list))
            {
                throw new ArgumentException("This property may only be used on ListViews");
            }

            list.Loaded += ListViewLoaded;
            list.SizeChanged += ListViewSizeChanged;

            return value;
        }
        /// <summary>
        /// Resizing before load is skipped because column widths are not measured yet.
        /// </summary>
        private static void ListViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is ListView list && list.IsLoaded)
            {
                SetColumnWidths(list);
            }
        }

        private static void ListViewLoaded(object sender, RoutedEventArgs e)
        {
            SetColumnWidths(sender as ListView);
        }

        /// <summary>
        /// Star columns are those whose Width is not a non-negative number, such as Auto (NaN). The
        /// list is kept in the ListView Tag, so Tag must not be used for anything else.
        /// </summary>
        private static void SetColumnWidths(ListView listView)
        {
            System.Collections.Generic.List<GridViewColumn> starColumns = listView.Tag as List<GridViewColumn>;

            // Tally the size of all the columns that don't have a star width
            double fixedColumnsTotalWidth = 0;

            if (!(listView.View is GridView gridView))
            {
                return;
            }

            // The first time, fill the list of star width columns.
            if (starColumns == null)
            {
                starColumns = new List<GridViewColumn>();

                foreach (GridViewColumn column in gridView.Columns)
                {
                    // NaN fails this test, so Auto columns are collected as star columns.
                    if (!(column.Width >= 0))
                    {
                        starColumns.Add(column);
                    }
                    else
                    {
                        fixedColumnsTotalWidth += column.ActualWidth;
                    }
                }
            }
            // After the first time, measure all columns, except the star width ones
            else
            {
                // Star columns are remembered because their Width becomes a number after the first
                // pass and would no longer be detected.
                foreach (GridViewColumn column in gridView.Columns)
                {
                    if (starColumns.Contains(column) == false)
                    {
                        fixedColumnsTotalWidth += column.ActualWidth;
                    }
                }
            }

            // Set the star width columns to share the available space
            foreach (GridViewColumn column in starColumns)
            {
                // Example: 600 wide, fixed columns 200, two star columns give 200 each, set to
                // 190. The 10 margin stops a horizontal scroll bar appearing.
                double singleColumnWidth = (listView.ActualWidth - fixedColumnsTotalWidth) / starColumns.Count;
                // Under 10 per column the width is left unchanged rather than made negative.
                if (singleColumnWidth >= 10)
                {
                    column.Width = singleColumnWidth - 10;
                }
            }

            // Keep the star width columns in the tag for the next time.
            listView.Tag = starColumns;
        }
    }
}
