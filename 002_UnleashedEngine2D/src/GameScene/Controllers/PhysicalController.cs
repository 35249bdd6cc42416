/*
 * Holds no state and leaves scene nodes untouched: both the constructor and UpdateSceneNode have
 * empty bodies.
 */
using UnleashedEngine2D.GameScene.SceneNodes;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.PhysicalSceneNodes;

namespace UnleashedEngine2D.GameScene.Controllers
{
   public class PhysicalController : ControllerBase
   {
      public PhysicalController(UePhysicalSceneNode pObject)
      {

      }

      public override void UpdateSceneNode(UeSceneNode node, GameTime gameTime)
      {

      }
   }
}
