/*
 * Counts Draw calls and, in Update, publishes the count once more than a second of game time has
 * built up, so FrameRate holds the frames drawn in the last full second and Draw shows it.
 * LoadContent must run before Draw to supply the font.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.Components
{
    /// <summary>
    /// Counts the frames drawn each second and shows the figure in the top-left corner.
    /// </summary>
    public class FrameRateCounter : DrawableGameComponent
    {
        private SpriteFont mFont;
        private int mFrameRate;
        private int mFrameCounter;
        private TimeSpan mElapsedTime = TimeSpan.Zero;

        public FrameRateCounter(Game game) : base(game)
        {
        }

        public int FrameRate
        {
            get { return mFrameRate; }
        }

        protected override void LoadContent()
        {
            mFont = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("diagnosticFont");
        }

        public override void Update(GameTime gameTime)
        {
            mElapsedTime += gameTime.ElapsedGameTime;
            if (mElapsedTime > TimeSpan.FromSeconds(1))
            {
                // Subtracting one second instead of zeroing keeps the overshoot: 1.02 s leaves
                // 0.02 s for the next window, so windows do not drift.
                mElapsedTime -= TimeSpan.FromSeconds(1);
                mFrameRate = mFrameCounter;
                mFrameCounter = 0;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Counting here rather than in Update measures frames drawn, which can differ from
            // updates run.
            mFrameCounter++;
            SpriteBatch spriteBatch = UnleashedEngine.Instance.GetSpriteBatch();
            spriteBatch.Begin();
            spriteBatch.DrawString(mFont, "fps: " + mFrameRate, new Vector2(32, 32), Color.White);
            spriteBatch.End();
        }
    }
}
