/*
 * A settings menu entry that lets the player step left and right through a fixed set of option
 * strings, each shown as its own texture. The constructor copies the dictionary keys into an array
 * in the dictionary's enumeration order, and the current index points into that array. LoadContent
 * loads one texture per option plus the arrows texture, then computes draw positions. Left and
 * right presses, and the SelectedIndex setter, move the index, update the selected string and
 * raise Selected. Draw shows the current option's texture, with arrows only on the highlighted
 * entry.
 */
namespace UnleashedEngine2D.ScreenManager
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class FlipperSimpleOptionMenuEntry : FlipperMenuEntry
    {
        public string SelectedOption
        {
            get
            {
                return this.mSelectedOption;
            }
        }

        public int SelectedIndex
        {
            get { return this.mCurrentIndex; }
            set
            {
                this.mCurrentIndex = value;
                // An index outside the options array throws IndexOutOfRangeException before the
                // field and event are updated consistently.
                this.mSelectedOption = this.options[this.mCurrentIndex];
                this.SelectEntry();
            }
        }

        public event EventHandler<PlayerIndexEventArgs> Selected;
        
        /// <summary>
        /// Left empty; this entry reports changes through the Selected event rather than the base
        /// selection hook.
        /// </summary>
        public override void OnSelectEntry(PlayerIndex playerIndex)
        {
        }

        public void SelectEntry()
        {
            if (this.Selected != null)
            {
                // The event args are null, so handlers can rely on the sender but not on a
                // PlayerIndex.
                this.Selected(this, null);
            }
        }

        private Texture2D mArrowsTexture;


        private readonly Dictionary<string, Texture2D> mOptionToTexture = new Dictionary<string, Texture2D>(4);
        private Vector2 mSelectedOptionPosition;
        private Vector2 mArrowsPosition;
        private string mSelectedOption;
        private string[] options;

        private Dictionary<string, string> mOptionToTextureName;

        private int mCurrentIndex;

        public FlipperSimpleOptionMenuEntry(Vector2 position, string texturePath, Dictionary<string, string> optionsToTextureName) :
            base(position, texturePath)
        {
            this.Position = position;
            this.mTextureName = texturePath;
            this.mOptionToTextureName = optionsToTextureName;
            // The dictionary needs at least one key, or reading options[0] on the next lines
            // throws.
            this.options = new string[optionsToTextureName.Keys.Count];
            optionsToTextureName.Keys.CopyTo(this.options, 0);
            this.mSelectedOption = this.options[this.mCurrentIndex];
        }

        public override void LoadContent()
        {
            base.LoadContent();
            this.mArrowsTexture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>("Sprites\\GUI\\Menu\\Settings_arrows");

            foreach (var key in this.mOptionToTextureName.Keys)
            {
                this.mOptionToTexture.Add(
                    key,
                    UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(this.mOptionToTextureName[key]));
            }

            this.AdjustPosition();
        }

        protected override void AdjustPosition()
        {
            base.AdjustPosition();
            // Offsets are laid out for a 1920-wide virtual resolution and scaled by width on both
            // axes. For example, at 1280 wide the ratio is about 0.667, so the option offset (685,
            // 43) becomes about (456.7, 28.7).
            var ratio = new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X/1920.0f);
            this.mSelectedOptionPosition = Vector2.Add(this.Position, new Vector2(685.0f, 43f) * ratio);
            this.mArrowsPosition = Vector2.Add(this.Position, new Vector2(485.0f, 15f) * ratio);
        }

        public override void LeftPressed()
        {
            // The index drops only while it stays at 0 or above, with no wrap. At index 0 it stays
            // 0, yet Selected is still raised.
            this.mSelectedOption = this.options[(this.mCurrentIndex - 1 >= 0) ? this.mCurrentIndex -= 1 : this.mCurrentIndex];
            this.SelectEntry();
        }

        public override void RightPressed()
        {
            // This clamps at the last option. With 3 options at index 2, the index stays 2, and
            // the event still fires.
            this.mSelectedOption =this.options[(this.mCurrentIndex + 1 < this.options.Length)? this.mCurrentIndex += 1 : this.mCurrentIndex];
            this.SelectEntry();
        }

        /// <summary>
        /// Unlike the SelectedIndex setter, this raises no Selected event. A string not among the
        /// options leaves the selection unchanged.
        /// </summary>
        internal void SelectOption(string p)
        {
            for (int i = 0; i < this.options.Length; i++)
            {
                if (options[i].Equals(p))
                {
                    mSelectedOption = options[i];
                    mCurrentIndex = i;
                }
            }
        }

        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            base.Draw(screen, isSelected, gameTime);

            UeScreenManager sm = ((UeGameScreen) screen).ScreenManager;
            var spriteBatch = sm.SpriteBatch;

            // The arrows are only drawn for the selected entry; the option is always drawn
            if (isSelected)
            {
                spriteBatch.Draw(mArrowsTexture, Vector2.UnitY * MenuScreen.OffsetY + mArrowsPosition, null, Color.White, 0.0f, Vector2.Zero, MenuScreen.MenuRatio, SpriteEffects.None, 0.0f);

                
            }

             // The lookup needs LoadContent to have filled the texture dictionary first.
             var optionTexture = this.mOptionToTexture[this.mSelectedOption];
                            // With the origin at the texture's centre (integer halves, for example
                            // 50 and 20 for a 101x40 texture), mSelectedOptionPosition marks where
                            // the option's centre lands.
                            var origin = new Vector2(optionTexture.Width/2, optionTexture.Height/2);
                spriteBatch.Draw(optionTexture, Vector2.UnitY * MenuScreen.OffsetY + mSelectedOptionPosition, null, Color.White, 0.0f, origin, MenuScreen.MenuRatio, SpriteEffects.None, 0.0f);
            
        }

        public override int GetHeight(MenuScreen screen)
        {
            return Texture.Height;
        }

        public override int GetWidth(MenuScreen screen)
        {
            // The reported width is the base texture's width plus 1000 pixels.
            return Texture.Width + 1000;
        }
    }
}
