/*
 * A kinematic physics object that launches the player character when the character touches it. The
 * constructor builds four sprites on one layer and two collision shapes, with only the first shape
 * enabled at start. OnCollision, which is subscribed to the actor, changes the sprite and shapes
 * on the first hit and gives the player a jump scaled along the direction from the balloon to the
 * player. The state goes from Idle to Pushing on a launch and back to Idle in Update once the
 * actor stops colliding, so each contact gives one launch. Reset restores the idle sprite, the
 * small shape and the Idle state.
 */
#region

using System;
using System.Xml;
using System.Xml.Linq;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

#endregion

namespace Flipper.GameObjects
{
    /// <summary>
    /// A balloon that launches the player when touched.
    /// </summary>
    public class Balloon : CollidableGameObject, IWalkablePlatform
    {
        #region Static variables

        /// <summary>
        /// The four sprite sheets are static, so they are fetched from the engine's resource
        /// manager once for the type and shared by every balloon.
        /// </summary>
        private static readonly SpriteSheet ActivatingSpriteSheet =
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("BalloonActivating");

        private static readonly SpriteSheet HitActivatedSpriteSheet =
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("BalloonHitActivated");

        private static readonly SpriteSheet IdleSpriteSheet =
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("BalloonIdle");

        private static readonly SpriteSheet IdleActivatedSpriteSheet =
                UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("BalloonIdleActivated");

        private const float RechargeTime = 1.0f;

        #endregion

        #region Initialization

        public Balloon(Vector2 position)
                : base(
                        position,
                        IdleSpriteSheet,
                        true,
                        50,
                        0f,
                        Vector2.Zero,
                        ActorType.Kinematic)
        {
            // Collision is switched on before the handler is attached; OnCollision is the only
            // place a launch starts.
            Actor.CollisionEnabled = true;

            // Listen for collisions
            Actor.OnCollision += OnCollision;

            // Init idle animation
            mIdleAnimation = (UeAnimatedSprite)m2DObject;

            // Initialize the idle activated animation.
            mIdleActivatedAnimation = UeAnimatedSprite.CreateSpriteSheet(IdleActivatedSpriteSheet, true);
            // Each extra sprite is put on the base sprite's layer, hidden and centred on its
            // pivot, so swapping it in keeps the same layer and pivot as the idle sprite.
            mIdleActivatedAnimation.Layer = m2DObject.Layer;
            mIdleActivatedAnimation.Visible = false;
            mIdleActivatedAnimation.CenterPivot();

            // Initialize the activating animation.
            mActivatingAnimation = UeAnimatedSprite.CreateSpriteSheet(ActivatingSpriteSheet, false);
            mActivatingAnimation.OnAnimationEnded += OnActivatingEnded;
            mActivatingAnimation.Layer = m2DObject.Layer;
            mActivatingAnimation.Visible = false;
            mActivatingAnimation.CenterPivot();

            // Initialize the hit activated animation.
            mHitActivatedAnimation = UeAnimatedSprite.CreateSpriteSheet(HitActivatedSpriteSheet, false);
            mHitActivatedAnimation.OnAnimationEnded += OnHitActivatedEnded;
            mHitActivatedAnimation.Layer = m2DObject.Layer;
            mHitActivatedAnimation.Visible = false;
            mHitActivatedAnimation.CenterPivot();

            // The shape made by the base constructor becomes the small shape, and the added
            // activated shape starts disabled. Reset and OnCollision always turn one on and the
            // other off, so only one of the two is enabled at a time.
            mSmallShape = Actor.Shapes[0];
            mActivatedShape = Actor.AddShape(90f, 0, Vector2.Zero);

            mActivatedShape.Enabled = false;            
        }

        /// <summary>
        /// After a hit on a balloon that is already activated, this goes back to the idle-activated
        /// sprite.
        /// </summary>
        private void OnHitActivatedEnded(object sender, EventArgs e)
        {
            SwitchAnimation(mIdleActivatedAnimation);
        }

        /// <summary>
        /// After the first activation the balloon stays on the idle-activated sprite; only Reset
        /// brings back the plain idle sprite.
        /// </summary>
        private void OnActivatingEnded(object sender, EventArgs e)
        {
            SwitchAnimation(mIdleActivatedAnimation);
        }

        #endregion

        #region Utility

        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            base.SetPosition(position, isUpdate);
        }

        /// <summary>
        /// Resets this instance to default
        /// </summary>
        public override void Reset()
        {
            // Puts the balloon back in its pre-hit form. The sprite is switched only when it
            // differs, because OnCollision uses m2DObject == mIdleAnimation to tell a first hit
            // from a later one.
            mState = BaloonState.Idle;
            mJumpPending = false;
            mIsLongJump = false;
            mActivatedShape.Enabled = false;
            mSmallShape.Enabled = true;

            if (m2DObject != mIdleAnimation)
            {
                SwitchAnimation(mIdleAnimation);
            }

            base.Reset();
        }   

        /// <summary>
        /// Scale requests are ignored, so the balloon keeps the size of its sprites and shapes.
        /// </summary>
        public override void SetScale(Vector2 scale)
        {
        }

        #endregion

        #region Enabled and UpdateOrder

        /// <summary>
        /// Determines whether the specified instance is enabled (root component getter)
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public override bool Enabled
        {
            get
            {
                // Enabled reads and writes the visibility of whichever sprite m2DObject currently
                // refers to, and that sprite changes as animations are switched.
                return m2DObject.Visible;
            }

            set
            {
                m2DObject.Visible = value;
            }
        }

