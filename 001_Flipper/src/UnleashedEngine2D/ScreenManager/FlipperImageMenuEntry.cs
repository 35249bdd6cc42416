/*
 * Menu entry drawn from a single texture placed at (960, 540). It carries a level index so that a
 * Selected handler can read, from the sender, which level was chosen. Its size comes from the
 * texture, and update, draw and loading are left to the base entry.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace UnleashedEngine2D.ScreenManager
{
    public class FlipperImageMenuEntry : FlipperMenuEntry
    {
        #region Private Fields
        private Texture2D mArrowsTexture;
        private string mSelectedOption;
        private string[] options;
        private Vector2 mSelectedOptionPosition;
        #endregion

        #region Public Fields
        public int LevelIndex;
        /// <summary>
        /// OnSelectEntry raises this event with the entry itself as sender, so handlers can read
        /// LevelIndex from it.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;
        #endregion

        #region Constructors
        public override void OnSelectEntry(PlayerIndex playerIndex)
        {
            // Does nothing when there are no subscribers.
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        public FlipperImageMenuEntry(string texturePath, int levelIndex) : base(new Vector2(960f, 540f), texturePath)
        {
            LevelIndex = levelIndex;
        }
        #endregion

        #region Public Methods
        public override void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Update(screen, isSelected, gameTime);
        }

        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Draw(screen, isSelected, gameTime);
        }

        public override int GetHeight(MenuScreen screen)
        {
            // Height and width are the raw texture dimensions.
            return Texture.Height;
        }

        public override int GetWidth(MenuScreen screen)
        {
            return Texture.Width;
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }
        #endregion
    }
}
