/*
 * Spins a scene node about its Z axis at a settable rate, folding a roll rotation scaled by
 * elapsed seconds into the node's orientation on every update.
 */
using UnleashedEngine2D.GameScene.SceneNodes;
using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.GameScene.Controllers
{
    public class ZRotationController : ControllerBase
    {
        public float RadiansPerSecond
        {
            get { return radiansPerSecond; }
            set { radiansPerSecond = value; }
        }
        private float radiansPerSecond;

        public ZRotationController()
        {
        }

        public ZRotationController(float radiansPerSecond)
        {
            this.radiansPerSecond = radiansPerSecond;
        }

        public override void UpdateSceneNode(UeSceneNode node, GameTime gameTime)
        {
            // A zero rate skips building a matrix. For example, at 2 radians per second and a 1/60
            // s frame, the turn is about 0.033 radians.
            if (radiansPerSecond != 0)
            {
                float seconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
                float turnAmount = radiansPerSecond * seconds;

                node.Orientation *= Matrix.CreateFromYawPitchRoll(0, 0, turnAmount);
            }
        }
    }
}
