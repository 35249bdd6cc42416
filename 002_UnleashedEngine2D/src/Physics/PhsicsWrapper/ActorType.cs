/*
 * Three kinds of physics actor: static, kinematic or dynamic.
 */
namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    public enum ActorType
    {
        Static,
        Kinematic,
        Dynamic
    }
}
