/*
 * A physics body the player can push along floors and slopes. Push and StopPush, from
 * IWalkablePlatform, only record a flag and a speed; Update turns them into velocity every frame.
 * It moves along the direction taken from the last Wall the body collided with, copies the
 * player's jump and adds the player's local gravity. The actor is kinematic in the editor and
 * static in play. The texture resource name is kept so EditorSerialize can write it and
 * InstantiateFromXmlElement can load it back.
 */
using System;
using UnleashedEngine2D;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using System.Xml.Linq;
using Flipper.LevelLoading;
using System.Xml;
using Flipper.GameObjects.Characters;

namespace Flipper.GameObjects
{
    public class PushableObject : CollidableGameObject, IWalkablePlatform
    {
        #region Fields

        /// <summary>
        /// Kept only so EditorSerialize can write the texture attribute that
        /// InstantiateFromXmlElement reads back.
        /// </summary>
        private string mTextureResourceName;

        private bool mBeingPushed;

        private UePxJoint mFixedAngleJoint;

        /// <summary>
        /// Speed passed to Push, which Update multiplies by mMovementDirection.
        /// </summary>
        private float mPushVelocity;

        /// <summary>
        /// Starts at zero, so a push moves nothing until the first Wall collision sets this
        /// direction.
        /// </summary>
        private Vector2 mMovementDirection;

        #endregion

        #region Initialization

        public PushableObject(Vector2 position, string textureResourceName)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(textureResourceName), 2.0f, Vector2.Zero, ActorType.Static)
        {
            this.mTextureResourceName = textureResourceName;
            this.Actor.Friction = 0.9f;
            this.Actor.OnCollision += OnCollision;
            this.Actor.IgnoreGravity = true;
            this.mFixedAngleJoint = this.Actor.AddFixedAngleJoint();
        }
        #endregion

        #region Standard Functions

        public override void Reset()
        {
            base.Reset();
            this.Actor.Orientation = 0.0f;
            this.mBeingPushed = false;
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            var gameObject = GetActorObject(args.HitTarget.Actor);

            if (gameObject != null && gameObject is Wall && args.CollisionEventType == UeCollisionEventType.Colliding)
            {
                var wall = gameObject as Wall;
                // Scaling by 1 / X makes the X component exactly 1, so the push speed sets
                // horizontal speed and Y follows the slope. A wall direction of (2, 1) becomes (1,
                // 0.5), and (-2, 1) becomes (1, -0.5).
                this.mMovementDirection = wall.MovementDirection * new Vector2(1.0f/wall.MovementDirection.X);
                // The fixed-angle joint tilts the body to the wall's angle, so it lies along the
                // slope.
                this.mFixedAngleJoint.TargetAngle = wall.Angle;
            }
        }

        #endregion

        #region Default Update & Draw

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Clears a stale push once the player has stopped pushing and no longer holds this
            // object, so the body halts even if StopPush was never called.
            if (this.mBeingPushed && !GameManager.Instance.InEditor && GameManager.Instance.PlayerChar != null && !GameManager.Instance.PlayerChar.Pushing
                && GameManager.Instance.PlayerChar.ObjectBeingPushed != this)
            {
                this.mBeingPushed = false;
                this.Actor.LinearVelocity = Vector2.Zero;
            }

            var isColliding = this.Actor.IsColliding();

            if (GameManager.Instance.InEditor)
            {
                this.Actor.ActorType = ActorType.Kinematic;
            }
            else
            {
                this.Actor.ActorType = ActorType.Static;

                if (GameManager.Instance.PlayerChar != null)
                {
                    if (this.mBeingPushed)
                    {
                        // Pushed velocity is the speed times the slope-aligned direction: speed 3
                        // with direction (1, 0.5) gives (3, 1.5).
                        this.Actor.LinearVelocity = this.mPushVelocity * this.mMovementDirection;
                    }
                    else if (isColliding)
                    {
                        // A body that is not being pushed stops when it touches something; with no
                        // contact, it keeps its current velocity.
                        this.Actor.LinearVelocity = Vector2.Zero;
                    }
                    if (GameManager.Instance.PlayerChar.Jumping)
                    {
                        // While the player jumps, the body's vertical speed becomes twice the
                        // player's, replacing the vertical part set above.
                        this.Actor.LinearVelocity = new Vector2(this.Actor.LinearVelocity.X, GameManager.Instance.PlayerChar.Actor.LinearVelocity.Y * 2.0f);
                    }
                    // Added every frame in play after all the cases above, so a pushed, stopped or
                    // jumping body each gets this vertical term.
                    this.Actor.LinearVelocity += Vector2.UnitY * GameManager.Instance.PlayerChar.LocalGravity;
                }
            }
        }

        #endregion

        #region Misc Functions

        public override bool EditorSerialize(System.Xml.XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("texture", this.mTextureResourceName);
            return true;
        }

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

        public static PushableObject InstantiateFromXmlElement(XElement element)
        {
            var gameObject = new PushableObject(LevelLoader.UnserializeVector2(element.Attribute("position").Value), element.Attribute("texture").Value);
            CollidableGameObject.ParentUnserialize(element, gameObject);
            return gameObject;
        }

        #endregion

        #region IWalkablePlatform Functions

        /// <summary>
        /// Only records the push. Update applies it from the next frame on, until StopPush or the
        /// stale-push check clears the flag.
        /// </summary>
        public void Push(float pushVelocity)
        {
            this.mBeingPushed = true;
            this.mPushVelocity = pushVelocity;
        }

        public void StopPush()
        {
            this.mBeingPushed = false;
        }

        /// <summary>
        /// As a platform it always reports a flat, rightward surface, whatever slope
        /// mMovementDirection and the joint angle hold.
        /// </summary>
        public float Angle
        {
            get { return 0.0f; }
        }


        public Vector2 MovementDirection
        {
            get { return Vector2.UnitX; }
        }

        /// <summary>
        /// An explicit implementation that gives the interface the same actor as the base class
        /// property.
        /// </summary>
        UePxActor IWalkablePlatform.Actor
        {
            get { return this.Actor; }
        }

        #endregion

    }
}
