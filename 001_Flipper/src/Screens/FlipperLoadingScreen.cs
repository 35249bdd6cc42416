using System.Collections.Generic;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.ScreenManager;

namespace Flipper.Screens
{
    /// <summary>
    /// The engine's loading screen, also able to start a level with the intro screens its settings name.
    /// </summary>
    public class FlipperLoadingScreen : LoadingScreen
    {
        private FlipperLoadingScreen(UeScreenManager screenManager, bool loadingIsSlow, UeGameScreen[] screensToLoad)
            : base(screenManager, loadingIsSlow, screensToLoad)
        {
        }

        public static new void Load(UeScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, params UeGameScreen[] screensToLoad)
        {
            foreach (UeGameScreen screen in screenManager.GetScreens())
            {
                screen.ExitScreen();
            }

            screenManager.AddScreen(new FlipperLoadingScreen(screenManager, loadingIsSlow, screensToLoad), controllingPlayer);
        }

        /// <summary>
        /// Loads the level under its cinematic, story picture and splash. The last screen added is
        /// shown first, and each uncovers the next when it exits.
        /// </summary>
        public static void Load(UeScreenManager screenManager, int levelIndex)
        {
            LevelData levelData = GameManager.Instance.LevelSettings.Levels[levelIndex];
            List<UeGameScreen> screens = new List<UeGameScreen>();
            screens.Add(new FlipperGameScreen(levelIndex));

            if (!string.IsNullOrEmpty(levelData.SplashScreenName))
            {
                screens.Add(new TextureSplashScreen(levelData.SplashScreenName));
            }
            if (levelData.StoryIntro >= 0)
            {
                screens.Add(new FlipperStoryScreen(@"Sprites\GUI\Story\story" + levelData.StoryIntro));
            }
            if (!string.IsNullOrEmpty(levelData.CinematicName))
            {
                screens.Add(new CinematicScreen(levelData.CinematicName));
            }

            Load(screenManager, true, PlayerIndex.One, screens.ToArray());
        }
    }
}
