using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Components
{
    /// <summary>
    /// Overlay component for the title-safe area; the engine holds a field of this type but never
    /// creates one, so it draws nothing.
    /// </summary>
    public class SafeAreaOverlay : DrawableGameComponent
    {
        public SafeAreaOverlay(Game game) : base(game)
        {
        }
    }
}
