/*
 * Mirrors the native WINDOWPLACEMENT structure field for field, so it can be passed to user32 and
 * written to and read from XML by WindowPlacement.
 */
using System;
using System.Runtime.InteropServices;

namespace sydavia.common.ui
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Windowplacement
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public Rect normalPosition;
    }
}
