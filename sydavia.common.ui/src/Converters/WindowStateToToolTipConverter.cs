/*
 * Mirrors the image converter for the maximise button's tooltip and returns a localized resource
 * string: restore-down text when the window is maximised, maximise text otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using sydavia.common.ui.Properties;

namespace sydavia.common.ui.Converters
{
    public class WindowStateToToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Null or non-WindowState input falls back to the maximise tooltip, either through
                // this null check or through the caught InvalidCastException.
                if (value == null)
                    return Resources.Maximize_ToolTip;

                var state = (WindowState)value;

                switch (state)
                {
                    case WindowState.Normal:
                    case WindowState.Minimized:
                        return Resources.Maximize_ToolTip;
                    case WindowState.Maximized:
                        return Resources.Maximize_RestoreDown_ToolTip;
                    default:
                        // Only undefined enum values escape, as an ArgumentOutOfRangeException.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (InvalidCastException)
            {
                return Resources.Maximize_ToolTip;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Supports one-way bindings only.
            throw new InvalidOperationException("WindowStateToToolTipConverter can only be used OneWay.");
        }
    }
}
