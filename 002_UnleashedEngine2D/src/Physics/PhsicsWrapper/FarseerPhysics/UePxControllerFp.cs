/*
 * Wraps one Farseer controller, either a SimpleWindForce or a BuoyancyController, behind the
 * engine's UePxController type. Each constructor stores the controller twice: in the shared
 * Controller field and in the field typed for its kind. The wind properties forward straight to
 * the stored SimpleWindForce, and Move rebuilds the buoyancy container from pixel values.
 */
namespace UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics
{
    using global::FarseerPhysics.Controllers;
    using global::FarseerPhysics.Collision;
    using Microsoft.Xna.Framework;

    public class UePxControllerFp : UePxController
    {
        /// <summary>
        /// Set only by the SimpleWindForce constructor; every wind property reads and writes it.
        /// </summary>
        private SimpleWindForce mWindController;
        /// <summary>
        /// Set only by the BuoyancyController constructor and read only by Move.
        /// </summary>
        private BuoyancyController mBuoyancyController;
        /// <summary>
        /// Holds the wrapped controller whichever constructor ran, so code in the same assembly can
        /// reach it without knowing its kind.
        /// </summary>
        internal Controller Controller;

        public Vector2 Position
        {
            get
            {
                return mWindController.Position;
            }
            set
            {
                mWindController.Position = value;
            }
        }

        public Vector2 Direction
        {
            get
            {
                return mWindController.Direction;
            }
            set
            {
                mWindController.Direction = value;
            }
        }

        public float Divergence
        {
            get
            {
                return mWindController.Divergence;
            }
            set
            {
                mWindController.Divergence = value;
            }
        }

        public float Variation
        {
            get
            {
                return mWindController.Variation;
            }
            set
            {
                mWindController.Variation = value;
            }
        }

        public float Strength
        {
            get
            {
                return mWindController.Strength;
            }
            set
            {
                mWindController.Strength = value;
            }
        }

        public float DecayStart
        {
            get
            {
                // DecayStart and DecayEnd are read and written through the AbstractForceController
                // base type of the wind controller.
                return ((AbstractForceController)mWindController).DecayStart;
            }
            set
            {
                ((AbstractForceController)mWindController).DecayStart = value;
            }
        }

        public float DecayEnd
        {
            get
            {
                return ((AbstractForceController)mWindController).DecayEnd;
            }
            set
            {
                ((AbstractForceController)mWindController).DecayEnd = value;
            }
        }

        internal UePxControllerFp(SimpleWindForce controller)
        {
            this.Controller = controller;
            this.mWindController = controller;
        }

        internal UePxControllerFp(BuoyancyController controller)
        {
            this.Controller = controller;
            this.mBuoyancyController = controller;
        }

        /// <summary>
        /// Takes the area in pixels; the center, width and height are each converted to meters
        /// before a new AABB replaces the buoyancy container, so the box keeps its place and size
        /// in simulation units.
        /// </summary>
        public void Move(Vector2 center, float width, float height)
        {
            mBuoyancyController.Container = new AABB(
                UePxPhysicsSystemFp.ConvertPixelsToMeters(center),
                UePxPhysicsSystemFp.ConvertPixelsToMeters(width),
                UePxPhysicsSystemFp.ConvertPixelsToMeters(height));
        }
    }
}
