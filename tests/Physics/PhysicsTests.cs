/*
 * Exercises the engine's physics through sprite and trigger nodes from the shared game fixture.
 * Each test passes its whole body to the fixture's Do, so it runs on the game's thread between
 * frames. It builds small white boxes at its own far x position (50000 to 54000) so the tests'
 * bodies stay apart. It then steps the active plane by hand in fixed frames, checks positions,
 * collision events or ray hits, and disposes what it made. Gravity is changed only inside
 * WithGravity and is put back even when an assertion throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes;
using UnleashedEngine2D.Physics;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Xunit;

namespace Flipper.Tests.Physics
{
    /// <summary>
    /// Physics through the engine's nodes, in the active plane, far from anything the game placed;
    /// each test steps the plane itself on the game's thread.
    /// </summary>
    [Collection("Game")]
    public class PhysicsTests
    {
        /// <summary>
        /// Comes from the Game collection, so the game is started once and shared by these tests.
        /// </summary>
        private readonly GameFixture mGame;

        public PhysicsTests(GameFixture game)
        {
            mGame = game;
        }

        /// <summary>
        /// Read again on each use, so it is always whichever plane the scene manager holds active
        /// at that moment.
        /// </summary>
        private static UePlane Plane { get { return UnleashedEngine.Instance.GetSceneManager().ActualPlane; } }

        private static Texture2D Box(int size)
        {
            Texture2D texture = new Texture2D(UnleashedEngine.Instance.GetGraphicsDevice(), size, size);
            // ConvertAll only fills every element with White; the zeroed input colours are
            // ignored.
            texture.SetData(Array.ConvertAll(new Color[size * size], c => Color.White));
            return texture;
        }

        private static UePxSpriteNode Node(Vector2 position, ActorType type)
        {
            UePxSpriteNode node = new UePxSpriteNode(Box(20), 20, 20, 1f, Vector2.Zero, null, type);
            node.Position = position;
            return node;
        }

        private static void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
                Plane.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60)));
        }

        private static void WithGravity(Action action)
        {
            Vector2 gravity = Plane.PhysicsSystem.Gravity;
            // Positive Y is downward here; the finally block restores the saved value so a failed
            // assertion leaves no changed gravity behind.
            Plane.PhysicsSystem.Gravity = new Vector2(0, 9.8f);
            try { action(); }
            finally { Plane.PhysicsSystem.Gravity = gravity; }
        }

        [Fact]
        public void DynamicNodeFallsUnderThePlaneGravity()
        {
            mGame.Do(() => WithGravity(() =>
            {
                UePxSpriteNode node = Node(new Vector2(50000, 0), ActorType.Dynamic);
                // A static box 100 px to the side, too far to touch the falling one, which must
                // stay at Y 0.
                UePxSpriteNode wall = Node(new Vector2(50100, 0), ActorType.Static);
                Step(60);
                // One second at 9.8 m/s² and 50 px/m: about 245 px, stepped forward.
                Assert.InRange(node.Position.Y, 240f, 255f);
                // Gravity has no X part, so X stays exactly where it was set.
                Assert.Equal(50000f, node.Position.X);
                Assert.Equal(node.Actor.Position, node.Position);
                Assert.Equal(0f, wall.Position.Y);
                node.Dispose();
                wall.Dispose();
            }));
        }

        [Fact]
        public void TriggerReportsAnActorEnteringAndLeaving()
        {
            mGame.Do(() => WithGravity(() =>
            {
                // The node starts at Y 0, above this 100 px trigger at Y 100, and falls through
                // it.
                UePxTriggerNode trigger = new UePxTriggerNode(100, 100, new Vector2(51000, 100));
                UePxSpriteNode node = Node(new Vector2(51000, 0), ActorType.Dynamic);
                var events = new List<UeCollisionEventType>();
                bool inside = false;
                trigger.Actor.OnCollision += (sender, args) =>
                {
                    // This runs inside Step, so a failing assertion throws out of Step, and Do
                    // rethrows it in the test.
                    Assert.Same(node.Actor, args.HitTarget.Actor);
                    events.Add(args.CollisionEventType);
                };
                // 90 frames are 1.5 s: 0.5 × 9.8 × 1.5² ≈ 11 m, about 550 px at 50 px/m, so the
                // box enters the trigger and leaves it below.
                for (int i = 0; i < 90; i++)
                {
                    Step(1);
                    // Sampled after every step, because IsColliding is false again at the end; |=
                    // records whether it ever held.
                    inside |= trigger.Actor.IsColliding();
                }
                Assert.True(inside);
                Assert.False(trigger.Actor.IsColliding());
                // Exactly one event of each kind, in this order.
                Assert.Equal(new[] { UeCollisionEventType.AboutToCollide, UeCollisionEventType.Colliding, UeCollisionEventType.CollisionEnd }, events);

                // Switching either off tells its listeners, which read the new value.
                var seen = new List<bool>();
                trigger.EnabledChanged += delegate { seen.Add(trigger.Enabled); };
                node.EnabledChanged += delegate { seen.Add(node.Enabled); };
                trigger.Enabled = false;
                node.Enabled = false;
                Assert.Equal(new[] { false, false }, seen);
                node.Dispose();
                trigger.Actor.Dispose();
                trigger.Dispose();
            }));
        }

        [Fact]
        public void TouchingActorsReportCollidingOnceThenCollisionEndUntilTheyPart()
        {
            mGame.Do(() =>
            {
                // The node is made first, so it is the contact's first fixture, whose normal is
                // turned around for it.
                UePxSpriteNode node = Node(new Vector2(52010, 0), ActorType.Dynamic);
                // Ten pixels apart, the two 20 px boxes overlap from the first step.
                UePxSpriteNode wall = Node(new Vector2(52000, 0), ActorType.Static);
                // Without gravity the node stays in place, so only the overlap with the wall
                // drives events.
                node.Actor.IgnoreGravity = true;
                var events = new List<UeCollisionEventArgs>();
                node.Actor.OnCollision += (sender, args) => events.Add(args);
                Step(5);
                // The first step reports the approach and the contact, each later one CollisionEnd.
                Assert.Equal(new[] { UeCollisionEventType.AboutToCollide, UeCollisionEventType.Colliding,
                    UeCollisionEventType.CollisionEnd, UeCollisionEventType.CollisionEnd,
                    UeCollisionEventType.CollisionEnd, UeCollisionEventType.CollisionEnd },
                    events.Select(e => e.CollisionEventType));
                // The normal points from the wall toward the node, to its right.
                Assert.True(events[1].ContactNormal.Value.X > 0);
                // 100 px away, the boxes no longer touch.
                node.Position = new Vector2(52100, 0);
                Step(2);
                // The two steps add only one event, a final CollisionEnd with no normal.
                Assert.Equal(7, events.Count);
                Assert.Equal(UeCollisionEventType.CollisionEnd, events[6].CollisionEventType);
                Assert.Null(events[6].ContactNormal);
                node.Dispose();
                wall.Dispose();
            });
        }

        [Fact]
        public void RayCastReportsTheNearestHitPastTheIgnoredActor()
        {
            mGame.Do(() =>
            {
                UePxSpriteNode near = Node(new Vector2(53100, 0), ActorType.Static);
                UePxSpriteNode far = Node(new Vector2(53250, 0), ActorType.Static);
                var hits = new List<RayCastResultEventArgs>();
                Plane.PhysicsSystem.Raycast(new Vector2(53000, 0), new Vector2(53400, 0), (sender, args) => hits.Add(args));
                // The same ray, but it skips the near actor, so its nearest hit is the far box.
                Plane.PhysicsSystem.Raycast(new Vector2(53000, 0), new Vector2(53400, 0), (sender, args) => hits.Add(args), near.Actor);
                Assert.Equal(2, hits.Count);
                Assert.Same(near.Actor, hits[0].Actor);
                Assert.Same(far.Actor, hits[1].Actor);
                // The far box is centred at 53250, so its left face, 10 px back, is where the ray
                // meets it.
                Assert.Equal(53240f, hits[1].Point.X, 2);
                // The normal points back toward the ray's start.
                Assert.True(hits[1].Normal.X < 0);
                near.Dispose();
                far.Dispose();
            });
        }

        [Fact]
        public void TextureColliderIsCentredOnItsSprite()
        {
            mGame.Do(() =>
            {
                UePxSpriteNode node = new UePxSpriteNode(Box(40), 0f, null, ActorType.Static);
                node.Position = new Vector2(54000, 0);
                RayCastResultEventArgs hit = null;
                // If nothing is hit, hit stays null and the next assertion fails.
                Plane.PhysicsSystem.Raycast(new Vector2(53900, 0), new Vector2(54100, 0), (sender, args) => hit = args);
                Assert.Same(node.Actor, hit.Actor);
                // 54000 minus half of 40 is 53980, so the collider made from the texture is
                // centred on the node's position.
                Assert.Equal(53980f, hit.Point.X, 2);
                node.Dispose();
            });
        }
    }
}
