using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using UnleashedEngine2D;
using UnleashedEngine2D.PostProcessing;

namespace Flipper.PostProcessing.ColorCorrection
{
    /// <summary>
    /// Post-processing pass that redraws a finished frame through the "ColorCorrection" effect,
    /// with the colour ramp bound as the second texture.
    /// </summary>
    public class ColorCorrection : PostProcessor
    {
        readonly Game mGame;

        SpriteBatch mSpriteBatch;
        Effect mColorCorrectionEffect;

        /// <summary>
        /// Gets or sets the color ramp texture to use for color correction.
        /// </summary>
        /// <value>The color ramp.</value>
        public Texture2D ColorRamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether color correction is enabled.
        /// </summary>
        /// <value>The enabled.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Flipper.PostProcessing.ColorCorrection.ColorCorrection"/> class.
        /// </summary>
        /// <param name="game">The @game to bind the color correction to.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if one of the method's arguments is <see langword="null"/>.</exception>
        public ColorCorrection(Game game) {
            if (game == null) {
                throw new ArgumentNullException("game");
            }

            mGame = game;
        }

        public void LoadContent() {
            // LoadContent must run before Draw; until then the sprite batch and effect are null
            // and Draw with Enabled set would throw.
            mSpriteBatch = UnleashedEngine.Instance.GetSpriteBatch();
            mColorCorrectionEffect = UnleashedEngine
                .Instance
                .GetResourceManager()
                .GetResource<Effect>("ColorCorrection");
            ColorRamp = UnleashedEngine
                .Instance
                .GetResourceManager()
                .GetResource<Texture2D>("SPBluRamp");
        }

        public void UnloadContent() {

        }

        /// <summary>
        /// Performs color correction on the input rendertarget with a Look-Up-Table,
        /// and passes it to the given output rendertarget.<br/>
        /// <see cref="Enabled" /> must be set to true for this to run.
        /// </summary>
        /// <param name="gameTime">The current Game Time.</param>
        /// <param name="inputRenderTarget">The input. The rendertarget to correct colors on.</param>
        /// <param name="outputRenderTarget">Output. The rendertarget to draw to. <see langword="null"/> will draw to screen.</param>
        public void Draw(GameTime gameTime, RenderTarget2D inputRenderTarget, RenderTarget2D outputRenderTarget)
        {
            // When disabled nothing is drawn, so the output target is left as it was and the
            // caller must handle passing the frame through.
            if (Enabled) {
                mGame.GraphicsDevice.SetRenderTarget(outputRenderTarget);
                // The ramp goes in sampler slot 1 because SpriteBatch binds the drawn texture to
                // slot 0, so the effect reads the input frame there and the ramp here.
                mGame.GraphicsDevice.Textures[1] = ColorRamp;
                // The viewport is read after SetRenderTarget, so the quad matches the output
                // target's size, or the back buffer when the output is null.
                Viewport viewPort = mGame.GraphicsDevice.Viewport;
                DrawFullscreenQuad(inputRenderTarget, viewPort.Width, viewPort.Height, mColorCorrectionEffect);
            }
        }

        /// <summary>Draws the fullscreen quad.</summary>
        /// <param name="texture">Texture.</param>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="effect">Effect.</param>
        void DrawFullscreenQuad(Texture2D texture, int width, int height, Effect effect) {
            // Opaque blending replaces every destination pixel, so nothing left from an earlier
            // frame shows through.
            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
            mSpriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            mSpriteBatch.End();
        }
    }
}
