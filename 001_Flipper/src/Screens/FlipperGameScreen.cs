/*
 * Runs one level of play as a screen. Construction pauses the engine and records the level or its
 * index. LoadContent then blocks until shared resources are ready, loads the level through
 * StartGame, builds the camera that matches the player's character and computes the letterboxed
 * GUI positions. Update resumes the engine while this screen has focus and watches frame gaps
 * until loading counts as done. Draw then starts the level once, and from then on it runs
 * game-over restarts, the camera and the timers. LevelFinished, AdvanceToNextLevel and ExitScreen
 * hand off to the save manager, the loading screen and level unloading.
 */
using System;
using System.Threading;
using Flipper.GameObjects.Cameras;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D.GameScene;
using UnleashedEngine2D.ScreenManager;
using UnleashedEngine2D;

namespace Flipper.Screens
{
    public class FlipperGameScreen : UeGameScreen
    {
        /// <summary>
        /// Design width the GUI layout is measured in; GUI scale is the virtual width divided by
        /// this, so a 1280-wide virtual resolution gives 1280 / 1920 ≈ 0.667.
        /// </summary>
        public const int ReferenceWidth = 1920;
        public const int ReferenceHeight = 1080;
        #region Attributes

        /// <summary>
        /// GameScene Manager of the engine.
        /// </summary>
        private UeSceneManager mSceneManager;

        /// <summary>
        /// Game Camera.
        /// </summary>
        private FlipperGameCamera mCamera;

        /// <summary>
        /// Current level index.
        /// </summary>
        private int mCurrentLevelIndex;

        /// <summary>
        /// Contains info about the current level.
        /// </summary>
        protected Level mCurrentLevel;

        /// <summary>
        /// When set and no level was passed in, StartGame loads the level by this name instead of
        /// by index; it is also passed to death and completion logging.
        /// </summary>
        private string mCurrentLevelName;

        /// <summary>
        /// Current number of deaths.
        /// </summary>
        private int mDeathCount;

        /// <summary>
        /// Total seconds played on this level across all attempts; unlike CurrentAttemptTimer it is
        /// not cleared by RestartLevel and is only reported in LevelFinished.
        /// </summary>
        private double mCurrentLevelSessionTimer;

        /// <summary>
        /// Time spent on the current level.
        /// </summary>
        public double CurrentAttemptTimer { get; set; }

        /// <summary>
        /// Amount of shinies collected.
        /// </summary>
        public int ShinyCount { get; set; }

        /// <summary>
        /// Defines if the character is of type flipper.
        /// </summary>
        private bool mIsFlipper;

        /// <summary>
        /// Timer text and clock background positions, already multiplied by mGUIScale and shifted
        /// down by the letterbox offset in LoadContent.
        /// </summary>
        private Vector2 mTimerPosition;

        private Vector2 mClockBackgroundPosition;

        private Vector2 mGUIScale;

        private SpriteFont mFont;

        private SpriteBatch mSpriteBatch;

        private Texture2D mClockBackgroundTexture;

        /// <summary>
        /// Time of the last update while loading.
        /// </summary>
        private DateTime mLastTime;

        /// <summary>
        /// Area for the loading image: the render target size placed mOffsetY pixels down, so it
        /// sits inside the letterbox bars.
        /// </summary>
        private Rectangle mFullScreen;

        private Texture2D mLoadingBackground;

        /// <summary>
        /// Defines if the level has finished loading.
        /// </summary>
        private bool mLevelLoaded;

        private Point mRenderTargetDimensions;

        /// <summary>
        /// Height of one letterbox bar, for example (1080 - 810) / 2 = 135.
        /// </summary>
        private int mOffsetY;

        private Texture2D mBlackBackground;

        /// <summary>
        /// Milliseconds spent loading the level.
        /// </summary>
        private float mTimeSpentLoading;
        #endregion
        public Flipper.GameObjects.Cameras.FlipperGameCamera Camera
        {
            get { return mCamera; }
        }

