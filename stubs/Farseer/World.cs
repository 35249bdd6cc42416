// Stand-in for Farseer Physics 3.3 World. Not a physics engine: Step moves enabled non-static bodies
// by their velocity (dynamic ones also by gravity, applied forces and damping) and runs the controllers;
// then, for fixture pairs of two enabled bodies of which one is dynamic, it raises BeforeCollision and
// OnCollision on both fixtures (own fixture first) when their bounding boxes begin to overlap,
// AfterCollision on each later step while the contact stays enabled, and OnSeparation when the overlap
// ends. No collision response, no solver, no joint constraints. RayCast reports, nearest first, the
// fixtures whose bounding boxes the segment enters (not those it starts inside). RemoveBody also drops
// the body's joints.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision;
using FarseerPhysics.Controllers;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Return -1 to skip the fixture, 0 to end the cast, a fraction to clip the ray there, 1 to go on.
    /// </summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction, object userData);

    public class World
    {
        private Dictionary<(Fixture, Fixture), Contact> mContacts = new Dictionary<(Fixture, Fixture), Contact>();

        public Vector2 Gravity;
        public List<Body> BodyList = new List<Body>();
        public List<Joint> JointList = new List<Joint>();
        public List<Controller> ControllerList = new List<Controller>();

        public World(Vector2 gravity)
        {
            Gravity = gravity;
        }

        public IEnumerable<Contact> ContactList { get { return mContacts.Values; } }

        public void RemoveBody(Body body)
        {
            BodyList.Remove(body);
            JointList.RemoveAll(joint => joint.BodyA == body || joint.BodyB == body);
        }

        public void AddJoint(Joint joint)
        {
            JointList.Add(joint);
        }

        public void RemoveJoint(Joint joint)
        {
            JointList.Remove(joint);
        }

        public void AddController(Controller controller)
        {
            controller.World = this;
            ControllerList.Add(controller);
        }

        public void RemoveController(Controller controller)
        {
            ControllerList.Remove(controller);
        }

        public void Step(float dt)
        {
            foreach (Controller controller in ControllerList)
            {
                controller.Update(dt);
            }
            foreach (Body b in BodyList)
            {
                if (b.Enabled && b.BodyType == BodyType.Dynamic)
                {
                    b.LinearVelocity += ((b.IgnoreGravity ? Vector2.Zero : Gravity) + b.mForce * b.InverseMass) * dt;
                    b.LinearVelocity *= 1 / (1 + dt * b.LinearDamping);
                    b.AngularVelocity *= 1 / (1 + dt * b.AngularDamping);
                }
                if (b.Enabled && b.BodyType != BodyType.Static)
                {
                    b.Position += b.LinearVelocity * dt;
                    if (!b.FixedRotation)
                        b.Rotation += b.AngularVelocity * dt;
                }
                b.mForce = Vector2.Zero;
            }

            // Pairs are found first and events raised after, so handlers may change the world.
            List<(Fixture, Fixture)> pairs = new List<(Fixture, Fixture)>();
            for (int i = 0; i < BodyList.Count; i++)
            {
                for (int j = i + 1; j < BodyList.Count; j++)
                {
                    Body a = BodyList[i], b = BodyList[j];
                    // Joints and collision filters are ignored here. Farseer, unlike this stub,
                    // skips bodies linked by a joint whose CollideConnected is false, and fixtures
                    // whose collision categories or groups rule each other out.
                    if (!a.Enabled || !b.Enabled || (a.BodyType != BodyType.Dynamic && b.BodyType != BodyType.Dynamic))
                        continue;
                    foreach (Fixture fa in a.FixtureList)
                    {
                        foreach (Fixture fb in b.FixtureList)
                        {
                            if (AABB.TestOverlap(fa.AABB, fb.AABB))
                                pairs.Add((fa, fb));
                        }
                    }
                }
            }

            Dictionary<(Fixture, Fixture), Contact> old = mContacts;
            mContacts = new Dictionary<(Fixture, Fixture), Contact>();
            foreach ((Fixture fa, Fixture fb) in pairs)
            {
                Contact c;
                if (old.Remove((fa, fb), out c))
                {
                    mContacts[(fa, fb)] = c;
                    if (c.Enabled)
                    {
                        fa.AfterCollision?.Invoke(fa, fb, c);
                        fb.AfterCollision?.Invoke(fb, fa, c);
                    }
                    continue;
                }
                bool beforeA = fa.BeforeCollision == null || fa.BeforeCollision(fa, fb);
                if (!(fb.BeforeCollision == null || fb.BeforeCollision(fb, fa)) || !beforeA)
                    continue;
                c = new Contact(fa, fb);
                mContacts[(fa, fb)] = c;
                fa.Body.mContacts.Add(c);
                fb.Body.mContacts.Add(c);
                bool enabledA = fa.OnCollision == null || fa.OnCollision(fa, fb, c);
                c.Enabled = (fb.OnCollision == null || fb.OnCollision(fb, fa, c)) && enabledA;
            }
            foreach (Contact c in old.Values)
            {
                c.FixtureA.Body.mContacts.Remove(c);
                c.FixtureB.Body.mContacts.Remove(c);
                c.FixtureA.OnSeparation?.Invoke(c.FixtureA, c.FixtureB);
                c.FixtureB.OnSeparation?.Invoke(c.FixtureB, c.FixtureA);
            }
        }

        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2, object userData)
        {
            Vector2 d = point2 - point1;
            var hits = new List<(float, Fixture, Vector2)>();
            foreach (Body body in BodyList.Where(b => b.Enabled))
            {
                foreach (Fixture fixture in body.FixtureList)
                {
                    AABB box = fixture.AABB;
                    float enter = float.MinValue, exit = float.MaxValue;
                    Vector2 normal = Vector2.Zero;
                    for (int axis = 0; axis < 2; axis++)
                    {
                        float p = axis == 0 ? point1.X : point1.Y, v = axis == 0 ? d.X : d.Y;
                        float lo = axis == 0 ? box.LowerBound.X : box.LowerBound.Y, hi = axis == 0 ? box.UpperBound.X : box.UpperBound.Y;
                        if (v == 0)
                        {
                            if (p < lo || p > hi)
                                exit = float.MinValue;
                            continue;
                        }
                        float t1 = ((v > 0 ? lo : hi) - p) / v, t2 = ((v > 0 ? hi : lo) - p) / v;
                        if (t1 > enter)
                        {
                            enter = t1;
                            normal = axis == 0 ? new Vector2(-Math.Sign(v), 0) : new Vector2(0, -Math.Sign(v));
                        }
                        exit = Math.Min(exit, t2);
                    }
                    if (enter >= 0 && enter <= 1 && enter <= exit)
                        hits.Add((enter, fixture, normal));
                }
            }

            float max = 1;
            // Hits are sorted by fraction, and a clip stops the loop once the next hit lies beyond
            // it. Farseer calls the callback in no guaranteed order, so nearest-first comes only
            // from this stub.
            foreach ((float fraction, Fixture fixture, Vector2 normal) in hits.OrderBy(h => h.Item1))
            {
                if (fraction > max)
                    break;
                float result = callback(fixture, point1 + d * fraction, normal, fraction, userData);
                if (result == 0)
                    break;
                if (result > 0)
                    max = Math.Min(max, result);
            }
        }
    }
}
