using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Flipper.GameObjects;
using UnleashedEngine2D.ScreenManager;
using UnleashedEngine2D;


namespace Flipper.Screens
{
    /// <summary>
    /// Pause screen for the game.
    /// Displayed when the player press the "pause" button in game.
    /// </summary>
    public class PauseScreen : MenuScreen
    {
        #region Private fields
        FlipperGameScreen mGameScreen;
        #endregion

        #region Constructor
        /// <summary>
        /// Construct the paused screen.
        /// </summary>
        public PauseScreen() : base("")
        {
            // Captured at construction; the handlers act on this screen even if the current one
            // changes later.
            mGameScreen = GameManager.Instance.CurrentGamePlayScreen;

            // Zero transitions make the menu appear and vanish in the same frame as the pause
            // input.
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;

            // Create our menu entries.
            FlipperMenuEntry continueGameMenuEntry = new FlipperMenuEntry(new Vector2(798f, 310.0f), "Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Selected");
            FlipperMenuEntry restartGameMenuEntry = new FlipperMenuEntry(new Vector2(798f, 422.0f), "Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Selected");
            FlipperMenuEntry mapMenuEntry = new FlipperMenuEntry(new Vector2(798f, 530.0f), "Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Selected");
            FlipperMenuEntry controlsOptionMenuEntry = new FlipperMenuEntry(new Vector2(798f, 637.0f), "Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Selected");
            FlipperMenuEntry mainMenuEntry = new FlipperMenuEntry(new Vector2(798f, 747.0f), "Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Selected");
            // Overlay drawn on top of the entries; LoadContent loads it again.
            mTextureMenuSelection = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Options_FULL");

            // Hook up menu event handlers.
            continueGameMenuEntry.Selected += ResumeGameMenuEntrySelected;
            restartGameMenuEntry.Selected += RestartGameMenuEntrySelected;
            mapMenuEntry.Selected += MapMenuEntrySelected;
            controlsOptionMenuEntry.Selected += OnControlsOptionSelected;
            mainMenuEntry.Selected += MainMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(continueGameMenuEntry);
            MenuEntries.Add(restartGameMenuEntry);
            MenuEntries.Add(mapMenuEntry);
            MenuEntries.Add(controlsOptionMenuEntry);

            // The editor has no main menu to return to, so that entry is left out there.
            if (!GameManager.Instance.RunningEditor)
            {
                MenuEntries.Add(mainMenuEntry);
            }

            // The engine stays paused while this screen is shown; every path that leaves it calls
            // Resume.
            UnleashedEngine.Instance.Pause();
            UnleashedEngine.Instance.GetGame().IsMouseVisible = true;
        }
        #endregion

        protected override void UpdateMenuEntryLocations()
        {
            // Does not need to be implemented
        }

        /// <summary>
        /// Event handler for when the Resume Game menu entry is selected.
        /// </summary>
        void ResumeGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            UnleashedEngine.Instance.GetGame().IsMouseVisible = false;
            UnleashedEngine.Instance.Resume();
            ExitScreen();
        }

        /// <summary>
        /// Event handler for when the restart level menu entry is selected.
        /// </summary>
        void RestartGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            UnleashedEngine.Instance.GetGame().IsMouseVisible = false;
            // The level restarts before this screen exits, and the engine resumes only afterwards.
            mGameScreen.RestartLevel();
            ExitScreen();

            UnleashedEngine.Instance.Resume();

            // Clears a game-over state so the restarted level is playable.
            GameManager.Instance.IsGameOver = false;
        }

        /// <summary>
        /// Event handler for when the back to main menu menu entry is selected.
        /// </summary>
        void MainMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // Resume before tearing down the game screen so the engine is not left paused under
            // the main menu.
            UnleashedEngine.Instance.Resume();

            if (mGameScreen != null)
            {
                mGameScreen.ExitScreen();
                ScreenManager.RemoveScreen(mGameScreen);
            }

            // Loads the main menu over its background; no loading screen is requested.
            FlipperLoadingScreen.Load(ScreenManager, false, null, new UeBackgroundScreen("Sprites\\GUI\\Menu\\Main_Menu\\menu_BG"), new MainMenuScreen());
        }

        /// <summary>
        /// Event handler for when the controls options menu entry is selected.
        /// </summary>
        void OnControlsOptionSelected(object sender, PlayerIndexEventArgs e)
        {
            // The controls screen is pushed on top; the engine stays paused underneath.
            ScreenManager.AddScreen(new FlipperControlsScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Event handler for when the map menu entry is selected.
        /// </summary>
        void MapMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            // With no game screen there is no level index to open the map at, so nothing happens.
            if (mGameScreen != null)
            {
                UnleashedEngine.Instance.Resume();
                mGameScreen.ExitScreen();
                ScreenManager.RemoveScreen(mGameScreen);

                // The main menu is stacked under level selection, so backing out of the map lands
                // there.
                FlipperLoadingScreen.Load(ScreenManager, false, null, new UeBackgroundScreen("Sprites\\GUI\\Menu\\Main_Menu\\menu_BG"), new MainMenuScreen(), new LevelSelectionScreen(mGameScreen.CurrentLevelIndex));
            }
        }



        /// <summary>
        /// When cancelling from this menu, return to the game.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            UnleashedEngine.Instance.GetGame().IsMouseVisible = false;
            UnleashedEngine.Instance.Resume();
            ExitScreen();
        }

        /// <summary>
        /// Load the content for the pause screen
        /// </summary>
        public override void LoadContent()
        {
            // Menu art is authored for 1920 px width and scaled uniformly to the virtual
            // resolution.
            MenuRatio = new Vector2(UnleashedEngine2D.UnleashedEngine.Instance.GetVirtualResolution().X / 1920f);
            mBackground = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_BG");
            mTextureMenuSelection = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu\\Pause_Menu\\Pmenu_Options_FULL");

            base.LoadContent();
        }

        /// <summary>
        /// Draw the pause screen
        /// </summary>
        /// <param name="gameTime">Elapsed game time</param>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, UeScreenManager.ResolutionTransformation);

            if (mBackground != null)
            {
                spriteBatch.Draw(mBackground, (Vector2.UnitY * OffsetY), null, Color.White, 0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0f);
            }

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                IMenuEntry menuEntry = menuEntries[i];

                // Only the active screen shows a highlight, so a covering screen hides it.
                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, isSelected, gameTime);
            }

            // Drawn after the entries so the overlay stays above them.
            spriteBatch.Draw(mTextureMenuSelection, (Vector2.UnitY * OffsetY), null, Color.White, 0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0f);

            spriteBatch.End();
        }
    }
}
