namespace UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics
{
    using global::FarseerPhysics.Dynamics.Joints;

    /// <summary>
    /// Farseer joint behind UePxJoint; TargetAngle reads and writes a FixedAngleJoint only.
    /// </summary>
    public class UePxJointFp : UePxJoint
    {
        private Joint mJoint;

        public UePxJointFp(Joint joint)
        {
            mJoint = joint;
        }

        public bool Enabled
        {
            get { return mJoint.Enabled; }
            set { mJoint.Enabled = value; }
        }

        public float TargetAngle
        {
            get { return ((FixedAngleJoint)mJoint).TargetAngle; }
            set { ((FixedAngleJoint)mJoint).TargetAngle = value; }
        }

        /// <summary>
        /// Removes the joint from the active plane's world, where the actors make their joints.
        /// </summary>
        public void Destroy()
        {
            UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World.RemoveJoint(mJoint);
        }
    }
}
