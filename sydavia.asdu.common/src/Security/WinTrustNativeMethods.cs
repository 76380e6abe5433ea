/*
 * P/Invoke of WinVerifyTrust (Windows trust API) for one file.
 */
using System;
using System.Runtime.InteropServices;

namespace sydavia.asdu.common.Security
{
    /// <summary>
    /// The WinVerifyTrust call of the Windows trust API (wintrust.dll) for one file, with the
    /// WINTRUST_FILE_INFO and WINTRUST_DATA layouts it takes. The path is passed as UTF-16 on every
    /// platform, as LPCWSTR requires.
    /// </summary>
    internal static class WinTrustNativeMethods
    {
        /// <summary>WINTRUST_ACTION_GENERIC_VERIFY_V2: Authenticode policy.</summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            public IntPtr FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SIPClientData;
            public WinTrustDataUIChoice UIChoice;
            public WinTrustDataRevocationChecks RevocationChecks;
            public WinTrustDataChoice UnionChoice;
            public IntPtr FileInfo;
            public WinTrustDataStateAction StateAction;
            public IntPtr StateData;
            public IntPtr URLReference;
            public uint ProvFlags;
            public WinTrustDataUIContext UIContext;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [In] ref Guid actionId, [In] ref WinTrustData data);

        /// <summary>
        /// 0 when the file's Authenticode signature verifies and chains to a trusted root,
        /// otherwise the trust API's error code. No UI is shown and revocation is not checked.
        /// </summary>
        public static int VerifyFile(string path)
        {
            var fileInfo = new WinTrustFileInfo
            {
                StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)),
                FilePath = Marshal.StringToHGlobalUni(path)
            };
            var fileInfoPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var data = new WinTrustData
                {
                    StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    UIChoice = WinTrustDataUIChoice.None,
                    RevocationChecks = WinTrustDataRevocationChecks.None,
                    UnionChoice = WinTrustDataChoice.File,
                    FileInfo = fileInfoPtr,
                    StateAction = WinTrustDataStateAction.Ignore,
                    UIContext = WinTrustDataUIContext.Execute
                };
                var action = GenericVerifyV2;
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data);
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfoPtr);
                Marshal.FreeHGlobal(fileInfo.FilePath);
            }
        }
    }
}
