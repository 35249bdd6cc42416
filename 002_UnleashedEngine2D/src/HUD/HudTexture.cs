/*
 * Holds a HUD image along with its screen share, draw order and screen placement.
 */
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.HUD
{
    public class HudTexture
    {
        public Texture2D Image { get; set; }
        public float ScreenPercentage { get; set; }
        public int Order { get; set; }
        public HudPositions HudPosition { get; set; }
    }
}
