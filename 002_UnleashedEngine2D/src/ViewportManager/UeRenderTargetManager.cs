/*
 * Owns the off-screen render targets the engine draws into: two screen-sized buffers used in turn,
 * plus one for diagnostics. Each call for an output buffer switches to the other buffer and
 * remembers it, so the input and final getters then return the target most recently handed out for
 * writing. All targets are created at construction with the given resolution and the device
 * manager's preferred back-buffer and depth formats.
 */
using Microsoft.Xna.Framework.Graphics;
namespace UnleashedEngine2D.ViewportManager
{
    internal class UeRenderTargetManager
    {
        private RenderTarget2D mBufferRenderTarget1;
        private RenderTarget2D mBufferRenderTarget2;
        private RenderTarget2D mContainerRenderTarget;
        private RenderTarget2D mDiagnosticsRenderTarget;
        private RenderTarget2D mLastOutputRenderTarget;

        /// <summary>
        /// Requires UnleashedEngine.Instance to already provide a graphics device and device
        /// manager.
        /// </summary>
        internal UeRenderTargetManager(int screenResolutionX, int screenResolutionY)
        {
            var graphics = UnleashedEngine.Instance.GetGraphicsDevice();
            var graphicsDM = UnleashedEngine.Instance.GetGraphicsDeviceManager();
            var uecontainer = UnleashedEngine.Instance.Container;
            mBufferRenderTarget1 = new RenderTarget2D(graphics, screenResolutionX, screenResolutionY, 
                false, graphicsDM.PreferredBackBufferFormat, graphicsDM.PreferredDepthStencilFormat);
            mBufferRenderTarget2 = new RenderTarget2D(graphics, screenResolutionX, screenResolutionY,
                false, graphicsDM.PreferredBackBufferFormat, graphicsDM.PreferredDepthStencilFormat);
            mDiagnosticsRenderTarget = new RenderTarget2D(graphics, screenResolutionX, screenResolutionY,
                false, graphicsDM.PreferredBackBufferFormat, graphicsDM.PreferredDepthStencilFormat);

            // Subscribing ties this manager to the engine's resolution change event for as long as
            // the engine holds the handler.
            UnleashedEngine.Instance.OnScreenResolutionChanged += OnScreenResolutionChanged;
        }

        private void OnScreenResolutionChanged(object sender, ScreenResolutionEventArgs e)
        {
        }

        /// <summary>
        /// Returns null until GetBufferOutputRenderTarget has been called at least once.
        /// </summary>
        public RenderTarget2D GetBufferInputRenderTarget()
        {
            return mLastOutputRenderTarget;
        }
        public RenderTarget2D GetBufferOutputRenderTarget()
        {
            // The first call returns buffer 1, the next buffer 2, then buffer 1 again, and so on.
            if (mLastOutputRenderTarget == null || mLastOutputRenderTarget == mBufferRenderTarget2)
            {
                mLastOutputRenderTarget = mBufferRenderTarget1;
            }
            else
            {
                mLastOutputRenderTarget = mBufferRenderTarget2;
            }

            return mLastOutputRenderTarget;
        }
        public RenderTarget2D GetFinalRenderTarget()
        {
            return mLastOutputRenderTarget;
        }

        /// <summary>
        /// The diagnostics target is never part of the buffer rotation.
        /// </summary>
        internal RenderTarget2D GetDiagnosticRenderTarger()
        {
            return mDiagnosticsRenderTarget;
        }
    }
}
