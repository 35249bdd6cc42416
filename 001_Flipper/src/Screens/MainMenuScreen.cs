/*
 * Builds the title menu as five image entries stacked at x 141, from y 505 down to 885 in steps of
 * 95, each wired to a handler that either pushes another screen or exits the game. LoadContent
 * must run before Draw, because it loads the background and overlay textures and sets the shared
 * MenuScreen.MenuRatio that every draw call here scales by. While no other screen covers this one,
 * Update keeps the music flag on and advances GameManager. Draw layers the background, then the
 * entries, then the overlay, and adds a message if the soundtrack failed to play.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;

namespace Flipper.Screens
{
    public class MainMenuScreen : MenuScreen
    {
        /// <summary>
        /// Creates the main menu!
        /// </summary>
        public MainMenuScreen() : base(string.Empty)
        {
            // Tells GameManager that a menu has been entered before any entries exist, so this
            // runs each time a new main menu is built.
            GameManager.Instance.EnteredMenu();
            // Create our menu entries.
            FlipperMenuEntry newGameMenuEntry = new FlipperMenuEntry(new Vector2(141.0f, 505.0f), "Sprites\\GUI\\Menu\\Main_Menu\\menu_selected");
            FlipperMenuEntry levelSelectionEntry = new FlipperMenuEntry(new Vector2(141.0f, 600.0f), "Sprites\\GUI\\Menu\\Main_Menu\\menu_selected");
            FlipperMenuEntry optionsMenuEntry = new FlipperMenuEntry(new Vector2(141.0f, 695.0f), "Sprites\\GUI\\Menu\\Main_Menu\\menu_selected");
            FlipperMenuEntry creditsMenuEntry = new FlipperMenuEntry(new Vector2(141.0f, 790.0f), "Sprites\\GUI\\Menu\\Main_Menu\\menu_selected");
            FlipperMenuEntry exitMenuEntry = new FlipperMenuEntry(new Vector2(141.0f, 885.0f), "Sprites\\GUI\\Menu\\Main_Menu\\menu_selected");
            // Hook up the menu event handlers
            newGameMenuEntry.Selected += OnPlaySelected;
            levelSelectionEntry.Selected += OnLevelSelectionSelected;
            optionsMenuEntry.Selected += OnOptionsSelected;
            creditsMenuEntry.Selected += OnCreditsSelected;
            exitMenuEntry.Selected += OnExitSelected;
            // Add our entries
            this.menuEntries.Add(newGameMenuEntry);
            this.menuEntries.Add(levelSelectionEntry);           
            this.menuEntries.Add(optionsMenuEntry);
            this.menuEntries.Add(creditsMenuEntry);
            this.menuEntries.Add(exitMenuEntry);
        }

        private void OnCreditsSelected(object sender, PlayerIndexEventArgs e)
        {
            // The credits screen is stacked on top rather than replacing this one, so closing it
            // returns here.
            ScreenManager.AddScreen(new FlipperCreditsScreen("Sprites\\GUI\\Menu12321\\menu_credits"), e.PlayerIndex);
        }

        private void OnExitSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        private void OnOptionsSelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new FlipperOptionsMenuScreen(), e.PlayerIndex);
        }

        private void OnLevelSelectionSelected(object sender, PlayerIndexEventArgs e)
        {
            // With no save data the progress falls back to 0; otherwise NextLevel is passed on, so
            // the level selection screen receives the player's next level.
            int progress = SaveManager.Instance.SavedProgress != null ? 
                            SaveManager.Instance.SavedProgress.NextLevel : 0;
            ScreenManager.AddScreen(new LevelSelectionScreen(progress), e.PlayerIndex);
        }

        private void OnPlaySelected(object sender, PlayerIndexEventArgs e)
        {
            // Uses the same fallback as level selection, so a first run with no save data loads
            // level 0.
            int progress = SaveManager.Instance.SavedProgress != null ? 
                            SaveManager.Instance.SavedProgress.NextLevel : 0;

            // Hands the screen manager to the loading screen, which is given the job of bringing
            // up the chosen level.
            FlipperLoadingScreen.Load(ScreenManager, progress);
        }

        /// <summary>
        /// Cancelling the main menu does nothing.
        /// </summary>
        protected override void OnCancel(Microsoft.Xna.Framework.PlayerIndex playerIndex)
        {
        }
        bool mCoveredByOtherScreen;
        Texture2D mBackgroundTexture;
        Point mRenderTargetDimensions;
        /// <summary>
        /// Loads the background screen content.
        /// </summary>
        public override void LoadContent()
        {
            mTextureMenuSelection = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu\\Main_Menu\\menu_Options_FULL");
            mBackgroundTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites/GUI/Menu/Main_Menu/menu_BG");
            MenuScreen.MenuRatio = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X / 1920f);
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Music and GameManager updates run only while nothing covers this screen, so a pushed
            // options or credits screen pauses them here.
            mCoveredByOtherScreen = coveredByOtherScreen;
            if (!coveredByOtherScreen)
            {
                GameManager.Instance.PlayingMusic = true;
                GameManager.Instance.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the background screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphics = this.ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            SpriteFont font = this.ScreenManager.Font;
            // Deferred sorting draws in call order, and the resolution matrix maps virtual
            // coordinates to the window.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, UnleashedEngine2D.ScreenManager.UeScreenManager.ResolutionTransformation);
            // The background is scaled by MenuRatio and shifted down by MenuScreen.OffsetY, and it
            // is drawn first so everything after it lands on top.
            spriteBatch.Draw(mBackgroundTexture, Vector2.UnitY * MenuScreen.OffsetY, null, Color.White, 0.0F, Vector2.Zero, MenuScreen.MenuRatio, SpriteEffects.None, 0.0F);           

            for (int entryIndex = 0; entryIndex < menuEntries.Count; ++entryIndex)
            {                
                IMenuEntry menuEntry = this.menuEntries[entryIndex];
                // An entry shows as selected only while this screen is active, so no entry is
                // highlighted while another screen has focus.
                bool isSelected = IsActive && entryIndex == selectedEntry;                
                menuEntry.Draw(this, isSelected, gameTime);
            }
            // The overlay texture is drawn after the entries, with the same offset and scale as
            // the background, so it sits above them.
            spriteBatch.Draw(mTextureMenuSelection, Vector2.UnitY * MenuScreen.OffsetY, null, Color.White, 0.0F, Vector2.Zero, MenuScreen.MenuRatio, SpriteEffects.None, 0.0F);            
            
            if (GameManager.Instance.ErrorPlayingMusic)
                spriteBatch.DrawString(font, "Unfortunately there was a problem playing the soundtrack.\nPlease make sure you have the Windows Media Player feature\nenabled on your computer and then restart the game.", Vector2.Zero, Color.White, 0.0f, Vector2.Zero, MenuScreen.MenuRatio.X, SpriteEffects.None, 0.0f);
            spriteBatch.End();
        }
    }
}
