/*
 * Builds a settings menu with six entries: screen resolution, a full-screen toggle, music and
 * sound-effect volume bars, and Apply and Back buttons. The constructor fills the entries from the
 * adapter's display modes and the saved settings. HandleInput turns left/right keys, the D-pad and
 * mouse clicks on arrow areas into LeftPressed or RightPressed calls on the selected entry. Only
 * Apply pushes the values to the engine, the graphics device manager, the media player and
 * SaveManager, then saves and closes; Back closes without applying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using UnleashedEngine2D;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Flipper.GameObjects;
using UnleashedEngine2D.GameScene;
using UnleashedEngine2D.ScreenManager;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Flipper
{
    public class FlipperSettingsMenuScreen : MenuScreen
    {
        private FlipperTextOptionMenuEntry mResolution;
        private FlipperSimpleOptionMenuEntry mFullScreen;
        private FlipperBarOptionMenuEntry mMusicVolume;
        private FlipperBarOptionMenuEntry mSfxVolume;
        private FlipperMenuEntry mApplyOption;
        private FlipperMenuEntry mBackOption;

        /// <summary>
        /// Set to true once the left button is seen released, and cleared after each click is
        /// handled, so one held press triggers at most one arrow action.
        /// </summary>
        private bool mMouseReleased;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FlipperSettingsMenuScreen()
            : base("")
        {
            TransitionOffTime = TimeSpan.Zero;
            TransitionOnTime = TimeSpan.Zero;

            // Index in the resolutions list of the mode matching the current virtual resolution;
            // it stays 0 when none match.
            int selectedEntryAux = 0;
            List<string> resolutions = new List<string>();
            // Counts only modes that pass the width filter, so it stays aligned with positions in
            // the resolutions list rather than in SupportedDisplayModes.
            int i = 0;
            foreach (DisplayMode display in UnleashedEngine.Instance.GetGraphicsDevice().Adapter.SupportedDisplayModes)
            {

                // Modes narrower than 800 pixels are left out; if the same width and height appear
                // more than once, each is added and the last match sets the selection.
                if (display.Width >= 800)
                {
                    resolutions.Add(display.Width + "x" + display.Height);

                    if (display.Width == UnleashedEngine.Instance.GetVirtualResolution().X && display.Height == UnleashedEngine.Instance.GetVirtualResolution().Y)
                        selectedEntryAux = i;

                    i++;
                }
            }

            mResolution = new FlipperTextOptionMenuEntry(new Vector2(465, 328),
                    "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected",
                    resolutions.ToArray());
            mResolution.SelectedIndex = selectedEntryAux;

            Dictionary<string, string> dictionary = new Dictionary<string, string>()
            {
                {"Off","Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_OFF"},
                {"On","Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_ON"}
            };

            // The saved flag gives index 1 when full screen is on and 0 otherwise, with Off listed
            // first and On second; ApplyFullScreen reads the chosen key by the text "On".
            mFullScreen = new FlipperSimpleOptionMenuEntry(new Vector2(465, 441),
                "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected", 
                dictionary){SelectedIndex = SaveManager.Instance.SavedSettings.IsFullScreen?1:0};
            mMusicVolume = new FlipperBarOptionMenuEntry(new Vector2(465, 555),
                "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected")
                {CurrentPercentage = SaveManager.Instance.SavedSettings.MusicVolume};
            mSfxVolume = new FlipperBarOptionMenuEntry(new Vector2(465, 662), "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected")
                { CurrentPercentage = SaveManager.Instance.SavedSettings.SfxVolume };
            mApplyOption = new FlipperMenuEntry(new Vector2(560,775),
                "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected");
            mBackOption = new FlipperMenuEntry(new Vector2(900, 775),
                "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Selected");

            mBackOption.Selected += OnBackSelected;
            mApplyOption.Selected += OnApplySelected;

            // The adding order fixes the indices HandleInput relies on: Apply is entry 4 and Back
            // is entry 5.
            MenuEntries.Add(mResolution);
            MenuEntries.Add(mFullScreen);
            MenuEntries.Add(mMusicVolume);
            MenuEntries.Add(mSfxVolume);
            MenuEntries.Add(mApplyOption);
            MenuEntries.Add(mBackOption);
        }

        /// <summary>
        /// Every setting is applied before SaveSettings runs, so the file gets the values just
        /// pushed to the engine.
        /// </summary>
        private void OnApplySelected(object sender, PlayerIndexEventArgs e)
        {
            ApplyResolution();
            ApplyFullScreen();
            ApplyMusicVolume();
            ApplySfxVolume();
            SaveManager.Instance.SaveSettings();
            ExitScreen();
        }

        private void OnBackSelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
        }


        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        public override void HandleInput(UeInputState input)
        {
            base.HandleInput(input);

            if (!mMouseReleased)
                mMouseReleased = input.IsLeftMouseButtonReleased();

            PlayerIndex playerIndex;

            // Look up inputs for selecting an item on the menu.
            if ((selectedEntry == 4 && input.IsMenuRight(ControllingPlayer)))
            {
                // Apply and Back sit side by side, so horizontal input moves between them (right
                // from 4 to 5, left from 5 to 4) instead of changing a value.
                selectedEntry++;
            }
            else if (selectedEntry == 5 && input.IsMenuLeft(ControllingPlayer))
            {
                selectedEntry--;
            }
            else if (input.IsNewButtonPress(Buttons.DPadLeft, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Left, ControllingPlayer, out playerIndex) || (mMouseReleased && input.IsLeftMouseButtonPressed() &&
                    input.GetMousePosition().X <= menuEntries[selectedEntry].Position.X + (560 - 15) * MenuRatio.X &&
                    input.GetMousePosition().X >= menuEntries[selectedEntry].Position.X + (560 - 60) * MenuRatio.X))
            {
                (menuEntries[selectedEntry] as FlipperMenuEntry).LeftPressed();
                // A left-arrow click lands between Position.X + 500 and + 545, scaled by
                // MenuRatio. At a width of 1920 the ratio is 1, so an entry at X 465 reacts from
                // 965 to 1010.
                mMouseReleased = false;
            }
            else if (input.IsNewButtonPress(Buttons.DPadRight, ControllingPlayer, out playerIndex) ||
                input.IsNewKeyPress(Keys.Right, ControllingPlayer, out playerIndex) || (mMouseReleased && input.IsLeftMouseButtonPressed() &&
                    input.GetMousePosition().X <= menuEntries[selectedEntry].Position.X + (900 - 5) * MenuRatio.X &&
                    input.GetMousePosition().X >= menuEntries[selectedEntry].Position.X + (900 - 50) * MenuRatio.X))
            {
                (menuEntries[selectedEntry] as FlipperMenuEntry).RightPressed();
                // The right-arrow band runs from Position.X + 850 to + 895, scaled. At a width of
                // 1280 the ratio is 0.6667 and an entry based at 465 sits at 310, so the band is
                // about 877 to 907.
                mMouseReleased = false;
            }
        }

        private void ApplyResolution()
        {
            // Option text such as "1280x720" splits into two parts; text that does not split into
            // exactly two parts is ignored, and nothing changes.
            string[] toParse = mResolution.SelectedOption.Split('x');
            if (toParse.Length == 2)
            {
                int width;
                // Each half falls back on its own, to 1280 or 720, when it fails to parse.
                if (!int.TryParse(toParse[0], out width))
                    width = 1280;
                int height;
                if (!int.TryParse(toParse[1], out height))
                    height = 720;
                UnleashedEngine.Instance.ChangeResolution(width, height);
                SaveManager.Instance.SavedSettings.Resolution.X = width;
                SaveManager.Instance.SavedSettings.Resolution.Y = height;
                // Recomputed from the engine's virtual width after the change so later drawing and
                // hit tests match, e.g. 1280 / 1920 gives 0.6667 on both axes.
                MenuRatio = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X/1920.0f);
            }
        }

        private void ApplyFullScreen()
        {
            // The saved flag is read back from the device manager, and ApplyChanges makes the
            // switch take effect.
            UnleashedEngine.Instance.GetGraphicsDeviceManager().IsFullScreen = mFullScreen.SelectedOption == "On";
            SaveManager.Instance.SavedSettings.IsFullScreen = UnleashedEngine.Instance.GetGraphicsDeviceManager().IsFullScreen;
            UnleashedEngine.Instance.GetGraphicsDeviceManager().ApplyChanges();
        }


        private void ApplyMusicVolume()
        {
            SaveManager.Instance.SavedSettings.MusicVolume = mMusicVolume.CurrentPercentage;
            // MediaPlayer.Volume takes values from 0 to 1 and changes the music at once.
            MediaPlayer.Volume = mMusicVolume.CurrentPercentage;
        }

        private void ApplySfxVolume()
        {
            SaveManager.Instance.SavedSettings.SfxVolume = mSfxVolume.CurrentPercentage;
        }

        public override void LoadContent()
        {
            // Virtual width over 1920, used to scale the background, the overlay and the entries.
            MenuRatio = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X / 1920.0f);
            mBackground = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(
                      "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_BG");
            mTextureMenuSelection = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(
                "Sprites\\GUI\\Menu12321\\Settings_Menu\\Smenu_Options_Full");
            base.LoadContent();
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!coveredByOtherScreen)
            {
                // While no screen covers this one, the game manager keeps updating with music
                // flagged as playing.
                GameManager.Instance.PlayingMusic = true;
                GameManager.Instance.Update(gameTime);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Deferred sorting draws in call order, so the overlay is drawn last over the entries.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, UeScreenManager.ResolutionTransformation);

            // Draw the background.
            if (mBackground != null)
            {
                // Background and overlay share this placement, shifted down by OffsetY and scaled
                // by MenuRatio like the entries.
                spriteBatch.Draw(mBackground, Vector2.UnitY * OffsetY, null, Color.White, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0);
            }
            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                IMenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, isSelected, gameTime);
            }
            // Drawn after the entries so it sits on top of them.
            spriteBatch.Draw(mTextureMenuSelection, Vector2.UnitY * OffsetY, null, Color.White, 0.0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0);

            spriteBatch.End();
        }
    }
}
