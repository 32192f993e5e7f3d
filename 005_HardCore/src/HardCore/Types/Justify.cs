using System;

namespace HardCore.Types
{
    /// <summary>
    /// Which side of an anchor a box sits on: Right puts the box left of the anchor, Bottom puts it
    /// above; without them the box starts at the anchor (left, top).
    /// </summary>
    [Flags]
    public enum Justify
    {
        Right = 1 << 0,
        Bottom = 1 << 1,
    }

    public static class JustifyExtensions
    {
        public static bool IsLeft(this Justify justify) { return (justify & Justify.Right) == 0; }
        public static bool IsTop(this Justify justify) { return (justify & Justify.Bottom) == 0; }
    }
}
