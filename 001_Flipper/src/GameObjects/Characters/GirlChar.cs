/*
 * Runs a player character that walks along platforms, flips the direction of its own gravity,
 * falls, pushes or pulls movable objects and pulls levers. Each frame Update reads input, advances
 * a small state machine held in mState, and sets the actor's velocity directly; the physics actor
 * ignores engine gravity, so mLocalGravity is added by hand as a per-frame velocity offset.
 * OnCollision runs from the actor's collision event and ends jumps and falls, adopts platforms and
 * records push or lever candidates that Update acts on later. Animation-ended handlers move the
 * sprite from one-shot clips to the next. The animation fields are static, so every instance
 * shares them and each constructor rebuilds them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using System;
using UnleashedEngine2D;
using UnleashedEngine2D.Physics;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.GameScene;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;

namespace Flipper.GameObjects.Characters
{
    /// <summary>
    /// Character whose motion comes from explicit velocities chosen per state, with contacts and
    /// animation callbacks feeding back into that state.
    /// </summary>
    public class GirlChar : ControllableChar
    {
        /// <summary>
        /// Stepping is a short automatic walk that lines the character up before Grabbing or
        /// GrabbingLever. Respawning covers both the death clip and the respawn clip.
        /// </summary>
        private enum GirlCharState
        {
            Jumping,
            Falling,
            Neutral,
            Pushing,
            Pulling,
            Grabbing,
            Stepping,
            PushingLever,
            PullingLever,
            GrabbingLever,
            Respawning
        }

        /// <summary>
        /// Maps to the visibility of m2DObject, the sprite currently shown. That sprite changes as
        /// animations switch, so this reports and sets only the current clip's visibility.
        /// </summary>
        public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        /// <summary>
        /// Ground speed snaps to this whenever walking starts or reverses direction.
        /// </summary>
        private const float MinMovementSpeed = 7;
        /// <summary>
        /// Upper limit on horizontal speed on the ground and in the air, and the relative speed at
        /// which the walk animation gives way to running.
        /// </summary>
        private const float MaxMovementSpeed = 17;
        /// <summary>
        /// Vertical speed held for the whole of a jump, pointed along the sign of local gravity.
        /// </summary>
        private const float JumpSpeed = 9;
        /// <summary>
        /// Falling speed gained per second. Update also uses this value, 30, as extra reach when
        /// deciding whether a lever is close enough to grab.
        /// </summary>
        private const float FallAcceleration = 30;
        /// <summary>
        /// Falling stops accelerating once its speed is at or beyond this magnitude; the check runs
        /// before the add, so one frame can pass it, e.g. 8.9 + 30 * 0.016 = 9.38.
        /// </summary>
        private const float MaxFallingSpeed = 9;
        /// <summary>
        /// Vertical travel a jump must cover before a contact may end it; touches before that point
        /// leave the character Jumping.
        /// </summary>
        private const float JumpingDistanceThreshold = 50;
        /// <summary>
        /// Ground acceleration and in-air slowdown per second. Update also uses this value, 15, as
        /// an offset for where the character stands next to a lever.
        /// </summary>
        private const float XAcceleration = 15;
        /// <summary>
        /// Horizontal acceleration per second while the player steers in the air.
        /// </summary>
        private const float InAirXAcceleration = 60;
        private const float InAirAutoXAcceleration = 15;
        /// <summary>
        /// Speed given to both the character and the pushed object while pushing or pulling.
        /// </summary>
        private const float PushVelocity = 7;
        /// <summary>
        /// Speed of the automatic Stepping walk toward a push or lever position.
        /// </summary>
        private const float PushSteppingVelocity = 3;

        /// <summary>
        /// Seconds into the 0.6-second gravity blend; any value of 0.6 or more means no blend is
        /// running. Jump and a grounded Invert set 0.599 so the next frame completes the change
        /// almost at once, while Invert in mid-air sets 0 so the blend spreads over the full 0.6 s.
        /// </summary>
        private float mGravChangeTime = .6f;

        /// <summary>
        /// Sprite sheets and sounds are fetched by resource key once, when the class is first used,
        /// and are shared by all instances.
        /// </summary>
        private static readonly SpriteSheet DeadSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Dead");
        private static readonly SpriteSheet RespawnSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Respawn");
        private static readonly SpriteSheet RunSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Run");
        private static readonly SpriteSheet RunStopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-RunStop");
        private static readonly SpriteSheet FlipLiftSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-FlipLift");
        private static readonly SpriteSheet FlipLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-FlipLoop");
        private static readonly SpriteSheet FlipLandSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-FlipLand");
        private static readonly SpriteSheet IdleSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Idle");
        private static readonly SpriteSheet WalkLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-WalkLoop");
        private static readonly SpriteSheet Walk2RunSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Walk2Run");
        private static readonly SpriteSheet PushStartSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-PushStart");
        private static readonly SpriteSheet PushLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-PushLoop");
        private static readonly SpriteSheet PullLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-PullLoop");
        private static readonly SpriteSheet Push2IdleSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Push2Idle");
        private static readonly SpriteSheet Pull2IdleSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Pull2Idle");
        private static readonly SpriteSheet Push2PullSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Push2Pull");
        private static readonly SpriteSheet Pull2PushSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-Pull2Push");
        private static readonly SpriteSheet UseFailSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-UseFail");
        private static readonly SpriteSheet PullLeverEndSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-PullLeverEnd");
        private static readonly SpriteSheet PullLeverGrabSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-PullLeverGrab");
        private static readonly SpriteSheet PullLeverPullSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Girl-PullLeverPull");

        private static readonly SoundEffect FlipSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catFlip");
        private static readonly SoundEffect RespawnSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catRespawn");
        private static readonly SoundEffect DeadSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catDead");

        /// <summary>
        /// Built from the sheets above in the constructor; IdleAnimation is the sprite that the
        /// base class created.
        /// </summary>
        private static UeAnimatedSprite DeadAnimation;
        private static UeAnimatedSprite RespawnAnimation;
        private static UeAnimatedSprite RunAnimation;
        private static UeAnimatedSprite RunStopAnimation;
        private static UeAnimatedSprite FlipLiftAnimation;
        private static UeAnimatedSprite FlipLoopAnimation;
        private static UeAnimatedSprite FlipLandAnimation;
        private static UeAnimatedSprite IdleAnimation;
        private static UeAnimatedSprite WalkLoopAnimation;
        private static UeAnimatedSprite Walk2RunAnimation;
        private static UeAnimatedSprite PushStartAnimation;
        private static UeAnimatedSprite PushLoopAnimation;
        private static UeAnimatedSprite PullLoopAnimation;
        private static UeAnimatedSprite Push2IdleAnimation;
        private static UeAnimatedSprite Pull2IdleAnimation;
        private static UeAnimatedSprite Push2PullAnimation;
        private static UeAnimatedSprite Pull2PushAnimation;
        private static UeAnimatedSprite UseFailAnimation;
        private static UeAnimatedSprite PullLeverEndAnimation;
        private static UeAnimatedSprite PullLeverGrabAnimation;
        private static UeAnimatedSprite PullLeverPullAnimation;

        /// <summary>
        /// Current behaviour state. SetState also records mPreviousState, but Jump and Invert
        /// assign this field directly and do not update the previous state.
        /// </summary>
        private GirlCharState mState;

        private Vector2 mMovementDirection;
        /// <summary>
        /// The setter normalizes its input, so callers must pass a nonzero vector; normalizing a
        /// zero vector yields NaN components. OnCollision writes the field directly with a vector
        /// scaled to X = 1 instead of unit length.
        /// </summary>
        public override Vector2 MovementDirection
        {
            get { return mMovementDirection; }
            set { mMovementDirection = value; mMovementDirection.Normalize(); }
        }
        /// <summary>
        /// Signed vertical distance covered since the jump started, summed from frame-to-frame
        /// changes in Position.Y.
        /// </summary>
        private float mJumpingDistance;

        /// <summary>
        /// Physics of the active plane, captured in the constructor and used for raycasts and for
        /// setting plane gravity in Reset.
        /// </summary>
        private UePxPhysicsSystemFp mPhysicsSystem;

        /// <summary>
        /// Position at the end of the previous Update, used to measure jump travel.
        /// </summary>
        private Vector2 mOldPosition;

        /// <summary>
        /// Blocks jumping until the jump key has been released once. Reset sets it to true, so a
        /// key still held at reset does not trigger a jump.
        /// </summary>
        private bool mWasSpaceDown;

        /// <summary>
        /// Speed along mMovementDirection on the ground; in the air it is used as the plain X
        /// component of velocity.
        /// </summary>
        private float mXVelocity;
        /// <summary>
        /// Vertical velocity while Falling, built up by FallAcceleration.
        /// </summary>
        private float mFallingYVelocity;

        /// <summary>
        /// Velocity added to the actor at the end of every Update. The sign of Y says which way is
        /// down; it decides landing sides, sprite facing and orientation. mStartLocalGravity and
        /// mTargetLocalGravity are the endpoints of the blend that a flip runs.
        /// </summary>
        private Vector2 mLocalGravity;
        private Vector2 mStartLocalGravity;
        private Vector2 mTargetLocalGravity;

        /// <summary>
        /// Holds the actor at TargetAngle: 0 or pi in the air, or the platform's angle (plus pi
        /// when upside down) on a platform.
        /// </summary>
        private UePxJoint mFixedAngleJoint;

        /// <summary>
        /// Platform stood on; its velocity is added to the walking velocity. It is cleared on
        /// jumping, falling and reset.
        /// </summary>
        private IWalkablePlatform mCurrentPlatform;
        /// <summary>
        /// False while dead or respawning.
        /// </summary>
        public override bool IsAlive
        {
            get { return mState != GirlCharState.Respawning; }
        }

        /// <summary>
        /// Last nonzero horizontal input direction. GetMovementMultiplier updates these flags as a
        /// side effect, and they decide sprite facing and the sign of push velocity.
        /// </summary>
        private bool mWasMovingLeft;
        private bool mWasMovingRight;

        /// <summary>
        /// The first shape is the one the base constructor created; the second is added in the
        /// constructor.
        /// </summary>
        private UePxShape mVerticalShape;
        private UePxShape mHorizontalShape;

        public override bool Falling
        {
            get { return mState == GirlCharState.Falling; }
        }

        /// <summary>
        /// True for both pushing and pulling; grabbing without moving does not count.
        /// </summary>
        public override bool Pushing
        {
            get
            {
                return mState == GirlCharState.Pushing ||
                    mState == GirlCharState.Pulling;
            }
        }

        /// <summary>
        /// Object being approached or held; set when Stepping toward a pushable begins and cleared
        /// when the action button is released.
        /// </summary>
        private PushableObject mObjectToBePushed;
        public override PushableObject ObjectBeingPushed
        {
            get { return mObjectToBePushed; }
        }

        /// <summary>
        /// Target X for the Stepping walk, and its speed. The sign of mSteppingVelocity also
        /// records the object's side: it is negative when the object lies to the right. Input with
        /// that same sign moves away from the object and so means pulling.
        /// </summary>
        private float mSteppingTarget;
        private float mSteppingVelocity;
        /// <summary>
        /// State entered once Stepping reaches its target: Grabbing for pushables, GrabbingLever
        /// for levers.
        /// </summary>
        private GirlCharState mStateAfterStepping;

        /// <summary>
        /// Last pushable and lever touched. They stay set after contact ends, so Update checks the
        /// distance again before using them.
        /// </summary>
        private PushableObject mCandidatePushableObject;
        private Lever mCandidateLever;

        /// <summary>
        /// Distance joint linking the actor to the held object; created when Stepping ends in
        /// Grabbing, destroyed on release and in Reset.
        /// </summary>
        private UePxJoint mPushingDistanceJoint;

        /// <summary>
        /// Set by OnTransitionAnimationEnded when the push-start or lever-grab clip ends. Pushing,
        /// pulling and lever pulling cannot start until it is true.
        /// </summary>
        private bool mTransitionAnimationFinished;
        private GirlCharState mPreviousState;

        public override bool Jumping
        {
            get { return mState == GirlCharState.Jumping; }
        }

        private Lever mLeverToBeSwitched;

        /// <summary>
        /// Exposes only the vertical component of the local gravity offset.
        /// </summary>
        public override float LocalGravity
        {
            get { return mLocalGravity.Y; }
        }

        /// <summary>
        /// Scratch flag: cleared before each batch of floor raycasts and set by FloorCheckCallback
        /// when any ray hits another game object.
        /// </summary>
        private bool mCollision;

        /// <summary>
        /// Builds every animation hidden, on the idle sprite's layer, with a centered pivot, then
        /// hooks collisions and resets. mPhysicsSystem must be assigned before Reset, which writes
        /// its gravity. The fixed-angle joint is created after Reset, which is why Reset checks
        /// that joint for null.
        /// </summary>
        public GirlChar(Vector2 position)
            : base(position, IdleSpriteSheet, true, 35, 1f,
                new Vector2(0f, 46f), ActorType.Dynamic)
        {
            Position = position;

            IdleAnimation = (UeAnimatedSprite)m2DObject; // Reuse the UeAnimatedSprite from base class
            // Sheets created with true here get no end handler; those created with false mostly
            // hook OnAnimationEnded to choose what plays next.
            RunAnimation = UeAnimatedSprite.CreateSpriteSheet(RunSpriteSheet, true);
            RunAnimation.Layer = m2DObject.Layer;
            RunAnimation.Visible = false;
            RunAnimation.CenterPivot();
            RunStopAnimation = UeAnimatedSprite.CreateSpriteSheet(RunStopSpriteSheet, false);
            // Run-stop, push-to-idle, pull-to-idle and use-fail clips all return to idle when they
            // end.
            RunStopAnimation.OnAnimationEnded += TransitioningToIdle;
            RunStopAnimation.Layer = m2DObject.Layer;
            RunStopAnimation.Visible = false;
            RunStopAnimation.CenterPivot();
            DeadAnimation = UeAnimatedSprite.CreateSpriteSheet(DeadSpriteSheet, false);
            // The death clip ending sets the game-over flag; Update does nothing else while this
            // clip shows.
            DeadAnimation.OnAnimationEnded += DeadAnimationEnded;
            DeadAnimation.Layer = m2DObject.Layer;
            DeadAnimation.Visible = false;
            DeadAnimation.CenterPivot();
            RespawnAnimation = UeAnimatedSprite.CreateSpriteSheet(RespawnSpriteSheet, false);
            // The respawn clip ending returns control through OnRespawnEnded.
            RespawnAnimation.OnAnimationEnded += OnRespawnEnded;
            RespawnAnimation.Layer = m2DObject.Layer;
            RespawnAnimation.Visible = false;
            RespawnAnimation.CenterPivot();
            FlipLiftAnimation = UeAnimatedSprite.CreateSpriteSheet(FlipLiftSpriteSheet, false);
            // Lift ending snaps the body upright or upside down for the current gravity, then
            // loops the flip clip.
            FlipLiftAnimation.OnAnimationEnded += OnFlipLiftEnded;
            FlipLiftAnimation.Layer = m2DObject.Layer;
            FlipLiftAnimation.Visible = false;
            FlipLiftAnimation.CenterPivot();
            FlipLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(FlipLoopSpriteSheet, true);
            FlipLoopAnimation.Layer = m2DObject.Layer;
            FlipLoopAnimation.Visible = false;
            FlipLoopAnimation.CenterPivot();
            FlipLandAnimation = UeAnimatedSprite.CreateSpriteSheet(FlipLandSpriteSheet, false);
            // Landing ending picks idle or run from current input.
            FlipLandAnimation.OnAnimationEnded += OnFlipLandEnded;
            FlipLandAnimation.Layer = m2DObject.Layer;
            FlipLandAnimation.Visible = false;
            FlipLandAnimation.CenterPivot();
            WalkLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(WalkLoopSpriteSheet, true);
            WalkLoopAnimation.Layer = m2DObject.Layer;
            WalkLoopAnimation.Visible = false;
            WalkLoopAnimation.CenterPivot();
            PushStartAnimation = UeAnimatedSprite.CreateSpriteSheet(PushStartSpriteSheet, false);
            // Push-start and lever-grab clips only raise mTransitionAnimationFinished; Update
            // reads that flag to move on.
            PushStartAnimation.OnAnimationEnded += OnTransitionAnimationEnded;
            PushStartAnimation.Layer = m2DObject.Layer;
            PushStartAnimation.Visible = false;
            PushStartAnimation.CenterPivot();
            PushLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(PushLoopSpriteSheet, true);
            PushLoopAnimation.Layer = m2DObject.Layer;
            PushLoopAnimation.Visible = false;
            PushLoopAnimation.CenterPivot();
            Walk2RunAnimation = UeAnimatedSprite.CreateSpriteSheet(Walk2RunSpriteSheet, false);
            // The walk-to-run clip hands over to the looping run clip.
            Walk2RunAnimation.OnAnimationEnded += OnWalk2RunEnded;
            Walk2RunAnimation.Layer = m2DObject.Layer;
            Walk2RunAnimation.Visible = false;
            Walk2RunAnimation.CenterPivot();
            PullLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(PullLoopSpriteSheet, true);
            PullLoopAnimation.Layer = m2DObject.Layer;
            PullLoopAnimation.Visible = false;
            PullLoopAnimation.CenterPivot();
            Push2IdleAnimation = UeAnimatedSprite.CreateSpriteSheet(Push2IdleSpriteSheet, false);
            Push2IdleAnimation.OnAnimationEnded += TransitioningToIdle;
            Push2IdleAnimation.Layer = m2DObject.Layer;
            Push2IdleAnimation.Visible = false;
            Push2IdleAnimation.CenterPivot();
            Pull2IdleAnimation = UeAnimatedSprite.CreateSpriteSheet(Pull2IdleSpriteSheet, false);
            Pull2IdleAnimation.OnAnimationEnded += TransitioningToIdle;
            Pull2IdleAnimation.Layer = m2DObject.Layer;
            Pull2IdleAnimation.Visible = false;
            Pull2IdleAnimation.CenterPivot();
            Push2PullAnimation = UeAnimatedSprite.CreateSpriteSheet(Push2PullSpriteSheet, false);
            // Push-to-pull and pull-to-push clips end in the matching loop clip.
            Push2PullAnimation.OnAnimationEnded += Push2PullEnded;
            Push2PullAnimation.Layer = m2DObject.Layer;
            Push2PullAnimation.Visible = false;
            Push2PullAnimation.CenterPivot();
            Pull2PushAnimation = UeAnimatedSprite.CreateSpriteSheet(Pull2PushSpriteSheet, false);
            Pull2PushAnimation.OnAnimationEnded += Pull2PushEnded;
            Pull2PushAnimation.Layer = m2DObject.Layer;
            Pull2PushAnimation.Visible = false;
            Pull2PushAnimation.CenterPivot();
            UseFailAnimation = UeAnimatedSprite.CreateSpriteSheet(UseFailSpriteSheet, false);
            UseFailAnimation.OnAnimationEnded += TransitioningToIdle;
            UseFailAnimation.Layer = m2DObject.Layer;
            UseFailAnimation.Visible = false;
            UseFailAnimation.CenterPivot();
            // Lever end and lever pull clips have no end handler; Update decides what follows
            // them.
            PullLeverEndAnimation = UeAnimatedSprite.CreateSpriteSheet(PullLeverEndSpriteSheet, false);
            PullLeverEndAnimation.Layer = m2DObject.Layer;
            PullLeverEndAnimation.Visible = false;
            PullLeverEndAnimation.CenterPivot();
            PullLeverGrabAnimation = UeAnimatedSprite.CreateSpriteSheet(PullLeverGrabSpriteSheet, false);
            PullLeverGrabAnimation.OnAnimationEnded += OnTransitionAnimationEnded;
            PullLeverGrabAnimation.Layer = m2DObject.Layer;
            PullLeverGrabAnimation.Visible = false;
            PullLeverGrabAnimation.CenterPivot();
            PullLeverPullAnimation = UeAnimatedSprite.CreateSpriteSheet(PullLeverPullSpriteSheet, false);
            PullLeverPullAnimation.Layer = m2DObject.Layer;
            PullLeverPullAnimation.Visible = false;
            PullLeverPullAnimation.CenterPivot();

            // Contacts from the actor drive landing, platform adoption and candidate detection.
            Actor.OnCollision += OnCollision;
            mPhysicsSystem = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem;
            Reset();

            // Created only after Reset, so the first Reset sees a null joint and skips setting its
            // angle.
            mFixedAngleJoint = Actor.AddFixedAngleJoint();

            // The first shape is the one made by the base constructor.
            mVerticalShape = Actor.Shapes[0];
            
            // Second, wider body shape of 65 by 130 offset 19 units up.
            mHorizontalShape = Actor.AddShape(65, 130, 1f, new Vector2(0f, -19f));
        }

        private void OnTransitionAnimationEnded(object sender, EventArgs e)
        {
            mTransitionAnimationFinished = true;
        }

        /// <summary>
        /// Returns the character to rest. IgnoreGravity is turned on because gravity is applied by
        /// hand through mLocalGravity, set here to (0, 3). Plane gravity is set to (0, 9.8), which
        /// affects every other body in that plane. If Die has put the state at Respawning, that
        /// state is kept and the respawn clip plays until OnRespawnEnded; otherwise the state
        /// becomes Neutral with the idle clip.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            Actor.ResetMovement();
            Actor.FixedRotation = false;
            Actor.Orientation = 0f;
            Actor.Restitution = 0f;
            Actor.LinearVelocity = Vector2.Zero;
            if (mFixedAngleJoint != null)
            {
                mFixedAngleJoint.TargetAngle = 0f;
            }
            Actor.CCDEnabled = true;
            Actor.IgnoreGravity = true;
            mPhysicsSystem.Gravity = new Vector2(0, 9.8f);
            mLocalGravity = new Vector2(0f, 3f);
            mTargetLocalGravity = mLocalGravity;
            mCurrentPlatform = null;
            mWasSpaceDown = true;
            UeAnimatedSprite newAnimation;
            if (mState == GirlCharState.Respawning)
            {
                newAnimation = RespawnAnimation;
                GameManager.Instance.PlaySfx(RespawnSfx);
            }
            else
            {
                newAnimation = IdleAnimation;
                SetState(GirlCharState.Neutral);
            }
            // Switches only when the chosen clip is not already showing.
            if (newAnimation != null && !newAnimation.Equals(m2DObject))
            {
                SwitchAnimation(newAnimation);
            }
            // Clears any horizontal mirroring left from before.
            newAnimation.FlipEffect = SpriteEffects.None;
            // Releases a push link left over from grabbing.
            if (mPushingDistanceJoint != null)
            {
                mPushingDistanceJoint.Destroy();
            }
            mWasMovingLeft = false;
            mWasMovingRight = false;
        }

        /// <summary>
        /// Every state change made through here keeps the previous state, which Update uses to hold
        /// facing after a grab ends.
        /// </summary>
        private void SetState(GirlCharState state)
        {
            mPreviousState = mState;
            mState = state;
        }

        /// <summary>
        /// Each animation field has to be moved here, or that clip would draw on the old layer once
        /// switched in.
        /// </summary>
        public override void SetLayer(UeLayer2D layer)
        {
            RunAnimation.Layer = layer;
            RunStopAnimation.Layer = layer;
            DeadAnimation.Layer = layer;
            RespawnAnimation.Layer = layer;
            FlipLiftAnimation.Layer = layer;
            FlipLoopAnimation.Layer = layer;
            FlipLandAnimation.Layer = layer;
            IdleAnimation.Layer = layer;
            Walk2RunAnimation.Layer = layer;
            WalkLoopAnimation.Layer = layer;
            PushStartAnimation.Layer = layer;
            PushLoopAnimation.Layer = layer;
            PullLoopAnimation.Layer = layer;
            Push2IdleAnimation.Layer = layer;
            Pull2IdleAnimation.Layer = layer;
            Push2PullAnimation.Layer = layer;
            Pull2PushAnimation.Layer = layer;
            UseFailAnimation.Layer = layer;
            PullLeverEndAnimation.Layer = layer;
            PullLeverGrabAnimation.Layer = layer;
            PullLeverPullAnimation.Layer = layer;
        }

        /// <summary>
        /// Starts a gravity flip only from a grounded state. It keeps the current X speed for air
        /// steering, negates the target gravity and sets the blend to finish on the next frame.
        /// Returning true lets Update set mWasSpaceDown, so holding the key cannot repeat the jump.
        /// </summary>
        public override bool Jump(ControllableChar.JumpParams jparams)
        {
            if(mState != GirlCharState.Falling && mState != GirlCharState.Jumping)
            {
                mState = GirlCharState.Jumping;
                mJumpingDistance = 0f;
                mXVelocity = Actor.LinearVelocity.X;
                mStartLocalGravity = mLocalGravity;
                mTargetLocalGravity *= -1f;
                mGravChangeTime = .599f;
                GameManager.Instance.PlaySfx(FlipSfx);
                mCurrentPlatform = null;
                return true;
            }
            return false; // no op
        }

        /// <summary>
        /// Flips gravity from any state. If already airborne, the blend restarts at 0 and runs the
        /// full 0.6 s, starting from the current, possibly half-blended gravity; from the ground it
        /// finishes next frame, like Jump.
        /// </summary>
        public void Invert()
        {
            mGravChangeTime = 0f;
            if(mState != GirlCharState.Jumping && mState != GirlCharState.Falling)
            {
                mGravChangeTime = .599f;
            }

            mState = GirlCharState.Jumping;
            mJumpingDistance = 0f;
            mStartLocalGravity = mLocalGravity;
            mTargetLocalGravity *= -1f;
            mCurrentPlatform = null;
        }

        /// <summary>
        /// Pull-to-push ending starts the push loop; the push-to-pull handler below mirrors this.
        /// </summary>
        private void Pull2PushEnded(object sender, EventArgs e)
        {
            SwitchAnimation(PushLoopAnimation);
        }

        private void Push2PullEnded(object sender, EventArgs e)
        {
            SwitchAnimation(PullLoopAnimation);
        }

        /// <summary>
        /// After respawning the character is Neutral and shows the run clip; the base
        /// OnRespawnEnded is then called.
        /// </summary>
        private void OnRespawnEnded(object sender, EventArgs e)
        {
            SwitchAnimation(RunAnimation);
            SetState(GirlCharState.Neutral);
            OnRespawnEnded();
        }

        private void DeadAnimationEnded(object sender, EventArgs e)
        {
            GameManager.Instance.IsGameOver = true;
        }

        private void TransitioningToIdle(object sender, EventArgs e)
        {
            SwitchAnimation(IdleAnimation);
        }

        private void OnWalk2RunEnded(object sender, EventArgs e)
        {
            SwitchAnimation(RunAnimation);
        }

        /// <summary>
        /// Orientation is set to 0 for positive gravity and pi for negative. The joint is disabled
        /// while the body's angle is set directly, then re-enabled already holding that angle.
        /// </summary>
        private void OnFlipLiftEnded(object sender, EventArgs e)
        {
            mFixedAngleJoint.Enabled = false;
            Actor.Orientation = mLocalGravity.Y > 0f ? 0f : MathHelper.Pi;
            mFixedAngleJoint.TargetAngle = Actor.Orientation;
            mFixedAngleJoint.Enabled = true;
            SwitchAnimation(FlipLoopAnimation);
        }

        /// <summary>
        /// Reading input here also refreshes the facing flags.
        /// </summary>
        private void OnFlipLandEnded(object sender, EventArgs e)
        {
            if (GetMovementMultiplier() == 0f)
            {
                SwitchAnimation(IdleAnimation);
            }
            else
            {
                SwitchAnimation(RunAnimation);
            }
        }

        /// <summary>
        /// Lands the character: Neutral state and the landing clip, whose end handler picks idle or
        /// run.
        /// </summary>
        private void JumpEnded()
        {
            SetState(GirlCharState.Neutral);
            SwitchAnimation(FlipLandAnimation);
        }

        /// <summary>
        /// Counts a hit only when it belongs to a game object other than this character; hits with
        /// no actor are ignored.
        /// </summary>
        private void FloorCheckCallback(object sender, RayCastResultEventArgs args)
        {
            if (args.Actor == null) return; 

            CollidableGameObject obj = CollidableGameObject.GetActorObject(args.Actor);
            if (obj != null && obj != this)
            {
                mCollision = true;
            }
        }

        /// <summary>
        /// Contact handling, checked in order: wall contacts stop horizontal speed; floor-like
        /// contacts may end a jump or fall and adopt a platform, then return; other contacts may
        /// record a pushable or a lever candidate.
        /// </summary>
        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            CollidableGameObject cgo = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
            // Contacts with bodies that are not game objects, or whose collision is disabled, are
            // ignored.
            if (cgo != null && cgo.Actor.CollisionEnabled)
            {
                // Check if there is an horizontal collision
                if (args.ContactNormal != null && FlipperUtils.IsCollidingWithVerticalWall((Vector2)args.ContactNormal))
                {
                    // Zeroing speed means walking starts over at MinMovementSpeed next frame,
                    // because sign 0 differs from the input's sign; e.g. hitting a wall at 17 then
                    // still holding right gives 7 plus acceleration.
                    mXVelocity = 0f;
                }

                // Floor-like contact: a walkable platform with a horizontal surface normal or no
                // normal, or a pushable with a horizontal surface normal. Since && binds tighter
                // than ||, each clause stands alone.
                if (cgo is IWalkablePlatform && (args.ContactNormal != null && 
                    FlipperUtils.IsCollidingWithHorizalWall((Vector2)args.ContactNormal) || args.ContactNormal == null) ||
                    cgo is PushableObject && FlipperUtils.IsCollidingWithHorizalWall(((Vector2)args.ContactNormal)))
                {
                    if (args.CollisionEventType == UeCollisionEventType.Colliding)
                    {
                        // A jump lands only after covering more than 50 units, so contacts near
                        // the start of the jump do not end it.
                        if (mState == GirlCharState.Jumping && Math.Abs(mJumpingDistance) > JumpingDistanceThreshold)
                        {
                            JumpEnded();
                        }
                        else if (mState == GirlCharState.Falling && 
                            (cgo.Position.Y >= Position.Y && mLocalGravity.Y > 0f || 
                                cgo.Position.Y < Position.Y && mLocalGravity.Y < 0f))
                        {
                            if (args.ContactNormal != null)
                            {
                                SetState(GirlCharState.Neutral);
                                SwitchAnimation(FlipLandAnimation);
                            }
                        }
                    }
                    else if (args.CollisionEventType == UeCollisionEventType.CollisionEnd)
                    {
                        // When contact ends late in a jump, three rays probe for a floor within
                        // reach along gravity and end the jump if one hits.
                        if(mState == GirlCharState.Jumping && Math.Abs(mJumpingDistance) > JumpingDistanceThreshold)
                        {
                            Vector2 gravityDirection = mLocalGravity;
                            gravityDirection.Normalize();
                            mCollision = false;

                            // We should avoid this stuff if actually is in the platform
                            for (int i = 0; i < 3; i++)
                            {
                                // The offsets are -23, 0 and +23 times the facing sign; flipping
                                // the sign only reverses their order, e.g. at X = 100 the rays sit
                                // at 77, 100 and 123 either way.
                                float direction = ((int)m2DObject.FlipEffect & (int)SpriteEffects.FlipHorizontally) != 0 ? -1 : 1;
                                float x = Position.X + (23 * i - 23) * direction;
                                // Each ray runs from 75 to 120 units along the gravity direction
                                // from the character's center.
                                mPhysicsSystem.Raycast(new Vector2(x, Position.Y) + 75f * gravityDirection, 
                                    new Vector2(x, Position.Y) + 120f * gravityDirection, FloorCheckCallback, Actor);
                            }
                            if (mCollision == true)
                            {
                                JumpEnded();
                            }
                        }
                    }

                    // The platform is adopted only while jumping or on a Colliding contact, and only
                    // when it lies on the gravity side of the character.
                    if ((mState == GirlCharState.Jumping || 
                        args.CollisionEventType == UeCollisionEventType.Colliding) && 
                        (mLocalGravity.Y > 0f ? cgo.Position.Y > Position.Y : cgo.Position.Y < Position.Y))
                    {
                        var platform = cgo as IWalkablePlatform;
                        // Scaling by 1/X makes the X component 1, so horizontal speed equals
                        // mXVelocity on a slope; e.g. (0.8, 0.6) becomes (1, 0.75), and mXVelocity
                        // 10 gives velocity (10, 7.5).
                        mMovementDirection = platform.MovementDirection *
                            new Vector2(1f / platform.MovementDirection.X);
                        // Upside down, the character stands at the platform angle plus pi.
                        float platformAngle = platform.Angle + (mLocalGravity.Y > 0f ? 0f : MathHelper.Pi);
                        // A difference of pi or more while moving toward gravity, as in landing
                        // after a flip, snaps the body to the new angle at once with the joint
                        // disabled. Otherwise only the joint target changes and the joint turns
                        // the body.
                        if (MathHelper.Distance(platformAngle, mFixedAngleJoint.TargetAngle) >= MathHelper.Pi &&
                            Math.Sign(Actor.LinearVelocity.Y) == Math.Sign(mLocalGravity.Y))
                        {
                            mFixedAngleJoint.Enabled = false;
                            Actor.Orientation = platformAngle;
                            mFixedAngleJoint.TargetAngle = platformAngle;
                            mFixedAngleJoint.Enabled = true;
                        }
                        else
                        {
                            mFixedAngleJoint.TargetAngle = platformAngle;
                        }
                        mCurrentPlatform = platform;
                    }
                    // Floor-like contacts never become push or lever candidates.
                    return;
                }
                else if(mState != GirlCharState.Pushing && mState != GirlCharState.Pulling &&
                    mState != GirlCharState.Grabbing && mState != GirlCharState.Stepping)
                {
                    if (args.CollisionEventType == UeCollisionEventType.Colliding ||
                        args.CollisionEventType == UeCollisionEventType.AboutToCollide)
                    {
                        if (cgo is PushableObject)
                        {
                            mCandidatePushableObject = cgo as PushableObject;
                            return;
                        }
                    }
                }
                // The lever check reads mStateAfterStepping, not mState, for PushingLever; a lever
                // touched while grabbing, pulling or stepping toward one is ignored.
                if (mStateAfterStepping != GirlCharState.PushingLever &&
                    mState != GirlCharState.PullingLever &&
                    mState != GirlCharState.GrabbingLever &&
                    mState != GirlCharState.Stepping)
                {
                    if (args.CollisionEventType == UeCollisionEventType.Colliding ||
                        args.CollisionEventType == UeCollisionEventType.AboutToCollide)
                    {
                        if (cgo is Lever)
                        {
                            mCandidateLever = cgo as Lever;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Freezes the character in Respawning with the death clip; Update keeps velocity at zero,
        /// and the clip's end sets game over.
        /// </summary>
        public override void Die()
        {
            base.Die();
            SetState(GirlCharState.Respawning);
            SwitchAnimation(DeadAnimation);
            GameManager.Instance.PlaySfx(DeadSfx);
        }

        /// <summary>
        /// This override does nothing, so calls through the base type leave mXVelocity as it is.
        /// </summary>
        public override void ResetXVelocity()
        {
            return;
        }

        /// <summary>
        /// Per-frame order matters: input, gravity blend, starting or ending interactions, fall
        /// detection, jump input, per-state velocity (later blocks overwrite earlier ones),
        /// animation choice, facing, the local gravity offset, a raycast floor check, then storing
        /// the position.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (UpdateEnabled)
            {
                // If the girl is respawning skip update.
                if (mState == GirlCharState.Respawning)
                {
                    // While respawning, velocity is held at zero; all other logic sits in the else
                    // branch, so the rest of the frame is skipped with either clip.
                    Actor.LinearVelocity = Vector2.Zero;

                    if (m2DObject == DeadAnimation)
                    {
                        return;
                    }
                }
                else
                {
                    // Input is read once here; GetMovementMultiplier also refreshes the facing
                    // flags.
                    float movementMultiplier = GetMovementMultiplier();
                    bool actionButtonDown = IsActionButtonDown();

                    if (mGravChangeTime < .6f)
                    {
                        // Milliseconds is the whole-millisecond part of the frame time, so a 16.6
                        // ms frame adds 0.016.
                        mGravChangeTime += gameTime.ElapsedGameTime.Milliseconds * .001f;

                        // Linear blend by elapsed fraction; e.g. starting from 0 with gravity
                        // going from (0, 3) to (0, -3), one 16 ms frame gives a fraction of 0.0267
                        // and gravity (0, 2.84).
                        mLocalGravity = Vector2.Lerp(mStartLocalGravity, mTargetLocalGravity, mGravChangeTime / .6f);

                        // From halfway through the blend onward, the lift clip is requested.
                        if(mGravChangeTime >= .3f)
                        {
                            SwitchAnimation(FlipLiftAnimation);
                        }
                    }

                    // Grabbing a pushable needs Neutral, the action button and horizontal overlap:
                    // centers closer than the two half widths minus 20; with widths 70 and 100
                    // that is within 65 units.
                    if (mState == GirlCharState.Neutral && actionButtonDown &&
                        mCandidatePushableObject != null &&
                        MathHelper.Distance(Position.X,
                            mCandidatePushableObject.Position.X) <=
                        Width * .5f + mCandidatePushableObject.Width * .5f - 20f)
                    {
                        SwitchAnimation(PushStartAnimation);
                        mTransitionAnimationFinished = false;
                        mObjectToBePushed = mCandidatePushableObject;
                        SetState(GirlCharState.Stepping);
                        // The character steps back to stand just beside the object, overlapping it
                        // by 25; e.g. object at X 300, width 100, own width 70 gives target 300 -
                        // 50 - 35 + 25 = 240, reached by walking left at 3.
                        if (mObjectToBePushed.Position.X > Position.X)
                        {
                            mSteppingTarget = mObjectToBePushed.Position.X -
                                mObjectToBePushed.Width * .5f - Width * .5f + 25f;
                            mSteppingVelocity = -PushSteppingVelocity;
                        }
                        else
                        {
                            mSteppingTarget = mObjectToBePushed.Position.X +
                                mObjectToBePushed.Width * .5f + Width * .5f - 25f;
                            mSteppingVelocity = PushSteppingVelocity;
                        }
                        mStateAfterStepping = GirlCharState.Grabbing;
                    }
                    // Lever reach is the two half widths plus FallAcceleration, i.e. 30 extra
                    // units.
                    if (mState == GirlCharState.Neutral && actionButtonDown &&
                        mCandidateLever != null &&
                        MathHelper.Distance(Position.X,
                            mCandidateLever.Position.X) <=
                        Width * .5f + mCandidateLever.Width * .5f + FallAcceleration)
                    {
                        SwitchAnimation(PullLeverGrabAnimation);
                        mTransitionAnimationFinished = false;
                        mLeverToBeSwitched = mCandidateLever;
                        SetState(GirlCharState.Stepping);
                        // A lever to the right gives a target past its far side; e.g. lever at
                        // 500, width 40, own width 70 gives 500 + 20 + 35 + 15 = 570, walked to at
                        // +3.
                        if (mLeverToBeSwitched.Position.X > Position.X)
                        {
                            mSteppingTarget = mLeverToBeSwitched.Position.X +
                                mLeverToBeSwitched.Width * .5f + Width * .5f + XAcceleration;
                            mSteppingVelocity = PushSteppingVelocity;
                        }
                        else
                        {
                            mSteppingTarget = mLeverToBeSwitched.Position.X -
                                mLeverToBeSwitched.Width * .5f + Width * .5f - XAcceleration;
                            mSteppingVelocity = -PushSteppingVelocity;
                        }
                        mStateAfterStepping = GirlCharState.GrabbingLever;
                    }
                    if (mState == GirlCharState.Pushing || mState == GirlCharState.Pulling ||
                        mState == GirlCharState.Grabbing)
                    {
                        // Letting go of the action button ends any hold: the matching back-to-idle
                        // clip plays, the object is dropped and the push link is destroyed.
                        if (!IsActionButtonDown())
                        {
                            if (mState == GirlCharState.Pushing || mState == GirlCharState.Grabbing)
                            {
                                SwitchAnimation(Push2IdleAnimation);
                            }
                            else
                            {
                                SwitchAnimation(Pull2IdleAnimation);
                            }
                            SetState(GirlCharState.Neutral);
                            mObjectToBePushed = null;
                            mPushingDistanceJoint.Destroy();
                        }
                    }
                    if (mState == GirlCharState.Pushing || mState == GirlCharState.Pulling)
                    {
                        // With no input, pushing or pulling pauses into Grabbing; the clip freezes
                        // and the object is told to stop.
                        if (movementMultiplier == 0f)
                        {
                            SetState(GirlCharState.Grabbing);
                            ((UeAnimatedSprite)m2DObject).Paused = true;
                            if (mObjectToBePushed != null)
                            {
                                mObjectToBePushed.StopPush();
                            }
                        }
                    }

                    // Losing all contact starts a fall, keeping the current X speed for air
                    // steering.
                    if (mState != GirlCharState.Jumping && mState != GirlCharState.Falling &&
                        !Actor.IsColliding())
                    {
                        SetState(GirlCharState.Falling);
                        SwitchAnimation(FlipLoopAnimation);
                        mFallingYVelocity = 0f;
                        mXVelocity = Actor.LinearVelocity.X;
                        mCurrentPlatform = null;
                    }

                    // Edge detection: the key must be seen up once after the last jump before it
                    // can jump again.
                    if (mWasSpaceDown && IsJumpKeyUp())
                    {
                        mWasSpaceDown = false;
                    }
                    if (IsJumpKeyDown() && mState != GirlCharState.Jumping && !mWasSpaceDown)
                    {
                        mWasSpaceDown = Jump();
                    }

                    // Grounded velocity is the platform's velocity plus the movement direction
                    // times the walking speed. The Stepping, pushing, pulling and lever blocks
                    // below overwrite it.
                    if (mState != GirlCharState.Jumping && mState != GirlCharState.Falling)
                    {
                        UpdateGroundXVelocity((float)gameTime.ElapsedGameTime.TotalSeconds);
                        Actor.LinearVelocity = (mCurrentPlatform != null ? 
                            mCurrentPlatform.Actor.LinearVelocity : Vector2.Zero) + 
                            mMovementDirection * mXVelocity;
                    }

                    if (mState == GirlCharState.Jumping)
                    {
                        // Summed every jumping frame and compared with JumpingDistanceThreshold in
                        // OnCollision.
                        mJumpingDistance += Position.Y - mOldPosition.Y;

                        UpdateJumpingXVelocity((float)gameTime.ElapsedGameTime.TotalSeconds);

                        // Vertical speed follows the sign of the current, possibly half-blended,
                        // gravity.
                        Actor.LinearVelocity = new Vector2(mXVelocity, Math.Sign(mLocalGravity.Y) * JumpSpeed);
                    }
                    if (mState == GirlCharState.Falling)
                    {
                        float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

                        // Acceleration stops once speed reaches the cap in either direction.
                        if (mFallingYVelocity < MaxFallingSpeed && mFallingYVelocity > -MaxFallingSpeed)
                        {
                            mFallingYVelocity += FallAcceleration * Math.Sign(mLocalGravity.Y) * elapsedSeconds;
                        }

                        UpdateJumpingXVelocity(elapsedSeconds);

                        Actor.LinearVelocity = new Vector2(mXVelocity, mFallingYVelocity);
                    }
                    if (mState == GirlCharState.Stepping)
                    {
                        // The velocity read here is the one just set from input, so walking in the
                        // stepping direction cancels Stepping back to Neutral.
                        if (Math.Sign(Actor.LinearVelocity.X) != 0 &&
                            Math.Sign(Actor.LinearVelocity.X) == Math.Sign(mSteppingVelocity))
                        {
                            SetState(GirlCharState.Neutral);
                        }
                        else if ((mSteppingVelocity > 0 && Position.X < mSteppingTarget) ||
                            (mSteppingVelocity < 0 && Position.X > mSteppingTarget))
                        {
                            // Keep stepping
                            Actor.LinearVelocity = new Vector2(
                                mSteppingVelocity, Actor.LinearVelocity.Y);
                        }
                        else
                        {
                            GirlCharState nextState = mStateAfterStepping; // If not pushing dont need joint

                            // Only a pushable gets a distance joint.
                            if (nextState == GirlCharState.Grabbing && mObjectToBePushed != null)
                            {
                                mPushingDistanceJoint = Actor.AddDistanceJoint(
                                    mObjectToBePushed.Actor, Vector2.Zero, Vector2.Zero);
                            }

                            SetState(mStateAfterStepping);
                        }
                    }
                    // A held object starts moving only once the push-start clip has finished and
                    // there is input; input away from the object pulls, input toward it pushes.
                    if (mState == GirlCharState.Grabbing && movementMultiplier != 0f &&
                        mTransitionAnimationFinished && mObjectToBePushed != null)
                    {
                        // If the girl is standing still and moves
                        if (Math.Sign(movementMultiplier) == Math.Sign(mSteppingVelocity))
                        {
                            StartPulling();
                        }
                        else
                        {
                            StartPushing();
                        }
                    }

                    if (mState == GirlCharState.GrabbingLever)
                    {
                        if (movementMultiplier != 0f)
                        {
                            // A lever is pulled only toward its other side: left input when it is
                            // pulled right, right input when it is not.
                            if (mLeverToBeSwitched != null &&
                                mTransitionAnimationFinished &&
                                ((movementMultiplier < 0f && mLeverToBeSwitched.PulledRight) ||
                                (movementMultiplier > 0f && !mLeverToBeSwitched.PulledRight)))
                            {
                                SwitchAnimation(PullLeverPullAnimation);
                                mLeverToBeSwitched.Switch();
                                SetState(GirlCharState.PullingLever);
                            }
                        }
                        else
                        {
                            // Without input the character stands still at the lever.
                            Actor.LinearVelocity = Vector2.Zero;
                        }
                    }

                    if (mState == GirlCharState.Pushing)
                    {
                        // Pushing and pulling move along the movement direction at 7, signed by
                        // the last input; input with the same sign as mSteppingVelocity turns
                        // pushing into pulling and the opposite sign turns pulling back into
                        // pushing.
                        Actor.LinearVelocity = mMovementDirection * 
                            (mWasMovingLeft ? -1 : 1) * PushVelocity;
                        if (Math.Sign(movementMultiplier) != 0 &&
                            Math.Sign(movementMultiplier) == Math.Sign(mSteppingVelocity))
                        {
                            StartPulling();
                        }
                    }
                    if (mState == GirlCharState.Pulling)
                    {
                        Actor.LinearVelocity = mMovementDirection *
                            (mWasMovingLeft ? -1 : 1) * PushVelocity;
                        if (Math.Sign(movementMultiplier) != 0 &&
                            Math.Sign(movementMultiplier) != Math.Sign(mSteppingVelocity))
                        {
                            StartPushing();
                        }
                    }
                    if (mState == GirlCharState.PullingLever)
                    {
                        // While the lever switches, the character drifts right at 2; when the
                        // lever reports it has stopped, the end clip plays and the state returns
                        // to GrabbingLever.
                        Actor.LinearVelocity = new Vector2(2f, 0f);
                        if (mLeverToBeSwitched != null && !mLeverToBeSwitched.Switching)
                        {
                            SwitchAnimation(PullLeverEndAnimation);
                            SetState(GirlCharState.GrabbingLever);
                        }
                    }

                    // Speed relative to the platform chooses the walk clips, so riding a moving
                    // platform still counts as standing.
                    float relativeVelocity = Actor.LinearVelocity.X -
                        (mCurrentPlatform != null ? mCurrentPlatform.Actor.LinearVelocity.X : 0f);
                    if (mState == GirlCharState.Neutral)
                    {
                        if (relativeVelocity == 0f)
                        {
                            // Standing still: a pressed action button with nothing to use plays
                            // the use-fail clip once; run stops through run-stop, and walk goes
                            // straight to idle.
                            if (actionButtonDown && m2DObject != UseFailAnimation)
                            {
                                SwitchAnimation(UseFailAnimation);
                            }
                            else if (m2DObject == RunAnimation)
                            {
                                SwitchAnimation(RunStopAnimation);
                            }
                            else if (m2DObject == WalkLoopAnimation)
                            {
                                SwitchAnimation(IdleAnimation);
                            }
                        }
                        else if (relativeVelocity != 0f)
                        {
                            // Running needs relative speed at MaxMovementSpeed; from 7 at 15 per
                            // second that takes about 0.67 s of held input.
                            if (Math.Abs(relativeVelocity) >= MaxMovementSpeed)
                            {
                                if (!m2DObject.Equals(RunAnimation) && !m2DObject.Equals(Walk2RunAnimation))
                                {
                                    SwitchAnimation(Walk2RunAnimation);
                                }
                            }
                            else
                            {
                                if (!m2DObject.Equals(WalkLoopAnimation))
                                {
                                    SwitchAnimation(WalkLoopAnimation);
                                }
                            }
                        }
                    }

                    if (mObjectToBePushed != null &&
                        (mState == GirlCharState.Grabbing
                        || mState == GirlCharState.Pushing || mState == GirlCharState.Pulling
                        || mState == GirlCharState.Stepping))
                    {
                        // While busy with an object, the sprite faces it, with the mirroring
                        // reversed when gravity is inverted.
                        if ((mObjectToBePushed.Position.X < Position.X && mLocalGravity.Y > 0f)
                            || (mObjectToBePushed.Position.X > Position.X && mLocalGravity.Y < 0f))
                        {
                            m2DObject.FlipEffect = SpriteEffects.FlipHorizontally;
                        }
                        else if ((mObjectToBePushed.Position.X > Position.X && mLocalGravity.Y > 0f)
                            || (mObjectToBePushed.Position.X < Position.X && mLocalGravity.Y < 0f))
                        {
                            m2DObject.FlipEffect = SpriteEffects.None;
                        }
                    }
                    else if (mLeverToBeSwitched != null &&
                        (mState == GirlCharState.PushingLever
                        || mState == GirlCharState.GrabbingLever
                        || mState == GirlCharState.PullingLever))
                    {
                        m2DObject.FlipEffect = SpriteEffects.FlipHorizontally;
                    }
                    else if (mPreviousState != GirlCharState.Grabbing ||
                        (mPreviousState == GirlCharState.Grabbing && movementMultiplier != 0f))
                    {
                        if((mWasMovingLeft && mLocalGravity.Y > 0f) || (mWasMovingRight && mLocalGravity.Y < 0f))
                        {
                            m2DObject.FlipEffect = SpriteEffects.FlipHorizontally;
                        }
                        else if((mWasMovingRight && mLocalGravity.Y > 0f) || (mWasMovingLeft && mLocalGravity.Y < 0f))
                        {
                            m2DObject.FlipEffect = SpriteEffects.None;
                        }
                    }

                    if (mState == GirlCharState.Jumping)
                    {
                        // In a jump the sprite is drawn upright or upside down by the sign of
                        // gravity.
                        m2DObject.Orientation = mLocalGravity.Y > 0f ? 0f : MathHelper.Pi;
                    }

                    // Apply local gravity
                    Actor.LinearVelocity += mLocalGravity;

                    // Check if the character is falling
                    if (mState != GirlCharState.Jumping && mState != GirlCharState.Falling)
                    {
                        // Second floor check for grounded states: three rays from 75 to 120 units
                        // along gravity, the same pattern as in OnCollision. If none hits another
                        // object, the character starts falling.
                        Vector2 gravityDirection = mLocalGravity;
                        gravityDirection.Normalize();
                        mCollision = false;

                        // We should avoid this stuff if actually is in the platform
                        for(int i = 0; i < 3; i ++)
                        {
                            float direction = ((int)m2DObject.FlipEffect & (int)SpriteEffects.FlipHorizontally) != 0 ? -1 : 1;
                            float x = Position.X + (23 * i - 23) * direction;
                            mPhysicsSystem.Raycast(new Vector2(x, Position.Y) + 75f * gravityDirection, 
                                new Vector2(x, Position.Y) + 120f * gravityDirection, FloorCheckCallback, Actor);
                        }
                        if (mCollision == false)
                        {
                            SetState(GirlCharState.Falling);
                            SwitchAnimation(FlipLoopAnimation);
                            mFallingYVelocity = 0f;
                            mXVelocity = Actor.LinearVelocity.X;
                            mCurrentPlatform = null;
                        }
                    }

                    // Saved for next frame's jump distance.
                    mOldPosition = Position;
                }
            }
        }

        /// <summary>
        /// From the pull loop this plays the pull-to-push clip, from other clips the push loop
        /// directly; if the push loop is already showing, it is unpaused after Grabbing froze it.
        /// The object is pushed at 7, signed by the last input.
        /// </summary>
        private void StartPushing()
        {
            UeAnimatedSprite currentSprite = m2DObject as UeAnimatedSprite;
            if (currentSprite != PushLoopAnimation)
            {
                SwitchAnimation(currentSprite == PullLoopAnimation ? Pull2PushAnimation : PushLoopAnimation);
            }
            else
            {
                currentSprite.Paused = false;
            }
            SetState(GirlCharState.Pushing);
            if (mObjectToBePushed != null)
            {
                mObjectToBePushed.Push((mWasMovingLeft ? -1 : 1) * PushVelocity);
            }
        }

        /// <summary>
        /// From the push loop or the push-start clip this plays the push-to-pull clip; otherwise it
        /// behaves like StartPushing with the pull clips.
        /// </summary>
        private void StartPulling()
        {
            UeAnimatedSprite currentSprite = m2DObject as UeAnimatedSprite;
            if (currentSprite != PullLoopAnimation)
            {
                SwitchAnimation(currentSprite == PushLoopAnimation || currentSprite == PushStartAnimation ? 
                    Push2PullAnimation : PullLoopAnimation);
            }
            else
            {
                currentSprite.Paused = false;
            }
            SetState(GirlCharState.Pulling);
            if (mObjectToBePushed != null)
            {
                mObjectToBePushed.Push((mWasMovingLeft ? -1 : 1) * PushVelocity);
            }
        }

        /// <summary>
        /// With no input, air speed decays at 15 per second toward zero without crossing it; e.g.
        /// 10 over 0.5 s becomes 2.5. With input it changes at 60 per second. Either way it is
        /// clamped to plus or minus 17.
        /// </summary>
        private void UpdateJumpingXVelocity(float elapsedSeconds)
        {
            float movementMultiplier = GetMovementMultiplier();
            if (movementMultiplier == 0f && mXVelocity != 0f)
            {
                bool wasPositive = mXVelocity > 0;
                mXVelocity += Math.Sign(mXVelocity) * (-1) * XAcceleration * elapsedSeconds;
                if ((wasPositive && mXVelocity < 0) ||
                    (!wasPositive && mXVelocity > 0))
                {
                    mXVelocity = 0f;
                }
            }
            else
            {
                mXVelocity += movementMultiplier * InAirXAcceleration * elapsedSeconds;
            }

            if (mXVelocity > MaxMovementSpeed)
            {
                mXVelocity = MaxMovementSpeed;
            }
            if (mXVelocity < -MaxMovementSpeed)
            {
                mXVelocity = -MaxMovementSpeed;
            }
        }

        /// <summary>
        /// No input stops at once. Starting from rest or reversing snaps speed to 7 in the input's
        /// direction, since sign 0 never equals the input's sign; then it grows 15 per second up to
        /// 17. E.g. one 16 ms frame from rest holding right gives 7.24.
        /// </summary>
        private void UpdateGroundXVelocity(float elapsedSeconds)
        {
            float movementMultiplier = GetMovementMultiplier();

            if (movementMultiplier == 0f)
            {
                mXVelocity = 0f;
                return;
            }
            else if (Math.Sign(movementMultiplier) != Math.Sign(mXVelocity))
            {
                mXVelocity = Math.Sign(movementMultiplier) * MinMovementSpeed;
            }

            mXVelocity += movementMultiplier * XAcceleration * elapsedSeconds;

            if (mXVelocity > MaxMovementSpeed)
            {
                mXVelocity = MaxMovementSpeed;
            }
            if (mXVelocity < -MaxMovementSpeed)
            {
                mXVelocity = -MaxMovementSpeed;
            }
        }

        /// <summary>
        /// Returns -1, 0 or +1; holding both directions gives 0 and leaves the facing flags
        /// unchanged.
        /// </summary>
        private float GetMovementMultiplier()
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(PlayerIndex.One);

            float movementMultiplier = 0f;
            if (IsLeftKeyDown())
                movementMultiplier += -1f;
            if (IsRightKeyDown())
                movementMultiplier += 1f;
            if (movementMultiplier < 0)
            {
                mWasMovingLeft = true;
                mWasMovingRight = false;
            }
            else if (movementMultiplier > 0)
            {
                mWasMovingRight = true;
                mWasMovingLeft = false;
            }

            return movementMultiplier;
        }

        private bool IsActionButtonDown()
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState gamepad = GamePad.GetState(PlayerIndex.One);

            // The C key or player one's B button counts as the action button.
            return keyboard.IsKeyDown(Keys.C)
                || gamepad.IsButtonDown(Buttons.B);
        }

        public override int UpdateOrder
        {
            // Always 0.
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;
    }
}
