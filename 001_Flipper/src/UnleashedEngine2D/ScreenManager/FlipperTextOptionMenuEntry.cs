/*
 * Implements a menu entry that steps through a fixed list of text options with left and right. It
 * draws the current option and, while the entry is highlighted, an arrow graphic beside it.
 * mCurrentIndex and mSelectedOption are kept in step, and the Selected event fires on every
 * left/right press and on SelectedIndex assignment. Draw positions scale with the virtual
 * resolution width over 1920.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// Helper class to represent an option show as text in the menu.
    /// </summary>
    public class FlipperTextOptionMenuEntry : FlipperMenuEntry
    {
        #region Attributes

        private Texture2D mArrowsTexture;
        private string mSelectedOption;
        private Vector2 mSelectedOptionPosition;
        private Vector2 mArrowsPosition;

        /// <summary>
        /// Starts at 0, so the constructor shows the first option.
        /// </summary>
        private int mCurrentIndex;
        private SpriteFont mFont;
        private string[] options;
        #endregion

        #region Event handlers

        /// <summary>
        /// Raised with null event arguments.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        #endregion

        public string SelectedOption
        {
            get
            {
                return mSelectedOption;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return mCurrentIndex;
            }
            set
            {
                // There is no range check; an index outside the options array throws on the array
                // access before Selected is raised.
                mCurrentIndex = value;
                mSelectedOption = options[mCurrentIndex];

                SelectEntry();
            }
        }

        #region Override methods

        public override void OnSelectEntry(PlayerIndex playerIndex)
        {
            // Nothing happens here.
        }

        public void SelectEntry()
        {
            if (Selected != null)
            {
                Selected(this, null);
            }
        }
        #endregion

        public FlipperTextOptionMenuEntry(Vector2 position, string texturePath, string[] optionsText)
            : base(position, texturePath)
        {
            Position = position;
            mTextureName = texturePath;
            options = optionsText;
            // An empty options array throws here.
            mSelectedOption = options[mCurrentIndex];
        }

        #region Overriden methods

        public override void LoadContent()
        {
            base.LoadContent();
            mArrowsTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(@"Sprites\GUI\Menu\Settings_arrows");

            mFont = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("MenuFont");

            AdjustPosition();
        }

        protected override void AdjustPosition()
        {
            base.AdjustPosition();
            // At a virtual width of 1280 the ratio is 0.667, so the option text sits at Position +
            // (400,20) and the arrows at Position + (323,10).
            Vector2 _ratio = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X / 1920f);
            mSelectedOptionPosition = Vector2.Add(Position, new Vector2(600, 30) * _ratio);
            mArrowsPosition = Vector2.Add(Position, new Vector2(485, 15) * _ratio);
        }

        public override void LeftPressed()
        {
            // Moves left unless already at index 0; Selected is raised even when the index did not
            // change.
            mSelectedOption = options[(mCurrentIndex - 1 >= 0) ? mCurrentIndex = mCurrentIndex - 1 : mCurrentIndex];
            SelectEntry();
        }

        public override void RightPressed()
        {
            // Moves right unless already on the last option, and raises Selected either way.
            mSelectedOption = options[(mCurrentIndex + 1 < options.Length) ? mCurrentIndex = mCurrentIndex + 1 : mCurrentIndex];
            SelectEntry();
        }

        internal void SelectOption(string p)
        {
            // If nothing matches, the selection is unchanged; with duplicate strings the last
            // match wins. This method does not raise Selected.
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i].Equals(p))
                {
                    mSelectedOption = options[i];
                    mCurrentIndex = i;
                }
            }
        }
        #endregion

        #region implemented abstract members of FlipperMenuEntry
        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Draw(screen, isSelected, gameTime);
            UeScreenManager _screenManager = ((UeGameScreen)screen).ScreenManager;
            SpriteBatch _spriteBatch = _screenManager.SpriteBatch;

            if (isSelected)
            {
                // The arrows are drawn only for the highlighted entry, shifted by the menu's
                // vertical offset and scaled by MenuRatio.
                _spriteBatch.Draw(mArrowsTexture, Vector2.UnitY * MenuScreen.OffsetY + mArrowsPosition, null, Color.White, 0, Vector2.Zero, MenuScreen.MenuRatio, SpriteEffects.None, 0);
            }
            // Draws from the index rather than mSelectedOption; both are kept in step by the
            // methods above.
            _spriteBatch.DrawString(mFont, options[mCurrentIndex], Vector2.UnitY * MenuScreen.OffsetY + mSelectedOptionPosition, Color.White, 0, Vector2.Zero, MenuScreen.MenuRatio, SpriteEffects.None, 0);
        }

        public override int GetHeight(MenuScreen screen)
        {
            return Texture.Height;
        }

        public override int GetWidth(MenuScreen screen)
        {
            // Reports the texture width plus 1000, leaving room for the text drawn at a 600 offset
            // to the right.
            return Texture.Width + 1000;
        }
        #endregion
    }
}
