/*
 * Maps a 2D camera's Z position to a zoom. The constructor derives a default Z from how the
 * virtual resolution compares to the reference resolution. Width and Height give the visible area
 * in reference units, and Update recomputes them only when Z changes.
 */
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D.GameScene.Scene2D;

namespace UnleashedEngine2D.Cameras
{
    public class Ue2DCamera : UeCamera
    {
        protected float mDefaultZoomLevel;
        protected float mLastPositionZ;
        protected float mDefaultScale;
        private Point mReferenceResolution;

        public Point ReferenceResolution
        {
            get { return mReferenceResolution; }
            set { mReferenceResolution = value; }
        }

        public float Width { get; private set; }
        public float Height { get; private set; }

        public Ue2DCamera(string id, Vector3 position, Point referenceResolution) : base(id)
        {
            Position = position;
            ReferenceResolution = referenceResolution;

            mDefaultZoomLevel = CalculateDefaultZoomLevel();
            mDefaultScale = CalculateScale(mDefaultZoomLevel);

            // The incoming Z is discarded: X and Y are kept and Z becomes the default zoom level.
            Position = new Vector3(position.X, position.Y, mDefaultZoomLevel);
            mLastPositionZ = mDefaultZoomLevel;

            // This simplifies to ReferenceResolution.X * mDefaultScale / GetZoomScale(this).
            // Height then keeps the reference aspect ratio, e.g. 1280x720 gives Height = Width *
            // 0.5625.
            Width = ReferenceResolution.X * ReferenceResolution.X / (Ue2DObject.GetZoomScale(this) * ReferenceResolution.X / mDefaultScale);
            Height = ReferenceResolution.Y * Width / ReferenceResolution.X;
        }

        /// <summary>
        /// Calculates the zoom level in order to achieve the desired zoomFactor
        /// </summary>
        /// <param name="zoomFactor">The zoom amount desired (must be positive)</param>
        /// <returns>The zoom level to be set onto the camera position-z position</returns>
        public float CalculateDefaultZoomLevel(float zoomFactor = 1.0f)
        {
            float normalizedScreenWidth = (float)(UnleashedEngine.Instance.GetVirtualResolution().X) / (float)(ReferenceResolution.X);
            // With zoomFactor 1 this is MaxZoomLevel * (1 - n). A 640-wide virtual screen against
            // a 1280 reference gives n = 0.5 and half of MaxZoomLevel, while equal widths give 0.
            return Ue2DObject.MaxZoomLevel * ((1.0f - normalizedScreenWidth) + normalizedScreenWidth * (zoomFactor - 1.0f)); ;
        }

        public float CalculateScale(float zoomLevel)
        {
            // Maps zoom 0 to scale 1, and MaxZoomLevel or more to 0; half of MaxZoomLevel gives
            // 0.5. Negative levels give a scale above 1.
            return 1.0f - MathHelper.Min(zoomLevel, Ue2DObject.MaxZoomLevel) / Ue2DObject.MaxZoomLevel;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // mLastPositionZ caches the Z used for the last size computation, so the sizes are
            // rebuilt only after the camera has moved in depth.
            if(Position.Z != mLastPositionZ)
            {
                Width = ReferenceResolution.X * ReferenceResolution.X / (Ue2DObject.GetZoomScale(this) * ReferenceResolution.X / mDefaultScale);
                Height = ReferenceResolution.Y * Width / ReferenceResolution.X;

                mLastPositionZ = Position.Z;
            }
        }
    }
}
