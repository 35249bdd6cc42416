/*
 * Shows a video as a screen. LoadContent fetches the video, sets the player's volume from the
 * saved music volume and works out a vertical offset. Update starts playback the first time the
 * player is stopped and the screen is not covered, clearing soundtrack and ambient sound. Once
 * playback has begun, a stopped player, or menu select or cancel, calls ExitScreen, which disposes
 * the player and opens the main menu if the current level is the last. Draw stretches each frame
 * to the render target size.
 */
#region Using

using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Media;

using UnleashedEngine2D.ScreenManager;

#endregion

namespace Flipper.Screens
{
    public class CinematicScreen : UeGameScreen
    {
        private string mVideoPath;
        private Video mVideo;
        private VideoPlayer mPlayer;
        private SpriteBatch mSpriteBatch;
        /// <summary>
        /// The render target size is read once here; later changes are not picked up.
        /// </summary>
        private Point mRenderTargetDimensions;
        /// <summary>
        /// Centres the frame vertically: a virtual height of 720 with a 540 render target gives 90.
        /// </summary>
        private int mOffsetY;
        /// <summary>
        /// Separates "not started yet" from "finished", since the player reports Stopped in both
        /// cases.
        /// </summary>
        private bool mIsPlaying;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CinematicScreen(string videoPath)
        {
            mVideoPath = videoPath;
        }


        /// <summary>
        /// Load graphics content for the game.
        /// </summary>
        public override void LoadContent()
        {

            mVideo = UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<Video>(mVideoPath);

            mPlayer = new VideoPlayer();

            mPlayer.Volume = SaveManager.Instance.SavedSettings.MusicVolume;

            mSpriteBatch = ScreenManager.SpriteBatch;

            // Create our fullscreen rectangle
            mRenderTargetDimensions = new Point((int)UnleashedEngine2D.UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.X,
                (int)UnleashedEngine2D.UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.Y);

            // Calculate our offset
            mOffsetY = (this.ScreenManager.VirutalResolution.Y - mRenderTargetDimensions.Y) / 2;
        }


        public override void HandleInput(UnleashedEngine2D.ScreenManager.UeInputState input)
        {
            base.HandleInput(input);

            // exit loading
            PlayerIndex pi;
            if (input.IsMenuSelect(ControllingPlayer, out pi) || input.IsMenuCancel(ControllingPlayer, out pi))
                    ExitScreen();
        }


        /// <summary>
        /// Draw the screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Draw the parents 
            base.Draw(gameTime);

            Texture2D texture = null;

            if (mPlayer.State != MediaState.Stopped)
            {
                // Get the texture from the video player
                texture = mPlayer.GetTexture();

                // A frame is drawn only when the player returns a texture.
                if (texture != null)
                {
                    // Figure out our fullscreen rectangle

                    Rectangle fullscreen = new Rectangle(0, mOffsetY, (int)mRenderTargetDimensions.X, (int)mRenderTargetDimensions.Y);

                    mSpriteBatch.Begin();
                    mSpriteBatch.Draw(texture, fullscreen, Color.White);
                    mSpriteBatch.End();
                }
            }
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Parents update
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            if (mPlayer.State == MediaState.Stopped)
            {
                // Stopped after playback began means the video ended, so the screen closes.
                if (mIsPlaying)
                {
                    
                    ExitScreen();
                    return;
                }

                // As long as we're not covered by another screen
                if (coveredByOtherScreen == false)
                {
                    // Music and ambient sound are cleared so they don't play over the video.
                    GameManager.Instance.CurrentSoundtrackPlayList = null;
                    GameManager.Instance.CurrentAmbientSoundEffect = -1;

                    mIsPlaying = true;

                    mPlayer.Play(mVideo);    
                }
            }
        }

        public override void ExitScreen()
        {
            // The player is released before the base exit runs.
            if (mPlayer != null)
                mPlayer.Dispose();

            base.ExitScreen();

            // Only when the current level is the last does closing the video load the main menu
            // behind a loading screen; otherwise the screen just closes.
            if (GameManager.Instance.CurrentGamePlayScreen.CurrentLevelIndex == GameManager.Instance.LevelSettings.LastLevel)
            {
                FlipperLoadingScreen.Load(ScreenManager, false, PlayerIndex.One, new UeBackgroundScreen("Sprites\\GUI\\Menu\\Main_Menu\\menu_BG"), new MainMenuScreen());
            }
        }
    }
}
