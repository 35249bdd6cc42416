/*
 * Runs a player-controlled cat in a 2D platformer as a state machine over PlatformerCatState. Each
 * frame, Update reads input, chooses the state, works out velocity by hand and writes it into the
 * physics actor's LinearVelocity. OnCollision contacts and raycasts answered by FloorCheckCallback
 * decide landing, wall leaning, wall sliding and falling. Animation end events step multi-part
 * animations and finish crouch, slide, climb and respawn. mGravitySignal, set by GameManager
 * gravity events, signs most vertical quantities. Dying freezes the body and plays the dead then
 * respawn animations before Neutral resumes.
 */
using System;
using Flipper.GameObjects.ParticleSystems;
using Flipper.HelperTypes;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Input;

namespace Flipper.GameObjects.Characters
{

	/// <summary>
	/// Keeps hand-integrated X and Y speeds in fields and overwrites the actor's velocity every
	/// frame, so the physics engine mostly resolves contacts rather than motion.
	/// </summary>
	public class PlatformerCatChar : ControllableChar
	{
		#region Constants
		#region Speeds
		/// <summary>
		/// Serves three roles: a dead zone on X velocity for flipping the sprite, a tolerance when
		/// comparing LastPosition with Position to detect being blocked, and a small inset when
		/// clamping air speed just under its cap.
		/// </summary>
		private const float MovementThreshold = 0.01f;
		/// <summary>
		/// Ground speed cap applied by UpdateGroundXVelocity only while in Sliding.
		/// </summary>
		private const float MaxSlidingMovementSpeed = 14;
		/// <summary>
		/// While WallLeaning, mXVelocity has to pass this in the direction of
		/// mNextWallJumpDirection, away from the wall, before the cat returns to Neutral.
		/// </summary>
		private const float WallLeanStickySpeed = 8f;
		/// <summary>
		/// Ground speed cap outside Sliding, and the X cap used by UpdateJumpingXVelocity during a
		/// plain fall.
		/// </summary>
		private const float MaxMovementSpeed = 18;
		/// <summary>
		/// Ground speed snaps to this magnitude when input starts or reverses. A landing with input
		/// held also raises a slower mXVelocity to it.
		/// </summary>
		private const float MinMovementSpeed = 8;
		/// <summary>
		/// Works out to 18 / 3 = 6. Crouching uses this times the input sign in place of
		/// mXVelocity.
		/// </summary>
		private const float CrouchedSpeed = MaxMovementSpeed / 3f;

		/// <summary>
		/// Air X acceleration per second. mJumpParams also uses it as the over-cap decay, and
		/// UpdateJumpingXVelocity applies it directly while Falling.
		/// </summary>
		private const float JumpAirAccelerationX = 52;
		/// <summary>
		/// Subtracted from gravity in UpdateJump to slow the rise or the fall. It also seeds
		/// JumpAirAccelerationY and is set again when a wall slide up starts.
		/// </summary>
		private const float JumpWallAccelerationY = 28;
		/// <summary>
		/// Vertical speed cap while sliding down a wall; it also supplies JumpMaxAirSpeedX in
		/// mJumpParams.
		/// </summary>
		private const float JumpWallMaxAirSpeedY = 16;
		/// <summary>
		/// Gravity in units per second squared for the hand-integrated velocities; the physics
		/// system's own gravity is set separately in Reset.
		/// </summary>
		private const float GravityAcceleration = 55;
		/// <summary>
		/// OnCollision ends a jump on a floor-like contact only when the absolute mJumpingDistance
		/// is above this; Jump and VerticalImpulse set that distance to 0.
		/// </summary>
		private const float JumpingDistanceThreshold = 100;
		/// <summary>
		/// Ground acceleration per second. It is also reused as a 10-unit raycast offset in Update
		/// and as JumpWallInitialXVelocity.
		/// </summary>
		private const float XAcceleration = 10;
		#endregion
		/// <summary>
		/// Far shorter than a frame, so the puff timer goes below zero on the frame after it is
		/// re-armed. At 60 fps a puff is emitted about every second frame.
		/// </summary>
		private const float TimeBetweenTrailPuff = 0.0005f;
		#region Friction
		/// <summary>
		/// Friction of the actor. As JumpCeilingFactor it also scales the rising vertical speed
		/// each frame in UpdateJump.
		/// </summary>
		private const float GroundFriction = 0.9f;
		#endregion
		#region TimeToCollide
		/// <summary>
		/// Seconds the player must hold away from the wall during WallSlidingDown before the cat
		/// drops off into Falling.
		/// </summary>
		private const float TimeToJumpOutOfWall = 0.2f;
		/// <summary>
		/// Period of the airborne timer in UpdateJump that sets mCanSlide again, so a wall slide
		/// can start again after the previous one cleared it.
		/// </summary>
		private const float TimeToCollideToWall = 0.18f;
		#endregion

		/// <summary>
		/// Launch speed of a ground jump through JumpForceY, and also the largest magnitude
		/// mFallingYVelocity reaches in a plain fall.
		/// </summary>
		public const float JumpInitialYVelocity = 19.3f;
		/// <summary>
		/// Multiplies gravity only in the rising branch of UpdateJump; at 1 it leaves that branch
		/// unchanged.
		/// </summary>
		private const float JumpTimeMultiplier = 1;
		/// <summary>
		/// Angles in radians, compared against the angle between a contact normal and +X. 135
		/// degrees bounds FloorCheckCallback together with 45, and 150 bounds OnCollision together
		/// with 30.
		/// </summary>
		private static float ThreePiOverFour = MathHelper.ToRadians(135);
		private static float FivePiOverSix = MathHelper.ToRadians(150);
		private static float PiOverSix = MathHelper.ToRadians(30);
		#endregion

		#region Enums

		/// <summary>
		/// Neutral, Sliding, Crouching and WallLeaning are the ground states driven by
		/// UpdateGroundXVelocity. Jumping, JumpFalling, the wall states and WallGoUp are driven by
		/// UpdateJump, and Falling has its own integration in Update.
		/// </summary>
		private enum PlatformerCatState
		{
			Neutral,
			Jumping,
			Falling,
			Sliding,
			Crouching,
			WallSlidingUp,
			WallSlidingDown,
			WallLeaning,
			WallGoUp,
			/// <summary>
			/// Covers both the dead animation and the respawn animation. SetState turns off
			/// collisions and gravity on entry.
			/// </summary>
			Respawning,
			/// <summary>
			/// Entered from Jumping or WallGoUp once vertical speed no longer opposes gravity.
			/// Unlike Falling, it stays under UpdateJump's air control.
			/// </summary>
			JumpFalling
		}
		#endregion

		#region Sounds
		/// <summary>
		/// Fetched from the engine's resource manager when the type is first initialized, so that
		/// manager has to be reachable before the first cat is created.
		/// </summary>
		private static readonly SoundEffect FlipSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catFlip");
		private static readonly SoundEffect JumpSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catJump");
		private static readonly SoundEffect RespawnSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catRespawn");
		private static readonly SoundEffect DeadSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catDead");
		private static readonly SoundEffect HitGroundSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catHitGround");
		private static readonly SoundEffect HitWallSfx = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("catHitWall");

		#endregion

		#region Animations
		/// <summary>
		/// Sheets are shared by every instance. Each cat builds its own UeAnimatedSprite from them
		/// in the constructor.
		/// </summary>
		private static readonly SpriteSheet RunSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Run");
		private static readonly SpriteSheet RunStopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-RunStop");
		private static readonly SpriteSheet Run2FallSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Run2Fall");
		private static readonly SpriteSheet JumpSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Jump");
		private static readonly SpriteSheet FallingSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Falling");
		private static readonly SpriteSheet LandingSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Landing");
		private static readonly SpriteSheet IdleSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Idle");
		private static readonly SpriteSheet SlideStartSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-SlideStart");
		private static readonly SpriteSheet SlideLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-SlideLoop");
		private static readonly SpriteSheet SlideEndSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-SlideEnd");
		private static readonly SpriteSheet CrouchStartSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-CrouchStart");
		private static readonly SpriteSheet CrouchLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-CrouchLoop");
		private static readonly SpriteSheet CrouchEndSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-CrouchEnd");
		private static readonly SpriteSheet CrouchWalkSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-CrouchWalk");
		private static readonly SpriteSheet WallJumpStartSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-WallJumpStart");
		private static readonly SpriteSheet WallJumpLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-WallJumpLoop");
		private static readonly SpriteSheet WallJumpEndSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-WallJumpEnd");
		private static readonly SpriteSheet WallSlideUpSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-WallSlideUp");
		private static readonly SpriteSheet WallGoUpSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-WallGoUp");
		private static readonly SpriteSheet WallLeanSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-WallLean");
		private static readonly SpriteSheet DeadSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Dead");
		private static readonly SpriteSheet RespawnSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Cat-Respawn");

		/// <summary>
		/// Angle between the death-time velocity direction and the facing direction. While the dead
		/// animation shows, Update applies it to that sprite and offsets the sprite along it.
		/// </summary>
		private float mDeadAnimOrientation;

