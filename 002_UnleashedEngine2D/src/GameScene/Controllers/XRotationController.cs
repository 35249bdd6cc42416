using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.SceneNodes;

namespace UnleashedEngine2D.GameScene.Controllers
{
    /// <summary>
    /// A controller that rotates a node around its X axis at a fixed rate.
    /// </summary>
    public class XRotationController : ControllerBase
    {
        /// <summary>
        /// Gets/sets the rate (in radians per second) that our node should spin.
        /// </summary>
        public float RadiansPerSecond
        {
            get 
            { 
                return radiansPerSecond; 
            }
            set 
            {
                radiansPerSecond = value; 
            }
        }
        float radiansPerSecond;

        /// <summary>
        /// Constructor for an empty XRotationController.
        /// </summary>
        public XRotationController() { }

        /// <summary>
        /// Constructor for an XRotationController. You can specify the inital
        /// RadiansPerSecond that our node will rotate.
        /// </summary>
        /// <param name="radiansPerSecond"></param>
        public XRotationController(float radiansPerSecond)
        {
            this.radiansPerSecond = radiansPerSecond;
        }

        /// <summary>
        /// Overridden from ControllerBase.
        /// 
        /// Give controllers a change to update the transform of our node before all transforms
        /// up the graph are updated.
        /// </summary>
        /// <param name="node">The node that we are controlling.</param>
        /// <param name="gameTime">Game time.</param>
        public override void UpdateSceneNode(UeSceneNode node, GameTime gameTime)
        {
            // A zero rate leaves the orientation untouched.
            if (this.radiansPerSecond != 0)
            {
                // Determine how much rotation has accumulated since the last update.
                // Our rotation is based on a rate, so we need to know how much time has passed.
                float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Spin the specified amount about X.
                float rotate = this.radiansPerSecond * elapsedSeconds;
                // The change is multiplied onto the current orientation, so turns accumulate from
                // frame to frame instead of being set absolutely.
                node.Orientation *= Matrix.CreateFromYawPitchRoll(0, rotate, 0);
            }
        }
    }
}
