// Stand-in for Farseer Physics 3.3 factories: build bodies, fixtures (mass/density passed as density)
// and joints (anchors dropped) of the stand-in types, with the call forms the engine uses.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateBody(World world)
        {
            return new Body(world);
        }
    }

    public static class FixtureFactory
    {
        public static Fixture AttachPolygon(Vertices vertices, float density, Body body)
        {
            return body.CreateFixture(new PolygonShape(vertices, density));
        }

        public static Fixture AttachCircle(float radius, float density, Body body, Vector2 offset)
        {
            return body.CreateFixture(new CircleShape(radius, density) { Position = offset });
        }

        public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body)
        {
            Vector2 half = new Vector2(width, height) * 0.5f;
            Vertices box = new Vertices();
            box.AddRange(new[] { offset - half, offset + new Vector2(half.X, -half.Y), offset + half, offset + new Vector2(-half.X, half.Y) });
            return AttachPolygon(box, density, body);
        }

        public static List<Fixture> AttachCompoundPolygon(List<Vertices> list, float density, Body body)
        {
            return list.ConvertAll(vertices => AttachPolygon(vertices, density, body));
        }
    }

    public static class JointFactory
    {
        public static FixedAngleJoint CreateFixedAngleJoint(World world, Body body)
        {
            return Add(world, new FixedAngleJoint { BodyA = body, BodyB = body, TargetAngle = body.Rotation });
        }

        /// <summary>
        /// The anchor argument is ignored here, while Farseer's revolute joint is placed at it;
        /// this joint only records its two bodies.
        /// </summary>
        public static RevoluteJoint CreateRevoluteJoint(World world, Body bodyA, Body bodyB, Vector2 anchor)
        {
            return Add(world, new RevoluteJoint { BodyA = bodyA, BodyB = bodyB });
        }

        /// <summary>
        /// Both anchors are ignored here, while Farseer's distance joint takes its rest length from
        /// the distance between them; this joint only records its two bodies.
        /// </summary>
        public static DistanceJoint CreateDistanceJoint(World world, Body bodyA, Body bodyB, Vector2 anchorA, Vector2 anchorB)
        {
            return Add(world, new DistanceJoint { BodyA = bodyA, BodyB = bodyB });
        }

        private static T Add<T>(World world, T joint) where T : Joint
        {
            world.AddJoint(joint);
            return joint;
        }
    }
}
