/*
 * A stationary hazard that kills the player character when it touches one. The constructor builds
 * a static physics actor from a shared idle sprite sheet, hooks OnCollision and locks the actor's
 * rotation with a fixed-angle joint. Update then holds it in place every frame and turns its
 * collisions off while the editor is running. Reset restores the idle animation and zero rotation.
 * InstantiateFromXmlElement rebuilds one from a level element's position attribute, then hands the
 * element to the shared parent loader.
 */
using System;
using UnleashedEngine2D.Components;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.GameScene.Scene2D.Particles;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Flipper.GameObjects.Characters;
using Flipper.GameObjects.ParticleSystems;
using System.Xml;

namespace Flipper.GameObjects.Enemies
{
    public class FloatingDanger : CollidableGameObject
    {
        #region Fields
        /// <summary>
        /// Loaded once when the type is first used and shared by every instance, so all of them
        /// animate from the same sheet.
        /// </summary>
        private static SpriteSheet IdleSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("FloatingDanger-Idle");

        private UeAnimatedSprite mIdleAnimation;

        private UePxJoint mFixedAngleJoint;

        #endregion

        #region Initialization

        public FloatingDanger(Vector2 position)
            : base(position, IdleSpriteSheet, true, 50, 2.0f, Vector2.Zero, ActorType.Static)
        {
            this.Actor.OnCollision += OnCollision;
            this.Actor.IgnoreGravity = true;
            // The cast assumes the base class built an animated sprite from the sprite sheet; any
            // other sprite type throws InvalidCastException here.
            mIdleAnimation = (UeAnimatedSprite)this.m2DObject;
            this.mFixedAngleJoint = this.Actor.AddFixedAngleJoint();
        }
        #endregion

        #region Standard Functions
        public override void SetLayer(UeLayer2D layer)
        {
            this.mIdleAnimation.Layer = layer;
        }

        public override void Reset()
        {
            base.Reset();
            this.SwitchAnimation(this.mIdleAnimation);
            this.Actor.Orientation = 0.0f;

            if (this.mFixedAngleJoint != null)
            {
                // The joint's target is zeroed as well, so it matches the orientation set just
                // above.
                this.mFixedAngleJoint.TargetAngle = 0.0f;
            }
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            if (args.CollisionEventType == UeCollisionEventType.Colliding)
            {
                var gameObject = GetActorObject(args.HitTarget.Actor);

                // Only the global player character is killed, and only while it is alive, so a
                // dead player is not killed again.
                if (gameObject != null && gameObject is ControllableChar && GameManager.Instance.PlayerChar != null && GameManager.Instance.PlayerChar.IsAlive)
                {
                    GameManager.Instance.PlayerChar.Die();
                }
            }
        }
        #endregion

        #region Default Update & Draw

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Recomputed every frame, so a switch into or out of the editor takes effect on the
            // next update.
            this.Actor.CollisionEnabled = !GameManager.Instance.InEditor;

            // Zeroing velocity every frame cancels any motion the physics step gave the actor,
            // keeping the hazard where it was placed.
            this.Actor.LinearVelocity = Vector2.Zero;
        }

        #endregion

        #region Misc Functions

        public override bool EditorSerialize(System.Xml.XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            return true;
        }

        /// <summary>
        /// Enabled only maps to the sprite's visibility; the setter does not touch the physics
        /// actor.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return this.m2DObject.Visible;
            }
            set
            {
                this.m2DObject.Visible = value;
            }
        }

        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region Static Functions

        public static FloatingDanger InstantiateFromXmlElement(XElement element)
        {
            var gameObject = new FloatingDanger(LevelLoader.UnserializeVector2(element.Attribute("position").Value));
            CollidableGameObject.ParentUnserialize(element, gameObject);
            return gameObject;
        }
        #endregion
    }
}
