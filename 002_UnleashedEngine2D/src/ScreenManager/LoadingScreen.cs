using System;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.ScreenManager
{
    public class LoadingScreen : UeGameScreen
    {
        protected bool loadingIsSlow;
        private UeGameScreen[] screensToLoad;
        protected bool otherScreensAreGone;
        private Thread backgroundThread;
        private EventWaitHandle backgroundThreadExit;
        private GameTime loadStartTime;

        /// <summary>
        /// No animation thread is created: MonoGame draws on the UI thread only, so a slow load
        /// keeps the "Loading" frame drawn just before it on screen. The thread and its exit
        /// signal stay null and the null checks in Update skip them.
        /// </summary>
        protected LoadingScreen(UeScreenManager screenManager, bool loadingIsSlow,
                                            UeGameScreen[] screensToLoad)
        {
            this.loadingIsSlow = loadingIsSlow;
            this.screensToLoad = screensToLoad;

            IsSerializable = false;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        public static void Load(UeScreenManager screenManager, bool loadingIsSlow,
                                       PlayerIndex? controllingPlayer,
                                       params UeGameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (UeGameScreen screen in screenManager.GetScreens())
                screen.ExitScreen();

            // Create and activate the loading screen.
            var loadingScreen = new LoadingScreen(screenManager,
                                                  loadingIsSlow, screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        private void BackgroundWorkerThread()
        {
            long lastTime = Stopwatch.GetTimestamp();

            // Redraws about every 33 ms, roughly 30 fps, until the exit event is set. WaitOne
            // returns true once it is signalled and ends the loop.
            while (!backgroundThreadExit.WaitOne(1000/ 30))
            {
                GameTime gameTime = GetGameTime(ref lastTime);
                DrawLoadAnimation(gameTime);
            }
        }

        /// <summary>
        /// Converts Stopwatch ticks to TimeSpan ticks. The total game time is measured from when
        /// the load began.
        /// </summary>
        private GameTime GetGameTime(ref long lastTime)
        {
            // Figure out how much time passed since last update.
            long now = Stopwatch.GetTimestamp();

            long elapsedTicks = now - lastTime;
            lastTime = now;

            TimeSpan elapsed = TimeSpan.FromTicks(elapsedTicks*TimeSpan.TicksPerSecond/
                                                  Stopwatch.Frequency);
            return new GameTime(loadStartTime.TotalGameTime + elapsed, elapsed);
        }

        /// <summary>
        /// Presents directly from the worker thread while the main thread is busy adding screens.
        /// </summary>
        private void DrawLoadAnimation(GameTime gameTime)
        {
            Draw(gameTime);
            UnleashedEngine.Instance.GetGraphicsDevice().Present();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                           bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus,
                        coveredByOtherScreen);

            // If all the previous screens have finished transitioning
            // off, it is time to actually perform the load.
            if (otherScreensAreGone)
            {
                if (backgroundThread != null)
                {
                    // Must be set before Start, because the worker reads it to build the game
                    // time.
                    loadStartTime = gameTime;

                    // Start the background thread running.
                    backgroundThread.Start();
                }

                // Remove the loading screen.
                ScreenManager.RemoveScreen(this);

                // Add the screens to the game.
                foreach (UeGameScreen screen in screensToLoad)
                {
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                    }
                }

                if (backgroundThread != null)
                {
                    //shut down the background thread.
                    backgroundThreadExit.Set();
                    backgroundThread.Join();
                }

                // Reset the elapsed time counter, so the next update doesn't
                // try to work out some insanely large amount of inter-frame
                // motion due to having been sitting still for ages.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        private TimeSpan loadAnimationTimer;
        public override void Draw(GameTime gameTime)
        {
            // Once this is the only active screen, the previous screens have finished transitioning off.
            if (ScreenState == ScreenState.Active &&
                ScreenManager.GetScreens().Length == 1)
            {
                otherScreensAreGone = true;
            }

            // The gameplay screen takes a while to load, so we display a loading
            // message while that is going on, but the menus load quickly, and it
            // would look silly if we flashed this up for just a fraction of a second.
            if (loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.Font;

                const string message = "Loading";

                // Center the text in the viewport.
                var viewport = new Rectangle(0,0, ScreenManager.VirutalResolution.X, ScreenManager.VirutalResolution.Y);
                var viewportSize = new Vector2(viewport.Width, viewport.Height);

                Vector2 textSize = font.MeasureString(message);
                Vector2 textPosition = (viewportSize - textSize)/2;

                var color = new Color(255,255,255,TransitionAlpha);

                loadAnimationTimer += gameTime.ElapsedGameTime;

                // Adds five dots per second and wraps after ten, so the text cycles from 0 to 9
                // dots every two seconds.
                var animationCycle = (int)(loadAnimationTimer.TotalSeconds * 5) % 10;

                string adding = new string('.', animationCycle);
                string loadingAnimationText = message + adding;

                // Draw the text.
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, UeScreenManager.ResolutionTransformation);
                spriteBatch.DrawString(font, loadingAnimationText, textPosition, color);
                spriteBatch.End();
            }
        }
    }
}