		/// <summary>
		/// One player per animation, with the active one held in m2DObject and swapped through
		/// SwitchAnimation. Looping players get no end handler; most one-shot players advance the
		/// state or animation from OnAnimationEnded.
		/// </summary>
		private UeAnimatedSprite RunAnimation;
		private UeAnimatedSprite RunStopAnimation;
		private UeAnimatedSprite Run2FallAnimation;
		private UeAnimatedSprite JumpAnimation;
		private UeAnimatedSprite FallingAnimation;
		private UeAnimatedSprite LandingAnimation;
		private UeAnimatedSprite IdleAnimation;
		private UeAnimatedSprite SlideStartAnimation;
		private UeAnimatedSprite SlideLoopAnimation;
		private UeAnimatedSprite SlideEndAnimation;
		private UeAnimatedSprite CrouchStartAnimation;
		private UeAnimatedSprite CrouchLoopAnimation;
		private UeAnimatedSprite CrouchEndAnimation;
		private UeAnimatedSprite CrouchWalkAnimation;
		private UeAnimatedSprite WallJumpStartAnimation;
		private UeAnimatedSprite WallJumpLoopAnimation;
		private UeAnimatedSprite WallJumpEndAnimation;
		private UeAnimatedSprite WallSlideUpAnimation;
		private UeAnimatedSprite WallGoUpAnimation;
		private UeAnimatedSprite WallLeanAnimation;
		private UeAnimatedSprite DeadAnimation;
		private UeAnimatedSprite RespawnAnimation;
		#endregion


		#region Attributes
		/// <summary>
		/// Ground movement direction. FloorCheckCallback writes the field directly, bypassing the
		/// normalizing setter, as the platform direction scaled to X = 1. For example, (0.8, 0.6)
		/// becomes (1, 0.75), so mXVelocity 10 moves the cat at (10, 7.5) up the slope.
		/// </summary>
		private Vector2 mMovementDirection;
		/// <summary>
		/// Gravity for the hand-integrated vertical speeds; replaced by GravityAcceleration from
		/// each JumpParams used in Jump.
		/// </summary>
		private float mGravityAcceleration = GravityAcceleration;
		/// <summary>
		/// +1 when gravity points along +Y and -1 when flipped. It multiplies jump speeds, fall
		/// limits, raycast directions and particle offsets.
		/// </summary>
		private int mGravitySignal = 1;
		private float mJumpingDistance;
		private UePxPhysicsSystemFp mPhysicsSystem;
		/// <summary>
		/// True from a successful jump until the jump key is released or VerticalImpulse runs.
		/// Together with mIsInLongJump it selects the floaty long-jump branch of UpdateJump.
		/// </summary>
		private bool mWasSpaceDown;
		/// <summary>
		/// Horizontal speed kept across states. On the ground it is multiplied by
		/// mMovementDirection; in the air it becomes the X of LinearVelocity.
		/// </summary>
		private float mXVelocity;
		/// <summary>
		/// Vertical speed in UpdateJump-driven states. It opposes gravity while mGravitySignal *
		/// mJumpingYVelocity is below 0.
		/// </summary>
		private float mJumpingYVelocity;
		/// <summary>
		/// Vertical speed used only in the Falling state. It is reset to 0 each time a fall starts,
		/// so every fall accelerates from rest.
		/// </summary>
		private float mFallingYVelocity;
		/// <summary>
		/// Holds the body at an angle. Its TargetAngle is mCurrentDefaultAngle plus the averaged
		/// slope angle from the floor probes.
		/// </summary>
		private UePxJoint mFixedAngleJoint;
		/// <summary>
		/// Platform under the cat; its velocity is added to ground velocity so the cat rides it. It
		/// is cleared on jumps, impulses, falls and Reset.
		/// </summary>
		private IWalkablePlatform mCurrentPlatform;
		/// <summary>
		/// Surface normal, starting as (0, -1). Floor raycasts travel 50 units along its negation,
		/// into the floor.
		/// </summary>
		private Vector2 mCurrentNormal = new Vector2(0, -1);
		/// <summary>
		/// Actor position at the end of the previous Update. A change in X below MovementThreshold
		/// means the cat is blocked.
		/// </summary>
		private Vector2 LastPosition;
		/// <summary>
		/// Exactly one of the two shapes is enabled: this one when standing, the crouched one while
		/// Crouching or Sliding.
		/// </summary>
		private UePxShape mRegularVerticalShape;
		private UePxShape mCrouchedVerticalShape;
		private PlatformerCatState mState;
		/// <summary>
		/// Cleared by WallGoUpEnded and by SetState for any state except Falling and Neutral. While
		/// it is true, Update will not start RunAnimation.
		/// </summary>
		private bool mWaitingForRunUpWall;
		/// <summary>
		/// 0 under normal gravity and pi when flipped, set through RotateCharacter.
		/// </summary>
		private float mCurrentDefaultAngle;
		/// <summary>
		/// Sum of platform angles from the floor probes in one frame, divided by the hit count to
		/// give the average slope.
		/// </summary>
		private float mWallAngle;
		/// <summary>
		/// mNumWallCollisions counts walkable-platform ray hits and mNumGrassCollisions counts
		/// grass hits. Both are reset before each probe and incremented by FloorCheckCallback.
		/// </summary>
		private int mNumWallCollisions;
		private int mNumGrassCollisions;
		/// <summary>
		/// Latched from mCanLongJump on every Jump call.
		/// </summary>
		private bool mIsInLongJump;
		/// <summary>
		/// The mCurrent air fields are copied from a JumpParams when a jump starts. The constructor
		/// seeds them from mJumpParams, and wall jumps overwrite only some of them.
		/// </summary>
		private float mCurrentMaxAirSpeedX;
		private float mCurrentAirAccX;
		private float mCurrentAirAccY;
		private float mCurrentAirDecayX;
		private float mCurrentFallMultiplier;
		private float mCurrentCeilingFactor;
		/// <summary>
		/// Detach-from-wall timer. The flag arms the countdown the first time the player holds away
		/// from the wall, and it is cleared when the cat detaches.
		/// </summary>
		private bool mWaitingForJumpingOutOfWall;
		private float mWaitingForJumpingOutOfWallTimer;
		/// <summary>
		/// Counts down in airborne UpdateJump states other than the wall slides. Below zero it sets
		/// mCanSlide and restarts at TimeToCollideToWall.
		/// </summary>
		private float mWaitingForSlideWallTimer;
		private TrailParticleSystem mTrailParticleSystem;
		private JumpParticleSystem mJumpParticleSystem;
		/// <summary>
		/// Countdown until the next trail puff; refreshed to TimeBetweenTrailPuff after each puff.
		/// </summary>
		private TimeSpan mTimeToTrailPuff;
		/// <summary>
		/// Sign of the X direction away from the current wall, +1 or -1. It drives the wall-jump
		/// push, the detach input check and the climb-over raycast.
		/// </summary>
		private float mNextWallJumpDirection;
		/// <summary>
		/// Small velocity of magnitude 3 along gravity, added to LinearVelocity at the end of every
		/// active Update.
		/// </summary>
		private Vector2 mLocalGravity;
		/// <summary>
		/// Gates starting a wall slide. It is cleared when a slide starts and set again when no
		/// contact is present or the slide timer expires.
		/// </summary>
		private bool mCanSlide;
		/// <summary>
		/// Layer saved by Die while the dead animation is drawn on scene layer 14;
		/// DeadAnimationEnded or Reset puts it back.
		/// </summary>
		private UeLayer2D mBackedUpLayer;
		#endregion
		/// <summary>
		/// Cap on the magnitude of mJumpingYVelocity in UpdateJump. Jumps and wall slides rewrite
		/// it.
		/// </summary>
		public float CurrentMaxAirSpeedY { get; set; }

		#region Properties
		/// <summary>
		/// Maps to the visibility of the current sprite only.
		/// </summary>
		public override bool Enabled
		{
			get { return m2DObject.Visible; }
			set { m2DObject.Visible = value; }
		}

		/// <summary>
		/// The setter normalizes; for example, (3, 4) is stored as (0.6, 0.8).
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

		public override ControllableChar.JumpParams CharJumpParams { get { return mJumpParams; } }

		/// <summary>
		/// False during the whole Respawning state, which spans both the dead and the respawn
		/// animations.
		/// </summary>
		public override bool IsAlive { get { return mState != PlatformerCatState.Respawning; } }

		/// <summary>
		/// Returns 1 only when FlipEffect is exactly None, and -1 otherwise.
		/// </summary>
		public float CurrentMovingDirection()
		{
			return this.m2DObject.FlipEffect == SpriteEffects.None ? 1 : -1;
		}
		#endregion

