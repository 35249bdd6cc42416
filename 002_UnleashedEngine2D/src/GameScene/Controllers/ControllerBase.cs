/*
 * Abstract base for controllers, leaving the per-node update to each subclass.
 */
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.SceneNodes;

namespace UnleashedEngine2D.GameScene.Controllers
{
    public abstract class ControllerBase : IController
    {
        public abstract void UpdateSceneNode(UeSceneNode node, GameTime gameTime);
    }
}
