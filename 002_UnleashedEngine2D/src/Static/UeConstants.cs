using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Static
{
    /// <summary>
    /// Shared engine-wide constant values.
    /// </summary>
    public static class UeConstants
    {
        public const int MaxPlanes = 5;
        public const float DefaultPlaneDepth = 5f;
        /// <summary>
        /// Zero alpha makes this colour fully transparent when drawn.
        /// </summary>
        public static Color ChromaKeyColor = new Color(0.5f, 0.9f, 0.1f, 0f);
    }
}
