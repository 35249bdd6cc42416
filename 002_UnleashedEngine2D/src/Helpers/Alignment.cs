/*
 * Combinable alignment bit flags; BottomRight is Bottom plus Right, value 5.
 */
using System;

namespace UnleashedEngine2D.Helpers
{
    [Flags]
    public enum Alignment
    {
        Right = 1,
        HorizontalCenter = 2,
        Bottom = 4,
        VerticalCenter = 8,
        BottomRight = Bottom | Right
    }
}
