/*
 * Drives the menus from the main menu through the shared GameFixture. Select calls OnSelectEntry
 * on one entry of the top screen and waits for the screen it should open. Press hands the top
 * screen one built keyboard state per key. Entries reads the private menuEntries list, so every
 * entry index here follows that list's order. The constructor requires the main menu on top, and
 * three of the four tests end by waiting for it. The level test changes saved progress and
 * restores it in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Flipper.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;
using Xunit;

namespace Flipper.Tests.Game
{
    /// <summary>
    /// The menus as a user drives them: keys through the screens' UeInputState, or an entry's
    /// Selected event, from the main menu the program shows.
    /// </summary>
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture mGame;

        public MenuTests(GameFixture game)
        {
            mGame = game;
            // Waits up to 30 seconds. If an earlier test left another screen on top, the
            // constructor's assertion fails before the test body runs.
            Assert.True(mGame.WaitUntil(() => Top is MainMenuScreen, 30));
        }

        /// <summary>
        /// The last screen in the manager's list counts as the top one. Every use here reads it on
        /// the game's thread, inside Do, Get or WaitUntil.
        /// </summary>
        private static UeGameScreen Top { get { return UnleashedEngine.Instance.GetScreenManager().GetScreens().Last(); } }

        private static List<IMenuEntry> Entries(UeGameScreen screen)
        {
            // Reads the private field by reflection. If it is renamed, GetField returns null and
            // this line throws NullReferenceException.
            return (List<IMenuEntry>)typeof(MenuScreen).GetField("menuEntries", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
        }

        /// <summary>
        /// Raises the Selected event of the top screen's entry, and waits for the screen it opens.
        /// </summary>
        private void Select<TNext>(int entry) where TNext : UeGameScreen
        {
            mGame.Do(() => Entries(Top)[entry].OnSelectEntry(PlayerIndex.One));
            Assert.True(mGame.WaitUntil(() => Top is TNext, 30));
        }

        /// <summary>
        /// Hands the top screen a frame in which each key, in turn, is newly down.
        /// </summary>
        private void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                // Each key gets its own Do call and a fresh UeInputState, so only that key is down
                // in the state the screen handles.
                mGame.Do(() =>
                {
                    UeInputState input = new UeInputState();
                    input.CurrentKeyboardStates[0] = new KeyboardState(key);
                    Top.HandleInput(input);
                });
            }
        }

        private static string SavedSettingsFile
        {
            get { return Path.Combine(GameFixture.StorageRoot, "SavedGames", "settings.sav"); }
        }

        [Fact]
        public void MainMenuOpensLevelSelectionOptionsAndCredits()
        {
            // On the main menu, entry 1 opens level selection, 2 opens options and 3 opens
            // credits. In the options menu, entry 2 goes back to the main menu.
            Select<LevelSelectionScreen>(1);
            Press(Keys.Escape);
            Assert.True(mGame.WaitUntil(() => Top is MainMenuScreen, 30));
            Select<FlipperOptionsMenuScreen>(2);
            Select<MainMenuScreen>(2);
            Select<FlipperCreditsScreen>(3);
            Press(Keys.Enter);
            Assert.True(mGame.WaitUntil(() => Top is MainMenuScreen, 30));
        }

        [Fact]
        public void SettingsApplyChangesAndSavesWhileBackLeavesThemUnchanged()
        {
            Select<FlipperOptionsMenuScreen>(2);
            Select<FlipperSettingsMenuScreen>(0);
            float music = mGame.Get(() => SaveManager.Instance.SavedSettings.MusicVolume);
            // Two Down presses reach the entry that the two Left presses change. Entry 5 leaves
            // without applying, so the saved volume must still equal the baseline.
            Press(Keys.Down, Keys.Down, Keys.Left, Keys.Left);
            Select<FlipperOptionsMenuScreen>(5);
            Assert.Equal(music, mGame.Get(() => SaveManager.Instance.SavedSettings.MusicVolume));

            Select<FlipperSettingsMenuScreen>(0);
            Press(Keys.Down, Keys.Down, Keys.Left, Keys.Left);
            // Entry 4 applies. The same presses are expected to lower the saved volume by 0.1 in
            // all, to three decimal places, with MediaPlayer.Volume following it.
            Select<FlipperOptionsMenuScreen>(4);
            mGame.Do(() =>
            {
                Assert.Equal(music - 0.1f, SaveManager.Instance.SavedSettings.MusicVolume, 3);
                Assert.Equal(SaveManager.Instance.SavedSettings.MusicVolume, MediaPlayer.Volume, 3);
            });
            Assert.Contains("<MusicVolume>" + mGame.Get(() => SaveManager.Instance.SavedSettings.MusicVolume), File.ReadAllText(SavedSettingsFile));
            Select<MainMenuScreen>(2);
        }

        [Fact]
        public void ControlsRebindAKeyAndApplySavesIt()
        {
            Select<FlipperOptionsMenuScreen>(2);
            Select<FlipperControlsScreen>(1);
            // The first entry, Left, takes the next key pressed.
            Press(Keys.A);
            Select<FlipperOptionsMenuScreen>(4);
            Assert.Equal(Keys.A, mGame.Get(() => SaveManager.Instance.SavedSettings.Controls.Left));
            Assert.Contains("<Left>A</Left>", File.ReadAllText(SavedSettingsFile));

            Select<FlipperControlsScreen>(1);
            Press(Keys.Left);
            Select<FlipperOptionsMenuScreen>(4);
            Select<MainMenuScreen>(2);
        }

        [Fact]
        public void LevelSelectionPlaysAnUnlockedLevelAndNotALockedOne()
        {
            SaveGameData progress = mGame.Get(() => SaveManager.Instance.SavedProgress);
            int unlocked = progress.LastUnlockedLevel, next = progress.NextLevel;
            // Leaves only level 0 unlocked. The values kept above go back in the finally block
            // even when an assertion fails.
            mGame.Do(() => { progress.LastUnlockedLevel = 0; progress.NextLevel = 0; });
            try
            {
                Select<LevelSelectionScreen>(1);
                mGame.Do(() =>
                {
                    List<IMenuEntry> markers = Entries(Top);
                    // One marker per level, with marker 0 unlocked and marker 1 locked, which
                    // needs at least two levels.
                    Assert.Equal(GameManager.Instance.LevelSettings.Levels.Count, markers.Count);
                    Texture2D locked = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("LevelSel-Locked");
                    Assert.NotSame(locked, ((FlipperAdvancedMenuEntry)markers[0]).BaseTexture);
                    Assert.Same(locked, ((FlipperAdvancedMenuEntry)markers[1]).BaseTexture);
                });
                // Enter on locked level 1 must leave level selection on top after a second of
                // play.
                Press(Keys.Right, Keys.Enter);
                mGame.Run(1);
                Assert.IsType<LevelSelectionScreen>(mGame.Get(() => Top));
                Press(Keys.Left, Keys.Enter);
                Assert.True(mGame.WaitUntil(() => Top is FlipperGameScreen && GameManager.Instance.CurrentGamePlayScreen.LevelStarted, 30));
                Assert.Equal(0, mGame.Get(() => GameManager.Instance.CurrentGamePlayScreen.CurrentLevelIndex));
            }
            finally
            {
                mGame.Do(() => { progress.LastUnlockedLevel = unlocked; progress.NextLevel = next; });
            }
            LevelFlow.LeaveToMainMenu(mGame);
        }
    }
}
