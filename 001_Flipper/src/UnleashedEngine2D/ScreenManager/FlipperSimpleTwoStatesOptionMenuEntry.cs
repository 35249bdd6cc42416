using System;
using System.Collections.Generic;
using UnleashedEngine2D.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// Menu entry drawn with one texture when selected and another texture
    /// when not selected. This also provides an event that will be raised
    /// when the menu entry is selected.
    /// </summary>
    public class FlipperSimpleTwoStatesOptionMenuEntry : FlipperMenuEntry {
        private Dictionary<string, string> mOptionToTextureName;
        private Vector2 mSelectedOptionPosition;
        private int mCurrentIndex;
        private Texture2D mUnselectedTexture;
        private Texture2D mArrowsTexture;
        private string mUnselectedTexturePath;

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        public override void OnSelectEntry(PlayerIndex playerIndex) {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        // available options
        private string mSelectedOption;
        /// <summary>
        /// options, mOptionToTexture, mOptionToTextureName and mCurrentIndex are not read anywhere
        /// in this class.
        /// </summary>
        private string[] options;
        private readonly Dictionary<string, Texture2D> mOptionToTexture = new Dictionary<string, Texture2D>(4);

        public FlipperSimpleTwoStatesOptionMenuEntry(Vector2 position, string selectedTexturePath, string unselectedTexturePath) : base(position, selectedTexturePath) {
            Position = position;
            mUnselectedTexturePath = unselectedTexturePath;
        }

        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Draw(screen, isSelected, gameTime);

            UeScreenManager screenManager = ((UeGameScreen)screen).ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            
            // The overlay is centred on Position, with its origin in the middle of the unselected
            // texture, and scaled by the menu ratio. It needs LoadContent to have run first.
            var center = new Vector2(mUnselectedTexture.Width / 2f, mUnselectedTexture.Height / 2f);

            if (!isSelected)
            {
                spriteBatch.Draw(mUnselectedTexture, Position, null, Color.White, 0.0f, center, MenuScreen.MenuRatio, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// The size is taken from the selected texture only, so the two textures are expected to
        /// share dimensions.
        /// </summary>
        public override int GetHeight(MenuScreen screen) {
            return Texture.Height;
        }

        public override int GetWidth(MenuScreen screen) {
            return Texture.Width;
        }


        public override void LoadContent()
        {
            base.LoadContent();
            mUnselectedTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(mUnselectedTexturePath);
        }
    }
}