		public PlatformerCatChar(Vector2 position)
			: base(position, IdleSpriteSheet, true, 28, 1f, new Vector2(0f, 6f), ActorType.Dynamic)
		{
			LastPosition = Vector2.Zero;
			base.Position = position;
			// The base constructor's sprite, built from IdleSpriteSheet, becomes IdleAnimation, so
			// m2DObject starts as the idle player.
			this.IdleAnimation = (UeAnimatedSprite)m2DObject;
			// Every other player is created hidden on the idle sprite's layer with a centered
			// pivot. The one-shot players get end handlers that chain to the next animation or
			// state.
			this.RunAnimation = UeAnimatedSprite.CreateSpriteSheet(RunSpriteSheet, true);
			this.RunAnimation.Layer = this.m2DObject.Layer;
			this.RunAnimation.Visible = false;
			this.RunAnimation.CenterPivot();
			this.RunStopAnimation = UeAnimatedSprite.CreateSpriteSheet(RunStopSpriteSheet, false);
			this.RunStopAnimation.OnAnimationEnded += OnRunStopEnded;
			this.RunStopAnimation.Layer = this.m2DObject.Layer;
			this.RunStopAnimation.Visible = false;
			this.RunStopAnimation.CenterPivot();
			this.Run2FallAnimation = UeAnimatedSprite.CreateSpriteSheet(Run2FallSpriteSheet, false);
			this.Run2FallAnimation.OnAnimationEnded += OnRun2FallEnded;
			this.Run2FallAnimation.Layer = this.m2DObject.Layer;
			this.Run2FallAnimation.Visible = false;
			this.Run2FallAnimation.CenterPivot();
			this.JumpAnimation = UeAnimatedSprite.CreateSpriteSheet(JumpSpriteSheet, false);
			this.JumpAnimation.OnAnimationEnded += OnJumpAnimationEnded;
			this.JumpAnimation.Layer = this.m2DObject.Layer;
			this.JumpAnimation.Visible = false;
			this.JumpAnimation.CenterPivot();
			this.FallingAnimation = UeAnimatedSprite.CreateSpriteSheet(FallingSpriteSheet, true);
			this.FallingAnimation.Layer = this.m2DObject.Layer;
			this.FallingAnimation.Visible = false;
			this.FallingAnimation.CenterPivot();
			this.LandingAnimation = UeAnimatedSprite.CreateSpriteSheet(LandingSpriteSheet, false);
			this.LandingAnimation.OnAnimationEnded += OnLandingEnded;
			this.LandingAnimation.Layer = this.m2DObject.Layer;
			this.LandingAnimation.Visible = false;
			this.LandingAnimation.CenterPivot();
			this.SlideStartAnimation = UeAnimatedSprite.CreateSpriteSheet(SlideStartSpriteSheet, false);
			this.SlideStartAnimation.OnAnimationEnded += OnSlideStartEnded;
			this.SlideStartAnimation.Layer = this.m2DObject.Layer;
			this.SlideStartAnimation.Visible = false;
			this.SlideStartAnimation.CenterPivot();
			this.SlideLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(SlideLoopSpriteSheet, true);
			this.SlideLoopAnimation.Layer = this.m2DObject.Layer;
			this.SlideLoopAnimation.Visible = false;
			this.SlideLoopAnimation.CenterPivot();
			this.SlideEndAnimation = UeAnimatedSprite.CreateSpriteSheet(SlideEndSpriteSheet, false);
			this.SlideEndAnimation.OnAnimationEnded += OnSlideEndEnded;
			this.SlideEndAnimation.Layer = this.m2DObject.Layer;
			this.SlideEndAnimation.Visible = false;
			this.SlideEndAnimation.CenterPivot();
			this.CrouchStartAnimation = UeAnimatedSprite.CreateSpriteSheet(CrouchStartSpriteSheet, false);
			this.CrouchStartAnimation.OnAnimationEnded += OnCrouchStartEnded;
			this.CrouchStartAnimation.Layer = this.m2DObject.Layer;
			this.CrouchStartAnimation.Visible = false;
			this.CrouchStartAnimation.CenterPivot();
			this.CrouchLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(CrouchLoopSpriteSheet, true);
			this.CrouchLoopAnimation.Layer = this.m2DObject.Layer;
			this.CrouchLoopAnimation.Visible = false;
			this.CrouchLoopAnimation.CenterPivot();
			this.CrouchEndAnimation = UeAnimatedSprite.CreateSpriteSheet(CrouchEndSpriteSheet, false);
			this.CrouchEndAnimation.OnAnimationEnded += OnCrouchEndEnded;
			this.CrouchEndAnimation.Layer = this.m2DObject.Layer;
			this.CrouchEndAnimation.Visible = false;
			this.CrouchEndAnimation.CenterPivot();
			this.CrouchWalkAnimation = UeAnimatedSprite.CreateSpriteSheet(CrouchWalkSpriteSheet, true);
			this.CrouchWalkAnimation.Layer = this.m2DObject.Layer;
			this.CrouchWalkAnimation.Visible = false;
			this.CrouchWalkAnimation.CenterPivot();
			this.WallJumpStartAnimation = UeAnimatedSprite.CreateSpriteSheet(WallJumpStartSpriteSheet, false);
			this.WallJumpStartAnimation.OnAnimationEnded += OnWallJumpStartEnded;
			this.WallJumpStartAnimation.Layer = this.m2DObject.Layer;
			this.WallJumpStartAnimation.Visible = false;
			this.WallJumpStartAnimation.CenterPivot();
			this.WallJumpLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(WallJumpLoopSpriteSheet, true);
			this.WallJumpLoopAnimation.Layer = this.m2DObject.Layer;
			this.WallJumpLoopAnimation.Visible = false;
			this.WallJumpLoopAnimation.CenterPivot();
			this.WallJumpEndAnimation = UeAnimatedSprite.CreateSpriteSheet(WallJumpEndSpriteSheet, false);
			this.WallJumpEndAnimation.Layer = this.m2DObject.Layer;
			this.WallJumpEndAnimation.Visible = false;
			this.WallJumpEndAnimation.CenterPivot();
			this.WallSlideUpAnimation = UeAnimatedSprite.CreateSpriteSheet(WallSlideUpSpriteSheet, true);
			this.WallSlideUpAnimation.Layer = this.m2DObject.Layer;
			this.WallSlideUpAnimation.Visible = false;
			this.WallSlideUpAnimation.CenterPivot();
			this.WallGoUpAnimation = UeAnimatedSprite.CreateSpriteSheet(WallGoUpSpriteSheet, false);
			this.WallGoUpAnimation.OnAnimationEnded += WallGoUpEnded;
			this.WallGoUpAnimation.Layer = this.m2DObject.Layer;
			this.WallGoUpAnimation.Visible = false;
			this.WallGoUpAnimation.CenterPivot();
			this.WallLeanAnimation = UeAnimatedSprite.CreateSpriteSheet(WallLeanSpriteSheet, false);
			this.WallLeanAnimation.Layer = this.m2DObject.Layer;
			this.WallLeanAnimation.Visible = false;
			this.WallLeanAnimation.CenterPivot();
			this.DeadAnimation = UeAnimatedSprite.CreateSpriteSheet(DeadSpriteSheet, false);
			this.DeadAnimation.OnAnimationEnded += DeadAnimationEnded;
			this.DeadAnimation.Layer = this.m2DObject.Layer;
			this.DeadAnimation.Visible = false;
			this.DeadAnimation.CenterPivot();
			this.RespawnAnimation = UeAnimatedSprite.CreateSpriteSheet(RespawnSpriteSheet, false);
			this.RespawnAnimation.OnAnimationEnded += OnRespawnEnded;
			this.RespawnAnimation.Layer = this.m2DObject.Layer;
			this.RespawnAnimation.Visible = false;
			this.RespawnAnimation.CenterPivot();
			// Contacts drive landing, wall lean and wall slide decisions through OnCollision.
			this.Actor.OnCollision += OnCollision;
			this.mPhysicsSystem = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem;
			// Called before the joint, the crouched shape and the particle systems exist. That is
			// why Reset checks mFixedAngleJoint and both particle systems for null.
			this.Reset();
			this.mFixedAngleJoint = this.Actor.AddFixedAngleJoint();
			// The first shape on the actor is kept as the standing shape; the crouched shape is
			// added disabled and only swapped in while Crouching or Sliding.
			this.mRegularVerticalShape = this.Actor.Shapes[0];
			this.mCrouchedVerticalShape = this.Actor.AddShape(14, 1f, new Vector2(0, 20));
			this.mCrouchedVerticalShape.Enabled = false;
			this.mJumpParticleSystem = new JumpParticleSystem(position);
			// Both particle systems draw on scene layer 5, independent of the cat's own layer.
			this.mJumpParticleSystem.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[5];
			this.mTrailParticleSystem = new TrailParticleSystem(position);
			this.mTrailParticleSystem.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[5];
			// Destroy removes this handler.
			GameManager.Instance.OnGravityChanged += OnGravityChanged;
			// Default jump tuning used for ground jumps from Update. JumpFallMultiplier 0 gives
			// full gravity when falling, JumpCeilingFactor 0.9 damps the rise each frame, and the
			// wall jump pushes at 10 in X and 20 in Y.
			mJumpParams = new ControllableChar.JumpParams
			{
				JumpMaxAirSpeedX = JumpWallMaxAirSpeedY, // The cat moves slower in X axis when jumping
				JumpMaxAirSpeedY = 24.0f,
				JumpAirAccelerationX = JumpAirAccelerationX, // The cat increases fast the velocity of jump in X axis
				JumpAirAccelerationY = JumpWallAccelerationY, // The cat increases slow the velocity of jump in Y axis
				JumpAirDecayX = JumpAirAccelerationX, // The cat reduces faster the velocity of jump in X axis, preventing a too fast X-axis momentum or jump
				JumpWallMaxAirSpeedX = 17f,
				JumpWallAccelerationY = JumpWallAccelerationY,
				JumpFallMultiplier = 0f,
				JumpCeilingFactor = GroundFriction,
				JumpForceX = 0,
				JumpForceY = JumpInitialYVelocity,
				JumpWallInitialXVelocity = XAcceleration,
				JumpWallInitialYVelocity = 20f,
				GravityAcceleration = GravityAcceleration
			};

			// Seeds the current air parameters so UpdateJump has valid values before any Jump
			// call.
			this.mCurrentMaxAirSpeedX = mJumpParams.JumpMaxAirSpeedX;
			this.CurrentMaxAirSpeedY = mJumpParams.JumpMaxAirSpeedY;
			this.mCurrentAirAccX = mJumpParams.JumpAirAccelerationX;
			this.mCurrentAirAccY = mJumpParams.JumpAirAccelerationY;
			this.mCurrentAirDecayX = mJumpParams.JumpAirDecayX;
			this.mCurrentFallMultiplier = mJumpParams.JumpFallMultiplier;
			this.mCurrentCeilingFactor = mJumpParams.JumpCeilingFactor;
			this.mGravityAcceleration = mJumpParams.GravityAcceleration;
		}

