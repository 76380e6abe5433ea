/*
 * Holds a rectangle's four integer edges in Left, Top, Right, Bottom order, as public fields in a
 * serializable struct that serializers can read and write directly.
 */
using System;

namespace sydavia.common.ui
{
    /// <summary>
    /// This rectangle object is specifically defined so that it can be properly serialized.
    /// COM RECT is not serializable.
    /// </summary>
    [Serializable]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}
