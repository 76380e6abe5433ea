/*
 * Maps a window's state to the pack URI string of the maximise-button image. Maximised windows get
 * the restore-down image, and every other state gets the maximise image.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace sydavia.common.ui.Converters
{
    public class WindowStateToImageSourceUriConverter : IValueConverter
    {
        private const string WindowMaximizePng = "pack://application:,,,/sydavia.common.ui;component/Images/window-maximize.png";
        private const string WindowRestoreDownPng = "pack://application:,,,/sydavia.common.ui;component/Images/window-restoredown.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Null falls back to the maximise image, and so does any value that is not a
                // WindowState, because the unboxing cast throws an InvalidCastException that is
                // caught below.
                if (value == null)
                    return WindowMaximizePng;

                var state = (WindowState)value;

                switch (state)
                {
                    case WindowState.Normal:
                    case WindowState.Minimized:
                        return WindowMaximizePng;
                    case WindowState.Maximized:
                        return WindowRestoreDownPng;
                    default:
                        // Undefined enum values are not caught here and reach the caller.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (InvalidCastException)
            {
                return WindowMaximizePng;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must be one-way, since writing back always throws.
            throw new InvalidOperationException("WindowStateToImageSourceUriConverter can only be used OneWay.");
        }
    }
}
