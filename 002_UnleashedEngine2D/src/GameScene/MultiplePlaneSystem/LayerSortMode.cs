/*
 * Two sort modes for a layer: Back or Front.
 */
namespace UnleashedEngine2D.GameScene.MultiplePlaneSystem
{
    public enum LayerSortMode
    {
        Back,
        Front
    }
}
