using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Flipper.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;
using Xunit;

namespace Flipper.Tests.Game
{
    /// <summary>
    /// Starting a level as Play does, and leaving it as the pause screen's Main Menu entry does.
    /// </summary>
    public static class LevelFlow
    {
        public static UeGameScreen Top { get { return UnleashedEngine.Instance.GetScreenManager().GetScreens().Last(); } }

        public static void Start(GameFixture game, int level)
        {
            game.Do(() => FlipperLoadingScreen.Load(UnleashedEngine.Instance.GetScreenManager(), level));
            Assert.True(game.WaitUntil(() => Top is FlipperGameScreen && GameManager.Instance.CurrentGamePlayScreen.LevelStarted, 30));
        }

        public static void LeaveToMainMenu(GameFixture game)
        {
            game.Do(() =>
            {
                UeScreenManager screens = UnleashedEngine.Instance.GetScreenManager();
                UnleashedEngine.Instance.Resume();
                GameManager.Instance.CurrentGamePlayScreen.ExitScreen();
                screens.RemoveScreen(GameManager.Instance.CurrentGamePlayScreen);
                FlipperLoadingScreen.Load(screens, false, null, new UeBackgroundScreen("Sprites\\GUI\\Menu\\Main_Menu\\menu_BG"), new MainMenuScreen());
            });
            Assert.True(game.WaitUntil(() => Top is MainMenuScreen, 30));
        }
    }

    /// <summary>
    /// The screens over a level: pause, level finished, the ending and the game over.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        private readonly GameFixture mGame;

        public PlayTests(GameFixture game)
        {
            mGame = game;
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is MainMenuScreen, 30));
        }

        private static FlipperGameScreen Screen { get { return GameManager.Instance.CurrentGamePlayScreen; } }

        private void Select<TNext>(int entry) where TNext : UeGameScreen
        {
            mGame.Do(() => ((List<IMenuEntry>)typeof(MenuScreen).GetField("menuEntries", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(LevelFlow.Top))[entry].OnSelectEntry(PlayerIndex.One));
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is TNext, 30));
        }

        private void PressEscape()
        {
            mGame.Do(() =>
            {
                UeInputState input = new UeInputState();
                input.CurrentKeyboardStates[0] = new KeyboardState(Keys.Escape);
                LevelFlow.Top.HandleInput(input);
            });
        }

        private void Pause()
        {
            PressEscape();
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is PauseScreen && UnleashedEngine.Instance.IsPaused(), 30));
        }

        [Fact]
        public void PauseContinuesRestartsOpensControlsAndTheMapAndLeavesToTheMainMenu()
        {
            LevelFlow.Start(mGame, 0);
            Pause();
            Select<FlipperGameScreen>(0);
            Assert.False(mGame.Get(() => UnleashedEngine.Instance.IsPaused()));

            mGame.Run(0.5);
            Pause();
            Select<FlipperGameScreen>(1);
            Assert.True(mGame.Get(() => Screen.CurrentAttemptTimer) < 0.5);

            Pause();
            Select<FlipperControlsScreen>(3);
            Select<PauseScreen>(5);
            Select<LevelSelectionScreen>(2);
            Assert.Equal(0, mGame.Get(() => (int)typeof(MenuScreen).GetField("selectedEntry", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LevelFlow.Top)));

            LevelFlow.Start(mGame, 0);
            Pause();
            Select<MainMenuScreen>(4);
        }

        [Fact]
        public void LevelFinishedReplaysGoesToTheNextLevelAndToTheMap()
        {
            LevelFlow.Start(mGame, 0);
            // EndLevel's call when the player reaches it.
            mGame.Do(() => GameManager.Instance.LevelFinished());
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is LevelFinishedScreen, 30));
            Select<FlipperGameScreen>(1);
            Assert.Equal(0, mGame.Get(() => Screen.CurrentLevelIndex));

            mGame.Do(() => GameManager.Instance.LevelFinished());
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is LevelFinishedScreen, 30));
            Select<FlipperGameScreen>(2);
            Assert.True(mGame.WaitUntil(() => Screen.CurrentLevelIndex == 1 && Screen.LevelStarted, 30));

            mGame.Do(() => GameManager.Instance.LevelFinished());
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is LevelFinishedScreen, 30));
            Select<LevelSelectionScreen>(0);
            PressEscape();
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is MainMenuScreen, 30));
        }

        [Fact]
        public void AfterTheLastLevelTheStoryScreenAndTheCinematicLeadToTheMainMenu()
        {
            int last = mGame.Get(() => GameManager.Instance.LevelSettings.LastLevel);
            LevelFlow.Start(mGame, last);
            mGame.Do(() => GameManager.Instance.LevelFinished());
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is LevelFinishedScreen, 30));
            // The cinematic plays over the story screen.
            Select<CinematicScreen>(2);
            UeGameScreen[] screens = mGame.Screens;
            Assert.IsType<FlipperStoryScreen>(screens[screens.Length - 2]);
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is MainMenuScreen, 30));
        }

        [Fact]
        public void AGameOverThatEndsTheLevelOffersARestart()
        {
            LevelFlow.Start(mGame, 0);
            mGame.Do(() => GameManager.Instance.GameOver("Test", true));
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is GameOverScreen, 30));
            Select<FlipperGameScreen>(0);
            mGame.Do(() =>
            {
                Assert.False(UnleashedEngine.Instance.IsPaused());
                Assert.False(GameManager.Instance.IsGameOver);
            });
            LevelFlow.LeaveToMainMenu(mGame);
        }
    }
}
