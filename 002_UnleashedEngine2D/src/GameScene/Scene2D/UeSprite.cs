/*
 * Draws a texture, or a rectangular region of it, through the engine's shared sprite batch at the
 * object's screen position, scaled by the object's scale and the camera zoom. Width and Height are
 * measured against the region when one is given, otherwise against the whole texture, and are
 * stored as scale factors in mScale. For example, a scale X of 0.5 on a 128-wide texture gives a
 * Width of 64, and swapping to a 256-wide texture then gives 128.
 */
namespace UnleashedEngine2D.GameScene.Scene2D
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using UnleashedEngine2D.Cameras;

    public class UeSprite : Ue2DObject
    {
        private Texture2D mSprite;
        private Rectangle? mUvs;

        /// <summary>
        /// Loads the texture by name through the global resource manager. uvs selects a source
        /// rectangle in texel coordinates, or null for the whole texture.
        /// </summary>
        public UeSprite(string resourceName, Rectangle? uvs = null)
        {
            mSprite = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(resourceName);

            mSpriteBacth = UnleashedEngine.Instance.GetSpriteBatch();
            mUvs = uvs;
        }

        public UeSprite(AsyncResourceManager.ResourceGroup group, string resourceName, Rectangle? uvs)
        {
            mSprite = group.GetResource<Texture2D>(resourceName);

            mSpriteBacth = UnleashedEngine.Instance.GetSpriteBatch();
            mUvs = uvs;
        }

        public UeSprite(Texture2D texture, Rectangle? uvs = null)
        {
            mSprite = texture;

            mSpriteBacth = UnleashedEngine.Instance.GetSpriteBatch();
            mUvs = uvs;
        }

        /// <summary>
        /// Only the texture is replaced; the region and scale stay as they are, so without a region
        /// Width and Height follow the new texture's size.
        /// </summary>
        public void SetSprite(string resourceName)
        {
            mSprite = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(resourceName);
        }

        /// <summary>
        /// A region height of 32 with mScale.Y of 1.5 gives 48, and the int cast truncates toward
        /// zero. The setter divides by the unscaled height, so setting 48 on a 32-high region
        /// stores 1.5.
        /// </summary>
        public override int Height
        {
            get
            {
                if (mUvs.HasValue)
                {
                    return (int)(mUvs.Value.Height * mScale.Y);
                }

                return (int)(mSprite.Height * mScale.Y);
            }
            set
            {
                if (mUvs.HasValue)
                {
                    mScale.Y = (float)value / mUvs.Value.Height;
                }
                else
                {
                    mScale.Y = (float)value / mSprite.Height;
                }
            }
        }

        /// <summary>
        /// Works like Height on the X axis. A zero-width region or texture makes the setter's float
        /// division produce an infinite or NaN scale.
        /// </summary>
        public override int Width
        {
            get
            {
                if (mUvs.HasValue)
                {
                    return (int)(mUvs.Value.Width * mScale.X);
                }

                return (int)(mSprite.Width * mScale.X);
            }
            set
            {
                if (mUvs.HasValue)
                {
                    mScale.X = (float)value / mUvs.Value.Width;
                }
                else
                {
                    mScale.X = (float)value / mSprite.Width;
                }
            }
        }

        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            float zoomScale = GetZoomScale(activeCamera);
            // aumentamos el tamaño del a textura para que cubra las juntas en los tiles
            zoomScale = zoomScale * 1.001f;

            // The pivot is passed in source texels, and the scale sent to the batch is the
            // object's scale times the widened zoom. A 64-texel tile at zoom 1 is drawn about
            // 64.06 pixels wide.
            Vector2 screenPosition = GetScreenPosition(activeCamera);

            mSpriteBacth.Draw(
                mSprite,
                screenPosition,
                mUvs,
                mColorToMultiply,
                mOrientation,
                mPivot,
                mScale * zoomScale,
                SpriteEffects.None,
                mDrawSortOrder);
        }

        public override void CenterPivot()
        {
            if (mUvs.HasValue)
            {
                // The pivot is applied in source coordinates, so with a region it is half the
                // unscaled region, while without one it is half the unscaled texture.
                Pivot = new Vector2(mUvs.Value.Width * 0.5f, mUvs.Value.Height * 0.5f);
            }
            else
            {
                Pivot = new Vector2(mSprite.Width * 0.5f, mSprite.Height * 0.5f);
            }
        }
    }
}
