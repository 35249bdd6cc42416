namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    public enum UeCollisionEventType
    {
        /// <summary>Bounding boxes begin to overlap, before the contact exists.</summary>
        AboutToCollide,
        /// <summary>The shapes touch.</summary>
        Colliding,
        /// <summary>The shapes no longer touch.</summary>
        CollisionEnd
    }
}
