/*
 * Splash screens that fade in over one second, hold for HoldTime counted only while fully on, then
 * exit with a one-second fade. Any select or cancel press cuts this short. TextureSplashScreen
 * adds content loading and a single stretched draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// A screen shown at boot, before the main menu. It fades in, stays for HoldTime (or until
    /// select or cancel is pressed) and then exits.
    /// </summary>
    public abstract class UeSplashScreen : UeGameScreen
    {
        private static readonly TimeSpan HoldTime = TimeSpan.FromSeconds(2);
        private TimeSpan mShownTime;

        protected UeSplashScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(1);
            TransitionOffTime = TimeSpan.FromSeconds(1);
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // The clock runs only while Active, so the fade-in is not counted and being covered
            // pauses it; with these times a splash lasts about four seconds.
            if (ScreenState == ScreenState.Active && !IsExiting)
            {
                mShownTime += gameTime.ElapsedGameTime;
                if (mShownTime >= HoldTime)
                    ExitScreen();
            }
        }

        public override void HandleInput(UeInputState input)
        {
            PlayerIndex playerIndex;
            // Works during the fade-in too; ExitScreen then starts fading off from the current
            // transition position.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex) || input.IsMenuCancel(ControllingPlayer, out playerIndex))
                ExitScreen();
        }
    }

    /// <summary>
    /// A splash screen showing one texture over the whole virtual screen.
    /// </summary>
    public class TextureSplashScreen : UeSplashScreen
    {
        private readonly string mTextureName;
        private Texture2D mTexture;

        public TextureSplashScreen(string textureName)
        {
            mTextureName = textureName;
        }

        public override void LoadContent()
        {
            // Draw needs mTexture, so this must run before the first Draw.
            mTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(mTextureName);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, UeScreenManager.ResolutionTransformation);
            // Stretched to the full virtual size whatever the texture's aspect ratio, and faded by
            // TransitionAlpha.
            spriteBatch.Draw(mTexture, new Rectangle(0, 0, ScreenManager.VirutalResolution.X, ScreenManager.VirutalResolution.Y), Color.White * TransitionAlpha);
            spriteBatch.End();
        }
    }
}
