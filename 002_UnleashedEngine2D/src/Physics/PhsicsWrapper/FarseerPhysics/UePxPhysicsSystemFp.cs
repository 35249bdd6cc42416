/*
 * Wraps a Farseer World behind the engine's physics interface, using pixels outside and meters
 * inside at 50 pixels per meter. It owns the world, which starts with zero gravity, and a debug
 * view whose flags F1 to F8 toggle during Update; the view draws only while debug drawing is on. A
 * map from Farseer shapes to engine shapes lets raycast hits be traced back to actors. Raycast
 * gathers the nearest hit across Farseer's per-fixture callbacks in instance fields and then
 * reports it once.
 */
namespace UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics
{
    using System.Collections.Generic;
    using global::FarseerPhysics;
    using global::FarseerPhysics.Collision.Shapes;
    using global::FarseerPhysics.Controllers;
    using global::FarseerPhysics.Dynamics;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using UnleashedEngine2D.Cameras;
    using UnleashedEngine2D.Components;
    using UnleashedEngine2D.Helpers;
    using AABB = global::FarseerPhysics.Collision.AABB;

    public class UePxPhysicsSystemFp : UePxPhysicsSystem
    {
        // Simulation
        private global::FarseerPhysics.Dynamics.World mPhysicsSimulator;

        // Options
        private bool mDebugViewEnabled;
        /// <summary>
        /// Starts with shape and joint drawing removed; the other flags keep the view's defaults.
        /// </summary>
        private PhysicsSimulatorView mPhysicsView;
        /// <summary>
        /// Filled by AddActorGeometry and emptied actor by actor in RemoveActor. Callback2 looks up
        /// each hit fixture's shape here.
        /// </summary>
        private Dictionary<Shape, UePxShape> mGeometryActorMap;
        /// <summary>
        /// Holds the previous frame's keyboard state so the F-key checks fire only on the frame a
        /// key goes down.
        /// </summary>
        private KeyboardState mPreviousKbState = Keyboard.GetState();
        private UePxActor mRayCastLastActor;
        /// <summary>
        /// Fraction of the nearest hit so far in the current cast. It is reset to float.MaxValue
        /// before each cast so that any hit beats it.
        /// </summary>
        private float mRayCastMinFrac = float.MaxValue;
        private RayCastResultEventArgs mRayCastNearestHit;
        private UePxActor mRayCastIgnoreActor;

        public Vector2 Gravity
        {
            get { return this.mPhysicsSimulator.Gravity; }
            set { this.mPhysicsSimulator.Gravity = value; }
        }

        public bool DebugDraw
        {
            get { return this.mDebugViewEnabled; }
            set { this.mDebugViewEnabled = value; }
        }

        /// <summary>
        /// Registers the PHYSICSDEBUG console command, which needs a Console service already
        /// registered on the game. If none is registered, GetService returns null and the
        /// AddCommand call throws.
        /// </summary>
        public UePxPhysicsSystemFp()
        {
            this.mPhysicsSimulator = new global::FarseerPhysics.Dynamics.World(Vector2.Zero);

            this.mPhysicsView = new PhysicsSimulatorView(this.mPhysicsSimulator);
            this.mPhysicsView.RemoveFlags(DebugViewFlags.Shape);
            this.mPhysicsView.RemoveFlags(DebugViewFlags.Joint);
            this.mPhysicsView.DefaultShapeColor = Color.White;
            this.mPhysicsView.SleepingShapeColor = Color.LightGray;
            this.mPhysicsView.LoadContent(
                UnleashedEngine.Instance.GetGraphicsDevice(),
                UnleashedEngine.Instance.GetDebugContentManager());

            this.mGeometryActorMap = new Dictionary<Shape, UePxShape>();
            ((Console)UnleashedEngine.Instance.GetGame().Services.GetService(typeof(Console)))
                .AddCommand("PHYSICSDEBUG", "Shows or hides the physics debug view", ToggleDebugInfoCommand);
        }

        private void ToggleDebugInfoCommand(string command, string[] param, Console console)
        {
            this.mDebugViewEnabled = !this.mDebugViewEnabled;
        }

        internal override global::FarseerPhysics.Dynamics.World World
        {
            get { return mPhysicsSimulator; }
        }

        public override void SetGravity(Vector2 gravity)
        {
            this.mPhysicsSimulator.Gravity = gravity;
        }

        /// <summary>
        /// Settings.ContinuousPhysics is a static Farseer setting, so this affects every World in
        /// the process, not only this one.
        /// </summary>
        public override void SetCCD(bool isEnabled)
        {
            global::FarseerPhysics.Settings.ContinuousPhysics = isEnabled;
        }

