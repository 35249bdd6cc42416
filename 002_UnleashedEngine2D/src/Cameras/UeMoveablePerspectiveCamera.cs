namespace UnleashedEngine2D.Cameras
{
    using Microsoft.Xna.Framework;
    using System;

    /// <summary>
    /// A moveable perspective camera
    /// </summary>
    public class UeMoveablePerspectiveCamera : UeFixedPerspectiveCamera
    {
        /// <summary>
        /// Starts as the constructor's look point, so an untouched camera keeps the same view as
        /// its fixed base.
        /// </summary>
        private Vector3 mTrackingTarget = Vector3.Zero;

        public UeMoveablePerspectiveCamera(String id, float xMin, float xMax, float yMin, float yMax,
            float nearClip, float farClip, Vector3 position, Vector3 look)
            : base(id, xMin, xMax, yMin, yMax, nearClip, farClip, position, look)
        {
            mTrackingTarget = look;
        }

        public UeMoveablePerspectiveCamera(String id, int width, int height,
           float nearClip, float farClip, Vector3 position, Vector3 look)
            : base(id, width, height, nearClip, farClip, position, look)
        {
            mTrackingTarget = look;
        }

        /// <summary>
        /// Sets the target to track
        /// </summary>
        /// <param name="target">A 2D vector representing the target.</param>
        public void SetTarget(ref Vector2 target)
        {
            // A 2D target lies on the Z = 0 plane, e.g. (3, 4) becomes (3, 4, 0).
            mTrackingTarget = new Vector3(target, 0);
        }

        /// <summary>
        /// Sets the target to track
        /// </summary>
        /// <param name="target">A 3D vector representing the target.</param>
        public void SetTarget(ref Vector3 target)
        {
            mTrackingTarget = target;
        }

        /// <summary>
        /// Moves the camera along the Y axis with the given quantity.
        /// </summary>
        public void MoveY(float quantity)
        {
            // Moves only the eye; the target stays put, so the view turns toward it rather than
            // panning.
            this.mPosition.Y += quantity;
        }

        /// <summary>
        /// Moves the camera along the X axis with the given quantity.
        /// </summary>
        public void MoveX(float quantity)
        {
            this.mPosition.X += quantity;
        }

        /// <summary>
        /// Moves the camera along the Z axis with the given quantity.
        /// </summary>
        public void MoveZ(float quantity)
        {
            this.mPosition.Z += quantity;
        }

        public override void Update(GameTime gameTime)
        {
            // Rebuilt every Update, so moves and new targets show from the next frame. Up is +Y,
            // so the target must not sit straight above or below the position.
            view = Matrix.CreateLookAt(mPosition, mTrackingTarget, Vector3.Up);
            
            base.Update(gameTime);
        }
    }
}
