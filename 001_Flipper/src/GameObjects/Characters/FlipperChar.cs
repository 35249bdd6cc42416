/*
 * A player character that runs along walls under a local gravity it can reverse. Each Update reads
 * input and sets the physics actor's velocity directly, so the actor ignores world gravity.
 * Pressing jump flips the sign of mLocalGravity and drives the body toward the opposite surface
 * until a collision lands it, and the action key swaps in a low crouched shape for sliding.
 * OnCollision with Wall objects ends flips and falls, adopts the wall's direction and turns a
 * fixed-angle joint to match the wall. Animations chain through their OnAnimationEnded handlers,
 * and Die, Reset and OnRespawnEnded move the character through death and respawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Input;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;

namespace Flipper.GameObjects.Characters
{
    public class FlipperChar : ControllableChar
    {
        /// <summary>
        /// Loaded from the engine's resource manager when the class is first initialised, so the
        /// engine and its resources must be ready before any FlipperChar is touched.
        /// </summary>
        private static readonly SpriteSheet RunSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Run");
        private static readonly SpriteSheet FlipLiftSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-FlipLift");
        private static readonly SpriteSheet FlipLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-FlipLoop");
        private static readonly SpriteSheet FlipLandSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-FlipLand");
        private static readonly SpriteSheet SlideStartSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-SlideStart");
        private static readonly SpriteSheet SlideLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-SlideLoop");
        private static readonly SpriteSheet SlideEndSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-SlideEnd");
        private static readonly SpriteSheet DeadSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Dead");
        private static readonly SpriteSheet RespawnSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Respawn");

        private static readonly SoundEffect FlipSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catFlip");
        private static readonly SoundEffect RespawnSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catRespawn");
        private static readonly SoundEffect DeadSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catDead");

        /// <summary>
        /// Speeds are in the actor's velocity units; Update clamps the computed speed between
        /// SlowDownSpeed and SpeedUpSpeed.
        /// </summary>
        private const float MovementSpeed = 16.0f;
        private const float JumpForce = 33.0f;
        private const float PowerupAcceleration = 2.0f;
        private const float SpeedUpSpeed = 24.0f;
        private const float SlowDownSpeed = 14.0f;
        private const float PowerupDurationSeconds = 5.0f;
        private const float JumpingDistanceThreshold = 50.0f;

        /// <summary>
        /// Angle computed in Die from the velocity at death; Update applies it to the dead sprite
        /// every frame while it plays.
        /// </summary>
        private float mDeadAnimOrientation;

        /// <summary>
        /// Enabling or disabling maps straight to the current sprite's visibility.
        /// </summary>
        public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        /// <summary>
        /// The setter normalises, but OnCollision writes mMovementDirection directly with an
        /// X-scaled vector that is not unit length.
        /// </summary>
        public override Vector2 MovementDirection
        {
            get { return mMovementDirection; }
            set
            {
                mMovementDirection = value;
                mMovementDirection.Normalize();
            }
        }

        /// <summary>
        /// False from Die until the respawn animation finishes.
        /// </summary>
        public override bool IsAlive
        {
            get { return !mRespawning; }
        }

        /// <summary>
        /// These static sprites are reassigned by every constructor, so all instances share the
        /// most recently built set; the dead and respawn sprites are per instance.
        /// </summary>
        private static UeAnimatedSprite RunAnimation;
        private static UeAnimatedSprite FlipLiftAnimation;
        private static UeAnimatedSprite FlipLoopAnimation;
        private static UeAnimatedSprite SlideStartAnimation;
        private static UeAnimatedSprite SlideLoopAnimation;
        private static UeAnimatedSprite SlideEndAnimation;
        private UeAnimatedSprite DeadAnimation;
        private UeAnimatedSprite RespawnAnimation;

        private Vector2 mMovementDirection;
        private bool mJumping;
        private float mJumpingDistance;
        private bool mFalling;
        private float mCurrentAcceleration;
        private float mPowerUpTimer;
        private bool mBraking;
        private bool mSliding;
        private UePxPhysicsSystemFp mPhysicsSystem;
        private Vector2 mOldPosition;

        private bool mWasSpaceDown;
        private UePxJoint mFixedAngleJoint;
        private UePxShape mRegularShape;
        private UePxShape mCrouchedShape;

        /// <summary>
        /// Its sign picks the surface the character is pulled toward and is flipped by Jump; Reset
        /// sets it to 10.
        /// </summary>
        private float mLocalGravity;
        private bool mForcingSpriteOrientation;
        private bool mRespawning;

        private UeLayer2D mBackedUpLayer;

        /// <summary>
        /// The base constructor builds the run sprite, so m2DObject starts as RunAnimation. Every
        /// other sprite is created hidden on the same layer, with centred pivots so swaps keep the
        /// same anchor.
        /// </summary>
        public FlipperChar(Vector2 position)
            : base(position, RunSpriteSheet, true, 28, 1.0f, new Vector2(0.0f, 6.0f), ActorType.Dynamic)
        {
            Position = position;

            RunAnimation = (UeAnimatedSprite)m2DObject;

            FlipLiftAnimation = UeAnimatedSprite.CreateSpriteSheet(FlipLiftSpriteSheet, false);
            FlipLiftAnimation.OnAnimationEnded += OnFlipLiftEnded;
            FlipLiftAnimation.Layer = m2DObject.Layer;
            FlipLiftAnimation.Visible = false;
            FlipLiftAnimation.CenterPivot();

            FlipLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(FlipLoopSpriteSheet, true);
            FlipLoopAnimation.Layer = m2DObject.Layer;
            FlipLoopAnimation.Visible = false;
            FlipLoopAnimation.CenterPivot();

            SlideStartAnimation = UeAnimatedSprite.CreateSpriteSheet(SlideStartSpriteSheet, false);
            SlideStartAnimation.OnAnimationEnded += OnSlideStartEnded;
            SlideStartAnimation.Layer = m2DObject.Layer;
            SlideStartAnimation.Visible = false;
            SlideStartAnimation.CenterPivot();

            SlideLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(SlideLoopSpriteSheet, true);
            SlideLoopAnimation.Layer = m2DObject.Layer;
            SlideLoopAnimation.Visible = false;
            SlideLoopAnimation.CenterPivot();

            SlideEndAnimation = UeAnimatedSprite.CreateSpriteSheet(SlideEndSpriteSheet, false);
            SlideEndAnimation.OnAnimationEnded += OnSlideEndEnded;
            SlideEndAnimation.Layer = m2DObject.Layer;
            SlideEndAnimation.Visible = false;
            SlideEndAnimation.CenterPivot();

            DeadAnimation = UeAnimatedSprite.CreateSpriteSheet(DeadSpriteSheet, false);
            DeadAnimation.OnAnimationEnded += DeadAnimationEnded;
            DeadAnimation.Layer = m2DObject.Layer;
            DeadAnimation.Visible = false;
            DeadAnimation.CenterPivot();

            RespawnAnimation = UeAnimatedSprite.CreateSpriteSheet(RespawnSpriteSheet, false);
            RespawnAnimation.OnAnimationEnded += OnRespawnEnded;
            RespawnAnimation.Layer = m2DObject.Layer;
            RespawnAnimation.Visible = false;
            RespawnAnimation.CenterPivot();

            Actor.OnCollision += OnCollision;

            mPhysicsSystem = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem;

            // Reset runs before the joint and shapes below exist, which is why Reset null-checks
            // them.
            Reset();

            mFixedAngleJoint = Actor.AddFixedAngleJoint();

            mRegularShape = Actor.Shapes[0];
            // Second collision shape used while sliding, disabled until the action key is pressed.
            mCrouchedShape = Actor.AddShape(12.0f, 1.0f, new Vector2(0.0f, 22.0f));
            mCrouchedShape.Enabled = false;
        }

        public override void Reset()
        {
            base.Reset();

            // The joint is disabled while its angle and the body's orientation are zeroed, then
            // re-enabled.
            if (mFixedAngleJoint != null)
            {
                mFixedAngleJoint.Enabled = false;
                Actor.Orientation = 0.0f;
                mFixedAngleJoint.TargetAngle = 0.0f;
                mFixedAngleJoint.Enabled = true;
            }

            if (mRegularShape != null && mCrouchedShape != null)
            {
                mRegularShape.Enabled = true;
                mCrouchedShape.Enabled = false;
            }

            Actor.ResetMovement();
            Actor.FixedRotation = false;
            Actor.Orientation = 0.0f;
            Actor.Restitution = 0.0f;
            Actor.CCDEnabled = true;
            // Update supplies all vertical motion through LinearVelocity, so actor gravity stays
            // off.
            Actor.IgnoreGravity = true;

            mPhysicsSystem.Gravity = new Vector2(0.0f, 9.8f);
            mLocalGravity = 10.0f;
            mCurrentAcceleration = 0.0f;
            mBraking = false;
            mJumping = false;

            // After Die has set mRespawning, Reset shows the respawn animation and plays its
            // sound; otherwise it returns to running.
            UeAnimatedSprite animation = mRespawning ? RespawnAnimation : RunAnimation;
            if (animation != null && !animation.Equals(m2DObject))
            {
                SwitchAnimation(animation);
            }
            animation.FlipEffect = SpriteEffects.None;

            SpeedMultiplier = Vector2.One;

            // Puts back the layer that Die saved, if the dead animation has not already restored
            // it.
            if (mBackedUpLayer != null)
            {
                m2DObject.Layer = mBackedUpLayer;
                mBackedUpLayer = null;
            }

            if (mRespawning)
            {
                GameManager.Instance.PlaySfx(RespawnSfx);
            }
        }

        /// <summary>
        /// Every sprite must follow the layer, because SwitchAnimation can make any of them the
        /// visible one.
        /// </summary>
        public override void SetLayer(UeLayer2D layer)
        {
            RunAnimation.Layer = layer;
            FlipLiftAnimation.Layer = layer;
            FlipLoopAnimation.Layer = layer;
            SlideStartAnimation.Layer = layer;
            SlideLoopAnimation.Layer = layer;
            SlideEndAnimation.Layer = layer;
            DeadAnimation.Layer = layer;
            RespawnAnimation.Layer = layer;
        }

        public override bool Falling
        {
            get { return mFalling; }
        }

        public override bool Pushing
        {
            get { return false; }
        }

        public override PushableObject ObjectBeingPushed
        {
            get { return null; }
        }

        public override bool Jumping
        {
            get { return mJumping; }
        }

        public override float LocalGravity
        {
            get { return mLocalGravity; }
        }

        /// <summary>
        /// Starts a flip only when grounded, meaning neither jumping nor falling. It returns
        /// whether a flip began, and Update uses that result to latch the key.
        /// </summary>
        public override bool Jump(JumpParams jparams)
        {
            if (!mJumping && !mFalling)
            {
                // A slide is cancelled first so the standing shape is active during the flip.
                if (mSliding || mCrouchedShape.Enabled)
                {
                    FinishSlide();
                }

                mJumping = true;
                mJumpingDistance = 0.0f;

                mLocalGravity *= -1.0f;

                SwitchAnimation(FlipLiftAnimation);
                // Vertical velocity is cleared here, and from the next Update it is driven at
                // JumpForce toward the new gravity.
                Actor.LinearVelocity = new Vector2(Actor.LinearVelocity.X, 0.0f);

                GameManager.Instance.PlaySfx(FlipSfx);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears both flags so Jump's grounded check passes, forcing a gravity flip even in
        /// mid-air.
        /// </summary>
        public void Invert()
        {
            mJumping = false;
            mFalling = false;
            Jump();
        }

        /// <summary>
        /// Runs when the respawn animation finishes; it goes back to running and makes the
        /// character alive again.
        /// </summary>
        private void OnRespawnEnded(Object sender, EventArgs e)
        {
            SwitchAnimation(RunAnimation);
            mRespawning = false;

            OnRespawnEnded();
        }

        /// <summary>
        /// The game-over flag is set only once the death animation has fully played.
        /// </summary>
        private void DeadAnimationEnded(object sender, EventArgs e)
        {
            GameManager.Instance.IsGameOver = true;

            if (mBackedUpLayer != null)
            {
                m2DObject.Layer = mBackedUpLayer;
                mBackedUpLayer = null;
            }
        }

        private void OnFlipLiftEnded(object sender, EventArgs e)
        {
            SwitchAnimation(FlipLoopAnimation);
        }

        private void OnFlipLandEnded(object sender, EventArgs e)
        {
            SwitchAnimation(RunAnimation);
        }

        /// <summary>
        /// mSliding was already cleared when the key was released; the crouched shape stays active
        /// until this end animation finishes.
        /// </summary>
        private void OnSlideEndEnded(object sender, EventArgs e)
        {
            FinishSlide();
            SwitchAnimation(RunAnimation);
        }

        private void FinishSlide()
        {
            mSliding = false;
            mRegularShape.Enabled = true;
            mCrouchedShape.Enabled = false;
        }

        private void OnSlideStartEnded(object sender, EventArgs e)
        {
            SwitchAnimation(SlideLoopAnimation);
        }

        /// <summary>
        /// Collisions are ignored while dead or respawning. Only Wall objects affect state here,
        /// and each Wall contact also realigns direction and angle below.
        /// </summary>
        private void OnCollision(Object o, UeCollisionEventArgs args)
        {
            if (mRespawning)
            {
                return;
            }

            CollidableGameObject gameObject = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
            if (gameObject != null && gameObject is Wall)
            {
                if (args.CollisionEventType == UeCollisionEventType.AboutToCollide)
                {
                    // After a long flip, touching any wall returns to the run animation. A short
                    // flip keeps its flip animation until Colliding decides it has landed.
                    if (mJumping && Math.Abs(mJumpingDistance) > JumpingDistanceThreshold)
                    {
                        SwitchAnimation(RunAnimation);
                    }
                    else if (mFalling && ((gameObject.Position.Y >= Position.Y && mLocalGravity > 0.0f) || (gameObject.Position.Y < Position.Y && mLocalGravity < 0.0f)))
                    {
                        SwitchAnimation(RunAnimation);
                    }
                }
                else if (args.CollisionEventType == UeCollisionEventType.Colliding)
                {
                    if (args.ContactNormal != null)
                    {
                        // A contact normal whose Y sign is opposite to the gravity sign counts as
                        // landing on the surface gravity pulls toward.
                        if ((args.ContactNormal.Value.Y < 0.0f && mLocalGravity > 0.0f) || (args.ContactNormal.Value.Y > 0.0f && mLocalGravity < 0.0f))
                        {
                            if (mJumping)
                            {
                                mJumping = false;
                                // Any flip that lands returns to the run animation, whatever its
                                // travelled distance.
                                if (m2DObject != RunAnimation)
                                {
                                    SwitchAnimation(RunAnimation);
                                }
                            }
                            else if (mFalling)
                            {
                                mFalling = false;
                                if ((gameObject.Position.Y >= Position.Y && mLocalGravity > 0.0f) || (gameObject.Position.Y < Position.Y && mLocalGravity < 0.0f))
                                {
                                    SwitchAnimation(RunAnimation);
                                }
                            }
                        }
                    }
                }

                var wall = (Wall)gameObject;

                // Scales the wall direction so its X component is 1, so horizontal speed in Update
                // equals currentSpeed; for example, (0.8, 0.6) becomes (1, 0.75).
                mMovementDirection = wall.MovementDirection * new Vector2(1.0f / wall.MovementDirection.X);

                // Under reversed gravity the character stands upside down on the wall, so half a
                // turn is added.
                float targetAngle = wall.Angle + (mLocalGravity > 0.0f ? 0.0f : MathHelper.Pi);

                // If the new angle differs from the current target by at least a quarter turn
                // while the body still moves toward gravity, the sprite snaps to it at once.
                // Update keeps it forced until the body has rotated to match.
                if (MathHelper.Distance(targetAngle, mFixedAngleJoint.TargetAngle) >= MathHelper.PiOver2 &&
                    Math.Sign(Actor.LinearVelocity.Y) == Math.Sign(mLocalGravity))
                {
                    m2DObject.Orientation = targetAngle;

                    mForcingSpriteOrientation = true;
                }

                mFixedAngleJoint.TargetAngle = targetAngle;
            }
        }

        /// <summary>
        /// Captures the death direction before base.Die, then marks the character as respawning and
        /// moves the sprite to layer index 14 of the current plane. The sprite's own layer is saved
        /// in mBackedUpLayer so Reset or DeadAnimationEnded can restore it.
        /// </summary>
        public override void Die()
        {
            Vector2 velocityDirection = Actor.LinearVelocity;
            velocityDirection.Normalize();

            // Angle from the sprite's facing axis (+X, or -X when flipped) to the direction of
            // travel.
            mDeadAnimOrientation = Util.FindAngleBetweenTwoVectors(velocityDirection, m2DObject.FlipEffect == SpriteEffects.None ? Vector2.UnitX : -Vector2.UnitX);

            base.Die();

            mRespawning = true;

            SwitchAnimation(DeadAnimation);

            mBackedUpLayer = m2DObject.Layer;
            m2DObject.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[14];

            GameManager.Instance.PlaySfx(DeadSfx);
        }

        /// <summary>
        /// Horizontal velocity is rewritten every Update, so there is nothing to reset here.
        /// </summary>
        public override void ResetXVelocity()
        {
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (UpdateEnabled)
            {
                // While dead or respawning, the body is held still. The dead sprite is rotated to
                // the death angle and offset 30 units back along that rotated facing axis.
                if (mRespawning)
                {
                    Actor.LinearVelocity = Vector2.Zero;

                    if (m2DObject == DeadAnimation)
                    {
                        DeadAnimation.Orientation = mDeadAnimOrientation;

                        m2DObject.Position -= Vector2.Transform(new Vector2(m2DObject.FlipEffect == SpriteEffects.None ? 30 : -30, 0.0f), Matrix.CreateRotationZ(mDeadAnimOrientation));
                    }
                }
                else
                {
                    // Holds the sprite at the joint's target until the body's own orientation is
                    // within 0.1 radians of it.
                    if (mForcingSpriteOrientation)
                    {
                        if (MathHelper.Distance(Actor.Orientation, mFixedAngleJoint.TargetAngle) < 0.1f)
                        {
                            mForcingSpriteOrientation = false;
                        }
                        else
                        {
                            m2DObject.Orientation = mFixedAngleJoint.TargetAngle;
                        }
                    }

                    // Losing all contact while not flipping counts as falling, which also blocks
                    // Jump until a landing clears it.
                    if (!mJumping && !mFalling && !Actor.IsColliding())
                    {
                        mFalling = true;
                    }

                    // mWasSpaceDown latches after a successful jump and clears on release, so
                    // holding the key flips only once.
                    if (mWasSpaceDown && IsJumpKeyUp())
                    {
                        mWasSpaceDown = false;
                    }

                    if (IsJumpKeyDown() && !mJumping && !mWasSpaceDown)
                    {
                        mWasSpaceDown = Jump();
                    }

                    // A non-zero acceleration runs in two five-second phases. The timer counts up;
                    // at the end of the first phase the sign is reversed and mBraking is set, and
                    // at the end of the second phase the acceleration returns to zero.
                    if (mCurrentAcceleration != 0.0f)
                    {
                        if (mPowerUpTimer > PowerupDurationSeconds)
                        {
                            mPowerUpTimer = 0.0f;
                            
                            if (!mBraking)
                            {
                                mCurrentAcceleration *= -1.0f;

                                mBraking = true;
                            }
                            else
                            {
                                mCurrentAcceleration = 0.0f;

                                mBraking = false;
                            }
                        }
                        else
                        {
                            mPowerUpTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }
                    }

                    // Example with acceleration 2: speed is 16 + 2t and clamps to 24 from t = 4.
                    // In the braking phase the timer restarts, giving 16 - 2t, which clamps to 14
                    // from t = 1.
                    float currentSpeed = MovementSpeed + mCurrentAcceleration * mPowerUpTimer;
                    if (currentSpeed < SlowDownSpeed)
                    {
                        currentSpeed = SlowDownSpeed;
                    }
                    if (currentSpeed > SpeedUpSpeed)
                    {
                        currentSpeed = SpeedUpSpeed;
                    }

                    if (mJumping)
                    {
                        // During a flip, X is the current speed and Y is a fixed JumpForce toward
                        // the new gravity.
                        Actor.LinearVelocity = new Vector2(currentSpeed, Math.Sign(mLocalGravity) * JumpForce);

                        // Signed vertical travel since the flip began; OnCollision compares its
                        // magnitude with JumpingDistanceThreshold.
                        mJumpingDistance += Position.Y - mOldPosition.Y;

                        m2DObject.Orientation = mLocalGravity > 0.0f ? 0.0f : MathHelper.Pi;
                    }
                    else if (!mFalling)
                    {
                        // On a surface the character moves along the direction taken from the last
                        // wall it touched.
                        Actor.LinearVelocity = mMovementDirection * currentSpeed;
                    }
                    else
                    {
                        // While falling, horizontal velocity is kept and the vertical component is
                        // pushed toward gravity at JumpForce.
                        Actor.LinearVelocity = new Vector2(Actor.LinearVelocity.X, Math.Sign(mLocalGravity) * JumpForce);
                    }

                    // Component-wise scaling, applied after every branch above.
                    Actor.LinearVelocity *= SpeedMultiplier;

                    // A slide can start only on the ground; it swaps to the crouched collision
                    // shape before starting the animation.
                    if (!mJumping && !mFalling && IsActionKeyDown() && !mSliding)
                    {
                        mSliding = true;

                        mRegularShape.Enabled = false;
                        mCrouchedShape.Enabled = true;

                        SwitchAnimation(SlideStartAnimation);
                    }
                    else if (mSliding && !IsActionKeyDown())
                    {
                        mSliding = false;

                        SwitchAnimation(SlideEndAnimation);
                    }

                    // Upside-down gravity is shown by flipping the sprite vertically.
                    m2DObject.FlipEffect = mLocalGravity < 0.0f ? SpriteEffects.FlipVertically : SpriteEffects.None;

                    // Saved for the next frame's mJumpingDistance step.
                    mOldPosition = Position;
                }
            }
        }

        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;
    }
}
