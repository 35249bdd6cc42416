/*
 * Wraps a Farseer Fixture together with the engine actor that owns it. Friction and Restitution
 * read and write the fixture directly, while the Enabled and CollisionEnabled flags live only on
 * this object.
 */
namespace UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics
{
    using global::FarseerPhysics.Dynamics;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// FarseerPhysic implementation for PhysX shape class.
    /// </summary>
    public class UePxShapeFp : UePxShape
    {
        private Fixture mFixture;

        /// <summary>
        /// Both flags start as true in the constructor; the shown code does not pass them on to the
        /// fixture.
        /// </summary>
        public bool Enabled { get; set; }

        public bool CollisionEnabled { get; set; }
        public float Friction
        {
            get
            {
                return mFixture.Friction;
            }
            set
            {
                mFixture.Friction = value;
            }
        }

        public float Restitution
        {
            get
            {
                return mFixture.Restitution;
            }
            set
            {
                mFixture.Restitution = value;
            }
        }

        private UePxActor mActor;
        public UePxActor Actor
        {
            get
            {
                return mActor;
            }
        }

        public Fixture Fixture
        {
            get
            {
                return mFixture;
            }
        }

        public UePxShapeFp(UePxActor actor, Fixture fixture)
        {
            // Actor and fixture are stored as given, with no null check.
            mActor = actor;
            mFixture = fixture;
            Enabled = true;
            CollisionEnabled = true;
        }
    }
}
