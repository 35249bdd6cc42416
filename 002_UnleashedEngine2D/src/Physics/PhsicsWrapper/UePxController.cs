using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    /// <summary>
    /// A wind or buoyancy controller; the wind members and Move apply to one kind each.
    /// </summary>
    public interface UePxController
    {
        Vector2 Position { get; set; }
        Vector2 Direction { get; set; }
        float Divergence { get; set; }
        float Variation { get; set; }
        float Strength { get; set; }
        float DecayStart { get; set; }
        float DecayEnd { get; set; }
        void Move(Vector2 center, float width, float height);
    }
}
