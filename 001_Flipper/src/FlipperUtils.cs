using System;
using Microsoft.Xna.Framework;

namespace Flipper
{
    /// <summary>
    /// Contact normal tests: a normal nearer the X axis than the Y axis comes from a vertical wall;
    /// any other, 45 degree slopes included, from a floor or a ceiling.
    /// </summary>
    public static class FlipperUtils
    {
        public static bool IsCollidingWithVerticalWall(Vector2 normal)
        {
            return Math.Abs(normal.X) > Math.Abs(normal.Y);
        }

        public static bool IsCollidingWithHorizalWall(Vector2 normal)
        {
            return !IsCollidingWithVerticalWall(normal);
        }
    }
}
