/*
 * Serves as the abstract base for frame-based sprites. It stores the frame rectangles, the sheet
 * texture, the current and previous frame index and the per-frame timing that subclasses use to
 * advance in Draw. CreateSpriteSheet chooses a concrete subclass from the sheet type.
 * ProcessSpriteSheet slices a texture into equal frames along one axis, stepping by the sprite's
 * own width or height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.Components;

namespace UnleashedEngine2D.GameScene.Scene2D
{
    public abstract class UeAnimatedSprite : Ue2DObject
    {
        private int mFramesPerSecond;

        protected SpriteSheetOrientation mSpriteSheetOrientation;
        protected Rectangle[] mRectangles;
        protected SpriteSheet mSpriteSheet;
        protected Texture2D mSpriteSheetTexture;
        protected int mActualIndex;
        /// <summary>
        /// -1 lies below every valid index, so the first frame is never taken for the previous one
        /// and the end-of-animation check starts fresh.
        /// </summary>
        protected int mPreviousIndex = -1;
        protected int mMillisForFrame;
        protected SpriteSheetType mType;
        protected bool mLoopable;
        protected bool mPaused;

        public override int Height
        {
            get { return (int) (mHeight * mScale.Y); }
            // Converts a pixel height into a scale: with mHeight 64, setting 128 gives a Y scale
            // of 2.0.
            set { mScale.Y = (float)value / (float)mHeight; }
        }

        public override int Width
        {
            get { return (int) (mWidth*mScale.X); }
            set { mScale.X = (float) value/(float) mWidth; }
        }

        /// <summary>
        /// Hides the base Scale but reads and writes the same field, so both behave identically.
        /// </summary>
        public new Vector2 Scale
        {
            get { return mScale; }
            set { mScale = value; }
        }
       
        public int FramesPerSecond
        {
            get { return mFramesPerSecond; }
            set
            {
                mFramesPerSecond = value;
                // Integer division: 30 fps gives 33 ms per frame (about 30.3 fps in practice), a
                // value above 1000 gives 0 ms, and 0 throws DivideByZeroException.
                mMillisForFrame = 1000/mFramesPerSecond;
            }
        }

        public bool Loopable
        {
            get { return mLoopable; }
            set { mLoopable = value; }
        }

        public bool Paused
        {
            get { return mPaused; }
            set { mPaused = value; }
        }

        public int CurrentFrameIndex
        {
            get { return mActualIndex; }
            set { mActualIndex = value; }
        }

        /// <summary>
        /// Valid only after mRectangles has been filled by a subclass or ProcessSpriteSheet.
        /// </summary>
        public int NumberOfFrames { get { return mRectangles.Length; } }

        protected UeAnimatedSprite(SpriteSheet spriteSheet)
        {
            mType = spriteSheet.Type;
            mSpriteBacth = UnleashedEngine.Instance.GetSpriteBatch();
            // Going through the property also computes mMillisForFrame from the sheet's frame
            // rate.
            FramesPerSecond = spriteSheet.FrameRate;
        }
        protected UeAnimatedSprite()
        {
        }

        /// <summary>
        /// frameWindow is a struct copy, so offsetting it leaves the caller's value untouched.
        /// mWidth or mHeight must already be set, because they are the step size. Example: a
        /// texture 256 wide, a 64-wide window at X=0 and mWidth 64 give frames at 0, 64, 128 and
        /// 192; the next Right would be 320, which is past 256, so slicing stops with 4 frames.
        /// </summary>
        protected void ProcessSpriteSheet(Rectangle frameWindow)
        {
            var res = new List<Rectangle>();

            if (mSpriteSheetOrientation == SpriteSheetOrientation.Vertical)
                while (frameWindow.Bottom <= mSpriteSheetTexture.Height)
                {
                    res.Add(new Rectangle(frameWindow.X, frameWindow.Y, frameWindow.Width, frameWindow.Height));
                    frameWindow.Offset(0, mHeight);
                }
            else
                while (frameWindow.Right <= mSpriteSheetTexture.Width)
                {
                    res.Add(new Rectangle(frameWindow.X, frameWindow.Y, frameWindow.Width, frameWindow.Height));
                    frameWindow.Offset(mWidth, 0);
                }

            mRectangles = res.ToArray();
        }

        public override void CenterPivot()
        {
            Pivot = new Vector2(mWidth*0.50f, mHeight*0.50f);
        }

        protected int elapsedMilliseconds;
        public abstract event EventHandler<EventArgs> OnAnimationEnded;

        /// <summary>
        /// Resets the animation.
        /// </summary>
        public void ResetAnimation()
        {
            mActualIndex = 0;
            // Restoring -1 lets a non-looping subclass fire its end event again. The Visible
            // property is used below, so VisibleChanged is raised.
            mPreviousIndex = -1;
            elapsedMilliseconds = 0;
            Visible = true;
            Paused = false;
        }

        public static UeAnimatedSprite CreateSpriteSheet(SpriteSheet spriteSheet, bool loopable)
        {
            UeAnimatedSprite sprite = null;

            // Each handled sheet type maps to one subclass, and Loopable is set on whichever was
            // built.
            switch (spriteSheet.Type)
            {
                case SpriteSheetType.SpriteSheet:
                    sprite = new UeSpriteSheetAnimatedSprite(spriteSheet);
                    break;
                case SpriteSheetType.Merged:
                    sprite = new UeMergedAnimatedSprite(spriteSheet);
                    break;
                case SpriteSheetType.SeparatedTextures:
                    sprite = new UeSeparatedFilesAnimatedSprite(spriteSheet);
                    break;
            }
            sprite.Loopable = loopable;
            return sprite;
        }

        public static UeAnimatedSprite CreateSpriteSheet(Texture2D spriteSheet, Rectangle frameWindow,
            SpriteSheetOrientation orientation, int framesPerSecond)
        {
            // This overload leaves Loopable at its default of false.
            return new UeSpriteSheetAnimatedSprite(spriteSheet, frameWindow, orientation, framesPerSecond);
        }
    }
}