        public int CurrentLevelIndex
        {
            get { return mCurrentLevelIndex; }
        }

        public int DeathCount
        {
            get { return mDeathCount; }
        }

        public bool LevelStarted { get; set; }

        #region Constructors
        /// <summary>
        /// Builds a new GamePlay Screen of the game.
        /// </summary>
        public FlipperGameScreen(Level level)
        {
            // Registers this screen globally before anything else. Because the level is given
            // here, StartGame skips loading and only takes its character.
            GameManager.Instance.CurrentGamePlayScreen = this;
            mCurrentLevel = level;
            GameManager.Instance.InEditor = false;
            if (UnleashedEngine.Instance.GetGame() != null)
            {
                UnleashedEngine.Instance.GetGame().IsMouseVisible = false;
            }
            // The engine stays paused until Update first runs with focus and calls Resume.
            UnleashedEngine.Instance.Pause();
        }

        /// <summary>
        /// Builds a new GamePlay Screen of the game.
        /// </summary>
        public FlipperGameScreen(int currentLevelIndex)
        {
            // Only the index is stored; StartGame looks it up in LevelSettings.Levels and loads
            // it.
            GameManager.Instance.CurrentGamePlayScreen = this;
            mCurrentLevelIndex = currentLevelIndex;
            GameManager.Instance.InEditor = false ;
            if (UnleashedEngine.Instance.GetGame() != null)
            {
                UnleashedEngine.Instance.GetGame().IsMouseVisible = false;
            }
            UnleashedEngine.Instance.Pause();
        }
        #endregion

        #region UeGameScreen Methods
        /// <summary>
        /// Load the Assets that will be used on this GameScene.
        /// </summary>
        public override void LoadContent()
        {
            // Blocks the calling thread, checking every 100 ms, until the shared resources flag is
            // set; if the flag is never set, this never returns.
            while (!GameManager.Instance.RequiredResourcesAlreadyLoaded)
            {
                Thread.Sleep(100);
            }
            mSceneManager = UnleashedEngine.Instance.GetSceneManager();
            // Must run before the camera setup below, which reads the player's character type and
            // mCurrentLevel.ZoomFactor.
            StartGame();

            if (GameManager.Instance.PlayerChar is FlipperChar)
            {
                // Any camera of this name already on the plane is removed, and a fresh one is
                // created with the level's zoom factor.
                mCamera = mSceneManager.ActualPlane.GetCamera("flipperCamera") as FlipperGameCamera;
                if (mCamera != null)
                {
                    mSceneManager.ActualPlane.RemoveSceneCamera(mCamera);
                    mCamera = null;
                }
                if (mCamera == null)
                {
                    mCamera = new FlipperCam("flipperCamera", mCurrentLevel.ZoomFactor);
                }
                else
                {
                    mCamera.Reset(mCurrentLevel.ZoomFactor);
                }
            }
            else if (GameManager.Instance.PlayerChar is PlatformerCatChar)
            {
                mCamera = mSceneManager.ActualPlane.GetCamera("platformerCamera") as FlipperGameCamera;
                if (mCamera != null)
                {
                    mSceneManager.ActualPlane.RemoveSceneCamera(mCamera);
                    mCamera = null;
                }
                if (mCamera == null)
                {
                    mCamera = new PlatformerCam("platformerCamera", mCurrentLevel.ZoomFactor);
                }
                else
                {
                    mCamera.Reset(mCurrentLevel.ZoomFactor);
                }
            }
            else
            {
                mCamera = mSceneManager.ActualPlane.GetCamera("girlCamera") as GirlCam;
                if (mCamera != null)
                {
                    mSceneManager.ActualPlane.RemoveSceneCamera(mCamera);
                    mCamera = null;
                }
                if (mCamera == null)
                {
                    mCamera = new GirlCam("girlCamera", mCurrentLevel.ZoomFactor);
                }
                else
                {
                    mCamera.Reset(mCurrentLevel.ZoomFactor);
                }
            }

            // Whichever branch ran, the resulting camera is the one installed on the active plane.
            mSceneManager.ActualPlane.SetSceneCamera(mCamera);
            GameManager.Instance.EnableEffects(mCurrentLevel.ColorRamp);

            mFont = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("MenuFont");
            mFont.Spacing = -0.75f;

            mClockBackgroundTexture = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("ClockBackground");

            //Calculate positions based on letterboxing
            var renderTargetYOffset = (ScreenManager.VirutalResolution.Y - UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.Y) / 2f;

            mIsFlipper = GameManager.Instance.PlayerChar is FlipperChar;
            mGUIScale = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X / (float)ReferenceWidth);
            // Reference-space coordinates scaled to the virtual width, then pushed down by the bar
            // height. At scale 0.667 with a 135 offset, (1795, 35) becomes about (1196.7, 158.3).
            mTimerPosition = new Vector2(1795, 35) * mGUIScale + Vector2.UnitY * renderTargetYOffset;
            mClockBackgroundPosition = new Vector2(1725, 20) * mGUIScale + Vector2.UnitY * renderTargetYOffset;
            mSpriteBatch = ScreenManager.SpriteBatch;

