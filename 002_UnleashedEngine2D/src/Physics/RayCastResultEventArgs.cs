/*
 * Carries one ray cast hit: the actor struck, the hit point, the surface normal there and a
 * fraction value.
 */
namespace UnleashedEngine2D.Physics
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Ray cast result information data member
    /// </summary>
    public class RayCastResultEventArgs
    {
        public PhsicsWrapper.UePxActor Actor { get; set; }

        public Vector2 Point { get; set; }

        public Vector2 Normal { get; set; }

        public float Fraction { get; set; }

        /// <summary>
        /// Stores each value as passed; every property also stays settable afterwards.
        /// </summary>
        public RayCastResultEventArgs(PhsicsWrapper.UePxActor actor, Vector2 point, Vector2 normal, float fraction)
        {
            Actor = actor;
            Point = point;
            Normal = normal;
            Fraction = fraction;
        }
    }
}
