/*
 * Menu screen for remapping the left, right, jump and crouch keys. The constructor seeds four key
 * entries from the saved controls configuration and adds them ahead of Apply and Back. HandleInput
 * writes each newly pressed key into the selected key entry. Apply copies the four chosen keys
 * into the saved settings, saves them, re-initialises the current player's controls and closes the
 * screen. While gamepad 0 is connected, a different background is loaded, the entries are not
 * drawn, and select or cancel simply closes the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;


namespace Flipper.Screens
{
    /// <summary>
    /// The screen that shows during the pause game state, with controls remapping options
    /// </summary>
    class FlipperControlsScreen : MenuScreen
    {
        private FlipperMenuEntry mApplyOption; // the option to apply the changes 
        private FlipperMenuEntry mBackOption; // the option to go back to the pause screen

        /// <summary>
        /// Each entry holds its pending key until Apply copies it into the saved settings; Back
        /// discards the pending keys.
        /// </summary>
        private FlipperKeyOptionMenuEntry mLeftOption;
        private FlipperKeyOptionMenuEntry mRightOption;
        private FlipperKeyOptionMenuEntry mJumpOption;
        private FlipperKeyOptionMenuEntry mCrouchOption;

        /// <summary>
        /// The constructor of the ControlsScreen class
        /// </summary>
        public FlipperControlsScreen() : base("")
        {
            // No transition effects for this screen
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;

            mDisableArrowKeys = true;


            // Read only to seed the entries; nothing is written back until OnApplySelected runs.
            ControlsConfiguration lControlsConfig = SaveManager.Instance.SavedSettings.Controls;

            // Creates every screen option
            mApplyOption = new FlipperMenuEntry(new Vector2(560, 775), "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected");
            mBackOption = new FlipperMenuEntry(new Vector2(900, 775), "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected");

            mLeftOption = new FlipperKeyOptionMenuEntry(new Vector2(557, 420), lControlsConfig.Left, "Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_left");
            mRightOption = new FlipperKeyOptionMenuEntry(new Vector2(1059, 420), lControlsConfig.Right, "Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_right");
            mJumpOption = new FlipperKeyOptionMenuEntry(new Vector2(557, 640), lControlsConfig.Jump, "Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_jump");
            mCrouchOption = new FlipperKeyOptionMenuEntry(new Vector2(1059, 640), lControlsConfig.Crouch, "Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_crouch");


            // Binds the selected events to their handlers
            mBackOption.Selected += this.OnBackSelected;
            mApplyOption.Selected += this.OnApplySelected;

            // Adds the menu entries
            MenuEntries.Add(mLeftOption);
            MenuEntries.Add(mRightOption);
            MenuEntries.Add(mJumpOption);
            MenuEntries.Add(mCrouchOption);

            MenuEntries.Add(mApplyOption);    
            MenuEntries.Add(mBackOption);
        }

        /// <summary>
        /// Loads the additional content
        /// </summary>
        public override void LoadContent()
        {
            // This is a uniform scale from the 1920-wide art to the virtual resolution; for
            // example, a width of 1280 gives 1280 / 1920 ≈ 0.667.
            MenuRatio = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X / 1920f);

            // The controller check runs only when content loads, so connecting a pad later does
            // not change the loaded background.
            if (GamePad.GetState(0).IsConnected)
            {
                mBackground = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu12321\\Controls_Menu\\controls_Comando");
            }
            else
            {
                mBackground = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_BG");
            }

            mTextureMenuSelection = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_Options_Full");

            base.LoadContent();
        }

        /// <summary>
        /// Saves the changes and applies them to the player controls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnApplySelected(object sender, PlayerIndexEventArgs e)
        {
            // The settings are assigned before SaveSettings so that the saved data holds the new
            // keys.
            SaveManager.Instance.SavedSettings.Controls.Left = mLeftOption.SelectedKey;
            SaveManager.Instance.SavedSettings.Controls.Right = mRightOption.SelectedKey;
            SaveManager.Instance.SavedSettings.Controls.Jump = mJumpOption.SelectedKey;
            SaveManager.Instance.SavedSettings.Controls.Crouch = mCrouchOption.SelectedKey;

            SaveManager.Instance.SaveSettings();
            // PlayerChar can be null when no character is in play; in that case only the saved
            // settings change.
            if (GameManager.Instance.PlayerChar != null)
            {
                GameManager.Instance.PlayerChar.InitializeControls();
            }

            ExitScreen();
        }

        /// <summary>
        /// Exits the screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnBackSelected(object sender, PlayerIndexEventArgs e)
        {
            this.ExitScreen();
        }

        /// <summary>
        /// Handles the input
        /// </summary>
        /// <param name="input"></param>
        public override void HandleInput(UeInputState input)
        {
            base.HandleInput(input);

            PlayerIndex lPlayerIndex;

            // Exits the screen
            if (GamePad.GetState(0).IsConnected)
            {
                // With a pad connected, select and cancel both leave without applying, and the
                // early return skips the keyboard remapping below.
                if (input.IsMenuCancel(base.ControllingPlayer, out lPlayerIndex) ||
                    input.IsMenuSelect(base.ControllingPlayer, out lPlayerIndex))
                {
                    this.ExitScreen();
                    return;
                }
            }

            // Handles the key option input
            PlayerIndex lIgnore;
            Keys lKeyPressed;

            // Only keyboard state 0 is checked, only the first key reported by GetPressedKeys is
            // considered, and only while a key entry is selected.
            if (input.CurrentKeyboardStates.Length > 0 && input.CurrentKeyboardStates[0].GetPressedKeys().Length > 0 &&  this.menuEntries[selectedEntry] is FlipperKeyOptionMenuEntry)
            {
                   lKeyPressed = input.CurrentKeyboardStates[0].GetPressedKeys()[0];

                   // Requiring a new press stops a held key from being re-assigned on every frame.
                   if(input.IsNewKeyPress(lKeyPressed, 0, out lIgnore))
                   {
                       ((FlipperKeyOptionMenuEntry)this.menuEntries[selectedEntry]).SelectedKey = lKeyPressed;
                   }
            }
        }

        /// <summary>
        /// Draws the screen
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch lSpriteBatch = ScreenManager.SpriteBatch;

            // The resolution transformation maps the menu's coordinates to the actual back buffer.
            lSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, UeScreenManager.ResolutionTransformation);

            // Draws the background
            if (mBackground != null)
                lSpriteBatch.Draw(mBackground, Vector2.UnitY * MenuScreen.OffsetY, null,
                    Color.White, 0, Vector2.Zero, MenuScreen.MenuRatio, SpriteEffects.None, 0);

            // Shows the corresponding hints
            if (!GamePad.GetState(0).IsConnected)
            {
                // Shows the menu entries
                for (int i = 0; i < menuEntries.Count; i++)
                {
                    IMenuEntry menuEntry = menuEntries[i];

                    // A menu entry is drawn highlighted only when this screen is active and that
                    // entry is the selected one.
                    bool isSelected = IsActive && (i == selectedEntry);

                    menuEntry.Draw(this, isSelected, gameTime);
                }

                // The selection overlay is drawn after the entries, at the same offset and scale
                // as the background, so it covers them.
                lSpriteBatch.Draw(mTextureMenuSelection, Vector2.UnitY * MenuScreen.OffsetY, null, 
                    Color.White, 0, Vector2.Zero, MenuRatio, SpriteEffects.None, 0);
            }

            lSpriteBatch.End();
        }
    }
}
