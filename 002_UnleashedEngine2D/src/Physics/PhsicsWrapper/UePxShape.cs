namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    /// <summary>
    /// One collider of an actor.
    /// </summary>
    public interface UePxShape
    {
        UePxActor Actor { get; }
        bool Enabled { get; set; }
        bool CollisionEnabled { get; set; }
        float Friction { get; set; }
        float Restitution { get; set; }
    }
}
