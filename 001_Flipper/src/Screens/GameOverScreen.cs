/*
 * Shows a game-over menu that pauses the engine when created and offers a level restart or,
 * outside the editor, a return to the main menu. Every way out resumes the engine.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;

namespace Flipper.Screens
{
    public class GameOverScreen : MenuScreen
    {
        private FlipperGameScreen mGameScreen;

        public GameOverScreen()
            : base("Game Over")
        {
            // Captured here so that both choices act on the level that was running when the game
            // ended.
            mGameScreen = GameManager.Instance.CurrentGamePlayScreen;

            MenuEntry restartGameMenuEntry = new MenuEntry("Restart Game", LevelSelectionScreen.NormalTextColor,
                                                     LevelSelectionScreen.SelectedTextColor);
            MenuEntry mainMenuEntry = new MenuEntry("Main Menu", LevelSelectionScreen.NormalTextColor,
                                                     LevelSelectionScreen.SelectedTextColor);

            restartGameMenuEntry.Selected += ResumeGameMenuEntrySelected;
            mainMenuEntry.Selected += MainMenuEntrySelected;

            MenuEntries.Add(restartGameMenuEntry);
            // Inside the editor, only Restart Game is offered.
            if (!GameManager.Instance.RunningEditor)
            {
                MenuEntries.Add(mainMenuEntry);
            }

            UnleashedEngine.Instance.Pause();
        }

        private void ResumeGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            mGameScreen.RestartLevel();
            ExitScreen();
            UnleashedEngine.Instance.Resume();
            // The game-over flag is cleared only on restart; cancelling leaves it set.
            GameManager.Instance.IsGameOver = false;
        }

        private void MainMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            UnleashedEngine.Instance.Resume();

            // The gameplay screen is removed before the loading screen brings up a new main menu
            // over its background.
            if (mGameScreen != null)
            {
                mGameScreen.ExitScreen();
                ScreenManager.RemoveScreen(mGameScreen);
            }

            FlipperLoadingScreen.Load(ScreenManager, false, null, new UeBackgroundScreen("Sprites/GUI/Menu/Main_Menu/menu_BG"),
                                               new MainMenuScreen());
        }

        protected override void OnCancel(PlayerIndex playerIndex)
        {
            UnleashedEngine.Instance.Resume();

            ExitScreen();
        }
    }

}
