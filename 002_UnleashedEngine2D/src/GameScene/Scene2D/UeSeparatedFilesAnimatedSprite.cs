/*
 * Animates a sprite whose frames are separate textures, one per frame, and advances the frame from
 * inside Draw using elapsed milliseconds. Width and Height read and write scale against the
 * current frame's texture size, and CenterPivot gives each frame its own pivot. After drawing,
 * Draw advances the frame unless the engine is paused. A non-looping animation that reaches its
 * last frame hides itself, resets to frame 0 and raises OnAnimationEnded if a handler is attached.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.Components;

namespace UnleashedEngine2D.GameScene.Scene2D
{
    internal class UeSeparatedFilesAnimatedSprite : UeAnimatedSprite
    {
        private Texture2D[] mSeparatedTexturesSprite;
        private Vector2[] mPrivatePivots;

        public override event EventHandler<EventArgs> OnAnimationEnded;

        internal UeSeparatedFilesAnimatedSprite(SpriteSheet spriteSheet)
            : base(spriteSheet)
        {
            mSeparatedTexturesSprite = new Texture2D[spriteSheet.Textures.Length];
            this.mSeparatedTexturesSprite = spriteSheet.Textures;

            // Starting size comes from the first texture, so an empty Textures array throws
            // IndexOutOfRangeException here.
            this.mWidth = mSeparatedTexturesSprite[0].Width;
            this.mHeight = mSeparatedTexturesSprite[0].Height;

            // Pivots start at zero, which is the top-left corner, until CenterPivot fills them in.
            mPrivatePivots = new Vector2[mSeparatedTexturesSprite.Length];
        }

        public override int Width
        {
            get
            {
                return (int)(this.mSeparatedTexturesSprite[this.mActualIndex].Width * mScale.X);
            }
            set
            {
                // Only the current frame's width counts. For example, setting 64 on a
                // 32-pixel-wide frame gives a scale X of 2.
                this.mScale.X = value / (float)this.mSeparatedTexturesSprite[mActualIndex].Width;
            }
        }

        public override int Height
        {
            get
            {
                return (int)(this.mSeparatedTexturesSprite[mActualIndex].Height * mScale.Y);
            }
            set
            {
                mScale.Y = value / (float)this.mSeparatedTexturesSprite[mActualIndex].Height;
            }
        }

        public override void CenterPivot()
        {
            for (int i = 0; i < mSeparatedTexturesSprite.Length; i++)
            {
                // Each frame gets its own pivot, so frames of different sizes still center
                // correctly.
                mPrivatePivots[i] = new Vector2(mSeparatedTexturesSprite[i].Width * 0.5f, mSeparatedTexturesSprite[i].Height * 0.5f);
            }
        }

        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            float gameZoom = Ue2DObject.GetZoomScale(activeCamera);

            Vector2 screenPosition = this.GetScreenPosition(activeCamera);
            mSpriteBacth.Draw(mSeparatedTexturesSprite[mActualIndex], screenPosition, null, mColorToMultiply, mOrientation, mPrivatePivots[mActualIndex], mScale * gameZoom, SpriteEffects.None, mDrawSortOrder);

            if (!UnleashedEngine.Instance.IsPaused())
            {
                elapsedMilliseconds += gameTime.ElapsedGameTime.Milliseconds;

                // Looping always advances. Without looping, for example with 4 frames, frames
                // advance while the index is below 3; the Draw after index 3 is reached takes the
                // ending branch.
                if (mLoopable || (mActualIndex >= mPreviousIndex && mActualIndex != mSeparatedTexturesSprite.Length - 1))
                {
                    mPreviousIndex = mActualIndex;

                    if (elapsedMilliseconds >= mMillisForFrame)
                    {
                        mActualIndex = (mActualIndex + 1) % mSeparatedTexturesSprite.Length;
                        // Subtracting instead of zeroing carries leftover time into the next
                        // frame's timing.
                        elapsedMilliseconds -= mMillisForFrame;
                    }
                }
                else
                {
                    // Both branches reset the same state. mPreviousIndex becomes -1 so the >= test
                    // passes when the animation is replayed, and the event fires after the reset,
                    // so handlers see a hidden sprite at frame 0.
                    if (OnAnimationEnded != null)
                    {
                        this.Visible = false;
                        this.mActualIndex = 0;
                        this.mPreviousIndex = -1;
                        this.elapsedMilliseconds = 0;
                        OnAnimationEnded(this, null);
                    }
                    else
                    {
                        this.Visible = false;
                        this.mActualIndex = 0;
                        this.elapsedMilliseconds = 0;
                        this.mPreviousIndex = -1;
                    }
                }
            }
        }
    }
}
