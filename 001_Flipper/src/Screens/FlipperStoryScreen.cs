/*
 * Shows a story sprite over a full-screen black backdrop and closes the screen when the player
 * selects or cancels, or optionally once a countdown runs out. LoadContent builds the full-screen
 * rectangle and fetches the black texture that Draw uses. Update stores whether another screen
 * covers this one. Draw reads that flag to keep painting the black backdrop but hide the story
 * sprite.
 */
namespace Flipper.Screens
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using UnleashedEngine2D;
    using UnleashedEngine2D.ScreenManager;

    public class FlipperStoryScreen : UeBackgroundScreen
    {
        /// <summary>
        /// Countdown in seconds before the screen exits by itself; it stays 0 with the one-argument
        /// constructor, which turns the auto exit off.
        /// </summary>
        private float mAuthExitTimer;
        private Rectangle mFullScreen;
        private Texture2D mBlackBackground;

        public FlipperStoryScreen(string sprite) : base(sprite)
        {
        }

        public FlipperStoryScreen(string sprite, float autoExitTimer) : base(sprite)
        {
            mAuthExitTimer = autoExitTimer;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            mFullScreen = new Rectangle(0,0, UnleashedEngine.Instance.GetScreenResolution().X,
                UnleashedEngine.Instance.GetScreenResolution().Y);
            mBlackBackground =
                UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedBlackBg");
        }

        public override void HandleInput(UeInputState input)
        {
            base.HandleInput(input);
            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex) || input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                ExitScreen();
            }
        }

        /// <summary>
        /// Set by Update each frame so Draw, which gets no coverage argument, can tell whether to
        /// draw the base sprite.
        /// </summary>
        private bool mCoveredByOtherScreen = false;

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            mCoveredByOtherScreen = coveredByOtherScreen;
            // The countdown pauses while another screen covers this one. With a 3-second timer at
            // 60 frames per second, about 0.0167 is taken off each frame, so the screen exits
            // after roughly 180 uncovered frames.
            if (coveredByOtherScreen == false && mAuthExitTimer > 0)
            {
                mAuthExitTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
                if (mAuthExitTimer < 0f)
                {
                    ExitScreen();
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // The backdrop is drawn even when covered, so the screens underneath stay hidden.
            if (mBlackBackground != null)
            {
                ScreenManager.SpriteBatch.Begin();
                ScreenManager.SpriteBatch.Draw(mBlackBackground, mFullScreen, Color.White);
                ScreenManager.SpriteBatch.End();
            }
            if (!mCoveredByOtherScreen)
                base.Draw(gameTime);

        }
    }
}
