namespace UnleashedEngine2D.Physics.PhsicsWrapper
{
    /// <summary>
    /// A joint made by an actor; TargetAngle only applies to fixed-angle joints.
    /// </summary>
    public interface UePxJoint
    {
        bool Enabled { get; set; }
        float TargetAngle { get; set; }
        void Destroy();
    }
}
