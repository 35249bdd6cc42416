/*
 * Callback type for actor collisions, given the sender and the collision data.
 */
namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    public delegate void UeCollisionHandler(object sender, UeCollisionEventArgs args);
}
