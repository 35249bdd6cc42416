/*
 * Extends SpriteBatch with a DrawString overload that adjusts the position from alignment flags
 * and the measured text size, then draws through the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.Helpers
{
    public class AlignedSpriteBatch : SpriteBatch
    {
        public AlignedSpriteBatch(GraphicsDevice graphicsDevice) : base(graphicsDevice) { }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, Alignment alignment)
        {
            //////////////////////////////////////////////////////////////////////
            // determine scaled title safe area
            //////////////////////////////////////////////////////////////////////
            Viewport v = GraphicsDevice.Viewport;
            Rectangle titleSafeArea = v.TitleSafeArea;

            //////////////////////////////////////////////////////////////////////
            // adjust positions for alignment
            //////////////////////////////////////////////////////////////////////
            // if Right alignment
            if ((alignment & Alignment.Right) != 0)
            {
                // Right alignment first scales X from the viewport width onto the title-safe right
                // edge, then moves left by the text width so the text ends there. For example,
                // with a 1280 viewport, a safe right of 1216 and X of 1280, X becomes 1216 minus
                // the width. Right takes precedence over HorizontalCenter when both flags are set.
                position.X = position.X * titleSafeArea.Right / GraphicsDevice.Viewport.Width;
                position.X -= spriteFont.MeasureString(text).X;
            }
            else if ((alignment & Alignment.HorizontalCenter) != 0)
            {
                position.X -= spriteFont.MeasureString(text).X / 2;
            }

            // if Bottom alignment
            if ((alignment & Alignment.Bottom) != 0)
            {
                // Bottom alignment scales Y onto the title-safe bottom edge and lifts the text by
                // one line height, LineSpacing, rather than by the measured height of the whole
                // string.
                position.Y = position.Y * titleSafeArea.Bottom / GraphicsDevice.Viewport.Height;
                position.Y -= spriteFont.LineSpacing;
            }
            else if ((alignment & Alignment.VerticalCenter) != 0)
            {
                // LineSpacing is an int, so the halving is integer division: a spacing of 25
                // shifts by 12.
                position.Y -= spriteFont.LineSpacing / 2;
            }

            //////////////////////////////////////////////////////////////////////
            // draw string
            //////////////////////////////////////////////////////////////////////
            base.DrawString(spriteFont, text, position, color);
        }
    }
}
