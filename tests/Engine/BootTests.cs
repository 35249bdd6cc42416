/*
 * Checks the game's start-up: the first three screens recorded at boot are the splash, the
 * background and the main menu in that order, the engine's common font and effect are in the
 * resource manager, and the background and main menu are the last two screens.
 */
using System.Linq;
using Flipper.Screens;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;
using Xunit;

namespace Flipper.Tests.Engine
{
    [Collection("Game")]
    public class BootTests
    {
        private readonly GameFixture mGame;

        public BootTests(GameFixture game)
        {
            mGame = game;
        }

        [Fact]
        public void ProgramStartShowsTheSplashThenTheBackgroundAndTheMainMenu()
        {
            // Take(3) compares only the first three boot screens, so screens added after them do
            // not affect this check.
            Assert.Equal(new[] { typeof(TextureSplashScreen), typeof(UeBackgroundScreen), typeof(MainMenuScreen) }, mGame.BootScreens.Take(3));
            mGame.Do(() =>
            {
                // The engine's own resources, loaded by LoadCommonResources before any screen.
                Assert.NotNull(UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("menuFont"));
                Assert.NotNull(UnleashedEngine.Instance.GetResourceManager().GetResource<Effect>("planeRendererEffect"));
                Assert.True(GameManager.Instance.RequiredResourcesAlreadyLoaded);
            });
            UeGameScreen[] screens = mGame.Screens;
            // Index from the end: the background must be second to last and the main menu last;
            // with fewer than two screens the index throws.
            Assert.IsType<UeBackgroundScreen>(screens[screens.Length - 2]);
            Assert.IsType<MainMenuScreen>(screens[screens.Length - 1]);
        }
    }
}
