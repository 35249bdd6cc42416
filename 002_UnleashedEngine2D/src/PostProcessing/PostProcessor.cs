using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.PostProcessing
{
    /// <summary>
    /// A full-screen pass over the frame: it reads the input target and draws into the output one.
    /// </summary>
    public interface PostProcessor
    {
        bool Enabled { get; set; }
        void LoadContent();
        void UnloadContent();
        void Draw(GameTime gameTime, RenderTarget2D input, RenderTarget2D output);
    }
}
