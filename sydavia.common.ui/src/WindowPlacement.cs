/*
 * Saves a window's position and show state as XML text and restores it later. GetPlacement asks
 * user32 for the window's placement, serializes it with the shared XmlSerializer and returns the
 * bytes decoded as UTF-8. SetPlacement reverses this: it parses the XML, adjusts a few fields and
 * hands the result back to user32. The Window overloads only look up the native handle, so the
 * window must already have one.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using System;
using System.Xml.Serialization;

namespace sydavia.common.ui
{
    public static class WindowPlacement
    {
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        private static readonly Encoding Encoding = new UTF8Encoding();
        /// <summary>
        /// One serializer is built once and used in both directions, so the XML written by
        /// GetPlacement is the exact shape SetPlacement expects to read.
        /// </summary>
        private static readonly XmlSerializer Serializer = new(typeof(Windowplacement));

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref Windowplacement lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out Windowplacement lpwndpl);

        public static void SetPlacement(IntPtr windowHandle, string placementXml)
        {
            // A null or empty string leaves the window where it is, so a first run with nothing
            // saved is harmless.
            if (string.IsNullOrEmpty(placementXml))
            {
                return;
            }

            var xmlBytes = Encoding.GetBytes(placementXml);

            try
            {
                Windowplacement placement;
                using (var memoryStream = new System.IO.MemoryStream(xmlBytes))
                {
                    placement = (Windowplacement)Serializer.Deserialize(memoryStream);
                }

                // SetWindowPlacement expects the length field to hold the native structure size.
                // Flags are cleared so none saved earlier carry over.
                placement.length = Marshal.SizeOf(typeof(Windowplacement));
                placement.flags = 0;
                // A window saved while minimized comes back in its normal state: a showCmd of 2
                // becomes 1. Other values, such as maximized, pass through unchanged.
                placement.showCmd = placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd;
                SetWindowPlacement(windowHandle, ref placement);
            }
            catch (InvalidOperationException)
            {
                // Parsing placement XML failed. Fail silently.
            }
        }

        public static string GetPlacement(IntPtr windowHandle)
        {
            GetWindowPlacement(windowHandle, out var placement);
            using var memoryStream = new System.IO.MemoryStream();
            using var xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8);
            Serializer.Serialize(xmlTextWriter, placement);
            return Encoding.GetString(memoryStream.ToArray());
        }

        public static void SetPlacement(this Window window, string placementXml)
        {
            SetPlacement(new WindowInteropHelper(window).Handle, placementXml);
        }

        public static string GetPlacement(this Window window)
        {
            return GetPlacement(new WindowInteropHelper(window).Handle);
        }
    }
}
