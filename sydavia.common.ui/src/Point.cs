/*
 * Holds a point's two integer coordinates as public fields in a serializable struct, laid out like
 * the native POINT so it can sit inside Windowplacement.
 */
using System;

namespace sydavia.common.ui
{
    /// <summary>
    /// Serializable counterpart of the native POINT structure.
    /// </summary>
    [Serializable]
    public struct POINT
    {
        public int X;
        public int Y;
    }
}
