using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Helpers
{
    public static class RenderUtils
    {
        /// <summary>
        /// Binds the frame buffer data with the input texture
        /// </summary>
        /// <param name="output">The texture to hold the information from the GPU frame buffer</param>
        public static void GetInputFromFrameBuffer(ref Texture2D output)
        {
            int[] buffer;
            
             var backBuffer = UnleashedEngine.Instance.GetGraphicsDevice().Viewport;
             // The buffer holds one int per pixel of the current viewport. The output texture must
             // have the same pixel count, or SetData fails.
             buffer = new int[backBuffer.Bounds.Width * UnleashedEngine.Instance.GetGraphicsDevice().Viewport.Bounds.Height];

             UnleashedEngine.Instance.GetGraphicsDevice().GetBackBufferData<int>(buffer);
             output.SetData<int>(buffer);
        }

        /// <summary>
        /// Puts back opaque blending, depth testing, counter-clockwise culling and wrapping linear
        /// sampling, which SpriteBatch drawing leaves changed.
        /// </summary>
        public static void RestoreRenderStateForUsual3D(GraphicsDevice device)
        {
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.SamplerStates[0] = SamplerState.LinearWrap;
        }
    }
}
