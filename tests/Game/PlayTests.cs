/*
 * Drives the menus over a running level. LevelFlow starts a level by loading it through
 * FlipperLoadingScreen, then sends Enter to each intro screen until the gameplay screen has
 * started. It leaves the level by resuming the engine, removing the gameplay screen and loading
 * the main menu. PlayTests picks menu entries by index through MenuScreen's private menuEntries
 * list and waits for the expected screen to be on top. Each test begins at the main menu, which
 * the constructor waits for, and ends there, covering pause, level finished, the ending after the
 * last level and game over.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Flipper.LevelLoading;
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
        /// <summary>
        /// The last screen in the manager's list is taken as the one on top.
        /// </summary>
        public static UeGameScreen Top { get { return UnleashedEngine.Instance.GetScreenManager().GetScreens().Last(); } }

        /// <summary>
        /// A frame in which the key is newly down.
        /// </summary>
        public static UeInputState Press(Keys key)
        {
            // Only the index-0 slot of CurrentKeyboardStates is given the key.
            UeInputState input = new UeInputState();
            input.CurrentKeyboardStates[0] = new KeyboardState(key);
            return input;
        }

        public static void Start(GameFixture game, int level)
        {
            // Loading goes on over later frames, so the wait below polls until the level is
            // playing.
            game.Do(() => FlipperLoadingScreen.Load(UnleashedEngine.Instance.GetScreenManager(), level));
            // Enter closes each intro screen that the level's settings put before it.
            Assert.True(game.WaitUntil(() =>
            {
                // Enter goes only to screens that are neither loading nor gameplay and are not
                // already exiting, so a closing screen is not sent Enter again.
                if (!(Top is FlipperGameScreen || Top is FlipperLoadingScreen || Top.IsExiting))
                    Top.HandleInput(Press(Keys.Enter));
                // The wait ends only when the gameplay screen is on top and its level has started,
                // not just when the screen has been pushed.
                return Top is FlipperGameScreen && GameManager.Instance.CurrentGamePlayScreen.LevelStarted;
            }, 30));
        }

        public static Level Level
        {
            get
            {
                // mCurrentLevel is private in FlipperGameScreen. It is read by reflection from the
                // current gameplay screen on every access.
                return (Level)typeof(FlipperGameScreen).GetField("mCurrentLevel", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(GameManager.Instance.CurrentGamePlayScreen);
            }
        }

        public static Vector2 SpawnPoint { get { return Level.SpawnPoint; } }

        public static void LeaveToMainMenu(GameFixture game)
        {
            game.Do(() =>
            {
                UeScreenManager screens = UnleashedEngine.Instance.GetScreenManager();
                // The engine is resumed first because callers may leave it paused. The gameplay
                // screen is then told to exit and removed at once, before the menu is loaded.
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
            // Each test waits here for the main menu, so a test left on another screen by an
            // earlier one fails at this point.
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is MainMenuScreen, 30));
        }

        private static FlipperGameScreen Screen { get { return GameManager.Instance.CurrentGamePlayScreen; } }

        /// <summary>
        /// Selects an entry from the top screen's private menuEntries, so the top screen must be a
        /// MenuScreen. The index follows the order in which that screen added its entries.
        /// </summary>
        private static void SelectEntry(int entry)
        {
            ((List<IMenuEntry>)typeof(MenuScreen).GetField("menuEntries", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(LevelFlow.Top))[entry].OnSelectEntry(PlayerIndex.One);
        }

        /// <summary>
        /// Selects the entry, then waits until a screen of type TNext is on top.
        /// </summary>
        private void Select<TNext>(int entry) where TNext : UeGameScreen
        {
            mGame.Do(() => SelectEntry(entry));
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is TNext, 30));
        }

        /// <summary>
        /// Selects an entry that restarts the level, and checks in the same frame that it did: the
        /// runner, which had run on, is back at the spawn point, and the attempt timer is at zero.
        /// </summary>
        private void SelectRestart(int entry)
        {
            mGame.Do(() =>
            {
                // The checks before and after the selection run in one Do, so no frame runs
                // between the selection and the asserts.
                Assert.NotEqual(LevelFlow.SpawnPoint, GameManager.Instance.PlayerChar.Position);
                SelectEntry(entry);
                Assert.Equal(LevelFlow.SpawnPoint, GameManager.Instance.PlayerChar.Position);
                Assert.Equal(0, Screen.CurrentAttemptTimer);
            });
            // The wait then holds until the gameplay screen is back on top with a living
            // character.
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is FlipperGameScreen && GameManager.Instance.PlayerChar.IsAlive, 30));
        }

        private void PressEscape()
        {
            mGame.Do(() => LevelFlow.Top.HandleInput(LevelFlow.Press(Keys.Escape)));
        }

        private void Pause()
        {
            PressEscape();
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is PauseScreen && UnleashedEngine.Instance.IsPaused(), 30));
        }

        [Fact]
        public void PlayShowsTheFirstLevelsCinematicStoryPictureAndSplashBeforeTheLevel()
        {
            int next = mGame.Get(() => SaveManager.Instance.SavedProgress.NextLevel);
            // NextLevel 0 makes Play start the first level with its intro screens. The saved value
            // is restored in the finally block.
            mGame.Do(() => SaveManager.Instance.SavedProgress.NextLevel = 0);
            var shown = new List<System.Type>();
            try
            {
                mGame.Do(() => SelectEntry(0));
                Assert.True(mGame.WaitUntil(() =>
                {
                    UeGameScreen top = LevelFlow.Top;
                    // Each distinct top screen is recorded once, in order. Loading screens are
                    // skipped, as are later frames of the same screen.
                    if (!(top is FlipperLoadingScreen) && (shown.Count == 0 || shown[shown.Count - 1] != top.GetType()))
                        shown.Add(top.GetType());
                    // Enter closes the story picture; the cinematic and the splash end by themselves.
                    if (top is FlipperStoryScreen && !top.IsExiting)
                        top.HandleInput(LevelFlow.Press(Keys.Enter));
                    return top is FlipperGameScreen && Screen.LevelStarted;
                }, 30));
            }
            finally
            {
                mGame.Do(() => SaveManager.Instance.SavedProgress.NextLevel = next);
            }
            Assert.Equal(new[] { typeof(CinematicScreen), typeof(FlipperStoryScreen), typeof(TextureSplashScreen), typeof(FlipperGameScreen) }, shown);
            LevelFlow.LeaveToMainMenu(mGame);
        }

        [Fact]
        public void PauseContinuesRestartsOpensControlsAndTheMapAndLeavesToTheMainMenu()
        {
            LevelFlow.Start(mGame, 0);
            Pause();
            // Entry 0 continues the level: the gameplay screen returns to the top and the engine
            // is no longer paused.
            Select<FlipperGameScreen>(0);
            Assert.False(mGame.Get(() => UnleashedEngine.Instance.IsPaused()));

            mGame.Run(0.5);
            Pause();
            // After half a second of play, entry 1 restarts the level, so the attempt timer must
            // be back under 0.5.
            Select<FlipperGameScreen>(1);
            Assert.True(mGame.Get(() => Screen.CurrentAttemptTimer) < 0.5);

            Pause();
            // The controls screen's entry 5 returns to the pause screen, and the pause screen's
            // entry 4 leaves to the main menu.
            Select<FlipperControlsScreen>(3);
            Select<PauseScreen>(5);
            Select<MainMenuScreen>(4);

            // The map opens with the level being played selected.
            LevelFlow.Start(mGame, 1);
            Pause();
            Select<LevelSelectionScreen>(2);
            // The selectedEntry of 1 matches level 1, the level started above.
            Assert.Equal(1, mGame.Get(() => (int)typeof(MenuScreen).GetField("selectedEntry", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(LevelFlow.Top)));
            PressEscape();
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is MainMenuScreen, 30));
        }

        [Fact]
        public void LevelFinishedReplaysGoesToTheNextLevelAndToTheMap()
        {
            LevelFlow.Start(mGame, 0);
            mGame.Run(0.5);
            // EndLevel's call when the player reaches it.
            mGame.Do(() => GameManager.Instance.LevelFinished());
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is LevelFinishedScreen, 30));
            // Entry 1 on the level finished screen replays the level, so the level index stays 0.
            SelectRestart(1);
            Assert.Equal(0, mGame.Get(() => Screen.CurrentLevelIndex));

            mGame.Do(() => GameManager.Instance.LevelFinished());
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is LevelFinishedScreen, 30));
            // Entry 2 moves on to the next level; the wait holds until index 1 has started.
            Select<FlipperGameScreen>(2);
            Assert.True(mGame.WaitUntil(() => Screen.CurrentLevelIndex == 1 && Screen.LevelStarted, 30));

            mGame.Do(() => GameManager.Instance.LevelFinished());
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is LevelFinishedScreen, 30));
            // Entry 0 opens the map, and Escape from the map returns to the main menu.
            Select<LevelSelectionScreen>(0);
            PressEscape();
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is MainMenuScreen, 30));
        }

        [Fact]
        public void AfterTheLastLevelTheStoryScreenAndTheCinematicLeadToTheMainMenu()
        {
            // LastLevel comes from the level settings, so finishing it leads to the ending rather
            // than to another level.
            int last = mGame.Get(() => GameManager.Instance.LevelSettings.LastLevel);
            LevelFlow.Start(mGame, last);
            mGame.Do(() => GameManager.Instance.LevelFinished());
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is LevelFinishedScreen, 30));
            // The cinematic plays over the story screen.
            Select<CinematicScreen>(2);
            // The second-to-last of mGame.Screens is the screen under the cinematic, and it must
            // be the story screen.
            UeGameScreen[] screens = mGame.Screens;
            Assert.IsType<FlipperStoryScreen>(screens[screens.Length - 2]);
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is MainMenuScreen, 30));
        }

        [Fact]
        public void AGameOverThatEndsTheLevelOffersARestart()
        {
            LevelFlow.Start(mGame, 0);
            mGame.Run(0.5);
            mGame.Do(() => GameManager.Instance.GameOver("Test", true));
            Assert.True(mGame.WaitUntil(() => LevelFlow.Top is GameOverScreen, 30));
            // Entry 0 of the game over screen restarts the level. Afterwards the engine must be
            // unpaused and the game-over flag cleared.
            SelectRestart(0);
            mGame.Do(() =>
            {
                Assert.False(UnleashedEngine.Instance.IsPaused());
                Assert.False(GameManager.Instance.IsGameOver);
            });
            LevelFlow.LeaveToMainMenu(mGame);
        }
    }
}
