/*
 * Holds a camera's position and its view and projection matrices. LookAt rebuilds the view from
 * the current position, and Forward and Up are read back by inverting that view. Update sets
 * Velocity from the position change since the last CalculateVelocity call, and each such call
 * moves the baseline forward.
 */
using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Cameras
{
    /// <summary>
    /// Base of every camera: an id, a position (Z is the zoom level for 2D cameras) and the view
    /// and projection matrices.
    /// </summary>
    public abstract class UeCamera
    {
        protected float nearPlane;
        protected float farPlane;
        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;
        protected Vector3 mPosition;
        /// <summary>
        /// Baseline for CalculateVelocity. It starts at zero, so a camera placed at (100,50,1)
        /// reports (100,50,1) as its first velocity.
        /// </summary>
        private Vector3 mLastPosition;
        private Vector3 mVelocity;

        protected UeCamera(string id)
        {
            Id = id;
            AspectRatio = 1f;
        }

        public string Id { get; private set; }

        public Vector3 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public float AspectRatio { get; set; }

        public float Yaw { get; set; }

        public float Pitch { get; set; }

        public Matrix Projection
        {
            get { return projection; }
        }

        public Matrix View
        {
            get { return view; }
        }

        public Vector3 Forward
        {
            // Inverting the view gives the camera's world transform, whose Forward and Up are the
            // camera's own directions; with the identity view Forward is (0,0,-1).
            get { return Matrix.Invert(view).Forward; }
        }

        public Vector3 Up
        {
            get { return Matrix.Invert(view).Up; }
        }

        public Vector3 Velocity
        {
            get { return mVelocity; }
        }

        public void LookAt(Vector3 target, Vector3 up)
        {
            // Uses the position at call time, so moving the camera afterwards leaves the view as
            // it was until LookAt runs again.
            view = Matrix.CreateLookAt(mPosition, target, up);
        }

        public virtual void Update(GameTime gameTime)
        {
            // Velocity is displacement per Update, not per second: moving from (0,0,1) to (3,4,1)
            // between updates gives (3,4,0).
            mVelocity = CalculateVelocity();
        }

        /// <summary>
        /// Movement since the previous call.
        /// </summary>
        public virtual Vector3 CalculateVelocity()
        {
            Vector3 velocity = mPosition - mLastPosition;
            // Any extra call moves this baseline, so the next Update sees only the movement since
            // that call.
            mLastPosition = mPosition;
            return velocity;
        }
    }
}