        /// <summary>
        /// Source and destination are given in pixels and converted to meters for Farseer. The hit
        /// point handed to the callback is converted back to pixels.
        /// </summary>
        public override void Raycast(Vector2 source, Vector2 destination, RayCastResultCallback callback, UePxActor ignoreActor)
        {
            // These four fields carry state between this method and Callback2. They are reset
            // first so that a previous cast's hit cannot leak into this one.
            this.mRayCastMinFrac = float.MaxValue;
            this.mRayCastLastActor = null;
            this.mRayCastNearestHit = null;
            this.mRayCastIgnoreActor = ignoreActor;

            World.RayCast(
                new RayCastCallback(Callback2),
                ConvertPixelsToMeters(source), ConvertPixelsToMeters(destination),
                null);
            // The user callback runs once, with the nearest hit that Callback2 kept.
            if (callback != null && this.mRayCastNearestHit != null)
            {
                callback(this, this.mRayCastNearestHit);
            }
        }

        /// <summary>
        /// Adds an area-type wind force to the world with default settings. The returned wrapper is
        /// what RemoveController later needs to take it out again.
        /// </summary>
        public override UePxController AddWindController()
        {
            SimpleWindForce windController = new SimpleWindForce();
            windController.ForceType = AbstractForceController.ForceTypes.Area;

            UePxControllerFp wrapper = new UePxControllerFp(windController);

            this.World.AddController(windController);

            return wrapper;
        }

        /// <summary>
        /// Center, width and height are converted from pixels to meters for the AABB. Density, the
        /// drag coefficients and gravity pass through unchanged.
        /// </summary>
        public override UePxController AddBuoyancyController(Vector2 center, float width, float height, float density, float linearDragCoefficient, float rotationalDragCoefficient, Vector2 gravity)
        {
            BuoyancyController buoyancyController = new BuoyancyController(
                new AABB(ConvertPixelsToMeters(center), ConvertPixelsToMeters(width), ConvertPixelsToMeters(height)),
                density, linearDragCoefficient, rotationalDragCoefficient, gravity);

            this.World.AddController(buoyancyController);

            return new UePxControllerFp(buoyancyController);
        }

        /// <summary>
        /// The cast throws if the controller is not a UePxControllerFp, the wrapper type returned
        /// by this class's Add methods.
        /// </summary>
        public override void RemoveController(UePxController controller)
        {
            World.RemoveController(((UePxControllerFp)controller).Controller);
        }

        /// <summary>
        /// GetShape returns null for an unmapped shape, and reading Actor on null then throws.
        /// Every fixture the ray meets must therefore have been registered through
        /// AddActorGeometry.
        /// </summary>
        private float Callback2(Fixture fixture, Vector2 point, Vector2 normal, float fraction, object userdata)
        {
            UePxActor nativeActor = GetShape(fixture.Shape).Actor;
            // -1 skips the ignored actor's fixtures and lets the cast go on.
            if (nativeActor == this.mRayCastIgnoreActor)
            {
                return -1f;
            }
            // Fixtures come in no set order, so only a hit nearer than the ones before is kept.
            if (fraction < this.mRayCastMinFrac)
            {
                this.mRayCastMinFrac = fraction;
                this.mRayCastLastActor = nativeActor;
                this.mRayCastNearestHit = new RayCastResultEventArgs(this.mRayCastLastActor, ConvertMetersToPixels(point), ConvertMetersToPixels(normal), fraction);
            }
            // Returning the fraction clips the ray there, so only nearer fixtures are reported
            // after this one.
            return fraction;
        }

