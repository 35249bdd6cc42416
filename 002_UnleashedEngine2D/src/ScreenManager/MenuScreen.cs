/*
 * Runs a menu as a list of IMenuEntry objects with one highlighted index that the keyboard, the
 * gamepad and the mouse all move. Draw lays the entries out before drawing them, and HandleInput
 * hit-tests the mouse against that layout. MenuRatio and OffsetY are static and shared by every
 * menu. LoadContent computes the offset and subscribes to resolution changes, so UnloadContent
 * must run to unsubscribe.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// A screen of selectable entries, driven by the keyboard, the gamepad and the mouse. Layouts
    /// are authored for a 1920-wide screen: MenuRatio scales them to the virtual resolution and
    /// OffsetY centres the 16:9 band vertically.
    /// </summary>
    public abstract class MenuScreen : UeGameScreen
    {
        /// <summary>
        /// Scales hit-box sizes and the background and selection textures, but not entry positions.
        /// </summary>
        public static Vector2 MenuRatio = Vector2.One;
        public static float OffsetY;

        protected List<IMenuEntry> menuEntries = new List<IMenuEntry>();
        /// <summary>
        /// Index into menuEntries; Update and Draw flag only this entry as selected, and
        /// OnSelectEntry ignores any index outside the list.
        /// </summary>
        protected int selectedEntry;
        protected Texture2D mBackground;
        protected Texture2D mTextureMenuSelection;
        protected bool mDisableArrowKeys;
        /// <summary>
        /// Latches true the first time this screen sees the left button up and stays so; a click
        /// selects only after that.
        /// </summary>
        protected bool mWasMouseReleased;
        private readonly string mMenuTitle;

        protected IList<IMenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        protected MenuScreen(string menuTitle)
        {
            mMenuTitle = menuTitle;
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            foreach (IMenuEntry entry in menuEntries)
                entry.LoadContent();
            CalculateOffset();
            UnleashedEngine.Instance.OnResolutionChanged += OnResolutionChanged;
        }

        public override void UnloadContent()
        {
            UnleashedEngine.Instance.OnResolutionChanged -= OnResolutionChanged;
        }

        protected virtual void OnResolutionChanged(object sender, EventArgs e)
        {
            CalculateOffset();
        }

        private void CalculateOffset()
        {
            // Half the gap between the virtual and render-target heights: virtual 1200 and target
            // 1080 give 60, pushing the band down; a taller target gives a negative offset.
            OffsetY = (UnleashedEngine.Instance.GetVirtualResolution().Y - UnleashedEngine.Instance.GetSceneManager().RenderTargetDimensions.Y) / 2f;
        }

        public override void HandleInput(UeInputState input)
        {
            // Wraps at the ends: with three entries, Up from 0 gives 2 and Down from 2 gives 0.
            // mDisableArrowKeys turns off only the arrow keys, not the D-pad or stick.
            if (input.IsMenuUp(ControllingPlayer, !mDisableArrowKeys))
            {
                selectedEntry--;
                if (selectedEntry < 0)
                    selectedEntry = menuEntries.Count - 1;
            }
            if (input.IsMenuDown(ControllingPlayer, !mDisableArrowKeys))
            {
                selectedEntry++;
                if (selectedEntry >= menuEntries.Count)
                    selectedEntry = 0;
            }

            if (!mWasMouseReleased)
                mWasMouseReleased = input.IsLeftMouseButtonReleased();
            // Hover moves the highlight only when the mouse moved, so a still pointer does not
            // undo keyboard navigation. A click selects as player One and returns, skipping
            // keyboard select and cancel this frame.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                if (!GetMenuEntryHitBounds(menuEntries[i]).Contains(input.GetMousePosition()))
                    continue;
                if (input.DidMouseMove())
                    selectedEntry = i;
                if (mWasMouseReleased && input.IsLeftMouseButtonPressed())
                {
                    OnSelectEntry(i, PlayerIndex.One);
                    return;
                }
            }

            PlayerIndex playerIndex;
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
                OnSelectEntry(selectedEntry, playerIndex);
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
                OnCancel(playerIndex);
        }

        /// <summary>
        /// The area of the entry on screen, as its texture or text is drawn.
        /// </summary>
        protected virtual Rectangle GetMenuEntryHitBounds(IMenuEntry entry)
        {
            // Position is already in virtual units and is only shifted by OffsetY, while the size
            // is scaled by MenuRatio. An entry at (800,175), 300x40, with ratio 1 and offset 60
            // gives (800,235,300,40).
            return new Rectangle((int)entry.Position.X, (int)(entry.Position.Y + OffsetY),
                                 (int)(entry.GetWidth(this) * MenuRatio.X), (int)(entry.GetHeight(this) * MenuRatio.Y));
        }

        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex)
        {
            if (entryIndex >= 0 && entryIndex < menuEntries.Count)
                menuEntries[entryIndex].OnSelectEntry(playerIndex);
        }

        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Stacks the entries down the middle of the screen, sliding them in and out with the
        /// transition. Menus with entries at fixed places override it.
        /// </summary>
        protected virtual void UpdateMenuEntryLocations()
        {
            // Squaring TransitionPosition eases the slide. At 0.5 the entries sit 64 pixels left
            // while transitioning on and 128 right while going off; fully on, the shift is 0.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            Vector2 position = new Vector2(0f, 175f);
            foreach (IMenuEntry entry in menuEntries)
            {
                position.X = ScreenManager.VirutalResolution.X / 2 - entry.GetWidth(this) / 2;
                position.X += ScreenState == ScreenState.TransitionOn ? -transitionOffset * 256 : transitionOffset * 512;
                entry.Position = position;
                position.Y += entry.GetHeight(this);
            }
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Base first, so IsActive reflects this frame's focus and transition before the
            // entries are told whether they are selected.
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            for (int i = 0; i < menuEntries.Count; i++)
                menuEntries[i].Update(this, IsActive && i == selectedEntry, gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            UpdateMenuEntryLocations();
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, UeScreenManager.ResolutionTransformation);
            if (mBackground != null)
                spriteBatch.Draw(mBackground, Vector2.UnitY * OffsetY, null, Color.White * TransitionAlpha, 0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0f);
            for (int i = 0; i < menuEntries.Count; i++)
                menuEntries[i].Draw(this, IsActive && i == selectedEntry, gameTime);
            if (mTextureMenuSelection != null)
                spriteBatch.Draw(mTextureMenuSelection, Vector2.UnitY * OffsetY, null, Color.White * TransitionAlpha, 0f, Vector2.Zero, MenuRatio, SpriteEffects.None, 0f);
            if (!string.IsNullOrEmpty(mMenuTitle))
            {
                float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
                // Centred on half the virtual width at y 80, rising by up to 100 pixels as the
                // screen goes off: fully off, it sits at -20.
                Vector2 titlePosition = new Vector2(ScreenManager.VirutalResolution.X / 2, 80 - transitionOffset * 100);
                spriteBatch.DrawString(font, mMenuTitle, titlePosition, Color.White * TransitionAlpha, 0, font.MeasureString(mMenuTitle) / 2, 1.25f, SpriteEffects.None, 0);
            }
            spriteBatch.End();
        }
    }
}
