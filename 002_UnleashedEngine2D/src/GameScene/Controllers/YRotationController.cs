using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.GameScene.Controllers
{
    /// <summary>
    /// Turns a scene node around its Y axis at a fixed speed, scaled by the frame's elapsed time.
    /// </summary>
    public class YRotationController : ControllerBase
    {
        private float radiansPerSecond;

        /// <summary>
        /// Gets or sets the speed at which the node rotates, in radians per second.
        /// </summary>
        public float RadiansPerSecond
        {
            get { return radiansPerSecond; }
            set { radiansPerSecond = value; }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="YRotationController"/>.
        /// </summary>
        public YRotationController()
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="YRotationController"/>.
        /// </summary>
        /// <param name="radiansPerSecond">The speed, in radians per second.</param>
        public YRotationController(float radiansPerSecond)
        {
            this.radiansPerSecond = radiansPerSecond;
        }

        /// <summary>
        /// Rotates the node's Orientation around the Y axis. Overrides <see cref="ControllerBase.UpdateSceneNode"/>.
        /// </summary>
        public override void UpdateSceneNode(SceneNodes.UeSceneNode node, GameTime gameTime)
        {
            //don't do anything if the RadiansPerSecond is 0.
            if (radiansPerSecond != 0)
            {
                //figure out how many seconds have passed since last update.
                float elapsedTimeInSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

                //figure out out how much to rotate, in radians.
                float turnAmountInRadians = radiansPerSecond * elapsedTimeInSeconds;

                //perform the rotation.
                node.Orientation *=
                    Matrix.CreateFromYawPitchRoll(turnAmountInRadians, 0f, 0f);
            }
        }
    }
}
