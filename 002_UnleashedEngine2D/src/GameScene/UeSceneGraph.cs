using Microsoft.Xna.Framework;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.GameScene.SceneNodes;

namespace UnleashedEngine2D.GameScene
{
    /// <summary>
    /// Root of a plane's 3D node tree. Nothing in the engine updates or draws the tree.
    /// </summary>
    public class UeSceneGraph
    {
        private readonly UeSceneNode mRootNode = new UeSceneNode("root", false);

        public UeSceneGraph(UeCamerasManager camerasManager)
        {
        }

        public UeSceneNode RootNode
        {
            get { return mRootNode; }
        }

        public GameTime GameTime { get; internal set; }
    }
}
