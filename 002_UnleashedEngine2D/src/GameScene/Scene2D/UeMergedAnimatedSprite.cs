using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.Components;

namespace UnleashedEngine2D.GameScene.Scene2D
{
    internal class UeMergedAnimatedSprite : UeAnimatedSprite
    {
        public override event EventHandler<EventArgs> OnAnimationEnded;

        /// <summary>
        /// One source rectangle for each file name, all on the first texture. The first frame sets
        /// the size, so the sheet must hold at least one name.
        /// </summary>
        internal UeMergedAnimatedSprite(SpriteSheet spriteSheet) : base(spriteSheet)
        {
            mRectangles = new Rectangle[spriteSheet.GetFileNames().Length];
            for (var i = 0; i < spriteSheet.GetFileNames().Length; i++)
                mRectangles[i] = spriteSheet.SourceRectangle(spriteSheet.GetFileNames()[i]);

            mSpriteSheet = spriteSheet;
            mSpriteSheetTexture = spriteSheet.Textures[0];
            mSpriteBacth = UnleashedEngine.Instance.GetSpriteBatch();
            mHeight = mRectangles[0].Height;
            mWidth = mRectangles[0].Width;
        }

        /// <summary>
        /// For strips, which set their texture and frames themselves.
        /// </summary>
        protected UeMergedAnimatedSprite()
        {
        }

        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            var actualZoom = GetZoomScale(activeCamera);

            // The frame is drawn before the animation advances, so the frame shown is the one
            // chosen on the previous call.
            Vector2 position = GetScreenPosition(activeCamera);

            mSpriteBacth.Draw(mSpriteSheetTexture, position, (Rectangle?) mRectangles[mActualIndex],
                mColorToMultiply, mOrientation, mPivot, mScale * actualZoom, mFlipEffect, mDrawSortOrder);

            if (UnleashedEngine.Instance.IsPaused() ||
                mPaused) return;

            // Milliseconds only holds the sub-second part of the frame time, so a step of a second
            // or more adds just its remainder.
            elapsedMilliseconds += gameTime.ElapsedGameTime.Milliseconds;

            // A non-looping animation keeps advancing until it reaches its last index. The next
            // draw then fires OnAnimationEnded and sets mPreviousIndex to that index, so the event
            // fires once while the sprite stays on the last frame.
            if (mLoopable || (mActualIndex >= mPreviousIndex && mActualIndex != mRectangles.Length - 1))
            {
                //if there's another index in the animation.
                mPreviousIndex = mActualIndex;
                if (elapsedMilliseconds >= mMillisForFrame)
                {
                    //checks if elapsed time is greater than time for each frame.
                    mActualIndex = (mActualIndex + 1)%mRectangles.Length;
                    // Subtracting rather than zeroing carries extra time into the next frame. At
                    // most one frame advances per draw.
                    elapsedMilliseconds -= mMillisForFrame;
                }
            }
            else //call OnAnimationEnd Handler
            {
                var justEnded = mPreviousIndex != mActualIndex;
                mPreviousIndex = mActualIndex;
                elapsedMilliseconds = 0;
                if (justEnded && OnAnimationEnded != null)
                    OnAnimationEnded(this, null);
            }
        }
    }
}
