using System;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.ScreenManager;

namespace UnleashedEngine2D
{
    /// <summary>
    /// The MonoGame game that UnleashedEngine.RunGame runs: it starts the engine once the
    /// graphics device exists, shows the configured splash screens one after another, then the
    /// background screen and, once the boot resource groups have loaded, the main menu, and hands
    /// every frame to the engine.
    /// </summary>
    public class UnleashedGame : Game
    {
        private readonly EngineConfig mConfig;
        private readonly GraphicsDeviceManager mGraphicsDeviceManager;
        private int mNextSplashScreen;
        private bool mShowingSplashScreens = true;
        private bool mMainMenuShown;
        private bool mEngineStarted;

        public UnleashedGame(EngineConfig config)
        {
            mConfig = config;
            mGraphicsDeviceManager = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            IsMouseVisible = config.IsMouseVisible;
        }

        protected override void LoadContent()
        {
            UnleashedEngine.Instance.StartEngine(this, mGraphicsDeviceManager, mConfig);
            mEngineStarted = true;
            ShowNextScreens();
        }

        /// <summary>
        /// Adds the next splash screen, or the background screen once none is left.
        /// </summary>
        private void ShowNextScreens()
        {
            UeScreenManager screenManager = UnleashedEngine.Instance.GetScreenManager();
            if (mNextSplashScreen < SplashScreenCount)
            {
                screenManager.AddScreen(mConfig.SplashScreens[mNextSplashScreen++], null);
                return;
            }
            mShowingSplashScreens = false;
            if (mConfig.ScreensConfiguration != null && mConfig.ScreensConfiguration.BackgroundScreen != null)
                screenManager.AddScreen(mConfig.ScreensConfiguration.BackgroundScreen, null);
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (!mEngineStarted)
                return;
            UnleashedEngine.Instance.Update(gameTime);
            if (mShowingSplashScreens && UnleashedEngine.Instance.GetScreenManager().GetScreens().Length == 0)
                ShowNextScreens();
            // The main menu needs what the boot groups load, so it waits until they are in.
            if (!mShowingSplashScreens && !mMainMenuShown && BootResourcesLoaded())
            {
                mMainMenuShown = true;
                if (mConfig.ScreensConfiguration != null && mConfig.ScreensConfiguration.MainMenuScreen != null)
                    UnleashedEngine.Instance.GetScreenManager().AddScreen(mConfig.ScreensConfiguration.MainMenuScreen, null);
            }
        }

        private int SplashScreenCount
        {
            get { return mConfig.SplashScreens == null ? 0 : mConfig.SplashScreens.Length; }
        }

        private bool BootResourcesLoaded()
        {
            if (mConfig.ResourceGroupsToLoadOnBoot == null)
                return true;
            foreach (AsyncResourceManager.ResourceGroup group in mConfig.ResourceGroupsToLoadOnBoot)
            {
                if (!group.IsLoaded)
                    return false;
            }
            return true;
        }

        protected override void Draw(GameTime gameTime)
        {
            if (mEngineStarted)
                UnleashedEngine.Instance.Draw(gameTime);
            base.Draw(gameTime);
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);
            if (mConfig.OnGameDeactivated != null)
                mConfig.OnGameDeactivated();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && mEngineStarted)
            {
                mEngineStarted = false;
                UnleashedEngine.Instance.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
