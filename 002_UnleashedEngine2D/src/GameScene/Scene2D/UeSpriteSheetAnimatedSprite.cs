using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Components;

namespace UnleashedEngine2D.GameScene.Scene2D
{
    /// <summary>
    /// Animated sprite whose frames are equal windows along one texture, animated as
    /// UeMergedAnimatedSprite is.
    /// </summary>
    internal class UeSpriteSheetAnimatedSprite : UeMergedAnimatedSprite
    {
        /// <summary>
        /// The sheet's first frame gives the window that slides along Textures[0].
        /// </summary>
        internal UeSpriteSheetAnimatedSprite(SpriteSheet spriteSheet)
            : this(spriteSheet.Textures[0], spriteSheet.SourceRectangle(0), SpriteSheetOrientation.Horizontal, spriteSheet.FrameRate)
        {
            mSpriteSheet = spriteSheet;
        }

        internal UeSpriteSheetAnimatedSprite(Texture2D sheet, Rectangle frameWindow, SpriteSheetOrientation orientation,
            int framesPerSecond)
        {
            mType = SpriteSheetType.SpriteSheet;
            mSpriteBacth = UnleashedEngine.Instance.GetSpriteBatch();
            FramesPerSecond = framesPerSecond;
            mSpriteSheetTexture = sheet;
            mSpriteSheetOrientation = orientation;
            mWidth = frameWindow.Width;
            mHeight = frameWindow.Height;
            ProcessSpriteSheet(frameWindow);
        }
    }
}
