/*
 * Draws a debug view of a Farseer world. LoadContent must run first to create the batch and a 1×1
 * white pixel. RenderDebugData then stores the camera and, inside one batch, walks bodies and
 * their fixtures, joints, contacts and controllers, drawing only what Flags allow. Every shape is
 * built from the pixel: ToScreen maps meters to screen pixels, and lines are the pixel stretched
 * and rotated. AppendFlags and RemoveFlags set or clear bits on top of the Shape and Joint
 * default.
 */
namespace UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics
{
    using System;
    using global::FarseerPhysics;
    using global::FarseerPhysics.Collision;
    using global::FarseerPhysics.Collision.Shapes;
    using global::FarseerPhysics.Common;
    using global::FarseerPhysics.Controllers;
    using global::FarseerPhysics.Dynamics;
    using global::FarseerPhysics.Dynamics.Contacts;
    using global::FarseerPhysics.Dynamics.Joints;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using UnleashedEngine2D.Cameras;
    using UnleashedEngine2D.GameScene.Scene2D;

    /// <summary>
    /// Debug overlay of a physics world, drawn in lines through the 2D camera at 50 pixels per
    /// meter. DebugPanel and PerformanceGraph are kept as flags but draw nothing.
    /// </summary>
    public class PhysicsSimulatorView
    {
        private World mWorld;
        private SpriteBatch mSpriteBatch;
        private Texture2D mPixel;
        /// <summary>
        /// Set on each RenderDebugData call and read by ToScreen, so the drawing helpers only work
        /// during that call.
        /// </summary>
        private Ue2DCamera mCamera;

        public DebugViewFlags Flags { get; set; }
        public Color DefaultShapeColor { get; set; }
        public Color SleepingShapeColor { get; set; }

        public PhysicsSimulatorView(World world)
        {
            mWorld = world;
            Flags = DebugViewFlags.Shape | DebugViewFlags.Joint;
        }

        public void AppendFlags(DebugViewFlags flags)
        {
            Flags |= flags;
        }

        public void RemoveFlags(DebugViewFlags flags)
        {
            // Clears only the given bits: Shape|Joint minus Joint leaves Shape.
            Flags &= ~flags;
        }

        public void LoadContent(GraphicsDevice device, ContentManager content)
        {
            mSpriteBatch = new SpriteBatch(device);
            mPixel = new Texture2D(device, 1, 1);
            // White, so the color passed to each Draw call becomes the color drawn.
            mPixel.SetData(new[] { Color.White });
        }

        /// <summary>
        /// The matrices are not used: positions go through the camera like the sprites do.
        /// </summary>
        public void RenderDebugData(ref Matrix projection, ref Matrix view, Ue2DCamera camera)
        {
            mCamera = camera;
            mSpriteBatch.Begin();
            foreach (Body body in mWorld.BodyList)
            {
                foreach (Fixture fixture in body.FixtureList)
                {
                    Shape shape = fixture.Shape;
                    // Circles are approximated as 16-sided polygons; other shapes use their own
                    // vertex count.
                    int count = shape is CircleShape ? 16 : shape.Points.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if ((Flags & DebugViewFlags.Shape) != 0)
                            DrawLine(Corner(body, shape, i, count), Corner(body, shape, (i + 1) % count, count), DefaultShapeColor);
                        // Only real polygon vertices get a point, not the sample points on a
                        // circle.
                        if ((Flags & DebugViewFlags.PolygonPoints) != 0 && !(shape is CircleShape))
                            DrawPoint(Corner(body, shape, i, count), Color.Red);
                    }
                    if ((Flags & DebugViewFlags.AABB) != 0)
                        DrawBox(fixture.AABB, Color.Goldenrod);
                }
                if ((Flags & DebugViewFlags.CenterOfMass) != 0)
                    DrawPoint(body.Position, Color.Magenta);
            }
            foreach (Joint joint in mWorld.JointList)
            {
                if ((Flags & DebugViewFlags.Joint) != 0)
                    DrawLine(joint.BodyA.Position, joint.BodyB.Position, Color.Cyan);
            }
            foreach (Contact contact in mWorld.ContactList)
            {
                Vector2 normal;
                FixedArray2<Vector2> points;
                // Fills the normal and the contact points; only the first point is drawn.
                contact.GetWorldManifold(out normal, out points);
                if ((Flags & DebugViewFlags.ContactPoints) != 0)
                    DrawPoint(points[0], Color.Orange);
                if ((Flags & DebugViewFlags.ContactNormals) != 0)
                    DrawLine(points[0], points[0] + normal * 0.5f, Color.Orange);
            }
            foreach (Controller controller in mWorld.ControllerList)
            {
                // Only buoyancy controllers get a box, drawn from their Container.
                if ((Flags & DebugViewFlags.Controllers) != 0 && controller is BuoyancyController)
                    DrawBox(((BuoyancyController)controller).Container, Color.Blue);
            }
            mSpriteBatch.End();
        }

        private static Vector2 Corner(Body body, Shape shape, int index, int count)
        {
            CircleShape circle = shape as CircleShape;
            // For a circle, sample point index lies at angle index·2π/count on the radius: index 4
            // of 16 gives π/2, so the point is centre + (0, radius).
            Vector2 local = circle == null ? shape.Points[index]
                : circle.Position + circle.Radius * new Vector2((float)Math.Cos(index * MathHelper.TwoPi / count), (float)Math.Sin(index * MathHelper.TwoPi / count));
            // The local point is rotated by the body's rotation, then moved by the body's
            // position, giving world meters.
            return body.Position + Shape.Rotate(local, body.Rotation);
        }

        private void DrawBox(AABB box, Color color)
        {
            // The four corners go round the box in order, so the four lines close it.
            Vector2 a = box.LowerBound, b = new Vector2(box.UpperBound.X, box.LowerBound.Y), c = box.UpperBound, d = new Vector2(box.LowerBound.X, box.UpperBound.Y);
            DrawLine(a, b, color);
            DrawLine(b, c, color);
            DrawLine(c, d, color);
            DrawLine(d, a, color);
        }

        private void DrawPoint(Vector2 meters, Color color)
        {
            // The pixel is scaled to 4×4 and shifted back by 2, which centres the square on the
            // point.
            mSpriteBatch.Draw(mPixel, ToScreen(meters) - new Vector2(2), null, color, 0, Vector2.Zero, 4, SpriteEffects.None, 0);
        }

        private void DrawLine(Vector2 from, Vector2 to, Color color)
        {
            Vector2 a = ToScreen(from), d = ToScreen(to) - a;
            // The pixel is stretched along X to the line's length and rotated by atan2 of the
            // delta, with its origin at a. From (0,0) to (0,10) gives angle π/2 and length 10: a
            // vertical line one pixel thick.
            mSpriteBatch.Draw(mPixel, a, null, color, (float)Math.Atan2(d.Y, d.X), Vector2.Zero, new Vector2(d.Length(), 1), SpriteEffects.None, 0);
        }

        private Vector2 ToScreen(Vector2 meters)
        {
            // Meters become pixels and then pass through the camera, the same way sprite positions
            // do.
            return Ue2DObject.GetScreenPosition(mCamera, UePxPhysicsSystemFp.ConvertMetersToPixels(meters));
        }
    }
}
