using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using UnleashedEngine2D.ScreenManager;

namespace UnleashedEngine2D.ScreenManager
{
	/// <summary>
	/// Helper class represents a single entry in a MenuScreen. By default this
	/// just draws the entry text string, but it can be customized to display menu
	/// entries in different ways. This also provides an event that will be raised
	/// when the menu entry is selected.
	/// </summary>
	public class MenuEntry : IMenuEntry
	{
		/// <summary>
		/// The text rendered for this entry.
		/// </summary>
		string text;
        /// <summary>
        /// The same text is both drawn and measured by GetWidth.
        /// </summary>
        public string Text { get => text; set => text = value; }

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        float selectionFade;
		
		/// <summary>
		/// The position at which the entry is drawn. This is set by the MenuScreen
		/// each frame in Update.
		/// </summary>
		Vector2 position;
        public Vector2 Position { get => position; set => position = value; }
        
		/// <summary>
		/// Event raised when the menu entry is selected.
		/// </summary>
		public event EventHandler<PlayerIndexEventArgs> Selected;
        /// <summary>
        /// Defaults used by the text-only constructor; the other constructor replaces both.
        /// </summary>
        Color normalColor = Color.White;
        Color selectedColor = Color.Yellow;

        /// <summary>
        /// Method for raising the Selected event.
        /// </summary>
        public virtual void OnSelectEntry(PlayerIndex playerIndex)
		{
			// Raising the event with no subscribers is a no-op.
			if (Selected != null)
				Selected(this, new PlayerIndexEventArgs(playerIndex));
		}
		/// <summary>
		/// Constructs a new menu entry with the specified text.
		/// </summary>
		public MenuEntry(string text)
		{
			this.text = text;
		}

        /// <summary>
        /// Constructs a new menu entry with the specified text and color references.
        /// </summary>
        public MenuEntry(string text, Color normalColor, Color selectedColor)
        {
            this.text = text;
            this.normalColor = normalColor;
            this.selectedColor = selectedColor;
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

			// selectionFade is clamped to 0..1, moving 4 per second, so a full fade takes 0.25 s,
			// e.g. 1/60 s per frame adds about 0.067.
			if (isSelected)
				selectionFade = Math.Min(selectionFade + fadeSpeed, 1);
			else
				selectionFade = Math.Max(selectionFade - fadeSpeed, 0);
		}
		/// <summary>
		/// Draws the menu entry. This can be overridden to customize the appearance.
		/// </summary>
		public virtual void Draw(MenuScreen screen, bool isSelected, GameTime gameTime)
		{
			// Draw the selected entry in the selected color, otherwise the normal color.
            Color color = isSelected ? selectedColor : normalColor;

			// Pulsate the size of the selected menu entry.
			double time = gameTime.TotalGameTime.TotalSeconds;

			// Sine plus one keeps pulsate within 0..2, six radians per second.
			float pulsate = (float)Math.Sin(time * 6) + 1;

			// The scale stays at 1 when unselected and reaches at most 1.1 when fully selected at
			// the pulse peak.
			float scale = 1 + pulsate * 0.05f * selectionFade;

			// Modify the alpha to fade text out during transitions.
			color = new Color(color.R, color.G, color.B) * screen.TransitionAlpha;

			// Draw text, centered on the middle of each line.
			UeScreenManager screenManager = screen.ScreenManager;
			SpriteBatch spriteBatch = screenManager.SpriteBatch;
			SpriteFont font = screenManager.Font;

            // The origin is half a line down, so Position marks the vertical middle of the text
            // and its left edge.
            Vector2 origin = new Vector2(0, font.LineSpacing / 2);

			spriteBatch.DrawString(font, text, position, color, 0,
                origin, scale, SpriteEffects.None, 0);
		}

		/// <summary>
		/// Queries how much space this menu entry requires.
		/// </summary>
		public virtual int GetHeight(MenuScreen screen)
		{
			// Every entry is one font line tall, whatever its text.
			return screen.ScreenManager.Font.LineSpacing;
		}

		/// <summary>
		/// Queries how wide the entry is, used for centering on the screen.
		/// </summary>
		public virtual int GetWidth(MenuScreen screen)
		{
			return (int)screen.ScreenManager.Font.MeasureString(Text).X;
		}
        public void LoadContent()
        {
        }
    }
}
