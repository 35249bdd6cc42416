// Stand-in for Farseer Physics 3.3 bodies, fixtures and contacts: they hold their values; a body keeps
// the contacts its fixtures are in (ContactList) and adds density × bounding-box area to its mass.
// No solver: see World.cs for what moves and what is raised.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    public delegate bool BeforeCollisionEventHandler(Fixture fixtureA, Fixture fixtureB);
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);
    public delegate void AfterCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public class Body
    {
        internal List<Contact> mContacts = new List<Contact>();
        internal Vector2 mForce;

        public BodyType BodyType;
        public Vector2 Position;
        public float Rotation;
        public float Mass;
        public float Inertia;
        public bool FixedRotation;
        public bool Enabled = true;
        public Vector2 LinearVelocity;
        public float AngularVelocity;
        public float LinearDamping;
        public float AngularDamping;
        public bool IgnoreGravity;
        public bool IsBullet;
        public List<Fixture> FixtureList = new List<Fixture>();

        public Body(World world)
        {
            world.BodyList.Add(this);
        }

        public bool IsStatic
        {
            get { return BodyType == BodyType.Static; }
            set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
        }

        /// <summary>A fresh linked list of the contacts this body is in now, or null.</summary>
        public ContactEdge ContactList
        {
            get
            {
                ContactEdge edge = null;
                for (int i = mContacts.Count - 1; i >= 0; i--)
                {
                    edge = new ContactEdge { Contact = mContacts[i], Next = edge };
                }
                return edge;
            }
        }

        internal float InverseMass { get { return Mass > 0 ? 1 / Mass : 1; } }

        public void ResetDynamics()
        {
            LinearVelocity = Vector2.Zero;
            AngularVelocity = 0;
            mForce = Vector2.Zero;
        }

        public void ApplyForce(Vector2 force)
        {
            if (BodyType == BodyType.Dynamic)
                mForce += force;
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            if (BodyType == BodyType.Dynamic)
                LinearVelocity += impulse * InverseMass;
        }

        public Fixture CreateFixture(Shape shape)
        {
            Fixture fixture = new Fixture(this, shape);
            FixtureList.Add(fixture);
            Mass += MassOf(shape);
            return fixture;
        }

        public void DestroyFixture(Fixture fixture)
        {
            FixtureList.Remove(fixture);
            Mass -= MassOf(fixture.Shape);
        }

        private static float MassOf(Shape shape)
        {
            AABB box = shape.ComputeAABB(Vector2.Zero, 0);
            Vector2 size = box.UpperBound - box.LowerBound;
            return size.X > 0 && size.Y > 0 ? shape.Density * size.X * size.Y : 0;
        }
    }

    public class Fixture
    {
        public Body Body { get; private set; }
        public Shape Shape { get; private set; }
        public float Friction = 0.2f;
        public float Restitution;

        public BeforeCollisionEventHandler BeforeCollision;
        public OnCollisionEventHandler OnCollision;
        public OnSeparationEventHandler OnSeparation;
        public AfterCollisionEventHandler AfterCollision;

        public Fixture(Body body, Shape shape)
        {
            Body = body;
            Shape = shape;
        }

        /// <summary>World-space bounding box at the body's current position and rotation.</summary>
        public AABB AABB { get { return Shape.ComputeAABB(Body.Position, Body.Rotation); } }
    }
}

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        public Fixture FixtureA { get; private set; }
        public Fixture FixtureB { get; private set; }

        /// <summary>False once either fixture's OnCollision returned false; then no AfterCollision.</summary>
        public bool Enabled = true;

        public Contact(Fixture fixtureA, Fixture fixtureB)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
        }

        /// <summary>True while the two fixtures' bounding boxes overlap.</summary>
        public bool IsTouching()
        {
            return AABB.TestOverlap(FixtureA.AABB, FixtureB.AABB);
        }

        /// <summary>
        /// Normal from A's box toward B's along the axis of least overlap; both points are the centre
        /// of the overlap (metres).
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            AABB a = FixtureA.AABB, b = FixtureB.AABB;
            Vector2 min = Vector2.Max(a.LowerBound, b.LowerBound), max = Vector2.Min(a.UpperBound, b.UpperBound);
            Vector2 d = b.Center - a.Center;
            normal = max.X - min.X < max.Y - min.Y ? new Vector2(d.X < 0 ? -1 : 1, 0) : new Vector2(0, d.Y < 0 ? -1 : 1);
            points = new FixedArray2<Vector2>();
            points[0] = points[1] = (min + max) * 0.5f;
        }
    }

    public class ContactEdge
    {
        public Contact Contact;
        public ContactEdge Next;
    }
}
