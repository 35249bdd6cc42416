/*
 * Members to destroy an object and to read or set its destroyed flag.
 */
namespace UnleashedEngine2D.GameScene.SceneNodes
{
    public interface IDestroyable
    {
        bool IsDestroyed { get; set; }
        void Destroy();
    }
}
