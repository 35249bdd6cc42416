// Stand-in for Farseer Physics 3.3 (no registry serves it): settings, debug flags, vertex lists and
// texture outlines, only as the engine calls them. Not a physics engine; see World.cs.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics
{
    public static class Settings
    {
        /// <summary>Held only; the stand-in has no continuous collision.</summary>
        public static bool ContinuousPhysics = true;
    }

    [Flags]
    public enum DebugViewFlags
    {
        Shape = 1, Joint = 2, AABB = 4, CenterOfMass = 8, DebugPanel = 16, ContactPoints = 32,
        ContactNormals = 64, PolygonPoints = 128, PerformanceGraph = 256, Controllers = 512
    }
}

namespace FarseerPhysics.Common
{
    public struct FixedArray2<T>
    {
        private T mValue0, mValue1;

        public T this[int index]
        {
            get { return index == 0 ? mValue0 : mValue1; }
            set { if (index == 0) mValue0 = value; else mValue1 = value; }
        }
    }

    public class Vertices : List<Vector2>
    {
        public void Translate(ref Vector2 value)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] += value;
            }
        }

        public void Scale(ref Vector2 value)
        {
            for (int i = 0; i < Count; i++)
            {
                this[i] *= value;
            }
        }
    }

    public static class PolygonTools
    {
        /// <summary>
        /// Not a tracer: returns the box around the texels whose alpha is not zero, in texel
        /// coordinates (empty when all are transparent). Hole detection is ignored.
        /// </summary>
        public static Vertices CreatePolygon(uint[] data, int width, bool holeDetection)
        {
            int minX = int.MaxValue, minY = int.MaxValue, maxX = -1, maxY = -1;
            for (int i = 0; i < data.Length; i++)
            {
                if ((data[i] >> 24) != 0)
                {
                    minX = Math.Min(minX, i % width); maxX = Math.Max(maxX, i % width);
                    minY = Math.Min(minY, i / width); maxY = Math.Max(maxY, i / width);
                }
            }
            Vertices outline = new Vertices();
            if (maxX >= 0)
            {
                outline.AddRange(new[] { new Vector2(minX, minY), new Vector2(maxX + 1, minY),
                    new Vector2(maxX + 1, maxY + 1), new Vector2(minX, maxY + 1) });
            }
            return outline;
        }
    }
}

namespace FarseerPhysics.Common.Decomposition
{
    public static class EarclipDecomposer
    {
        /// <summary>Returns the polygon unsplit as the only piece (the stand-in collides by bounding box).</summary>
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            return new List<Vertices> { vertices };
        }
    }
}
