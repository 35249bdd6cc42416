/*
 * Shows the level-complete overlay on top of a paused gameplay screen and runs the player's choice
 * to go to the level map, replay the level or move on. The constructor captures the current
 * gameplay screen, builds three menu entries and pauses the engine. LoadContent then fetches
 * textures, scales every position from a 1920-wide layout and records where the camera and bloom
 * start. Update drives all the animation from TransitionPosition: the camera shift, the bloom fade
 * and the black panel sliding in, followed by a one-second badge fade-in once the transition is
 * done. Draw layers everything in call order, and each menu handler resumes the engine before
 * handing control to gameplay or a loading screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.ScreenManager;
using Flipper.GameObjects.Cameras;
using Flipper.GameObjects.Characters;

namespace Flipper.Screens
{
	public class LevelFinishedScreen : MenuScreen
	{


        /// <summary>
        /// Extra scale added to a badge at the start of its fade. At full strength the badge draws
        /// at 1.25 times its size and shrinks to 1.0 as its timer or TransitionPosition reaches 0.
        /// </summary>
        private const float BadgeOverScale = 0.25f;
        /// <summary>
        /// The gameplay screen that was current when this screen was built. Every menu handler uses
        /// it to restart, advance or remove the level.
        /// </summary>
        private FlipperGameScreen mGameScreen;
        private Vector2 mBackgroundPosition;
        private Vector2 mOptionsPosition;
        private Vector2 mBlackBackgroundPosition;


        private Texture2D mOptions;
        private Texture2D mBlackBackground;

        // Camera Movement
        private Vector2 mTargetCameraPosition;
        /// <summary>
        /// Camera Y at load time. Update adds a growing offset to this value rather than to the
        /// live position, so the shift never compounds from frame to frame.
        /// </summary>
        private float mBaseCameraY;
        /// <summary>
        /// Vertical camera shift applied in full once the transition finishes, measured in
        /// 1920-layout units. For example, with a ratio of 0.5 and the player drawn at screen Y
        /// 600, it is (600 - 420) / 0.5 = 360.
        /// </summary>
        private float mTargetCameraOffsetY;
        private FlipperGameCamera mCamera;

        // Bloom
        private float mBloomIncrease;

        // Badges
        private Texture2D mLevelCompleteBadge;
        private Vector2 mLevelCompleteBadgeOrigin;
        private Vector2 mLevelCompleteBadgePosition;

        // Black Bottom
        private Texture2D mBlackBackgroundBottom;
        /// <summary>
        /// Strip pinned to the bottom of the extended viewport. It spans the full screen
        /// resolution, so it also covers anything below that edge.
        /// </summary>
        private Rectangle mBlackBackgroundBottomRectangle;

        private Texture2D mShinyBadge;
        private Texture2D mShinyGreyBadge;
        private Texture2D mBestTimeBadge;
        private Texture2D mBestTimeGreyBadge;
        private Texture2D mFirstRunBadge;
        private Texture2D mFirstRunGreyBadge;
        private Vector2 mShinyBadgeOrigin;
        private Vector2 mShinyBadgePosition;
        private Vector2 mFirstRunBadgeOrigin;
        private Vector2 mBestTimeBadgeOrigin;
        /// <summary>
        /// Badge fade state. It is -1 until the screen transition finishes, then set to 1 and
        /// counted down in seconds to exactly 0, where the captions appear.
        /// </summary>
        private float mBadgesTimer = -1f;

        // Texts
        private SpriteFont mFont;
        private Vector2 mShinyTextPosition;
        private Vector2 mTimeBadgePosition;
        private Vector2 mFirstRunTextPosition;
        private Vector2 mParTimeTextPosition;
        private Vector2 mYourTimeTextPosition;
        private Vector2 mBestTimeTextPosition;
        /// <summary>
        /// True when the player character is a FlipperChar. That character gets the First Run badge
        /// and no time texts, and the others get the par and best-time badge and strings.
        /// </summary>
        private bool mIsFlipper;
        private string mYourTimeString;
        private string mBestTimeString;
        private string mParTimeString;

        /// <summary>
        /// Par and best times are only filled in for non-Flipper characters. For Flipper they stay
        /// 0 and are never read.
        /// </summary>
        private double mParTime;
        private double mBestTime;

        // Scene Stuff
        private bool mHasShiny;

        /// <summary>
        /// Black band covering the top OffsetY pixels. It is only built when OffsetY is nonzero,
        /// and Draw checks the same condition before using it.
        /// </summary>
        private Rectangle mTopRect;




        /// <summary>
        /// Entries are added left to right as map, replay and next level. Setting selectedEntry to
        /// 2 preselects next level, the last one added.
        /// </summary>
        public LevelFinishedScreen() : base("Level Finished")
		{
            mGameScreen = GameManager.Instance.CurrentGamePlayScreen;

            var mapMenuEntry = new FlipperMenuEntry(new Vector2(570, 1010), "Sprites\\GUI\\Menu\\LevelFinished\\selected");
            var resumeGameMenuEntry = new FlipperMenuEntry(new Vector2(810, 1010), "Sprites\\GUI\\Menu\\LevelFinished\\selected");
            var nextLevelMenuEntry = new FlipperMenuEntry(new Vector2(1100, 1010), "Sprites\\GUI\\Menu\\LevelFinished\\selected");

            // Hook up menu event handlers
            nextLevelMenuEntry.Selected += NextLevelMenuEntrySelected;
            resumeGameMenuEntry.Selected += ResumeGameMenuEntrySelected;
            mapMenuEntry.Selected += MapEntrySelected;


            MenuEntries.Add(mapMenuEntry);
            MenuEntries.Add(resumeGameMenuEntry);
            MenuEntries.Add(nextLevelMenuEntry);

            // Pause the game
            UnleashedEngine.Instance.Pause();

			// Screen animation times
			TransitionOnTime = TimeSpan.FromSeconds(1.0);
			// A zero off-time means the screen is removed at once when exiting, with no fade-out.
			TransitionOffTime = TimeSpan.FromSeconds(0);
            selectedEntry = 2;
        }

		public override void LoadContent()
		{
            // All layout values below are authored for a 1920-wide virtual screen. At a virtual
            // width of 1280 the ratio is 0.667, so the background position (530, 976) becomes
            // about (353, 651).
            MenuRatio = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X / 1920f);

            mFont = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("MenuFont");

            mBackground = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedMenuBg");
            // The last level uses a different options texture, paired with
            // NextLevelMenuEntrySelected playing the ending sequence instead of advancing.
            mOptions = mGameScreen.CurrentLevelIndex == GameManager.Instance.LevelSettings.LastLevel ? UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedOptionsLast") : UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedOptions");
            mBlackBackground = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedBlackBg");
            mBlackBackgroundBottom = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedBlackBgBottom");
            mLevelCompleteBadge = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedComplete");
            mShinyBadge = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedShinyBadge");
            mShinyGreyBadge = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedShinyGreyBadge");
            mBestTimeBadge = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedSpeedBadge");
            mBestTimeGreyBadge = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedSpeedGreyBadge");
            mFirstRunBadge = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedFirstRunBadge");
            mFirstRunGreyBadge = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedFirstRunGreyBadge");

            mBackgroundPosition = new Vector2(530, 976) * MenuRatio;
            mOptionsPosition = new Vector2(645, 1015) * MenuRatio;
            // The black panel starts exactly its own scaled height above the top edge, so it is
            // fully off screen until Update slides it down.
            mBlackBackgroundPosition = new Vector2(0, -(mBlackBackground.Height * MenuRatio.Y));

            // The strip's top is the extended viewport height minus the scaled texture height,
            // moved by OffsetY like every other element.
            mBlackBackgroundBottomRectangle = new Rectangle(0, (int)(UnleashedEngine.Instance.GetExtendedViewportResolution().Y - (mBlackBackgroundBottom.Height * MenuRatio.Y) + OffsetY), (int)UnleashedEngine.Instance.GetScreenResolution().X, (int)UnleashedEngine.Instance.GetScreenResolution().Y); 


            mTargetCameraPosition = GameManager.Instance.PlayerChar.Position * GameManager.Instance.CurrentGamePlayScreen.Camera.Position.X;
            mCamera = GameManager.Instance.CurrentGamePlayScreen.Camera;
            // The player's on-screen position is read before the camera moves, so the offset below
            // reflects where the player sits at the moment the level ended.
            var playerPos = Ue2DObject.GetScreenPosition(mCamera, GameManager.Instance.PlayerChar.Position);
            mBaseCameraY = mCamera.Position.Y;
            mTargetCameraOffsetY = (playerPos.Y - (840 * MenuRatio.Y)) / MenuRatio.Y;

            // Bloom starts at three times its configured intensity (base plus twice base). For
            // example, a base of 1.0 gives 3.0 at TransitionPosition 1, 2.0 at 0.5 and 1.0 at 0,
            // following the formula in Update.
            mBloomIncrease = GameManager.Instance.BloomEffect.Settings.BloomIntensity * 2;
            GameManager.Instance.BloomEffect.Intensity = GameManager.Instance.BloomEffect.Settings.BloomIntensity + mBloomIncrease;

            mLevelCompleteBadgeOrigin = new Vector2(mLevelCompleteBadge.Width * 0.5f, mLevelCompleteBadge.Height * 0.5f);
            mLevelCompleteBadgePosition = new Vector2(960, 115) * MenuRatio;

            // Tightens the spacing on the shared font object, so the change applies wherever else
            // this font is used.
            mFont.Spacing = -0.75f;
            mShinyBadgeOrigin = new Vector2(mShinyBadge.Width * 0.5f, mShinyBadge.Height * 0.5f);
            mShinyBadgePosition = new Vector2(225, 200) * MenuRatio;
            mShinyTextPosition = new Vector2(120, 385) * MenuRatio;

            mFirstRunBadgeOrigin = new Vector2(mFirstRunBadge.Width * 0.5f, mFirstRunBadge.Height * 0.5f);
            mBestTimeBadgeOrigin = new Vector2(mBestTimeBadge.Width * 0.5f, mBestTimeBadge.Height * 0.5f);
            mTimeBadgePosition = new Vector2(1660, 190) * MenuRatio;
            mFirstRunTextPosition = new Vector2(1585, 385) * MenuRatio;
            mParTimeTextPosition = new Vector2(1610, 385) * MenuRatio;
            mYourTimeTextPosition = new Vector2(1495, 430) * MenuRatio;
            mBestTimeTextPosition = new Vector2(1602, 475) * MenuRatio;

            // Whether the shiny for the current level is saved decides which shiny badge is drawn,
            // colored or grey.
            mHasShiny = SaveManager.Instance.HasShiny(GameManager.Instance.CurrentGamePlayScreen.CurrentLevelIndex);

            mIsFlipper = GameManager.Instance.PlayerChar is FlipperChar;
            if (!mIsFlipper)
            {
                mParTime = GameManager.Instance.LevelSettings.Levels[GameManager.Instance.CurrentGamePlayScreen.CurrentLevelIndex].ParTime;
                mParTimeString = "Par: " + SaveManager.Instance.FormatTime(mParTime);
                mYourTimeString = "Your Time: " + SaveManager.Instance.FormatTime(GameManager.Instance.CurrentGamePlayScreen.CurrentAttemptTimer);
                mBestTime = SaveManager.Instance.GetBestTime(GameManager.Instance.CurrentGamePlayScreen.CurrentLevelIndex);
                mBestTimeString = "Best: " + SaveManager.Instance.FormatTime(mBestTime);
            }

            if (OffsetY != 0)
            {
                mTopRect = new Rectangle(0, 0, (int)UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.X, (int)OffsetY);
            }

            base.LoadContent();
		}
        /// <summary>
        /// The hit box is not scaled vertically: it reaches 10 pixels above the entry and adds 20
        /// to its height, while only the width is multiplied by the menu ratio.
        /// </summary>
        protected override Rectangle GetMenuEntryHitBounds(IMenuEntry entry)
        {
            return new Rectangle((int)(entry.Position.X),
                    (int)(entry.Position.Y - 10 + OffsetY),
                    (int)(entry.GetWidth(this) * MenuRatio.X),
                    entry.GetHeight(this) + 20);
        }

        public override void HandleInput(UeInputState input)
        {
            // Mouse clicks are latched. The click check below only runs after a left-button
            // release has been seen once on this screen, so a press held over from the previous
            // screen cannot select immediately.
            if (!mWasMouseReleased)
            {
                mWasMouseReleased = input.IsLeftMouseButtonReleased();
            }

            if (input.DidMouseMove())
            {
                // Every entry is tested without breaking out of the loop, so if hit boxes overlap,
                // the last matching entry wins.
                for (int i = 0; i < menuEntries.Count; i++)
                {
                    var entry = menuEntries[i];
                    if (GetMenuEntryHitBounds(entry).Contains(input.GetMousePosition()))
                    {
                        selectedEntry = i;
                    }
                }
            }

            if (mWasMouseReleased && input.IsLeftMouseButtonPressed())
            {
                OnSelectEntry(selectedEntry, 0);
            }

            if (input.IsMenuLeft(ControllingPlayer))
            {
                selectedEntry--;
                // Left and right wrap around. With three entries, pressing left from index 0
                // selects index 2, and pressing right from 2 selects 0.
                if (selectedEntry < 0)
                {
                    selectedEntry = menuEntries.Count - 1;
                }
            }

            if (input.IsMenuRight(ControllingPlayer))
            {
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                {
                    selectedEntry = 0;
                }
            }

            if (input.IsMenuSelect(ControllingPlayer, out var playerIndex))
            {
                OnSelectEntry(selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out var playerIndex2))
            {
                OnCancel(playerIndex2);
            }

            if (input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out var playerIndex3))
            {
                OnCancel(playerIndex3);
            }

            Vector2 ratio = UeScreenManager.VirtualRealResolutionRatio;
        }

        private void NextLevelMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Only levels before the last one advance. On the last level the story and cinematic
            // are loaded instead, and a higher index does nothing.
            if (mGameScreen.CurrentLevelIndex < GameManager.Instance.LevelSettings.LastLevel)
            {
                ExitScreen();
                // The engine is resumed before AdvanceToNextLevel so the new level runs unpaused.
                UnleashedEngine.Instance.Resume();
                mGameScreen.AdvanceToNextLevel();
                GameManager.Instance.IsGameOver = false;
            }
            else if (mGameScreen.CurrentLevelIndex == GameManager.Instance.LevelSettings.LastLevel)
            {
                ExitScreen();
                UnleashedEngine.Instance.Resume();
                FlipperLoadingScreen.Load(ScreenManager, false, PlayerIndex.One, new FlipperStoryScreen("Sprites\\GUI\\Menu12321\\loading", 0.1f), new CinematicScreen("video5"));

            }
        }

		/// <summary>
		/// Despite the handler name, this restarts the current level from the beginning and clears
		/// the game-over flag.
		/// </summary>
		private void ResumeGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
		{
            mGameScreen.RestartLevel();
            ExitScreen();
            UnleashedEngine.Instance.Resume();

            GameManager.Instance.IsGameOver = false;
        }

        private void MapEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
            // The level index is read before the gameplay screen is removed, so the level
            // selection screen can be opened at the level just played.
            var currentScreen = mGameScreen.CurrentLevelIndex;

            UnleashedEngine.Instance.Resume();
            if (mGameScreen != null)
            {
                mGameScreen.ExitScreen();
                // The player character is disabled before its screen is removed so it does not
                // keep acting during the load.
                GameManager.Instance.PlayerChar.Enabled = false;
                ScreenManager.RemoveScreen(mGameScreen);
            }
            FlipperLoadingScreen.Load(ScreenManager, false, null, new UeBackgroundScreen("Sprites\\GUI\\Menu\\Main_Menu\\menu_BG"), new MainMenuScreen(), new LevelSelectionScreen(currentScreen));
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            UnleashedEngine.Instance.Resume();
            ExitScreen();
        }

        public override void ExitScreen()
        {
            base.ExitScreen();
            // Every way off this screen goes through here, so the bloom boost is overridden with
            // -1 as the screen leaves.
            GameManager.Instance.BloomEffect.Intensity = -1;
        }

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            var spriteBatch = ScreenManager.SpriteBatch;
            // Immediate sort mode draws sprites in call order, so the order of the Draw calls
            // below sets the layering from back to front.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, UeScreenManager.ResolutionTransformation);



            if (mBlackBackground != null && OffsetY != 0)
            {
                spriteBatch.Draw(mBlackBackground, mTopRect, Color.White);
            }


            if (mBlackBackgroundBottom != null)
            {
                spriteBatch.Draw(mBlackBackgroundBottom, mBlackBackgroundBottomRectangle, null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0);
            }



            if (mBackground != null)
            {
                // Every element is shifted down by OffsetY, the same offset used in the menu hit
                // bounds, so clicks line up with what is drawn.
                spriteBatch.Draw(mBackground, mBackgroundPosition + (Vector2.UnitY * OffsetY), null, Color.White, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0.0f);
            }


            // Draw each menu entry in turn.
            for (var i = 0; i < menuEntries.Count; i++)
            {
                var menuEntry = menuEntries[i];

                // Entries only show as selected while this screen is active, so nothing highlights
                // while another screen has focus.
                var isSelected = IsActive && i == selectedEntry;

                menuEntry.Draw(this, isSelected, gameTime);
            }


            if (mOptions != null)
            {
                // The options texture is drawn after the menu entries, so it sits on top of their
                // selected highlight.
                spriteBatch.Draw(mOptions, mOptionsPosition + (Vector2.UnitY * OffsetY), null, Color.White, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0.0f);
            }

            if (mBlackBackground != null)
            {
                spriteBatch.Draw(mBlackBackground, mBlackBackgroundPosition + (Vector2.UnitY * OffsetY), null, Color.White, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0.0f);
            }

            // Draw the level complete badge.
            if (mLevelCompleteBadge != null)
            {
                var color = Color.White;
                if (TransitionPosition != 0)
                {
                    // The badge fades in as TransitionPosition falls. At 0.25 it draws at alpha
                    // 0.75 and scale 1.0625 times the menu ratio.
                    color = new Color(new Vector4(1, 1, 1, 1 - TransitionPosition));
                }
                spriteBatch.Draw(mLevelCompleteBadge,
                    mLevelCompleteBadgePosition + (Vector2.UnitY * OffsetY),
                    null,
                    color,
                    0.0f,
                    mLevelCompleteBadgeOrigin,
                    (1 + BadgeOverScale * TransitionPosition) * MenuRatio,
                    SpriteEffects.None, 0.0f);
            }

            // Badges are skipped until Update starts the timer, which happens only once the screen
            // transition is complete.
            if (mBadgesTimer != -1)
            {

                var color = Color.White;
                if (mBadgesTimer != 0)
                {
                    // For example, with the timer at 0.5 each badge draws at alpha 0.5 and scale
                    // 1.125 times the menu ratio.
                    color = new Color(new Vector4(1, 1, 1, 1 - mBadgesTimer));
                }
                spriteBatch.Draw(mHasShiny ? mShinyBadge : mShinyGreyBadge,
                    mShinyBadgePosition + (Vector2.UnitY * OffsetY),
                    null,
                    color,
                    0.0f,
                    mShinyBadgeOrigin,
                    (1 + BadgeOverScale * mBadgesTimer) * MenuRatio,
                    SpriteEffects.None, 0.0f);

                if (mIsFlipper)
                {
                    // The First Run badge is colored only when the attempt ended with zero deaths.
                    spriteBatch.Draw(GameManager.Instance.CurrentGamePlayScreen.DeathCount == 0 ? mFirstRunBadge : mFirstRunGreyBadge,
                   mTimeBadgePosition + (Vector2.UnitY * OffsetY),
                   null,
                   color,
                   0.0f,
                   mFirstRunBadgeOrigin,
                   (1 + BadgeOverScale * mBadgesTimer) * MenuRatio,
                   SpriteEffects.None, 0.0f);
                }
                else
                {
                    var bestTimeBadge = mBestTimeGreyBadge;
                    // The speed badge is colored if either the stored best time or this attempt's
                    // timer is at or under par.
                    if (mBestTime <= mParTime || GameManager.Instance.CurrentGamePlayScreen.CurrentAttemptTimer <= mParTime)
                    {
                        bestTimeBadge = mBestTimeBadge;
                    }
                    spriteBatch.Draw(bestTimeBadge,
                       mTimeBadgePosition + (Vector2.UnitY * OffsetY),
                       null,
                       color,
                       0.0f,
                       mBestTimeBadgeOrigin,
                       (1 + BadgeOverScale * mBadgesTimer) * MenuRatio,
                       SpriteEffects.None, 0.0f);
                }

                // Captions appear only when the timer has been clamped to exactly 0, after the
                // badges finish fading in.
                if (mBadgesTimer == 0)
                {
                    spriteBatch.DrawString(mFont, "Shiny Catcher", mShinyTextPosition + (Vector2.UnitY * OffsetY), color, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0.0f);
                    if (mIsFlipper)
                    {
                        spriteBatch.DrawString(mFont, "First Run", mFirstRunTextPosition + (Vector2.UnitY * OffsetY), color, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0.0f);
                    }
                    else
                    {
                        spriteBatch.DrawString(mFont, mParTimeString, mParTimeTextPosition + (Vector2.UnitY * OffsetY), color, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0.0f);
                        spriteBatch.DrawString(mFont, mYourTimeString, mYourTimeTextPosition + (Vector2.UnitY * OffsetY), color, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0.0f);
                        // The best-time line is left out when the stored best time is 0.
                        if (mBestTime != 0)
                        {
                            spriteBatch.DrawString(mFont, mBestTimeString, mBestTimeTextPosition + (Vector2.UnitY * OffsetY), color, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0.0f);
                        }
                    }

                }

            }
            

            spriteBatch.End();
        }

        #endregion
        #region Update

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Squaring does not change whether the value is zero, so this branch tests
            // TransitionPosition against 0.
            var transitionAdjusted = (float) Math.Pow(TransitionPosition, 2);
            if (transitionAdjusted != 0)
            {
                // This reduces to a Y of minus the scaled height times TransitionPosition. For
                // example, with a scaled height of 200 and TransitionPosition 0.25, the panel sits
                // at -50 and reaches 0 when the transition ends.
                mBlackBackgroundPosition = new Vector2(0, -(mBlackBackground.Height * MenuRatio.Y) + (mBlackBackground.Height * MenuRatio.Y) * (1 - TransitionPosition));
            }
            else
            {
                // The first frame after the transition ends starts the badge timer. Later frames
                // count it down by elapsed seconds and clamp it at 0, so the fade takes about one
                // second.
                if (mBadgesTimer == -1)
                {
                    mBadgesTimer = 1;
                }
                else if (mBadgesTimer > 0)
                {
                    mBadgesTimer -= (float) gameTime.ElapsedGameTime.TotalSeconds;
                    if (mBadgesTimer < 0)
                    {
                        mBadgesTimer = 0;
                    }
                }
            }





            // Only Y changes. The camera moves from mBaseCameraY toward the full target offset as
            // TransitionPosition drops from 1 to 0, and it is recomputed each frame from the
            // stored base.
            mCamera.Position = new Vector3(
                mCamera.Position.X,
                mBaseCameraY + ((1 - TransitionPosition) * mTargetCameraOffsetY),
                mCamera.Position.Z
                );


            // Bloom is interpolated back to the configured base intensity as the transition
            // completes, matching the starting value set in LoadContent.
            GameManager.Instance.BloomEffect.Intensity = GameManager.Instance.BloomEffect.Settings.BloomIntensity + mBloomIncrease * TransitionPosition;



        }

        #endregion
    }
}
