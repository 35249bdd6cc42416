using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.SceneNodes;

namespace UnleashedEngine2D.GameScene.Controllers
{
    /// <summary>
    /// Represents a controller which can manipulate nodes
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// Updates the specified node
        /// </summary>
        void UpdateSceneNode(UeSceneNode node, GameTime gameTime);
    }
}
