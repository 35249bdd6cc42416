/*
 * Menu entry that shows one key binding: a title image above a box, with the key's name centred in
 * the box. AdjustPosition places the box, title and text relative to the entry position, scaled by
 * the virtual resolution width over 1920. It runs again whenever SelectedKey changes. It reads the
 * font and box texture, so LoadContent must run before SelectedKey is assigned. Selection is
 * signalled only through SelectEntry, which raises Selected, while OnSelectEntry does nothing.
 */
#region using statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Flipper.LevelLoading;

#endregion

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// Implement Microsoft's sloppy base class to create something actually useful.
    /// </summary>
    public class FlipperKeyOptionMenuEntry : FlipperMenuEntry
    {
        #region Fields

        Keys mSelectedKey;

        string mSelectedKeyString;

        Vector2 mSelectedKeyPosition;

        Texture2D mBoxTexture;
        string mTitleTextureName;
        Texture2D mTitleTexture;

        Vector2 mBoxPosition;
        Vector2 mTitlePosition;

        int mCurrentIndex;

        SpriteFont mFont;

        #endregion

        #region Properties

        /// <summary>
        /// Setting the key refreshes the cached name and recomputes positions, because the text
        /// width changes with the name.
        /// </summary>
        public Keys SelectedKey
        {
            get { return mSelectedKey; }
            set
            {
                mSelectedKey = value;
                mSelectedKeyString = mSelectedKey.ToString();
                AdjustPosition();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        public override void OnSelectEntry(PlayerIndex playerIndex)
        {
        }

        /// <summary>
        /// Handlers receive null as the event args, not a PlayerIndexEventArgs.
        /// </summary>
        public void SelectEntry()
        {
            // Raise the selected entry event
            if (Selected != null)
                Selected(this, null);
        }
        #endregion
      
        public FlipperKeyOptionMenuEntry(Vector2 position, Keys key, string titleTextureName)
            : base(position, "Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_selected")
        {
            this.Position = position;
            // The key is set directly rather than through SelectedKey, because AdjustPosition
            // would need the font and box texture that LoadContent has not yet loaded.
            this.mSelectedKey = key;
            this.mSelectedKeyString = mSelectedKey.ToString();
            this.mTitleTextureName = titleTextureName;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            mBoxTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu12321\\Controls_Menu\\Config_controls_box");
            mTitleTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(mTitleTextureName);
            mFont = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("MenuFont");
            AdjustPosition();
        }

        protected override void AdjustPosition()
        {
            base.AdjustPosition();

            var virtualResolution = UnleashedEngine.Instance.GetVirtualResolution();

            // Both axes use the width ratio; for a virtual width of 1280 it is about 0.667, giving
            // a box offset of (6.7, 0) and a title offset of (6.7, -46.7).
            Vector2 ratio = new Vector2(virtualResolution.X / 1920f);
            
            mBoxPosition = Vector2.Add(this.Position, new Vector2(10f,   00f) * ratio);
            // Half the scaled text size is subtracted from the scaled box centre, so the key name
            // sits centred in the box.
            Vector2 halfStringSize = mFont.MeasureString(mSelectedKeyString) / 2 * ratio;
            Vector2 boxCenter = new Vector2(mBoxPosition.X + mBoxTexture.Width / 2f * ratio.X, 
                                            mBoxPosition.Y + mBoxTexture.Height / 2f * ratio.Y);
            mSelectedKeyPosition = Vector2.Subtract(boxCenter, halfStringSize);

            mTitlePosition = Vector2.Add(this.Position, new Vector2(10f, -70f) * ratio);
        }

        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Draw(screen, isSelected, gameTime);

            UeScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            // The box is drawn only when the entry is not selected; the title and key name are
            // drawn in both cases.
            if (!isSelected)
            {
                // Each element is shifted down by MenuScreen.OffsetY and scaled by
                // MenuScreen.MenuRatio at draw time.
                spriteBatch.Draw(mBoxTexture, Vector2.UnitY * MenuScreen.OffsetY + mBoxPosition, null,
                                                      Color.White, 0, Vector2.Zero, MenuScreen.MenuRatio,
                                                      SpriteEffects.None, 0);
            }
            spriteBatch.Draw(mTitleTexture, Vector2.UnitY * MenuScreen.OffsetY + mTitlePosition, null,
                                      Color.White, 0, Vector2.Zero, MenuScreen.MenuRatio,
                                      SpriteEffects.None, 0);

            spriteBatch.DrawString(mFont, mSelectedKeyString, Vector2.UnitY * MenuScreen.OffsetY + mSelectedKeyPosition,
                Color.White, 0, new Vector2(0.5f), MenuScreen.MenuRatio, SpriteEffects.None, 0);
        }

        public override int GetHeight(MenuScreen screen)
        {
            // Size comes from the base entry's texture, not from the box or the title.
            return Texture.Height;
        }

        /// <summary>
        /// Queries how wide the entry is, used for centering on the screen.
        /// </summary>
        public override int GetWidth(MenuScreen screen)
        {
            return Texture.Width;
        }
    }
}
