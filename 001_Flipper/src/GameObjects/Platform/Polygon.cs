using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Flipper.GameObjects.Platform
{
    /// <summary>
    /// Outline for separating-axis tests: Edges[i] runs from Points[i] to the next point, and the
    /// last edge closes back to the first point.
    /// </summary>
    public class Polygon
    {
        public List<Vector2> Points { get; } = new List<Vector2>();
        public List<Vector2> Edges { get; } = new List<Vector2>();

        public void BuildEdges()
        {
            Edges.Clear();
            for (int i = 0; i < Points.Count; i++)
            {
                Edges.Add(Points[(i + 1) % Points.Count] - Points[i]);
            }
        }
    }
}
