/*
 * Shows the options menu with three image entries: Settings and Controls push their own screens on
 * top of this one, and Back closes it. The cancel input is ignored, so Back is the only way out.
 * LoadContent works out a uniform scale from the virtual width and loads the background and
 * overlay images. Update keeps the game manager and music running only while no other screen
 * covers this one. Draw uses immediate mode, so images stack in call order: background, then
 * entries, then overlay.
 */
using UnleashedEngine2D.ScreenManager;
using UnleashedEngine2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Flipper.Screens
{
    public class FlipperOptionsMenuScreen : MenuScreen
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FlipperOptionsMenuScreen() : base("")
        {
            // Zero transition times make the screen appear and disappear at once.
            TransitionOnTime = TimeSpan.FromSeconds(0.0);
            TransitionOffTime = TimeSpan.FromSeconds(0.0);

            // Informs the game manager as soon as the menu is built.
            GameManager.Instance.EnteredMenu();

            // Create our menu entries.
            FlipperMenuEntry SettingsMenuEntry = new FlipperMenuEntry(new Vector2(800, 420), "Sprites\\GUI\\Menu12321\\Options_Menu\\OMenu_Selected");
            // All three entries use the same image path and differ only by their Y position (420,
            // 528, 635) at X 800.
            SettingsMenuEntry.Selected += OnOptionsSelected;

            FlipperMenuEntry ControlsMenuEntry = new FlipperMenuEntry(new Vector2(800, 528), "Sprites\\GUI\\Menu12321\\Options_Menu\\OMenu_Selected");
            ControlsMenuEntry.Selected += OnControlsSelected;

            FlipperMenuEntry BackMenuEntry = new FlipperMenuEntry(new Vector2(800, 635), "Sprites\\GUI\\Menu12321\\Options_Menu\\OMenu_Selected");
            BackMenuEntry.Selected += OnBackSelected;
            // Add entries to the menu.
            menuEntries.Add(SettingsMenuEntry);
            // The order entries are added sets their index for selectedEntry: 0 Settings, 1
            // Controls, 2 Back.
            menuEntries.Add(ControlsMenuEntry);
            menuEntries.Add(BackMenuEntry);
        }

        #region Handle Input

        /// <summary>
        /// Event handler for when the settings menu entry is selected.
        /// </summary>
        void OnOptionsSelected(object sender, PlayerIndexEventArgs e)
        {
            // The settings screen is added on top, and this screen stays underneath.
            ScreenManager.AddScreen(new FlipperSettingsMenuScreen(), e.PlayerIndex);
        }

        void OnControlsSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new FlipperControlsScreen(), e.PlayerIndex);
        }

        void OnBackSelected(object sender, PlayerIndexEventArgs e)
        {
            // Closes this menu and returns to the screen below it.
            ExitScreen();
        }

        /// <summary>
        /// Empty override so cancel input does not close the menu.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
        }

        #endregion

        #region Draw

        /// <summary>
        /// Load graphics content for the menu.
        /// </summary>
        public override void LoadContent()
        {
            // Uniform scale from virtual width over 1920; a width of 1280 gives about 0.667 on
            // both axes, and 1920 gives 1.
            MenuRatio = new Vector2(UnleashedEngine2D.UnleashedEngine.Instance.GetVirtualResolution().X / 1920.0f);
            mBackground = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(@"Sprites\GUI\Menu12321\Options_Menu\OMenu_BG");
            mTextureMenuSelection = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(@"Sprites\GUI\Menu12321\Options_Menu\Omenu_Options_FULL");
            // The textures are loaded before the base LoadContent runs.
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // While a settings or controls screen is on top, the game manager is not updated from
            // here.
            if (!coveredByOtherScreen)
            {
                GameManager.Instance.PlayingMusic = true;
                GameManager.Instance.Update(gameTime);
            }
        }

        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch SpriteBatch = ScreenManager.SpriteBatch;
            // Immediate mode draws each call as it is made, so later draws cover earlier ones;
            // ResolutionTransformation maps virtual coordinates to the back buffer.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null,
                null, UeScreenManager.ResolutionTransformation);
            // The background is skipped if it failed to load; the overlay drawn after the entries
            // has no such check.
            if (mBackground != null)
            {
                SpriteBatch.Draw(
                  mBackground,
                  Vector2.UnitY * MenuScreen.OffsetY,
                  null,
                  Color.White,
                  0.0f,
                  Vector2.Zero,
                  MenuScreen.MenuRatio,
                  SpriteEffects.None,
                  0.0f);
            }

            for (int i = 0; i < menuEntries.Count; i++)
            {
                IMenuEntry menuEntry = menuEntries[i];

                // An entry is highlighted only if this screen is active and its index is the
                // selected one.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, isSelected, gameTime);
            }

            // Draw the highlight indicator.
            SpriteBatch.Draw(
                  mTextureMenuSelection,
                  Vector2.UnitY * MenuScreen.OffsetY,
                  null,
                  Color.White,
                  0.0f,
                  Vector2.Zero,
                  MenuScreen.MenuRatio,
                  SpriteEffects.None,
                  0.0f);

            // The overlay has been drawn last, at the same offset and scale as the background, so
            // it covers the entries before the batch ends.
            SpriteBatch.End();
        }
        #endregion
    }
}