		private void OnGravityChanged(object sender, GravityEventArgs e)
		{
			// Dividing Y by its magnitude yields the sign; for example, NewGravity.Y = -9.8 gives
			// mGravitySignal = -1.
			mGravitySignal = (int)(e.NewGravity.Y / Math.Abs(e.NewGravity.Y));
			// The per-frame nudge, the surface normal and the body rotation all follow the new
			// sign: pi for flipped gravity and 0 for normal gravity.
			this.mLocalGravity.Y = (3f * mGravitySignal);
			this.mCurrentNormal = new Vector2(0, -mGravitySignal);
			if (mGravitySignal > 0)
			{
				RotateCharacter(0);
			}
			else
			{
				RotateCharacter((float)Math.PI);
			}
			// plays flip sound if not being called from constructor or is respawning
			if (mState != PlatformerCatState.Respawning && this.UpdateEnabled)
			{
				GameManager.Instance.PlaySfx(FlipSfx);
			}
		}

		/// <summary>
		/// Sets the orientation at once and makes the joint hold the same angle, so the joint does
		/// not pull the body back.
		/// </summary>
		private void RotateCharacter(float angle)
		{
			this.mCurrentDefaultAngle = angle;
			Actor.Orientation = angle;
			this.mFixedAngleJoint.TargetAngle = mCurrentDefaultAngle;
		}

		/// <summary>
		/// Returns the cat to upright normal gravity, clears motion and the platform, and restores
		/// any backed-up layer. If Reset is called while Respawning, the state is kept and the
		/// respawn animation plays; otherwise the cat goes to Neutral with the idle animation.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			if (mFixedAngleJoint != null)
			{
				// The joint is disabled while the orientation and its target are rewritten, then
				// enabled again.
				this.mFixedAngleJoint.Enabled = false;
				this.Actor.Orientation = mCurrentDefaultAngle;
				this.mFixedAngleJoint.TargetAngle = mCurrentDefaultAngle;
				this.mFixedAngleJoint.Enabled = true;
				// Afterwards mCurrentDefaultAngle is 0, so the orientation writes below use the
				// upright angle.
				RotateCharacter(0);
			}
			Actor.ResetMovement();
			Actor.Friction = GroundFriction;
			Actor.FixedRotation = false;
			Actor.Orientation = mCurrentDefaultAngle;
			Actor.Restitution = mCurrentDefaultAngle;
			Actor.CCDEnabled = true;
			mXVelocity = 0;
			// Local gravity, physics gravity and the GameManager gravity are all put back to the
			// downward default.
			this.mLocalGravity = new Vector2(0, 3f);
			this.mPhysicsSystem.Gravity = new Vector2(0, 9.8f);
			this.mCurrentPlatform = null;
			GameManager.Instance.ResetGravity();
			UeAnimatedSprite anim;
			// Respawning stays as the state here; OnRespawnEnded moves to Neutral once the respawn
			// animation finishes.
			if (mState == PlatformerCatState.Respawning)
			{
				anim = RespawnAnimation;
				GameManager.Instance.PlaySfx(RespawnSfx);
			}
			else
			{
				anim = IdleAnimation;
				this.SetState(PlatformerCatState.Neutral);
			}
			// The current sprite is only switched if it differs from the chosen one.
			if (anim != null && !anim.Equals(m2DObject))
			{
				this.SetAnimation(anim);
			}
			anim.FlipEffect = SpriteEffects.None;
			if (this.mBackedUpLayer != null)
			{
				this.m2DObject.Layer = this.mBackedUpLayer;
				this.mBackedUpLayer = null;
			}
			if (this.mJumpParticleSystem != null)
				this.mJumpParticleSystem.Reset();
			if (this.mTrailParticleSystem != null)
				this.mTrailParticleSystem.Reset();
		}

		/// <summary>
		/// Besides storing the state, it switches the body's physics. Entering Respawning stops
		/// motion, gravity and collisions, and leaving it turns them back on. The CollisionEnabled
		/// checks make repeated calls do nothing. DeadAnimationEnded writes mState directly, which
		/// skips these side effects.
		/// </summary>
		private void SetState(PlatformerCatState state)
		{
			this.mState = state;
			if (state == PlatformerCatState.Respawning)
			{
				if (Actor.CollisionEnabled)
				{
					Actor.LinearVelocity = Vector2.Zero;
					Actor.IgnoreGravity = true;
					Actor.CollisionEnabled = false;
					this.mFallingYVelocity = 0;
				}
			}
			else
			{
				if (!Actor.CollisionEnabled)
				{
					Actor.IgnoreGravity = false;
					Actor.CollisionEnabled = true;
				}
			}
			// Any state except Falling or Neutral ends the wait for a run up a wall.
			if (mWaitingForRunUpWall && (state != PlatformerCatState.Falling && state != PlatformerCatState.Neutral))
			{
				this.mWaitingForRunUpWall = false;
			}
		}



		/// <summary>
		/// Moves all 22 animation players to the layer. A player added in the constructor has to be
		/// added here too, or it stays on its old layer.
		/// </summary>
		public override void SetLayer(UeLayer2D layer)
		{
			this.RunAnimation.Layer = layer;
			this.RunStopAnimation.Layer = layer;
			this.Run2FallAnimation.Layer = layer;
			this.JumpAnimation.Layer = layer;
			this.FallingAnimation.Layer = layer;
			this.LandingAnimation.Layer = layer;
			this.IdleAnimation.Layer = layer;
			this.SlideStartAnimation.Layer = layer;
			this.SlideLoopAnimation.Layer = layer;
			this.SlideEndAnimation.Layer = layer;
			this.CrouchStartAnimation.Layer = layer;
			this.CrouchLoopAnimation.Layer = layer;
			this.CrouchEndAnimation.Layer = layer;
			this.CrouchWalkAnimation.Layer = layer;
			this.WallJumpStartAnimation.Layer = layer;
			this.WallJumpLoopAnimation.Layer = layer;
			this.WallJumpEndAnimation.Layer = layer;
			this.WallSlideUpAnimation.Layer = layer;
			this.WallGoUpAnimation.Layer = layer;
			this.WallLeanAnimation.Layer = layer;
			this.DeadAnimation.Layer = layer;
			this.RespawnAnimation.Layer = layer;
		}

		public override void Destroy()
		{
			// Unsubscribing first keeps gravity events from reaching the cat after it is torn
			// down.
			GameManager.Instance.OnGravityChanged -= OnGravityChanged;
			base.Destroy();
			this.mTrailParticleSystem.Destroy();
			this.mJumpParticleSystem.Destroy();
		}

		/// <summary>
		/// True only for Falling, not for JumpFalling.
		/// </summary>
		public override bool Falling
		{
			get { return mState == PlatformerCatState.Falling; }
		}

		public override bool Pushing
		{
			get { return false; }
		}

		public override PushableObject ObjectBeingPushed { get { return null; } }

		/// <summary>
		/// True only for Jumping; JumpFalling and the wall states report false.
		/// </summary>
		public override bool Jumping
		{
			get { return mState == PlatformerCatState.Jumping; }
		}

		public override float LocalGravity
		{
			get { return this.mLocalGravity.Y; }
		}

