using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.Components;

namespace UnleashedEngine2D.GameScene.Scene2D
{
    /// <summary>
    /// Animated sprite whose frames are equal windows along one texture, animated as
    /// UeMergedAnimatedSprite is.
    /// </summary>
    internal class UeSpriteSheetAnimatedSprite : UeAnimatedSprite
    {
        public override event EventHandler<EventArgs> OnAnimationEnded;

        /// <summary>
        /// The sheet's first frame gives the window that slides along Textures[0].
        /// </summary>
        internal UeSpriteSheetAnimatedSprite(SpriteSheet spriteSheet) : base(spriteSheet)
        {
            mSpriteSheet = spriteSheet;
            Setup(spriteSheet.Textures[0], spriteSheet.SourceRectangle(0), SpriteSheetOrientation.Horizontal);
        }

        internal UeSpriteSheetAnimatedSprite(Texture2D sheet, Rectangle frameWindow, SpriteSheetOrientation orientation,
            int framesPerSecond)
        {
            mType = SpriteSheetType.SpriteSheet;
            mSpriteBacth = UnleashedEngine.Instance.GetSpriteBatch();
            FramesPerSecond = framesPerSecond;
            Setup(sheet, frameWindow, orientation);
        }

        private void Setup(Texture2D sheet, Rectangle frameWindow, SpriteSheetOrientation orientation)
        {
            mSpriteSheetTexture = sheet;
            mSpriteSheetOrientation = orientation;
            mWidth = frameWindow.Width;
            mHeight = frameWindow.Height;
            ProcessSpriteSheet(frameWindow);
        }

        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            // The frame is drawn before the animation advances.
            mSpriteBacth.Draw(mSpriteSheetTexture, GetScreenPosition(activeCamera), (Rectangle?)mRectangles[mActualIndex],
                mColorToMultiply, mOrientation, mPivot, mScale * GetZoomScale(activeCamera), mFlipEffect, mDrawSortOrder);

            if (UnleashedEngine.Instance.IsPaused() || mPaused) return;

            elapsedMilliseconds += (int)gameTime.ElapsedGameTime.TotalMilliseconds;

            // A non-looping animation stops on its last frame and then raises OnAnimationEnded.
            if (mLoopable || (mActualIndex >= mPreviousIndex && mActualIndex != mRectangles.Length - 1))
            {
                mPreviousIndex = mActualIndex;
                if (elapsedMilliseconds >= mMillisForFrame)
                {
                    mActualIndex = (mActualIndex + 1) % mRectangles.Length;
                    elapsedMilliseconds -= mMillisForFrame;
                }
            }
            else
            {
                mPreviousIndex = -1;
                elapsedMilliseconds = 0;
                if (OnAnimationEnded != null)
                    OnAnimationEnded(this, null);
            }
        }
    }
}
