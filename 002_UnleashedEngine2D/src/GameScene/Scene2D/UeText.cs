using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.GameScene.Scene2D
{
	/// <summary>
	/// Represents an Text Renderer.
	/// </summary>
	public class UeText : Ue2DObject
	{
		string mText;
		Color mColor;
	    private SpriteBatch mSpriteBatch;
	    private SpriteFont mFont;
		
		/// <summary>
		/// Constructs a new Text Renderer.
		/// </summary>
		/// <param name="font">The spriteFont used by text renderer..</param>
		/// <param name="text">The text that will be drawed.</param>
		/// <param name="color">The text's color.</param>
		public UeText(SpriteFont font, string text, Color color)
		{
		    mText = text;
		    mColor = color;
		    mFont = font;
		    mSpriteBatch = UnleashedEngine.Instance.GetSpriteBatch();
		}

	    /// <summary>
	    /// Text has no measured size, so the size members and CenterPivot all throw.
	    /// </summary>
	    public override int Height
	    {
	        get { throw new NotSupportedException(); }
	        set { throw new NotSupportedException(); }
	    }

	    public override int Width
	    {
	        get { throw new NotSupportedException(); }
	        set { throw new NotSupportedException(); }
	    }

	    public override void Draw(GameTime gameTime, Cameras.Ue2DCamera activeCamera)
		{
			// Draws at the raw world position, ignoring the camera, zoom, scale and pivot.
			mSpriteBatch.DrawString(mFont, mText, mPosition, mColor);
		}

	    public override void CenterPivot()
	    {
	       throw new NotSupportedException();
	    }
	}
}