        /// <summary>
        /// Gets the update order.
        /// </summary>
        /// <value>Default UpdateOrder is 0.</value>
        public override int UpdateOrder
        {
            get
            {
                return 0;
            }
        }

        #endregion

        #region Events

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            // The other object is looked up from the hit actor and may be null; the check below
            // rejects null.
            CollidableGameObject other = GetActorObject(args.HitTarget.Actor);

            // Only an Idle balloon reacts, and only to the Colliding event type. While it is
            // Pushing, further contacts are ignored until Update sees the contact end.
            if (mState == BaloonState.Idle &&
                args.CollisionEventType == UeCollisionEventType.Colliding)
            {
                // A launch needs a contact normal, and the other object must be the cat character.
                if (args.ContactNormal != null && other != null && other is PlatformerCatChar)
                {
                    // If the idle sprite is still showing, this is the first hit: the activating
                    // animation plays and the larger shape replaces the small one. Later hits play
                    // only the hit-activated animation.
                    if (m2DObject == mIdleAnimation)
                    {
                        SwitchAnimation(mActivatingAnimation);
                        mSmallShape.Enabled = false;
                        mActivatedShape.Enabled = true;
                    }
                    else
                    {
                        SwitchAnimation(mHitActivatedAnimation);
                    }

                    mState = BaloonState.Pushing;

                    var force = mJumpBallonSpeed;
                    var character = GameManager.Instance.PlayerChar as PlatformerCatChar;
                    if (character != null)
                    {
                        character.CurrentMaxAirSpeedY = 200f;
                    }

                    // The launch direction is the unit vector from the balloon to the player's
                    // actor. Example: an offset of (30, -40) normalizes to (0.6, -0.8), so with a
                    // force of 40, JumpForceX is 24 and JumpForceY is 32. The sign of Y is
                    // flipped, so a player above the balloon, with a negative Y offset, gets a
                    // positive JumpForceY.
                    var difference = args.HitTarget.Actor.Position - Position;
                    difference.Normalize();

                    GameManager.Instance.PlayerChar.ResetXVelocity();
                    // The player's current jump parameters are the starting point; the fields
                    // below are overwritten with balloon values before Jump is called.
                    ControllableChar.JumpParams jumpParams = GameManager.Instance.PlayerChar.CharJumpParams;
                    jumpParams.JumpForceX = force * difference.X;
                    jumpParams.JumpForceY = -force * difference.Y;

                    jumpParams.JumpCeilingFactor = 1f;
                    jumpParams.JumpAirAccelerationY = 12f;
                    jumpParams.GravityAcceleration = 43.0f;
                    jumpParams.JumpAirDecayX = 25.0f;
                    jumpParams.JumpWallMaxAirSpeedX = 16f;

                    GameManager.Instance.PlayerChar.Jump(jumpParams);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when the enabled state is changed.
        /// </summary>
        public override event EventHandler<EventArgs> EnabledChanged;

        /// <summary>
        /// Occurs when when the update order is changed.
        /// </summary>
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region Serialization

        public override bool EditorSerialize(XmlElement objectNode)
        {
            // Only base data is written, because the balloon has no settings of its own to store.
            base.EditorSerialize(objectNode);

            return true;
        }

        /// <summary>
        /// Instantiates a new instance of this class based on a LINQ XML element.
        /// </summary>
        /// <param name="element">The LINQ XML element.</param>
        /// <returns>A new instance.</returns>
        public static Balloon InstantiateFromXmlElement(XElement element)
        {
            // If the position attribute is missing, Attribute returns null and this line throws.
            // The shared properties are applied by ParentUnserialize after construction.
            var newBalloon = new Balloon(LevelLoader.UnserializeVector2(element.Attribute("position").Value));
            ParentUnserialize(element, newBalloon);

            return newBalloon;
        }

        #endregion

        /// <summary>
        /// As a walkable platform, the balloon reports a flat surface: angle 0 and movement along
        /// +X.
        /// </summary>
        public float Angle
        {
            get
            {
                return 0f;
            }
        }

        public Vector2 MovementDirection
        {
            get
            {
                return Vector2.UnitX;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The state leaves Pushing only once the actor reports no collision, so a player still
            // touching the balloon cannot be launched again until contact breaks.
            if (mState == BaloonState.Pushing && !Actor.IsColliding())
            {
                mState = BaloonState.Idle;
            }
        }

        /// <summary>
        /// Gives the walkable-platform interface the balloon's physics actor.
        /// </summary>
        UePxActor IWalkablePlatform.Actor
        {
            get
            {
                return Actor;
            }
        }

        #region Members

        /// <summary>
        /// The launch force, multiplied by each component of the unit direction in OnCollision.
        /// </summary>
        private float mJumpBallonSpeed = 40;

        /// <summary>
        /// Holds Idle or Pushing in this code: OnCollision sets Pushing, and Update and Reset set
        /// Idle.
        /// </summary>
        private BaloonState mState;

        private UeAnimatedSprite mIdleAnimation;
        private UeAnimatedSprite mIdleActivatedAnimation;
        private UeAnimatedSprite mActivatingAnimation;
        private UeAnimatedSprite mHitActivatedAnimation;
        public bool CancelAnimation;
        private bool mJumpPending; // currently no used, because at the first collision the char is just boosted.
        private bool mIsLongJump;
        private float mTimer;

        /// <summary>
        /// The small shape is active before the first hit, and the activated shape after it until
        /// Reset.
        /// </summary>
        private UePxShape mSmallShape;
        private UePxShape mActivatedShape;

        #endregion
    }
}
