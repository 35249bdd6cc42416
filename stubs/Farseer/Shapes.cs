// Stand-in for Farseer Physics 3.3 shapes and AABB: they hold their values and give the world-space
// bounding box that the stand-in World collides and ray casts by. No mass data beyond density × box area.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Common;

namespace FarseerPhysics.Collision
{
    public struct AABB
    {
        public Vector2 LowerBound;
        public Vector2 UpperBound;

        public AABB(Vector2 min, Vector2 max)
        {
            LowerBound = min;
            UpperBound = max;
        }

        public AABB(Vector2 center, float width, float height)
            : this(center - new Vector2(width, height) * 0.5f, center + new Vector2(width, height) * 0.5f)
        {
        }

        public Vector2 Center { get { return (LowerBound + UpperBound) * 0.5f; } }

        public bool Contains(Vector2 point)
        {
            return point.X >= LowerBound.X && point.X <= UpperBound.X && point.Y >= LowerBound.Y && point.Y <= UpperBound.Y;
        }

        /// <summary>
        /// Strict comparisons mean boxes that only touch along an edge do not overlap here, while
        /// Farseer, like Box2D, counts touching boxes as overlapping.
        /// </summary>
        public static bool TestOverlap(AABB a, AABB b)
        {
            return a.LowerBound.X < b.UpperBound.X && b.LowerBound.X < a.UpperBound.X
                && a.LowerBound.Y < b.UpperBound.Y && b.LowerBound.Y < a.UpperBound.Y;
        }
    }
}

namespace FarseerPhysics.Collision.Shapes
{
    using FarseerPhysics.Collision;

    public abstract class Shape
    {
        public float Radius { get; set; }
        public float Density { get; set; }

        /// <summary>Corners (or end points) in body coordinates; a circle has none.</summary>
        public abstract IList<Vector2> Points { get; }

        public virtual AABB ComputeAABB(Vector2 position, float rotation)
        {
            Vector2 min = new Vector2(float.MaxValue), max = new Vector2(float.MinValue);
            foreach (Vector2 p in Points)
            {
                Vector2 w = position + Rotate(p, rotation);
                min = Vector2.Min(min, w);
                max = Vector2.Max(max, w);
            }
            return new AABB(min, max);
        }

        public static Vector2 Rotate(Vector2 v, float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            return new Vector2(c * v.X - s * v.Y, s * v.X + c * v.Y);
        }
    }

    public class PolygonShape : Shape
    {
        public Vertices Vertices;

        public PolygonShape(Vertices vertices, float density)
        {
            Vertices = vertices;
            Density = density;
        }

        public override IList<Vector2> Points { get { return Vertices; } }
    }

    public class CircleShape : Shape
    {
        public Vector2 Position;

        public CircleShape(float radius, float density)
        {
            Radius = radius;
            Density = density;
        }

        public override IList<Vector2> Points { get { return new Vector2[0]; } }

        public override AABB ComputeAABB(Vector2 position, float rotation)
        {
            return new AABB(position + Rotate(Position, rotation), Radius * 2, Radius * 2);
        }
    }

    public class EdgeShape : Shape
    {
        public Vector2 Vertex1, Vertex2, Vertex0, Vertex3;
        public bool HasVertex0, HasVertex3;

        public EdgeShape(Vector2 start, Vector2 end)
        {
            Vertex1 = start;
            Vertex2 = end;
        }

        public override IList<Vector2> Points { get { return new[] { Vertex1, Vertex2 }; } }
    }
}
