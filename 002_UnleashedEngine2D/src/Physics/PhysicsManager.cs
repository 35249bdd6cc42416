using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Physics
{
    /// <summary>
    /// Engine-wide physics hook; it holds nothing, as each plane's UePxPhysicsSystemFp owns its world.
    /// </summary>
    public class PhysicsManager
    {
        public void Initialize(Game game)
        {
        }
    }
}
