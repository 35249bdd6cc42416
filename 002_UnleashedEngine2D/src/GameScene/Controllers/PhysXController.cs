/*
 * A controller whose node update does nothing to the node or the game time.
 */
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.SceneNodes;

namespace UnleashedEngine2D.GameScene.Controllers
{
    public class PhysXController : ControllerBase
    {
        public override void UpdateSceneNode(UeSceneNode node, GameTime gameTime)
        {

        }
    }
}
