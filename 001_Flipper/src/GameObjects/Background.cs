/*
 * Draws a grid of copies of one tile texture and scrolls it against camera motion. The grid is
 * sized to cover about three screen widths and heights at the current scale. ResetTiles builds the
 * grid and puts it on the active plane's first layer. Update then re-places every tile each frame
 * from a base position plus a wrapping offset, and Reset snaps the grid to the camera. Changing
 * Scale detaches the old grid and builds a new one.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
#endregion

namespace Flipper.GameObjects
{
    /// <summary>
    /// Tiled background that scrolls against the camera movement
    /// </summary>
    public class Background
    {
        /// <summary>
        /// Multiplier on how fast the tiles drift against camera velocity; Update scales it by
        /// 0.01, so with Speed 10, a camera velocity of 500 and a 0.016 s frame the offset moves by
        /// -0.8.
        /// </summary>
        public float Speed;

        // Texture of a tile
        private Texture2D mTile;

        // Array of sprites displayed
        private UeSprite[,] mSprites;

        // Scale factor
        private float mScale = 1.0f;

        /// <summary>
        /// Accumulated scroll offset, kept within about one tile size of zero by the wrap in Update
        /// so the grid does not drift away from the base position.
        /// </summary>
        private float mOffsetX;
        private float mOffsetY;

        /// <summary>
        /// Number of tile columns and rows in mSprites, at least 3 each.
        /// </summary>
        private int mWidth;
        private int mHeight;

        /// <summary>
        /// One third of the grid's total width and height; Update shifts the base position back by
        /// these so the grid extends on both sides of it.
        /// </summary>
        private float mRealWidthOver3;
        private float mRealHeightOver3;

        public float Scale
        {
            get { return mScale; }
            set
            {
                // Rebuilds only when the value changes; Destroy detaches the current sprites from
                // their layer before ResetTiles replaces the array, so the old grid is not left on
                // the layer.
                if (value != mScale)
                {
                    Destroy();

                    mScale = value;

                    ResetTiles();
                }

            }
        }

        public Color ColorToMultiply
        {
            set
            {
                // Applies only to the sprites that exist now; ResetTiles creates fresh sprites
                // without reapplying this color.
                foreach (UeSprite sprite in mSprites)
                {
                    sprite.ColorToMultiply = value;
                }
            }
        }

        public Background(Texture2D tile, float scale)
        {
            mTile = tile;
            mScale = scale;


            ResetTiles();
        }

        /// <summary>
        /// Calculate the tiles to display basing on the scaling factor
        /// </summary>
        private void ResetTiles()
        {
            Vector2 scaleVector = new Vector2(mScale);

            // Enough tiles to span three 1920x1080 screens plus one, at least 3. Example: a
            // 256-pixel tile at scale 1 gives 1920/256*3 = 22.5, truncated to 22, plus 1 = 23
            // columns; 1080/256*3 ≈ 12.66 gives 13 rows.
            mWidth = Math.Max((int)(1920f / (mTile.Width * mScale) * 3f) + 1, 3);
            mHeight = Math.Max((int)(1080f / (mTile.Height * mScale) * 3f) + 1, 3);
            mSprites = new UeSprite[mWidth, mHeight];

            for (int i = 0; i < mWidth; i++)
            {
                for (int j = 0; j < mHeight; j++)
                {
                    mSprites[i, j] = new UeSprite(mTile);
                    mSprites[i, j].Scale = scaleVector;
                    mSprites[i, j].Position = new Vector2(i * mTile.Width * mScale, j * mTile.Height * mScale);
                    // Each sprite goes on layer 0 of whichever plane is active when the grid is
                    // built.
                    mSprites[i, j].Layer = UnleashedEngine2D.UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[0];
                }
            }

            // The first sprite's size stands for the tile size of the whole grid.
            mRealWidthOver3 = mWidth * mSprites[0, 0].Width / 3f;
            mRealHeightOver3 = mHeight * mSprites[0, 0].Height / 3f;
        }

        /// <summary>
        /// Reset background state.
        /// </summary>
        public void Reset()
        {
            mOffsetX = 0f;
            mOffsetY = 0f;

            // Without a gameplay screen and camera, only the offsets are cleared and the tiles
            // keep their positions.
            if (GameManager.Instance.CurrentGamePlayScreen != null && GameManager.Instance.CurrentGamePlayScreen.Camera != null)
            {
                Vector3 pos = GameManager.Instance.CurrentGamePlayScreen.Camera.Position;

                for (int i = 0; i < mWidth; i++)
                {
                    for (int j = 0; j < mHeight; j++)
                    {
                        // Unlike Update, no third of the grid is subtracted here, so the grid's
                        // corner starts at the camera position.
                        mSprites[i, j].Position = new Vector2(
                            pos.X + i * mSprites[i, j].Width + mOffsetX,
                            pos.Y + j * mSprites[i, j].Height + mOffsetY);
                    }
                }
            }
        }

        /// <summary>
        /// Update the background animation
        /// </summary>
        /// <param name="gameTime">Game elapsed time</param>
        /// <param name="basePosition">Base position of the tiles</param>
        /// <param name="currentCameraVelocity">Current camera velocity</param>
        public void Update(GameTime gameTime, Vector3 basePosition, Vector2 currentCameraVelocity)
        {
            basePosition.X = basePosition.X - mRealWidthOver3;
            basePosition.Y = basePosition.Y - mRealHeightOver3;

            // The offset moves opposite to the camera velocity, scaled by elapsed seconds and
            // Speed.
            mOffsetX += (float)gameTime.ElapsedGameTime.TotalSeconds * -1f * currentCameraVelocity.X * Speed * 0.01f;
            mOffsetY += (float)gameTime.ElapsedGameTime.TotalSeconds * -1f * currentCameraVelocity.Y * Speed * 0.01f;

            // Wraps by a single tile size per frame; because every tile is the same image, a
            // one-tile shift is invisible. A jump larger than two tiles in one frame is only
            // reduced by one tile.
            if (mOffsetX > mSprites[0, 0].Width)
            {
                mOffsetX -= mSprites[0, 0].Width;
            }
            else if (mOffsetX < -mSprites[0, 0].Width)
            {
                mOffsetX += mSprites[0, 0].Width;
            }

            if (mOffsetY > mSprites[0, 0].Height)
            {
                mOffsetY -= mSprites[0, 0].Height;
            }
            else if (mOffsetY < -mSprites[0, 0].Height)
            {
                mOffsetY += mSprites[0, 0].Height;
            }

            int i, j;
            for (i = 0; i < mWidth; i++)
            {
                for (j = 0; j < mHeight; j++)
                {
                    mSprites[i, j].Position = new Vector2(
                        basePosition.X + i * mSprites[i, j].Width + mOffsetX,
                        basePosition.Y + j * mSprites[i, j].Height + mOffsetY);
                }
            }
        }

        /// <summary>
        /// Destroy the background.
        /// </summary>
        public void Destroy()
        {
            // Detaches each sprite from its layer; the array itself is kept.
            foreach (UeSprite sprite in mSprites)
            {
                sprite.Layer = null;
            }
        }
    }
}
