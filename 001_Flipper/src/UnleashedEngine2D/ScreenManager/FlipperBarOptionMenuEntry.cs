/*
 * A menu entry that holds a value from 0 to 1, starting at 1, and draws it as a filled bar inside
 * a box, with arrows shown while the entry is selected. Left and right presses move the value by
 * 0.05, clamp it, and raise this class's Selected event, so listeners read CurrentPercentage after
 * each step. LoadContent must run before AdjustPosition and Draw, since both read the size of the
 * outer box texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// Entry is based on action entries but the settable / get value is now in percentage
    /// </summary>
    public class FlipperBarOptionMenuEntry : FlipperMenuEntry
    {
        private float mCurrentPercentage = 1.0F;
        public float CurrentPercentage
        {
            get { return mCurrentPercentage; }
            set { mCurrentPercentage = value; }
        }
        private Texture2D mArrowsTexture;
        private Vector2 mSelectedOptionPosition;
        private Vector2 mArrowsPosition;
        private Texture2D mOutterBarTexture;
        public Texture2D mInnerBarTexture { get; set; }
        private Vector2 mInnerBarPosition;

        /// <summary>
        /// Left empty, so confirming this entry does nothing; the value changes only through left
        /// and right presses.
        /// </summary>
        public override void OnSelectEntry(PlayerIndex playerIndex)
        {
            
        }

        public FlipperBarOptionMenuEntry(Vector2 position, string texturePath) : base(position, texturePath)
        {
            this.Position = position;
            this.mTextureName = texturePath;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            mArrowsTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu\\Settings_arrows");
            mOutterBarTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu\\settings_volume_box");
            mInnerBarTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu\\settings_volume_barra");
            AdjustPosition();            
        }

        /// <summary>
        /// Offsets are given in 1920-wide design units and scaled by the virtual width, so the
        /// arrows sit 485 and the box centre 685 to the right of the label.
        /// </summary>
        protected override void AdjustPosition()
        {
            base.AdjustPosition();
            var scaleMetric = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X / 1920f);            
            this.mSelectedOptionPosition = Vector2.Add(Position, new Vector2(685, 43) * scaleMetric);
            this.mArrowsPosition = Vector2.Add(Position, new Vector2(485, 15) * scaleMetric);
            // The inner bar's top-left is the box centre minus half the box size, which lines it
            // up with the box drawn around its centre; at scale 1, a 400 by 60 box puts the bar at
            // Position plus (485, 13).
            this.mInnerBarPosition.X = mSelectedOptionPosition.X - mOutterBarTexture.Width * 0.5f * scaleMetric.X;
            this.mInnerBarPosition.Y = mSelectedOptionPosition.Y - mOutterBarTexture.Height * 0.5f *scaleMetric.Y;            
            
        }

        public override void LeftPressed()
        {
            // Clamping keeps the value inside 0 to 1, so pressing left at 0 stays at 0 but still
            // raises Selected.
            mCurrentPercentage = MathHelper.Clamp(mCurrentPercentage - 0.05f, 0.0f, 1.0f);            
                SelectEntry();
        }

        public override void RightPressed()
        {
            mCurrentPercentage = MathHelper.Clamp(mCurrentPercentage + 0.05f, 0.0f, 1.0f);            
            SelectEntry();
        }

        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Draw(screen, isSelected, gameTime);
            UeScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            // The box is drawn around its centre, while the inner bar uses a top-left origin and
            // the position worked out in AdjustPosition.
            Vector2 origin = new Vector2(mOutterBarTexture.Width / 2, mOutterBarTexture.Height / 2);
            if (isSelected)
            {
                spriteBatch.Draw(mArrowsTexture, Vector2.UnitY * MenuScreen.OffsetY + this.mArrowsPosition, null, Color.White, 0.0F, Vector2.Zero, MenuScreen.MenuRatio, SpriteEffects.None, 0.0F);
            }

            spriteBatch.Draw(mOutterBarTexture, Vector2.UnitY * MenuScreen.OffsetY + this.mSelectedOptionPosition, null, Color.White, 0.0F, origin, MenuScreen.MenuRatio, SpriteEffects.None, 0.0F);
            // Only the left part of the inner texture is drawn, with its width set by the value;
            // at 0.5 a 300-pixel texture shows 150 pixels, and at 0 nothing is drawn.
            spriteBatch.Draw(mInnerBarTexture, Vector2.UnitY * MenuScreen.OffsetY + this.mInnerBarPosition, new Rectangle(0, 0, (int)(this.mCurrentPercentage * mInnerBarTexture.Width), mInnerBarTexture.Height), Color.White, 0.0F, Vector2.Zero, MenuScreen.MenuRatio, SpriteEffects.None, 0.0F);            
        }


        public override int GetHeight(MenuScreen screen)
        {
            return this.Texture.Height;
        }

        public override int GetWidth(MenuScreen screen)
        {
            // The extra 1000 widens the entry past the label texture to take in the arrows and bar
            // drawn to its right.
            return (this.Texture.Width + 1000);
        }

        public event EventHandler<PlayerIndexEventArgs> Selected;

        public void SelectEntry()
        {
            if (Selected != null)
            {
                Selected(this, (PlayerIndexEventArgs)null);
            }
        }
    }
}
