// Stand-in for Farseer Physics 3.3 joints: they hold their bodies and values; anchors are dropped and
// nothing constrains the bodies (the stand-in World has no solver).
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        public Body BodyA;
        public Body BodyB;
        public bool Enabled = true;
    }

    public class FixedAngleJoint : Joint
    {
        public float TargetAngle;
    }

    public class RevoluteJoint : Joint
    {
    }

    public class DistanceJoint : Joint
    {
    }
}