            mLoadingBackground = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(@"Sprites\GUI\Menu12321\loading");
            mBlackBackground = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MenuLvlFinishedBlackBg");

            mRenderTargetDimensions = new Point((int)UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.X,
                                                 (int)UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.Y);
            // Same offset as renderTargetYOffset, but with integer division, for use in the
            // integer Rectangle.
            mOffsetY = (ScreenManager.VirutalResolution.Y - mRenderTargetDimensions.Y) / 2;
            mFullScreen = new Rectangle(0, mOffsetY, mRenderTargetDimensions.X, mRenderTargetDimensions.Y);
        }

        
        /// <summary>
        /// HandleInput.
        /// </summary>
        /// <param name="input">Input state class</param>
        public override void HandleInput(UeInputState input)
        {
            base.HandleInput(input);
            PlayerIndex pIndex;

            // Both pad buttons need a new press, and either one opens the pause screen for player
            // one.
            if (input.IsNewButtonPress(Buttons.Back, ControllingPlayer, out pIndex) ||
                                input.IsNewButtonPress(Buttons.Start, ControllingPlayer, out pIndex))
            {
                ScreenManager.AddScreen(new PauseScreen(), PlayerIndex.One);
            }


            // Escape also opens it on a new press only, so the Escape that closed the pause screen
            // does not open it again while the key is still down.
            if (input.IsNewKeyPress(Keys.Escape, ControllingPlayer, out pIndex))
            {
                ScreenManager.AddScreen(new PauseScreen(), PlayerIndex.One);
            }
        }

        public override void UnloadContent()
        {
        }

