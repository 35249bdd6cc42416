/*
 * Applies bloom as an engine post-processor in four fullscreen passes over two half-size targets.
 * LoadContent must run before the first Draw, because it fetches the three effects and creates the
 * targets that UnloadContent later disposes. Draw extracts bright parts into mTarget1, blurs them
 * into mTarget2 and then back into mTarget1, and combines the result with the input frame into the
 * output. SetBlurParameters recomputes the Gaussian taps before each blur pass, reading BlurAmount
 * from Settings, so changes to Settings take effect on the next frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.PostProcessing;

namespace Flipper.PostProcessing.Bloom
{
    /// <summary>
    /// Bloom pass: keeps the bright parts of the frame in a half-size target, blurs them
    /// horizontally then vertically, and adds them back over the frame.
    /// </summary>
    public class BloomComponent : PostProcessor
    {
        /// <summary>
        /// Fifteen taps: the centre plus SampleCount / 2 = 7 pairs under integer division.
        /// </summary>
        private const int SampleCount = 15;

        private readonly Game mGame;
        private SpriteBatch mSpriteBatch;
        private Effect mExtractEffect;
        private Effect mBlurEffect;
        private Effect mCombineEffect;
        private RenderTarget2D mTarget1;
        private RenderTarget2D mTarget2;

        public BloomSettings Settings = new BloomSettings();

        /// <summary>
        /// Bloom intensity used when drawing; -1 means Settings.BloomIntensity.
        /// </summary>
        public float Intensity { get; set; }

        /// <summary>
        /// Never read inside this class.
        /// </summary>
        public bool Enabled { get; set; }

        public BloomComponent(Game game)
        {
            mGame = game;
            Intensity = -1;
        }

        public void LoadContent()
        {
            mSpriteBatch = UnleashedEngine.Instance.GetSpriteBatch();
            mExtractEffect = UnleashedEngine.Instance.GetResourceManager().GetResource<Effect>("BloomExtract");
            mBlurEffect = UnleashedEngine.Instance.GetResourceManager().GetResource<Effect>("GaussianBlur");
            mCombineEffect = UnleashedEngine.Instance.GetResourceManager().GetResource<Effect>("BloomCombine");
            Point size = UnleashedEngine.Instance.GetVirtualResolution();
            // Half the virtual resolution, rounded down by integer division; 1280x720 gives two
            // 640x360 targets.
            mTarget1 = new RenderTarget2D(mGame.GraphicsDevice, size.X / 2, size.Y / 2);
            mTarget2 = new RenderTarget2D(mGame.GraphicsDevice, size.X / 2, size.Y / 2);
        }

        public void UnloadContent()
        {
            mTarget1.Dispose();
            mTarget2.Dispose();
        }

        public void Draw(GameTime gameTime, RenderTarget2D input, RenderTarget2D output)
        {
            mExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);
            DrawFullscreenQuad(input, mTarget1, mExtractEffect);

            // One step is one texel of the half-size target, such as 1/640 for a width of 640. The
            // horizontal pass reads mTarget1 into mTarget2, and the vertical pass reads it back,
            // leaving the blurred result in mTarget1 for the combine pass.
            SetBlurParameters(1f / mTarget1.Width, 0);
            DrawFullscreenQuad(mTarget1, mTarget2, mBlurEffect);
            SetBlurParameters(0, 1f / mTarget1.Height);
            DrawFullscreenQuad(mTarget2, mTarget1, mBlurEffect);

            EffectParameterCollection parameters = mCombineEffect.Parameters;
            // A negative Intensity, as the constructor sets, falls back to the settings value; any
            // other value, zero included, overrides it.
            parameters["BloomIntensity"].SetValue(Intensity < 0 ? Settings.BloomIntensity : Intensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);
            // The blurred bloom is drawn through sampler 0 and the combine pass reads the frame
            // from sampler 1.
            mGame.GraphicsDevice.Textures[1] = input;
            DrawFullscreenQuad(mTarget1, output, mCombineEffect);
            // Sampler 1 is cleared so the input frame stays bound to the device only during the
            // combine pass.
            mGame.GraphicsDevice.Textures[1] = null;
        }

        /// <summary>
        /// Gaussian weights for the centre texel and 7 texel pairs, each pair read between two
        /// texels so the linear filter averages them.
        /// </summary>
        private void SetBlurParameters(float dx, float dy)
        {
            var weights = new float[SampleCount];
            var offsets = new Vector2[SampleCount];
            // Tap pairs sit at 2i + 1.5 texels, giving 1.5, 3.5 up to 13.5. With BlurAmount 4,
            // Gaussian(1.5) = exp(-2.25 / 32) ≈ 0.932. Dividing by total, which is the centre
            // weight plus twice each pair's weight, makes all 15 weights sum to 1.
            weights[0] = Gaussian(0);
            float total = weights[0];
            for (int i = 0; i < SampleCount / 2; i++)
            {
                float position = i * 2 + 1.5f;
                float weight = Gaussian(position);
                weights[i * 2 + 1] = weight;
                weights[i * 2 + 2] = weight;
                total += weight * 2;
                Vector2 offset = new Vector2(dx, dy) * position;
                offsets[i * 2 + 1] = offset;
                // The mirrored offset makes the blur symmetric along the single axis that dx or dy
                // selects.
                offsets[i * 2 + 2] = -offset;
            }
            for (int i = 0; i < SampleCount; i++)
            {
                weights[i] /= total;
            }
            mBlurEffect.Parameters["SampleWeights"].SetValue(weights);
            mBlurEffect.Parameters["SampleOffsets"].SetValue(offsets);
        }

        private float Gaussian(float n)
        {
            return (float)Math.Exp(-(n * n) / (2 * Settings.BlurAmount * Settings.BlurAmount));
        }

        private void DrawFullscreenQuad(Texture2D texture, RenderTarget2D target, Effect effect)
        {
            mGame.GraphicsDevice.SetRenderTarget(target);
            // Opaque blending overwrites the target, and the quad is stretched over the whole
            // target, so drawing the full-size input into a half-size target scales it down.
            mSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
            mSpriteBatch.Draw(texture, new Rectangle(0, 0, target.Width, target.Height), Color.White);
            mSpriteBatch.End();
        }
    }
}