        /// <summary>
        /// Steps the world by the frame's elapsed game time in seconds, so a variable frame rate
        /// gives a variable step; 16 ms elapsed becomes Step(0.016). After stepping, it reads the
        /// keyboard for the debug toggles.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (World != null)
            {
                float deltaTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;
                World.Step(deltaTime);

                /* Only debug */
                KeyboardState currentKbState = Keyboard.GetState();
                {
                    var p1 = Keyboard.GetState();
                    // Fires once per press: the key must be down now and up in the saved previous
                    // state.
                    if (p1.IsKeyDown(Keys.F1) && mPreviousKbState.IsKeyUp(Keys.F1))
                    {
                        EnableOrDisableFlag(DebugViewFlags.Shape);
                    }

                    var p2 = Keyboard.GetState();
                    if (p2.IsKeyDown(Keys.F2) && mPreviousKbState.IsKeyUp(Keys.F2))
                    {
                        // Each flag is toggled on its own, so if only one of the panel and the
                        // graph was on, F2 swaps which one is shown instead of turning both on.
                        EnableOrDisableFlag(DebugViewFlags.DebugPanel);
                        EnableOrDisableFlag(DebugViewFlags.PerformanceGraph);
                    }

                    var p3 = Keyboard.GetState();
                    if (p3.IsKeyDown(Keys.F3) && mPreviousKbState.IsKeyUp(Keys.F3))
                    {
                        EnableOrDisableFlag(DebugViewFlags.Joint);
                    }

                    var p4 = Keyboard.GetState();
                    if (p4.IsKeyDown(Keys.F4) && mPreviousKbState.IsKeyUp(Keys.F4))
                    {
                        EnableOrDisableFlag(DebugViewFlags.ContactPoints);
                        EnableOrDisableFlag(DebugViewFlags.ContactNormals);
                    }

                    var p5 = Keyboard.GetState();
                    if (p5.IsKeyDown(Keys.F5) && mPreviousKbState.IsKeyUp(Keys.F5))
                    {
                        EnableOrDisableFlag(DebugViewFlags.PolygonPoints);
                    }

                    var p6 = Keyboard.GetState();
                    if (p6.IsKeyDown(Keys.F6) && mPreviousKbState.IsKeyUp(Keys.F6))
                    {
                        EnableOrDisableFlag(DebugViewFlags.Controllers);
                    }

                    var p7 = Keyboard.GetState();
                    if (p7.IsKeyDown(Keys.F7) && mPreviousKbState.IsKeyUp(Keys.F7))
                    {
                        EnableOrDisableFlag(DebugViewFlags.CenterOfMass);
                    }

                    if (Keyboard.GetState().IsKeyDown(Keys.F8) && mPreviousKbState.IsKeyUp(Keys.F8))
                    {
                        EnableOrDisableFlag(DebugViewFlags.AABB);
                    }

                    // Saved only after all checks, so every key is compared against the same
                    // previous frame.
                    mPreviousKbState = currentKbState;
                }
            }
        }

        /// <summary>
        /// Draws nothing unless debug drawing is on. Both matrices passed by reference are
        /// identity, and the camera is passed along to the view.
        /// </summary>
        public override void Draw(AlignedSpriteBatch spriteBatch, Ue2DCamera camera)
        {
            if (this.mDebugViewEnabled)
            {
                Matrix projection = camera.Projection;
                Matrix view = Matrix.Identity;
                Matrix debugView = Matrix.Identity;

                mPhysicsView.RenderDebugData(ref debugView, ref view, camera);
            }
        }

        /// <summary>
        /// Tests that all bits of the flag are set. A multi-bit flag that is only partly set gets
        /// appended rather than removed.
        /// </summary>
        private void EnableOrDisableFlag(DebugViewFlags flag)
        {
            if ((this.mPhysicsView.Flags & flag) == flag)
            {
                this.mPhysicsView.RemoveFlags(flag);
            }
            else
            {
                this.mPhysicsView.AppendFlags(flag);
            }
        }

        internal UePxShape GetShape(Shape geometry)
        {
            if (mGeometryActorMap.ContainsKey(geometry))
            {
                return mGeometryActorMap[geometry];
            }
            else
            {
                return null;
            }
        }

        internal void AddActorGeometry(Shape geometry, UePxShape shape)
        {
            mGeometryActorMap.Add(geometry, shape);
        }

        /// <summary>
        /// 50 pixels make one meter, so 100 pixels become 2 meters and 2 meters become 100 pixels.
        /// </summary>
        public static float ConvertPixelsToMeters(float pixels)
        {
            return pixels / 50f;
        }

        public static float ConvertMetersToPixels(float meters)
        {
            return meters * 50f;
        }

        public static Vector2 ConvertPixelsToMeters(Vector2 pixels)
        {
            return pixels / 50f;
        }

        public static Vector2 ConvertMetersToPixels(Vector2 meters)
        {
            return meters * 50f;
        }

        /// <summary>
        /// Unmaps each of the actor's shapes so later raycasts no longer resolve to it, then
        /// removes its body from the world reached through the scene manager's current plane.
        /// </summary>
        public void RemoveActor(UePxActorFp actor)
        {
            foreach (UePxShape uePxShape in actor.Shapes)
            {
                var uePxShapeFp = uePxShape as UePxShapeFp;
                if (uePxShapeFp != null && uePxShapeFp.Fixture != null && uePxShapeFp.Fixture.Shape != null)
                {
                    mGeometryActorMap.Remove(uePxShapeFp.Fixture.Shape);
                }
            }

            UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.World.RemoveBody(actor.Body);
        }
    }
}