        /// <summary>
        /// Update the GameScene each frame.
        /// </summary>
        /// <param name="gameTime">Elapsed gameTime since last call</param>
        /// <param name="otherScreenHasFocus">Indicates if another screen has the focus</param>
        /// <param name="coveredByOtherScreen">Indicates if other screen is covering this screen</param>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // While another screen such as the pause screen has focus, the engine is neither
            // resumed nor advanced here; only the base update runs.
            if (!otherScreenHasFocus)
            {
                UnleashedEngine.Instance.Resume();

                if (!LevelStarted)
                {

                    // Loading counts as finished once two updates arrive less than 0.1 s apart by
                    // wall clock, or once more than 30000 ms of game time has built up. Otherwise
                    // the current time is kept for the next comparison.
                    mTimeSpentLoading += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                    DateTime now = DateTime.Now;
                    TimeSpan ts = now - mLastTime;
                    if (ts.TotalSeconds < 0.1 || mTimeSpentLoading > 30000)
                        mLevelLoaded = true;
                    else
                        mLastTime = now;
                }

                // Because && binds tighter than ||, this branch runs either when game over and
                // level end are both set with a known character, or whenever F12 is held. It
                // clears the game-over flag and restarts only when running from the editor.
                if (GameManager.Instance.IsGameOver && GameManager.Instance.IsLevelEnded &&
                    (GameManager.Instance.PlayerChar is PlatformerCatChar ||
                     GameManager.Instance.PlayerChar is FlipperChar ||
                     GameManager.Instance.PlayerChar is GirlChar) ||
                    Keyboard.GetState().IsKeyDown(Keys.F12))
                {
                    GameManager.Instance.IsGameOver = false;

                    if (GameManager.Instance.RunningEditor)
                    {
                        RestartLevel();
                    }
                }
                else if (GameManager.Instance.IsGameOver
                    && (GameManager.Instance.PlayerChar is PlatformerCatChar ||
                        GameManager.Instance.PlayerChar is FlipperChar ||
                        GameManager.Instance.PlayerChar is GirlChar))
                {
                    mDeathCount++;
                    SaveManager.Instance.IncreaseDeathCount(mCurrentLevelIndex, mCurrentLevelName, GameManager.Instance.PlayerChar.Position, GameManager.Instance.LastKillerName);
                    RestartLevel();
                    GameManager.Instance.IsGameOver = false;
                }

                if (LevelStarted)
                {
                    GameManager.Instance.Update(gameTime);

                    // Camera, level and attempt timer freeze while the player is dead, but the
                    // session timer below keeps running.
                    if (GameManager.Instance.PlayerChar.IsAlive)
                    {
                        mCamera.Update(gameTime);
                        mCurrentLevel.Update(gameTime, mCamera.Position, mCamera.GetCurrentSpeed());

                        CurrentAttemptTimer = CurrentAttemptTimer + gameTime.ElapsedGameTime.TotalSeconds;
                    }
                    mCurrentLevelSessionTimer += gameTime.ElapsedGameTime.TotalSeconds;
                }
            }

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }



        /// <summary>
        /// Draws everything on the screen.
        /// </summary>
        /// <param name="gameTime">Gametime of the game.</param>
        public override void Draw(GameTime gameTime)
        {
            // The game world is drawn every frame, including during loading, before the screen
            // overlay.
            GameManager.Instance.Draw(gameTime);

            base.Draw(gameTime);

            if (mLevelLoaded)
            {
                // First frame after loading finished. It starts music and ambience and enables the
                // player, and RestartLevel now sees LevelStarted as true. This frame still falls
                // through and draws the loading image once.
                if (!LevelStarted)
                {
                    LevelStarted = true;
                    GameManager.Instance.CurrentSoundtrackPlayList = mCurrentLevel.SoundtrackPlaylist;
                    GameManager.Instance.CurrentAmbientSoundEffect = mCurrentLevel.AmbientSfx;
                    GameManager.Instance.PlayerChar.UpdateEnabled = true;

                    RestartLevel();
                }
                else
                {
                    // The clock and attempt timer are drawn only for characters other than the
                    // flipper.
                    if (!mIsFlipper)
                    {
                        // Begin rendering to scaled transformed output
                        mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                                           null, null, null, null, UeScreenManager.ResolutionTransformation);

                        mSpriteBatch.Draw(mClockBackgroundTexture, mClockBackgroundPosition, null, Color.White,
                                                  0, Vector2.Zero, mGUIScale,
                                                  SpriteEffects.None, 0);

                        mSpriteBatch.DrawString(mFont, SaveManager.Instance.FormatTime(CurrentAttemptTimer), mTimerPosition, Color.White,
                                                  0, Vector2.Zero, mGUIScale,
                                                  SpriteEffects.None, 0);

                        mSpriteBatch.End();
                    }
                    // Once play has started, returning here skips the loading overlay below.
                    return;
                }
            }

            // Reached while loading and on the single frame that starts the level. It covers the
            // whole virtual area in black and then draws the loading image inside the render
            // target area.
            mSpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                               null, null, null, null, UeScreenManager.ResolutionTransformation);

            //Draw black background
            mSpriteBatch.Draw(mBlackBackground, new Rectangle(0, 0, UnleashedEngine.Instance.GetVirtualResolution().X, UnleashedEngine.Instance.GetVirtualResolution().Y), Color.White);

            //Draw loading background
            mSpriteBatch.Draw(mLoadingBackground, mFullScreen, Color.White);

            mSpriteBatch.End();
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// Load all resources used in the current levl and reset the level.
        /// </summary>
        private void StartGame()
        {
            // A level passed to the constructor is used as-is; otherwise it is loaded by name if
            // one is set, and by index if not.
            if (mCurrentLevel == null)
            {
                if (mCurrentLevelName != null)
                {
                    mCurrentLevel = LevelLoader.LoadLevel(mCurrentLevelName);
                }
                else
                {
                    mCurrentLevel = LevelLoader.LoadLevel(GameManager.Instance.LevelSettings.Levels[mCurrentLevelIndex]);
                }
            }

            // The level's own character becomes the global player, which LoadContent and Update
            // then type-test.
            GameManager.Instance.PlayerChar = mCurrentLevel.Character;
        }

        public void RestartLevel()
        {
            // Reset level
            GameManager.Instance.PlayerChar.Reset();
            GameManager.Instance.PlayerChar.Position = mCurrentLevel.SpawnPoint;
            // During loading this keeps the player frozen; after the start it re-enables movement.
            // The player always restarts facing +X.
            GameManager.Instance.PlayerChar.UpdateEnabled = LevelStarted;
            GameManager.Instance.PlayerChar.MovementDirection = Vector2.UnitX;

            // Skipped when the camera doesn't exist yet, since LoadContent sets it after
            // StartGame.
            if (mCamera != null)
            {
                mCamera.Reset(mCurrentLevel.ZoomFactor);
            }

            mCurrentLevel.Reset();
            // Per-attempt values reset here, while mDeathCount and mCurrentLevelSessionTimer carry
            // over between attempts.
            CurrentAttemptTimer = 0;
            ShinyCount = 0;
        }

        public void AdvanceToNextLevel()
        {
            // Exiting unloads this level when not in the editor, and the active plane is then
            // cleared. The field is incremented before the call, so the loading screen receives
            // the next index.
            ExitScreen();
            UnleashedEngine.Instance.GetSceneManager().ActualPlane.Clean();

            FlipperLoadingScreen.Load(ScreenManager, ++mCurrentLevelIndex);
        }

        public void LevelFinished()
        {
            if (!GameManager.Instance.RunningEditor)
            {
                double bestTime = SaveManager.Instance.GetBestTime(mCurrentLevelIndex);
                // A stored best of 0 is treated as no record. For example, a stored 42.5 and an
                // attempt of 40.1 save 40.1, while a stored 38.0 is kept.
                if (bestTime == 0 || bestTime > CurrentAttemptTimer)
                {
                    bestTime = CurrentAttemptTimer;
                }
                SaveManager.Instance.Save(mCurrentLevelIndex, bestTime, mDeathCount, ShinyCount);
                SaveManager.Instance.LogLevelCompleted(mCurrentLevelIndex, mCurrentLevelName, mCurrentLevelSessionTimer, bestTime, ShinyCount);

                // In the editor nothing is saved and no finished screen is shown.
                ScreenManager.AddScreen(new LevelFinishedScreen(), PlayerIndex.One);
            }
        }

        /// <summary>
        /// Unloads the current level.
        /// </summary>

        public void Destroy()
        {
            // Needs mCurrentLevel to be set, which StartGame ensures after LoadContent.
            mCurrentLevel.Unload();
        }
        #endregion

        public override void ExitScreen()
        {
            base.ExitScreen();

            // Exiting shows the mouse again, undoing the hide in the constructor, which has the
            // same null check on the game.
            if (UnleashedEngine.Instance.GetGame() != null)
            {
                UnleashedEngine.Instance.GetGame().IsMouseVisible = true;
            }

            // In the editor the level stays loaded after the screen exits.
            if (!GameManager.Instance.InEditor)
            {
                Destroy();
            }
        }
    }
}