		/// <summary>
		/// Accepts a jump from the ground states and the wall slides, and returns false otherwise
		/// so the caller's mWasSpaceDown stays false.
		/// </summary>
		public override bool Jump(ControllableChar.JumpParams jparams)
		{
			// Latched on every call, even when the jump is refused.
			this.mIsInLongJump = this.mCanLongJump;
			if (mState == PlatformerCatState.Neutral || mState == PlatformerCatState.Crouching || mState == PlatformerCatState.Sliding || mState == PlatformerCatState.WallLeaning)
			{
				// FinishCrouch restores the standing shape before the cat leaves the ground.
				if (mState == PlatformerCatState.Crouching || mState == PlatformerCatState.Sliding)
				{
					FinishCrouch();
				}
				this.mJumpingDistance = 0;
				this.mCurrentMaxAirSpeedX = jparams.JumpMaxAirSpeedX;
				this.CurrentMaxAirSpeedY = jparams.JumpMaxAirSpeedY;
				this.mCurrentAirAccX = jparams.JumpAirAccelerationX;
				this.mCurrentAirAccY = jparams.JumpWallAccelerationY;
				this.mCurrentAirDecayX = jparams.JumpAirDecayX;
				this.mCurrentFallMultiplier = jparams.JumpFallMultiplier;
				this.mCurrentCeilingFactor = jparams.JumpCeilingFactor;
				this.mGravityAcceleration = jparams.GravityAcceleration;
				this.mXVelocity = jparams.JumpForceX;
				// The launch is against gravity: JumpForceY 19.3 under normal gravity gives
				// mJumpingYVelocity = -19.3.
				this.mJumpingYVelocity = jparams.JumpForceY * -1 * this.mGravitySignal;
				// A jump from WallLeaning keeps the state and the wall Y acceleration, and skips
				// the jump animation and sound; Update then forces WallSlidingUp.
				if (this.mState != PlatformerCatState.WallLeaning)
				{
					this.mCurrentAirAccY = jparams.JumpAirAccelerationY;
					this.SetState(PlatformerCatState.Jumping);
					this.SetAnimation(JumpAnimation);
					GameManager.Instance.PlaySfx(JumpSfx);
				}
				// Physics motion is cleared so that only the velocities set here take effect.
				Actor.ResetMovement();
				this.mCurrentPlatform = null;
				// Two dust bursts, one down-left and one down-right of the cat, mirrored
				// vertically under flipped gravity.
				this.mJumpParticleSystem.Direction = new Vector2(-1, -0.5f * mGravitySignal);
				this.mJumpParticleSystem.AddParticles(new Vector2(-3, 40 * mGravitySignal));
				this.mJumpParticleSystem.Direction = new Vector2(1, -0.5f * mGravitySignal);
				this.mJumpParticleSystem.AddParticles(new Vector2(3, 40 * mGravitySignal));
				return true;
			}
			else if (mState == PlatformerCatState.WallSlidingDown || mState == PlatformerCatState.WallSlidingUp)
			{
				// A wall jump pushes away from the wall at the wall initial speeds. For example,
				// with the wall on the right, mNextWallJumpDirection is -1, which gives mXVelocity
				// -10 and mJumpingYVelocity -20. The air X acceleration, air decay and fall
				// settings from the previous jump stay in force.
				this.SetState(PlatformerCatState.Jumping);
				this.mGravityAcceleration = jparams.GravityAcceleration;
				this.CurrentMaxAirSpeedY = jparams.JumpMaxAirSpeedY;
				this.mCurrentMaxAirSpeedX = jparams.JumpWallMaxAirSpeedX;
				this.mXVelocity = this.mNextWallJumpDirection * jparams.JumpWallInitialXVelocity;
				this.mJumpingYVelocity = jparams.JumpWallInitialYVelocity * -1 * this.mGravitySignal;

				this.SetAnimation(WallJumpEndAnimation);
				Actor.ResetMovement();
				this.mCurrentPlatform = null;
				GameManager.Instance.PlaySfx(JumpSfx);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Launches the cat into Jumping with vertical speed power times mGravitySignal, so a
		/// negative power moves it up under normal gravity. X speed and air parameters are left
		/// unchanged. Clearing mWasSpaceDown keeps the long-jump branch out of UpdateJump.
		/// </summary>
		public void VerticalImpulse(float power)
		{
			SetState(PlatformerCatState.Jumping);
			this.mJumpingDistance = 0;
			this.mJumpingYVelocity = 0;
			this.mWasSpaceDown = false;

			this.mJumpingYVelocity = power * this.mGravitySignal;
			this.SetAnimation(JumpAnimation);
			this.mCurrentPlatform = null;
		}

		/// <summary>
		/// Last step of the death cycle. Neutral brings back collisions and gravity through
		/// SetState before the parameterless OnRespawnEnded runs.
		/// </summary>
		private void OnRespawnEnded(object sender, EventArgs e)
		{
			SwitchAnimation(IdleAnimation);
			this.SetState(PlatformerCatState.Neutral);
			this.OnRespawnEnded();
		}

		private void DeadAnimationEnded(object sender, EventArgs e)
		{
			// The state is written directly because Die already entered Respawning through
			// SetState, and the body stays frozen through the respawn animation.
			GameManager.Instance.IsGameOver = true;
			this.mState = PlatformerCatState.Respawning;
			SwitchAnimation(RespawnAnimation);
			if (this.mBackedUpLayer != null)
			{
				this.m2DObject.Layer = this.mBackedUpLayer;
				this.mBackedUpLayer = null;
			}
		}

		/// <summary>
		/// Climbing over the top of a wall ends in Neutral.
		/// </summary>
		private void WallGoUpEnded(object sender, EventArgs e)
		{
			mWaitingForRunUpWall = false;
			SetState(PlatformerCatState.Neutral);
		}


		/// <summary>
		/// The one-shot jump animation hands over to the looping fall animation.
		/// </summary>
		private void OnJumpAnimationEnded(object sender, EventArgs e)
		{
			SetAnimation(FallingAnimation);
		}

		private void OnRunStopEnded(object sender, EventArgs e)
		{
			SetAnimation(IdleAnimation);
		}

		private void OnRun2FallEnded(object sender, EventArgs e)
		{
			SetAnimation(FallingAnimation);
		}

		/// <summary>
		/// On landing, the cat shows idle with no input, or runs at 30 frames per second with input
		/// held.
		/// </summary>
		private void OnLandingEnded(object sender, EventArgs e)
		{
			if (GetMovementMultiplier() == 0)
			{
				SetAnimation(IdleAnimation);
			}
			else
			{
				RunAnimation.FramesPerSecond = 30;
				SetAnimation(RunAnimation);
			}
		}

		/// <summary>
		/// Sliding ends in Neutral with the standing shape back on.
		/// </summary>
		private void OnSlideEndEnded(object sender, EventArgs e)
		{
			SetState(PlatformerCatState.Neutral);
			GameManager.Instance.PlaySfx(HitGroundSfx);
			this.mRegularVerticalShape.Enabled = true;
			this.mCrouchedVerticalShape.Enabled = false;
			SetAnimation(IdleAnimation);
		}

		private void OnSlideStartEnded(object sender, EventArgs e)
		{
			SetAnimation(SlideLoopAnimation);
		}

		/// <summary>
		/// Crouching ends in Neutral with the standing shape back on.
		/// </summary>
		private void OnCrouchEndEnded(object sender, EventArgs e)
		{
			FinishCrouch();
			SetAnimation(IdleAnimation);
		}

		private void FinishCrouch()
		{
			SetState(PlatformerCatState.Neutral);
			this.mRegularVerticalShape.Enabled = true;
			this.mCrouchedVerticalShape.Enabled = false;
		}

		private void OnCrouchStartEnded(object sender, EventArgs e)
		{
			SetAnimation(CrouchLoopAnimation);
		}

		private void OnWallJumpStartEnded(object sender, EventArgs e)
		{
			// Shows the upward wall slide only when the player holds toward the wall and the cat
			// still moves against gravity. For example, with the wall on the right, the input is
			// 1, -Sign(-1) is 1, and Y velocity -5 under gravity +1 has the opposite sign.
			if (GetMovementMultiplier() == -Math.Sign(mNextWallJumpDirection)
				&& Math.Sign(Actor.LinearVelocity.Y) != Math.Sign(mGravitySignal))
			{
				SetAnimation(WallSlideUpAnimation);
			}
			else
			{
				SetAnimation(WallJumpLoopAnimation);
			}
		}

		/// <summary>
		/// The fall starts from zero vertical speed, and Update's Falling branch accelerates it
		/// from there.
		/// </summary>
		private void JumpEnded()
		{
			SetState(PlatformerCatState.Falling);
			this.mFallingYVelocity = 0;
		}

		/// <summary>
		/// Turns an upward wall slide into a downward one with the fall speed reset and the loop
		/// animation.
		/// </summary>
		private void WallSlidingUpEnded()
		{
			SetState(PlatformerCatState.WallSlidingDown);
			this.mFallingYVelocity = 0;
			this.SetAnimation(WallJumpLoopAnimation);
		}

		private void OnCollision(object o, UeCollisionEventArgs args)
		{
			// Contacts are ignored while dead or respawning, since collisions are being switched
			// off.
			if (mState == PlatformerCatState.Respawning)
				return;
			var actorObject = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
			// Only walkable platforms affect movement state.
			if (actorObject == null || !(actorObject is IWalkablePlatform)) return;
			if (actorObject is Mushroom)
			{
				var mushroom = (actorObject as Mushroom);
				// A jumping cat passes through a mushroom: the contact is canceled and the
				// mushroom is told to skip its animation.
				if (this.mState == PlatformerCatState.Jumping)
				{
					mushroom.CancelAnimation = true;
					if (args != null)
						args.CancelCollision = true;
					return;
				}
				mushroom.CancelAnimation = false;
			}
			if (!args.ContactNormal.HasValue) return;
			// num is -1 when the sprite is flipped horizontally, that is facing left, and 1
			// otherwise.
			float num = ((this.m2DObject.FlipEffect & SpriteEffects.FlipHorizontally) != SpriteEffects.None) ? -1f : 1f;
			// Walk-off jump check
			if (!(actorObject is OneSideBlock)) // Make OneSideBlock jumpable
			{
				// While Jumping, a contact whose normal Y has the same sign as gravity ends the
				// jump and starts a plain fall.
				if (args.ContactNormal.Value.Y * mGravitySignal > 0 && mState == PlatformerCatState.Jumping)
				{
					JumpEnded();
				}
				else if (args.ContactNormal.Value.Y == 0 && mState == PlatformerCatState.Neutral)
				{
					// Check wall lean
					mNumWallCollisions = 0;
					// Probes 50 units below the center so a wall lean only starts with floor or
					// grass beneath the cat.
					mNumGrassCollisions = 0;
					this.mPhysicsSystem.Raycast(new Vector2(base.Position.X, base.Position.Y),
												new Vector2(base.Position.X, base.Position.Y) + 50 * -mCurrentNormal,
												FloorCheckCallback,
												this.Actor);
					// The normal X must have the opposite sign from num * mGravitySignal. For
					// example, facing right under normal gravity needs a normal X below 0, a wall
					// in front.
					if ((args.ContactNormal.Value.X > 0 && num * mGravitySignal < 0)
						|| (args.ContactNormal.Value.X < 0 && num * mGravitySignal > 0))
					{
						if (mNumWallCollisions > 0 || mNumGrassCollisions > 0)
						{
							mNextWallJumpDirection = Math.Sign(args.ContactNormal.Value.X);
							SetAnimation(WallLeanAnimation);
							SetState(PlatformerCatState.WallLeaning);
						}
					}
				}
			}

			// Slide wall action check
			float collisionAngle = Math.Abs(Util.FindAngleBetweenTwoVectors(args.ContactNormal.Value, Vector2.UnitX));
			if ((collisionAngle <= FivePiOverSix && collisionAngle > PiOverSix)
				|| (mState == PlatformerCatState.Neutral
				|| mState == PlatformerCatState.Sliding || mState == PlatformerCatState.Crouching))
			{
				mFallingYVelocity = 0;
				// A downward wall slide that touches this kind of surface lands.
				if (mState == PlatformerCatState.WallSlidingDown && args.Points[0] != Vector2.Zero)
				{
					SetState(PlatformerCatState.Neutral);
					SetAnimation(LandingAnimation);
					GameManager.Instance.PlaySfx(HitGroundSfx);
				}
				// A jump counts as finished here only past the distance threshold, and never on
				// one-side blocks, so those can be jumped through from below.
				if (this.mState == PlatformerCatState.Jumping && Math.Abs(this.mJumpingDistance) > JumpingDistanceThreshold && !(actorObject is OneSideBlock))
				{
					// Jump end action
					JumpEnded();
				}
				else if ((mState == PlatformerCatState.Falling || mState == PlatformerCatState.JumpFalling) &&
					(mGravitySignal > 0 && actorObject.Position.Y >= this.Position.Y || mGravitySignal < 0 && actorObject.Position.Y <= this.Position.Y))
				{
					// A fall lands only when the platform's center lies on the gravity side of the
					// cat; under normal gravity that means platform Y >= cat Y.
					SetState(PlatformerCatState.Neutral);
					SetAnimation(IdleAnimation);
					this.Actor.Orientation = mCurrentDefaultAngle;
					this.Actor.ResetMovement();
					if (!this.m2DObject.Equals(WallGoUpAnimation))
					{
						SetAnimation(LandingAnimation);
					}
					// A landing with input held carries at least MinMovementSpeed. For example,
					// holding right at mXVelocity 3 gives 8; with no input, m is 0 and the speed
					// is unchanged.
					float m = Math.Sign(GetMovementMultiplier());
					if (Math.Abs(mXVelocity) < Math.Abs(m * MinMovementSpeed))
					{
						mXVelocity = m * MinMovementSpeed;
					}
					GameManager.Instance.PlaySfx(HitGroundSfx);
				}
			}
			else if ((args.ContactNormal.Value.X > 0 && num * mGravitySignal < 0)
				|| (args.ContactNormal.Value.X < 0 && num * mGravitySignal > 0))
			{
				// A wall contact in the air starts a slide only when sliding is re-armed, the
				// block is not one-sided and the contact is of type Colliding.
				if (mState == PlatformerCatState.Jumping || mState == PlatformerCatState.Falling || mState == PlatformerCatState.JumpFalling)
				{
					// Wall slide action
					if (!(actorObject is OneSideBlock) && mCanSlide
						&& args.CollisionEventType == UeCollisionEventType.Colliding)
					{
						// The wall side comes from the platform's center: +1 when it lies to the
						// right of the cat.
						StartWallSliding(actorObject.Position.X > base.Position.X ? 1 : -1);
						GameManager.Instance.PlaySfx(HitWallSfx);
					}
				}
			}
		}


		/// <summary>
		/// Does nothing if already wall sliding. Clearing mCanSlide means only the airborne timer
		/// or losing contact can allow the next slide.
		/// </summary>
		private void StartWallSliding(float collisionDirectionX)
		{
			if (this.mState != PlatformerCatState.WallSlidingDown && this.mState != PlatformerCatState.WallSlidingUp)
			{
				this.mCanSlide = false;
				this.mXVelocity = 0;
				// Still rising from a jump while holding toward the wall slides up; every other
				// case slides down, capped at JumpWallMaxAirSpeedY.
				if (mState == PlatformerCatState.Jumping && GetMovementMultiplier() == Math.Sign(collisionDirectionX))
				{
					mCurrentAirAccY = JumpWallAccelerationY;
					this.SetState(PlatformerCatState.WallSlidingUp);
				}
				else
				{
					this.CurrentMaxAirSpeedY = JumpWallMaxAirSpeedY;
					this.mXVelocity = 0;
					this.SetState(PlatformerCatState.WallSlidingDown);
				}
				// The next wall jump goes away from the wall, opposite the collision side.
				mNextWallJumpDirection = Math.Sign(collisionDirectionX) * -1;
				this.SetAnimation(WallJumpStartAnimation);
			}
		}

		public override void Die()
		{
			// The dead sprite is tilted by the angle between the velocity direction and the facing
			// direction.
			Vector2 direction = Actor.LinearVelocity;
			direction.Normalize();
			this.mDeadAnimOrientation = Util.FindAngleBetweenTwoVectors(direction, (this.m2DObject.FlipEffect == SpriteEffects.None) ? Vector2.UnitX : -Vector2.UnitX);
			base.Die();
			SetState(PlatformerCatState.Respawning);
			SwitchAnimation(DeadAnimation);
			// The dead animation is drawn on scene layer 14; the old layer is kept in
			// mBackedUpLayer until DeadAnimationEnded or Reset.
			this.mBackedUpLayer = this.m2DObject.Layer;
			this.m2DObject.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[14];
			GameManager.Instance.PlaySfx(DeadSfx);
		}

		/// <summary>
		/// Clears horizontal speed only when no direction is held.
		/// </summary>
		public override void ResetXVelocity()
		{
			if (GetMovementMultiplier() == 0)
			{
				this.mXVelocity = 0;
			}
		}

		public override void Update(GameTime gameTime)
		{
			// The base update runs first; nothing below runs while UpdateEnabled is false.
			base.Update(gameTime);
			if (!UpdateEnabled)
				return;
			// While respawning, the body is held still. The dead sprite is rotated and shifted 65
			// units along that rotation, ahead of its facing; at angle 0 facing right it moves by
			// (+65, 0).
			if (this.mState == PlatformerCatState.Respawning)
			{
				Actor.LinearVelocity = Vector2.Zero;
				if (m2DObject == DeadAnimation)
				{
					this.DeadAnimation.Orientation = this.mDeadAnimOrientation;
					m2DObject.Position -= Vector2.Transform(new Vector2((m2DObject.FlipEffect == SpriteEffects.None) ? -65 : 65, 0), Matrix.CreateRotationZ(this.mDeadAnimOrientation));
				}
				return;
			}

			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

			// No contact this frame re-arms wall sliding and turns any ground state into Falling.
			// Neutral uses the run-to-fall animation, and the fall starts with zero Y speed and
			// the physics X speed.
			if (!Actor.IsColliding())
			{
				mCanSlide = true;
				if (this.mState != PlatformerCatState.WallSlidingUp && this.mState != PlatformerCatState.Jumping
					&& this.mState != PlatformerCatState.Falling && this.mState != PlatformerCatState.JumpFalling && this.mState != PlatformerCatState.WallGoUp)
				{
					if (mState == PlatformerCatState.Neutral)
					{
						SetAnimation(Run2FallAnimation);
					}
					else
					{
						SetAnimation(FallingAnimation);
					}
					this.SetState(PlatformerCatState.Falling);
					mFallingYVelocity = 0;
					mXVelocity = Actor.LinearVelocity.X;
					mCurrentPlatform = null;
				}
				if (mState == PlatformerCatState.WallSlidingDown)
				{
					this.SetState(PlatformerCatState.Falling);
					SetAnimation(FallingAnimation);
				}
			}
			// Releasing the jump key ends a long-jump hold. It re-arms jumping only from the
			// ground or wall-slide states.
			if (IsJumpKeyUp())
			{
				if (mState == PlatformerCatState.Neutral || mState == PlatformerCatState.Sliding || mState == PlatformerCatState.Crouching
					|| mState == PlatformerCatState.WallSlidingUp || mState == PlatformerCatState.WallSlidingDown)
				{
					mCanJump = true;
				}
				if (mWasSpaceDown)
				{
					mWasSpaceDown = false;
				}
			}
			// A fresh press, while armed and not held over from a previous jump, starts a jump
			// unless already airborne.
			if (IsJumpKeyDown() && mCanJump && !mWasSpaceDown && mState != PlatformerCatState.Jumping
				&& mState != PlatformerCatState.Falling && mState != PlatformerCatState.JumpFalling)
			{
				if (this.mState == PlatformerCatState.WallLeaning)
				{
					// A jump from a wall lean goes through the parameterless Jump and is then
					// forced to WallSlidingUp, so the cat climbs the wall.
					this.mWasSpaceDown = this.Jump();
					this.SetState(PlatformerCatState.WallSlidingUp);
					this.SetAnimation(WallSlideUpAnimation);
				}
				else
				{
					// Ground jumps copy the default parameters but use the current physics X
					// speed, so running momentum carries over. For example, running at 12 leaves
					// mXVelocity at 12.
					ControllableChar.JumpParams jumpParams = mJumpParams;
					jumpParams.JumpForceX = this.Actor.LinearVelocity.X;
					this.mWasSpaceDown = this.Jump(jumpParams);
				}
				this.mCanJump = false;
			}
			// Ground velocity is the platform's velocity plus speed along mMovementDirection. For
			// example, on a platform moving (2, 0) with mXVelocity 10 and direction (1, 0), the
			// result is (12, 0). Crouching uses 6 times the input instead.
			if (mState == PlatformerCatState.Neutral || mState == PlatformerCatState.Sliding
				|| mState == PlatformerCatState.Crouching || mState == PlatformerCatState.WallLeaning)
			{
				this.mCanJump = true;
				this.UpdateGroundXVelocity((float)gameTime.ElapsedGameTime.TotalSeconds);
				Actor.LinearVelocity = (mCurrentPlatform != null ? mCurrentPlatform.Actor.LinearVelocity : Vector2.Zero)
					+ (mState == PlatformerCatState.Crouching ?
						CrouchedSpeed * GetMovementMultiplier() : mXVelocity) * mMovementDirection;
			}
			UpdateJump(elapsedTime);
			// A horizontal ray, 45 units toward the wall at 10 units up, checks whether the wall
			// continues; no hit means the top was passed, and the climb-over starts.
			if (mState == PlatformerCatState.WallSlidingUp)
			{
				bool slideUp = false;
				this.mPhysicsSystem.Raycast(new Vector2(base.Position.X, base.Position.Y - XAcceleration),
											new Vector2(base.Position.X + 45 * mNextWallJumpDirection * -1, base.Position.Y - XAcceleration),
											(a, b) => { slideUp = true; });
				if (!slideUp)
				{
					SetState(PlatformerCatState.WallGoUp);
					SetAnimation(WallGoUpAnimation);
				}
			}

			// Holding away from the wall while sliding down arms a 0.2-second countdown, and the
			// cat drops when it goes below zero. At 60 fps this takes about 13 frames.
			if (mState == PlatformerCatState.WallSlidingDown && this.GetMovementMultiplier() == mNextWallJumpDirection)
			{
				if (this.mWaitingForJumpingOutOfWall)
				{
					if (this.mWaitingForJumpingOutOfWallTimer < 0)
					{
						mWaitingForJumpingOutOfWall = false;
						this.SetState(PlatformerCatState.Falling);
						this.SetAnimation(FallingAnimation);
					}
					else
					{
						mWaitingForJumpingOutOfWallTimer -= elapsedTime;
					}
				}
				else
				{
					this.mWaitingForJumpingOutOfWall = true;
					this.mWaitingForJumpingOutOfWallTimer = TimeToJumpOutOfWall;
				}
			}

			// Fall speed grows at 55 per second squared until it reaches 19.3 in gravity's
			// direction, about 0.35 seconds from rest.
			if (mState == PlatformerCatState.Falling)
			{
				if ((mGravitySignal > 0 && mFallingYVelocity < JumpInitialYVelocity
					|| (mGravitySignal < 0 && mFallingYVelocity > JumpInitialYVelocity * mGravitySignal)))
				{
					this.mFallingYVelocity += mGravityAcceleration * elapsedTime * mGravitySignal;
				}
				this.UpdateJumpingXVelocity(elapsedTime);
				this.Actor.LinearVelocity = new Vector2(mXVelocity, mFallingYVelocity);
			}
			// Speed relative to the platform, so riding a moving platform does not count as
			// running.
			float velocity = Actor.LinearVelocity.X - (mCurrentPlatform != null ? mCurrentPlatform.Actor.LinearVelocity.X : 0);
			float dt = Math.Abs(velocity);
			if (mState == PlatformerCatState.Neutral || mState == PlatformerCatState.Sliding || mState == PlatformerCatState.Crouching)
			{
				// Trail dust is emitted behind the cat. Moving left sets emission angles to
				// 270-360 and a +40 X offset; moving right uses 0-90 and -40.
				if (mTimeToTrailPuff < TimeSpan.Zero)
				{
					if (velocity < 0)
					{
						this.mTrailParticleSystem.MinAngle = 270;
						this.mTrailParticleSystem.MaxAngle = 360;
						this.mTrailParticleSystem.AddParticles(new Vector2(40, 40 * mGravitySignal));
					}
					else if (velocity > 0)
					{
						this.mTrailParticleSystem.MinAngle = 0;
						this.mTrailParticleSystem.MaxAngle = 90;
						this.mTrailParticleSystem.AddParticles(new Vector2(-40, 40 * mGravitySignal));
					}
					this.mTimeToTrailPuff = TimeSpan.FromSeconds(TimeBetweenTrailPuff);
				}
				else
				{
					this.mTimeToTrailPuff -= gameTime.ElapsedGameTime;
				}
				if (mState == PlatformerCatState.Neutral || mState == PlatformerCatState.Sliding || mState == PlatformerCatState.Crouching)
				{
					// The action key at rest crouches and while moving slides, swapping to the
					// crouched shape. An existing crouch at rest goes back to the loop animation.
					if (IsActionKeyDown())
					{
						if (mState != PlatformerCatState.Crouching && dt < float.Epsilon)
						{
							SetState(PlatformerCatState.Crouching);
							this.mRegularVerticalShape.Enabled = false;
							this.mCrouchedVerticalShape.Enabled = true;
							SetAnimation(CrouchStartAnimation);
						}
						else if (mState == PlatformerCatState.Neutral && dt > float.Epsilon)
						{
							SetState(PlatformerCatState.Sliding);
							this.mRegularVerticalShape.Enabled = false;
							this.mCrouchedVerticalShape.Enabled = true;
							SetAnimation(SlideStartAnimation);
						}
						else if (mState == PlatformerCatState.Crouching && dt < float.Epsilon && m2DObject != CrouchLoopAnimation)
						{
							SetAnimation(CrouchLoopAnimation);
						}
					}
					else if (IsActionKeyUp())
					{
						// Releasing the action key plays the end animation, then casts a ray 25
						// units against gravity. Any hit goes back through CeilingCheckCallback
						// into a crouch.
						if (mState == PlatformerCatState.Crouching || mState == PlatformerCatState.Sliding)
						{
							if (mState == PlatformerCatState.Crouching)
							{
								SetAnimation(CrouchEndAnimation);
							}
							else if (mState == PlatformerCatState.Sliding)
							{
								SetAnimation(SlideEndAnimation);
							}
							mPhysicsSystem.Raycast(Position, new Vector2(Position.X, Position.Y - 25 * mGravitySignal), CeilingCheckCallback);
						}
					}
					// Run animation follows speed: stopping plays the run-stop animation, and
					// moving picks run or crouch-walk unless a crouch-end animation is playing.
					if (dt < float.Epsilon && m2DObject.Equals(RunAnimation))
					{
						SetAnimation(RunStopAnimation);
					}
					else if (dt > float.Epsilon)
					{
						if (mState == PlatformerCatState.Neutral && (!m2DObject.Equals(RunAnimation)) && !mWaitingForRunUpWall)
						{
							SetAnimation(RunAnimation);
						}
						else if (mState == PlatformerCatState.Crouching && !m2DObject.Equals(CrouchWalkAnimation)
							&& !m2DObject.Equals(CrouchEndAnimation))
						{
							SetAnimation(CrouchWalkAnimation);
						}
					}
				}
			}
			else if (mState == PlatformerCatState.WallLeaning)
			{
				// Leaning keeps the body still. Holding away from the wall leaves at once: from 0,
				// UpdateGroundXVelocity snaps to 8 and adds 10 * 0.0167, and 8.17 exceeds
				// WallLeanStickySpeed.
				velocity = 0f;
				Actor.LinearVelocity = Vector2.Zero;
				if ((mNextWallJumpDirection > 0 && mXVelocity > WallLeanStickySpeed)
					|| (mNextWallJumpDirection < 0 && mXVelocity < -WallLeanStickySpeed))
				{
					SetState(PlatformerCatState.Neutral);
				}
			}
			// The facing flips only outside the dead zone. The test is mirrored under flipped
			// gravity because the body is then rotated by pi.
			if (velocity < -MovementThreshold && mGravitySignal < 0 || velocity > MovementThreshold && mGravitySignal > 0)
			{
				m2DObject.FlipEffect &= ~SpriteEffects.FlipHorizontally;
			}
			else if (velocity > MovementThreshold && mGravitySignal < 0 || velocity < -MovementThreshold && mGravitySignal > 0)
			{
				m2DObject.FlipEffect |= SpriteEffects.FlipHorizontally;
			}
			// Three floor rays, at X offsets -25, 0 and +25 times the facing, find the ground. The
			// joint target becomes the average slope angle; for example, hits at 0.2 and 0.4 give
			// 0.3. Without platform or grass hits, a grounded cat starts falling.
			if (mState == PlatformerCatState.Neutral || mState == PlatformerCatState.Crouching
					|| mState == PlatformerCatState.Sliding || mState == PlatformerCatState.Falling)
			{
				this.mWallAngle = 0;
				mNumWallCollisions = 0;
				mNumGrassCollisions = 0;
				for (int j = 0; j < 3; j++)
				{
					float num2 = ((this.m2DObject.FlipEffect & SpriteEffects.FlipHorizontally) != SpriteEffects.None) ? -1f : 1f;
					float num3 = base.Position.X + (float)(25 * j - 25) * num2;
					this.mPhysicsSystem.Raycast(new Vector2(num3, base.Position.Y), new Vector2(num3, base.Position.Y) + 50f * -mCurrentNormal, FloorCheckCallback, this.Actor);
				}
				if (mNumWallCollisions > 0)
				{
					this.mWallAngle /= (float)mNumWallCollisions;
				}
				else if (mNumGrassCollisions == 0 && mState != PlatformerCatState.Falling)
				{
					if (mState == PlatformerCatState.Neutral)
					{
						SetAnimation(Run2FallAnimation);
					}
					else
					{
						SetAnimation(FallingAnimation);
					}
					SetState(PlatformerCatState.Falling);
				}
				this.mFixedAngleJoint.TargetAngle = this.mWallAngle + this.mCurrentDefaultAngle;
			}
			// Running while blocked casts a short ray ahead, from 25 to 35 units, so
			// FloorCheckCallback can detect the wall and switch to WallLeaning.
			if (mState == PlatformerCatState.Neutral && Math.Abs(LastPosition.X - Position.X) < MovementThreshold && this.m2DObject.Equals(RunAnimation))
			{
				float num2 = ((this.m2DObject.FlipEffect & SpriteEffects.FlipHorizontally) != SpriteEffects.None) ? -1f : 1f;
				float num3 = Position.X + 25f * num2;
				mPhysicsSystem.Raycast(new Vector2(num3, Position.Y), new Vector2(num3 + XAcceleration * num2, Position.Y), FloorCheckCallback, Actor);
			}
			mTrailParticleSystem.Position = Position;
			mJumpParticleSystem.Position = Position;
			// The local gravity nudge is added after all writes. For example, a fall velocity of
			// (5, 10) becomes (5, 13) under normal gravity.
			this.Actor.LinearVelocity += mLocalGravity;
			this.LastPosition = this.Actor.Position;
		}

		/// <summary>
		/// Integrates airborne motion for the jump, wall and climb states and writes it to the
		/// actor. Horizontal control is skipped while wall sliding.
		/// </summary>
		private void UpdateJump(float elapsedSeconds)
		{
			if (mState == PlatformerCatState.Jumping || this.mState == PlatformerCatState.JumpFalling
				|| mState == PlatformerCatState.WallSlidingDown || mState == PlatformerCatState.WallSlidingUp || mState == PlatformerCatState.WallGoUp)
			{
				if (mState != PlatformerCatState.WallSlidingUp && mState != PlatformerCatState.WallSlidingDown)
				{
					mWaitingForSlideWallTimer -= elapsedSeconds;
					if (mWaitingForSlideWallTimer < 0)
					{
						mCanSlide = true;
						mWaitingForSlideWallTimer = TimeToCollideToWall;
					}

					float multiplier = GetMovementMultiplier();
					if (multiplier != 0)
					{
						// Input adds speed only while under the cap. Above the cap it decays back,
						// clamped just inside the cap. For example, with cap 16 and decay 52, 20
						// drops by about 0.87 per frame; a step below 16 is set to 15.99. Without
						// input the speed is kept.
						if (!(mXVelocity > mCurrentMaxAirSpeedX) && !(mXVelocity < -mCurrentMaxAirSpeedX))
						{
							this.mXVelocity += multiplier * mCurrentAirAccX * elapsedSeconds;
						}
						if (mXVelocity > mCurrentMaxAirSpeedX || mXVelocity < -mCurrentMaxAirSpeedX)
						{
							if (this.mXVelocity > mCurrentMaxAirSpeedX)
							{
								this.mXVelocity -= mCurrentAirDecayX * elapsedSeconds;
								if (this.mXVelocity < mCurrentMaxAirSpeedX)
								{
									this.mXVelocity = mCurrentMaxAirSpeedX - MovementThreshold;
								}
							}
							else
							{
								this.mXVelocity += mCurrentAirDecayX * elapsedSeconds;
								if (this.mXVelocity > -mCurrentMaxAirSpeedX)
								{
									this.mXVelocity = -mCurrentMaxAirSpeedX + MovementThreshold;
								}
							}
						}
					}
				}

				// A held long jump falls under 55 - 28 = 27 per second squared. While rising, full
				// gravity is added and the result is multiplied by the ceiling factor; for
				// example, -19.3 becomes (-19.3 + 0.92) * 0.9 = -16.55. Otherwise gravity is
				// reduced by the fall multiplier times the air Y acceleration.
				if (this.mWasSpaceDown && mIsInLongJump)
				{
					this.mJumpingYVelocity += mGravitySignal * (mGravityAcceleration - mCurrentAirAccY) * elapsedSeconds;
				}
				else if (this.mGravitySignal * this.mJumpingYVelocity < 0)
				{
					this.mJumpingYVelocity = mCurrentCeilingFactor * (this.mJumpingYVelocity + mGravitySignal * (mGravityAcceleration * JumpTimeMultiplier * elapsedSeconds));
				}
				else
				{
					this.mJumpingYVelocity += mGravitySignal * (mGravityAcceleration - mCurrentFallMultiplier * mCurrentAirAccY) * elapsedSeconds;
				}
				// Vertical speed is clamped to CurrentMaxAirSpeedY while keeping its sign.
				if (Math.Abs(this.mJumpingYVelocity) > CurrentMaxAirSpeedY)
				{
					this.mJumpingYVelocity = Math.Sign(this.mJumpingYVelocity) * CurrentMaxAirSpeedY;
				}
				Actor.LinearVelocity = new Vector2(mXVelocity, this.mJumpingYVelocity);
				// Once vertical speed no longer opposes gravity, jumps and climbs become
				// JumpFalling, and an upward wall slide becomes a downward one capped at 16.
				if (Math.Sign(mJumpingYVelocity) == 0 || Math.Sign(mJumpingYVelocity) == mGravitySignal)
				{
					if (mState == PlatformerCatState.Jumping || mState == PlatformerCatState.WallGoUp)
					{
						this.SetState(PlatformerCatState.JumpFalling);
					}
					else if (mState == PlatformerCatState.WallSlidingUp)
					{
						this.CurrentMaxAirSpeedY = JumpWallMaxAirSpeedY;
						this.SetState(PlatformerCatState.WallSlidingDown);
						this.SetAnimation(WallJumpLoopAnimation);
					}
				}
			}
		}

		private void SetAnimation(UeAnimatedSprite anim)
		{
			SwitchAnimation(anim);
		}

		/// <summary>
		/// Shared ray-hit handler for the floor probes, the wall-lean probe and the blocked-run
		/// probe. Platform hits within 45-135 degrees, or any hit in a ground state, update the
		/// normal, the movement direction, the slope sum, the hit count and the current platform.
		/// Grass only counts as support.
		/// </summary>
		private void FloorCheckCallback(object sender, RayCastResultEventArgs args)
		{
			if (args.Actor == null) return;
			var actorObject = CollidableGameObject.GetActorObject(args.Actor);
			if (actorObject == null) return;
			if (actorObject is IWalkablePlatform)
			{
				IWalkablePlatform walkablePlatform = actorObject as IWalkablePlatform;
				float collisionAngle = Math.Abs(Util.FindAngleBetweenTwoVectors(args.Normal, Vector2.UnitX));
				if ((collisionAngle <= ThreePiOverFour && collisionAngle > MathHelper.ToRadians(45))
					|| (mState == PlatformerCatState.Neutral
					|| mState == PlatformerCatState.Sliding
					|| mState == PlatformerCatState.Crouching))
				{
					// A purely horizontal normal does not replace mCurrentNormal, so floor rays
					// keep pointing into the floor.
					if (args.Normal.Y != 0)
					{
						this.mCurrentNormal = args.Normal;
						this.mCurrentNormal.Normalize();
					}
					mMovementDirection = walkablePlatform.MovementDirection * new Vector2(1.0f / walkablePlatform.MovementDirection.X);
					mWallAngle += walkablePlatform.Angle;
					mNumWallCollisions++;
					mCurrentPlatform = walkablePlatform;
					float num = ((m2DObject.FlipEffect & SpriteEffects.FlipHorizontally) != SpriteEffects.None) ? -1f : 1f;
					// Standing blocked and facing a vertical surface turns into a wall lean away
					// from it.
					if (mState == PlatformerCatState.Neutral
						&& ((args.Normal.X > 0 && num * mGravitySignal < 0)
						|| (args.Normal.X < 0 && num * mGravitySignal > 0)) && args.Normal.Y == 0
						&& Math.Abs(LastPosition.X - Position.X) < MovementThreshold)
					{
						mNextWallJumpDirection = Math.Sign(args.Normal.X);
						SetAnimation(WallLeanAnimation);
						SetState(PlatformerCatState.WallLeaning);
					}
				}
			}
			else if (actorObject is Grass)
			{
				mNumGrassCollisions++;
			}
		}

		/// <summary>
		/// Any hit above a cat that is un-crouching, whatever the target, keeps it crouched with
		/// the crouched shape.
		/// </summary>
		private void CeilingCheckCallback(object sender, RayCastResultEventArgs args)
		{
			this.SetState(PlatformerCatState.Crouching);
			this.mRegularVerticalShape.Enabled = false;
			this.mCrouchedVerticalShape.Enabled = true;
			this.SetAnimation(CrouchLoopAnimation);
		}

		/// <summary>
		/// Fall X control: accelerates at 52 per second toward the input and clamps to plus or
		/// minus 18, with no decay when no key is held.
		/// </summary>
		private void UpdateJumpingXVelocity(float elapsedSeconds)
		{
			float move = GetMovementMultiplier();
			if (move != 0)
			{
				mXVelocity += move * JumpAirAccelerationX * elapsedSeconds;
			}
			if (mXVelocity > MaxMovementSpeed)
				mXVelocity = MaxMovementSpeed;
			if (mXVelocity < -MaxMovementSpeed)
				mXVelocity = -MaxMovementSpeed;
		}

		/// <summary>
		/// No input stops at once. Starting or reversing jumps to 8 in the input direction, then
		/// gains 10 per second, so holding right from rest reaches 18 after about one second.
		/// Sliding caps at 14.
		/// </summary>
		private void UpdateGroundXVelocity(float elapsedSeconds)
		{
			float move = GetMovementMultiplier();
			if (move == 0)
			{
				mXVelocity = 0;
				return;
			}
			if (Math.Sign(move) != Math.Sign(mXVelocity))
			{
				mXVelocity = Math.Sign(move) * MinMovementSpeed;
			}
			this.mXVelocity += move * XAcceleration * elapsedSeconds;
			if (this.mState == PlatformerCatState.Sliding)
			{
				if (mXVelocity > MaxSlidingMovementSpeed)
					mXVelocity = MaxSlidingMovementSpeed;
				if (mXVelocity < -MaxSlidingMovementSpeed)
					mXVelocity = -MaxSlidingMovementSpeed;
			}
			else
			{
				if (mXVelocity > MaxMovementSpeed)
					mXVelocity = MaxMovementSpeed;
				if (mXVelocity < -MaxMovementSpeed)
					mXVelocity = -MaxMovementSpeed;
			}
		}

		/// <summary>
		/// Returns -1, 0 or 1 from the direction keys. When both are held, right wins because it is
		/// checked last.
		/// </summary>
		private float GetMovementMultiplier()
		{
			KeyboardState state = Keyboard.GetState();
			GamePadState state2 = GamePad.GetState(PlayerIndex.One);
			float num = 0f;
			if (IsLeftKeyDown())
			{
				num = -1f;
			}
			if (IsRightKeyDown())
			{
				num = 1f;
			}
			return num;
		}

		public override int UpdateOrder
		{
			get { return 0; }
		}

#pragma warning disable
		public override event EventHandler<EventArgs> EnabledChanged;
		public override event EventHandler<EventArgs> UpdateOrderChanged;
#pragma warning restore
	}
}
