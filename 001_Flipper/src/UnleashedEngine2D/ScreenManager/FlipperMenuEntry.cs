using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// Helper class represents a single entry in a MenuScreen. By default this
    /// draws the entry texture when selected and the entry text string, but it can
    /// be customized to display menu entries in different ways. This also provides
    /// an event that will be raised when the menu entry is selected.
    /// </summary>
    public class FlipperMenuEntry : IMenuEntry
    {
        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        private float selectionFade;

        /// <summary>
        /// Position in 1920-wide layout units. Position is this value scaled to the current virtual
        /// width.
        /// </summary>
        protected Vector2 mBasePosition;

        protected Vector2 mPosition;

        public Vector2 Position
        {
            get { return mPosition; }
            set { mPosition = value; } 
        }

        public bool UseArrows { get; set; }

        protected SpriteFont f;

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        public virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        protected Color normalColor = Color.White;
        protected Color selectedColor = Color.Yellow;

        protected string mTextureName = "";

        public FlipperMenuEntry(Vector2 position, string texturePath)
        {
            Position = position;
            mBasePosition = position;
            mTextureName = texturePath;

            // Subscribes to the engine for the lifetime of the entry. No unsubscribe is shown.
            UnleashedEngine.Instance.OnResolutionChanged += OnResolutionChanged;
        }

        /// <summary>
        /// Updates the menu entry.
        /// </summary>
        public virtual void Update(MenuScreen screen, bool isSelected,
            GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            if (isSelected)
                selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
            else
                selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, bool isSelected,
            GameTime gameTime)
        {
            double time = gameTime.TotalGameTime.TotalSeconds;

            float pulsate = (float)Math.Sin(time * 6) + 1;

            UeScreenManager screenManager = ((UeGameScreen)screen).ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;

            if(isSelected)
            {
                // The selection texture is drawn only when the entry is selected, offset
                // vertically by the screen's OffsetY.
                spriteBatch.Draw(Texture, Vector2.UnitY * MenuScreen.OffsetY + mPosition, null, Color.White, 0f, Vector2.Zero,
                                   MenuScreen.MenuRatio, SpriteEffects.None, 0);
            }

            if(Text != null)
            {
                // Text is centred on the point at half the texture's width and 40% of its height,
                // scaled by MenuRatio. This needs Texture to be loaded even when the entry is not
                // selected.
                Vector2 buttonTextPosition = Vector2.UnitY * MenuScreen.OffsetY + mPosition +
                                            new Vector2(Texture.Width * 0.5f, Texture.Height * 0.4f)*MenuScreen.MenuRatio;
                spriteBatch.DrawString(f, Text, buttonTextPosition, Color.White, 0, f.MeasureString(Text) * 0.5f,
                                       MenuScreen.MenuRatio, SpriteEffects.None, 0);
            }
        }

        private void OnResolutionChanged(object o, EventArgs args)
        {
            AdjustPosition();
        }

        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            // Size comes from the unscaled texture, so it is valid only after LoadContent.
            return Texture.Height;
        }

        public virtual int GetWidth(MenuScreen screen)
        {
            return Texture.Width;
        }

        public Texture2D Texture { get; set; }

        public string Text { get; set; }

        public virtual void LoadContent()
        {
            Texture = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(mTextureName);
            f = UnleashedEngine.Instance.GetDebugContentManager().Load<SpriteFont>("Sprites/GUI/Fonts/fullmenufont");
            f.Spacing = 1f;
            // For example, base (465,328) at a virtual width of 1280 becomes (310,218.7).
            Position = mBasePosition*new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X/1920.0f);
        }

        /// <summary>
        /// No-op by default. Option entries override this to step their value.
        /// </summary>
        public virtual void LeftPressed()
        {
            
        }

        public virtual void RightPressed()
        {
            
        }

        /// <summary>
        /// Called when the resolution changes so that positions follow the new virtual width.
        /// </summary>
        protected virtual void AdjustPosition()
        {
            Position = mBasePosition * new Vector2(UnleashedEngine.Instance.GetVirtualResolution().X / 1920.0f);
        }
    }

    public class FlipperAdvancedMenuEntry : FlipperMenuEntry
    {
        protected string mBaseTextureName = "";

        /// <summary>
        /// Placed at (960,540), the centre of the 1920x1080 layout, and drawn without OffsetY. The
        /// cursor texture is the default overlay.
        /// </summary>
        public FlipperAdvancedMenuEntry(string baseTexturePath, int levelIndex, string texturePath = "Sprites/GUI/Menu/LevelSelection/Cursor") : base(new Vector2(960, 540), texturePath)
        {
            mBaseTextureName = baseTexturePath;
            LevelIndex = levelIndex;
        }

        public Texture2D BaseTexture { get; set; }

        public int LevelIndex;

        public override void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            UeScreenManager screenManager = ((UeGameScreen)screen).ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;

            // The origin comes from the overlay texture and is also used for BaseTexture, so the
            // two textures should share a size for both to centre.
            Vector2 origin = new Vector2(Texture.Width / 2, Texture.Height / 2);
            spriteBatch.Draw(BaseTexture, mPosition, null, Color.White, 0.0f, origin, MenuScreen.MenuRatio, SpriteEffects.None, 0);

            if (isSelected)
            {
                spriteBatch.Draw(Texture, mPosition, null, Color.White, 0.0f, origin, MenuScreen.MenuRatio, SpriteEffects.None, 0);
            }
        }

        public virtual int GetBaseHeight(MenuScreen screen)
        {
            return BaseTexture.Height;
        }

        public virtual int GetBaseWidth(MenuScreen screen)
        {
            return BaseTexture.Width;
        }

        public override void LoadContent()
        {
            base.LoadContent();
            // The base texture comes from the resource manager, not the content manager, and after
            // base.LoadContent.
            BaseTexture = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(mBaseTextureName);
        }
    }
}
