/*
 * Drives a ground enemy through a four-state machine that reacts to the player's horizontal
 * distance. Each Update reads the player's X and does one of three things: holds still, plays an
 * alert clip, or accelerates along the direction of the last wall it touched. It then adds its own
 * gravity and turns the sprite toward the player. Collision events feed the same state: touching a
 * wall sets the travel direction and target tilt, and touching a living player kills them and
 * freezes the enemy until Reset. One-shot start clips hand over to their looping clips through
 * animation-ended events.
 */
using System;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using TiledLib;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.Cameras;
using System.Xml;
using System.Xml.Linq;

namespace Flipper.GameObjects.Enemies
{
	public class Spikey : CollidableGameObject
	{
		/// <summary>
		/// JustKilled is left only through Reset, which sets Waiting.
		/// </summary>
		enum SpikeyState { Waiting, Activated, Attacking, JustKilled }

		private const float AttackingVelocity = 14f;
		/// <summary>
		/// Distances are on X only: within 900 it becomes Activated, within 700 it attacks, beyond
		/// 900 it returns to Waiting.
		/// </summary>
		private const float ActivateDetectionDistance = 900f;
		private const float AttackDetectionDistance = 700f;

		/// <summary>
		/// Acceleration, the speed added per frame, grows by AccelerationStep per second between
		/// these bounds, so going from 1 to 3 takes (3 - 1) / 0.8 = 2.5 seconds of attacking.
		/// </summary>
		private const float MaxAcceleration = 3.0f;
		private const float MinAcceleration = 1.0f;
		private const float AccelerationStep = 0.8f;
		/// <summary>
		/// At or under this X distance an attacking enemy drops back to Activated and an activated
		/// one stays put.
		/// </summary>
		private const float StopDist = 1.0f;

		/// <summary>
		/// Added every frame in place of engine gravity, which the constructor turns off.
		/// </summary>
		private readonly Vector2 LocalGravity = new Vector2(0, 5);

		/// <summary>
		/// Static fields load on the type's first use, so the resource manager must hold these
		/// sheets by then.
		/// </summary>
		private static SpriteSheet IdleSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Spikey-Idle");
		private static SpriteSheet ActivatedStartSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Spikey-ActivatedStart");
		private static SpriteSheet ActivatedLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Spikey-ActivatedLoop");
		private static SpriteSheet AttackStartSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Spikey-AttackStart");
		private static SpriteSheet AttackLoopSpriteSheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Spikey-AttackLoop");

		private SpikeyState mState;
		private UeAnimatedSprite mIdleAnimation;
		private UeAnimatedSprite mActivatedStartAnimation;
		private UeAnimatedSprite mActivatedLoopAnimation;
		private UeAnimatedSprite mAttackStartAnimation;
		private UeAnimatedSprite mAttackLoopAnimation;

		/// <summary>
		/// Player side on the previous frame; a change resets acceleration to its minimum.
		/// </summary>
		private int mPreviousSign = 1;
		private float mAcceleration = MinAcceleration;
		/// <summary>
		/// Stays zero until a wall collision sets it, so an attacking enemy that has touched no
		/// wall gains no speed.
		/// </summary>
		private Vector2 mMovementDirection;

		private UePxJoint mFixedAngleJoint;

		public Spikey(Vector2 position)
			: base(position, IdleSpriteSheet, true, 50, 2, Vector2.Zero, ActorType.Kinematic)
		{
			Actor.OnCollision += OnCollision;
			Actor.IgnoreGravity = true;
			mIdleAnimation = (UeAnimatedSprite)m2DObject;

			// The base class builds the idle clip; the other four start hidden on its layer.
			mActivatedStartAnimation = UeAnimatedSprite.CreateSpriteSheet(ActivatedStartSpriteSheet, /* repeat */ false);
			mActivatedStartAnimation.Layer = this.m2DObject.Layer;
			mActivatedStartAnimation.Visible = false;
			mActivatedStartAnimation.CenterPivot();
			mActivatedStartAnimation.OnAnimationEnded += mActivatedStartAnimation_OnAnimationEnded;
			
			mActivatedLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(ActivatedLoopSpriteSheet, /* repeat */ true);
			mActivatedLoopAnimation.Layer = this.m2DObject.Layer;
			mActivatedLoopAnimation.Visible = false;
			mActivatedLoopAnimation.CenterPivot();

			mAttackStartAnimation = UeAnimatedSprite.CreateSpriteSheet(AttackStartSpriteSheet, /* repeat */ false);
			mAttackStartAnimation.Layer = this.m2DObject.Layer;
			mAttackStartAnimation.Visible = false;
			mAttackStartAnimation.CenterPivot();
			mAttackStartAnimation.OnAnimationEnded += mAttackStartAnimation_OnAnimationEnded;

			mAttackLoopAnimation = UeAnimatedSprite.CreateSpriteSheet(AttackLoopSpriteSheet, /* repeat */ true);
			mAttackLoopAnimation.Layer = this.m2DObject.Layer;
			mAttackLoopAnimation.Visible = false;
			mAttackLoopAnimation.CenterPivot();

			// Wall collisions later change this joint's target angle to tilt the body to the wall.
			mFixedAngleJoint = this.Actor.AddFixedAngleJoint();
		}

		void mAttackStartAnimation_OnAnimationEnded(object sender, EventArgs e)
		{
			SwitchAnimation(mAttackLoopAnimation);
		}

		void mActivatedStartAnimation_OnAnimationEnded(object sender, EventArgs e)
		{
			SwitchAnimation(mActivatedLoopAnimation);
		}

		public override void SetLayer(UeLayer2D layer)
		{
			mIdleAnimation.Layer = layer;
			mActivatedStartAnimation.Layer = layer;
			mActivatedLoopAnimation.Layer = layer;
			mAttackStartAnimation.Layer = layer;
			mAttackLoopAnimation.Layer = layer;
		}

		public override void Reset()
		{
			base.Reset();
			mState = SpikeyState.Waiting;
			SwitchAnimation(mIdleAnimation);
			// Orientation and joint target both return to zero, undoing the last wall's tilt.
			Actor.Orientation = 0f;
			if (mFixedAngleJoint != null)
			{
				mFixedAngleJoint.TargetAngle = 0f;
			}
		}

		void OnCollision(object o, UeCollisionEventArgs args)
		{
			if (args.CollisionEventType == UeCollisionEventType.Colliding)
			{
				var collidableObject = GetActorObject(args.HitTarget.Actor);
				if (collidableObject != null)
				{
					if (collidableObject is Wall)
					{
						Wall wall = collidableObject as Wall;
						// Scales the wall direction so X is 1, e.g. (2, 1) becomes (1, 0.5), so a
						// sign of +1 always moves right. A vertical wall (X of 0) keeps the previous direction.
						if (wall.MovementDirection.X != 0)
							mMovementDirection = wall.MovementDirection * new Vector2(1 / wall.MovementDirection.X);
						mFixedAngleJoint.TargetAngle = wall.Angle;
					}
					else if (collidableObject is ControllableChar && GameManager.Instance.PlayerChar.IsAlive)
					{
						GameManager.Instance.PlayerChar.Die();
						mState = SpikeyState.JustKilled;
						SwitchAnimation(mIdleAnimation);
					}
				}
			}
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// In the editor, collisions are off and the body is held still, so placed enemies stay
			// where they are.
			this.Actor.CollisionEnabled = !GameManager.Instance.InEditor;
			if (GameManager.Instance.InEditor)
			{
				this.Actor.LinearVelocity = Vector2.Zero;
				return;
			}
			
			// With no player or a dead one, nothing below runs, including gravity and facing.
			if (GameManager.Instance.PlayerChar != null && GameManager.Instance.PlayerChar.IsAlive)
			{
				// Only the Milliseconds component of the elapsed time is used, which is always 0
				// to 999.
				float seconds = gameTime.ElapsedGameTime.Milliseconds * 0.001f;

				// +1 when the player is to the right, -1 to the left, 0 when level.
				var sign = Math.Sign(GameManager.Instance.PlayerChar.Position.X - this.Position.X);
				switch (mState)
				{
					case SpikeyState.Waiting:
						Actor.LinearVelocity = Vector2.Zero;
						if (MathHelper.Distance(this.Position.X, GameManager.Instance.PlayerChar.Position.X) <= AttackDetectionDistance)
						{
							mState = SpikeyState.Attacking;
							SwitchAnimation(mAttackStartAnimation);
						}
						else if (MathHelper.Distance(this.Position.X, GameManager.Instance.PlayerChar.Position.X) <= ActivateDetectionDistance)
						{
							mState = SpikeyState.Activated;
							SwitchAnimation(mActivatedStartAnimation);
						}
						break;

					case SpikeyState.Activated:
						Actor.LinearVelocity = Vector2.Zero;
						// Within StopDist it stays Activated; between 700 and 900 it also stays,
						// held in place.
						if (MathHelper.Distance(this.Position.X, GameManager.Instance.PlayerChar.Position.X) <= StopDist)
						{
						}
						else if (MathHelper.Distance(this.Position.X, GameManager.Instance.PlayerChar.Position.X) <= AttackDetectionDistance)
						{
							mState = SpikeyState.Attacking;
							SwitchAnimation(mAttackStartAnimation);
						}
						else if (MathHelper.Distance(this.Position.X, GameManager.Instance.PlayerChar.Position.X) > ActivateDetectionDistance)
						{
							mState = SpikeyState.Waiting;
							SwitchAnimation(mIdleAnimation);
						}
						break;
					
					case SpikeyState.Attacking:
						// Example: acceleration is 2.4 and the player crosses sides, so it drops
						// to 1 before this frame's push.
						mAcceleration = sign != mPreviousSign ? MinAcceleration : mAcceleration;
						// Velocity accumulates: with direction (1, 0.5), sign -1 and acceleration
						// 2, the push is (-2, -1).
						Actor.LinearVelocity += sign * mMovementDirection * mAcceleration;
						if (MathHelper.Distance(this.Position.X, GameManager.Instance.PlayerChar.Position.X) > ActivateDetectionDistance)
						{
							// Leaving the attack zeroes acceleration; the next Waiting or
							// Activated frame zeroes the velocity.
							mAcceleration = 0;
							mState = SpikeyState.Waiting;
							SwitchAnimation(mIdleAnimation);
						}
						else if (MathHelper.Distance(this.Position.X, GameManager.Instance.PlayerChar.Position.X) > AttackDetectionDistance ||
							MathHelper.Distance(this.Position.X, GameManager.Instance.PlayerChar.Position.X) <= StopDist)
						{
							mAcceleration = 0;
							mState = SpikeyState.Activated;
							SwitchAnimation(mActivatedStartAnimation);
						}
						else
						{
							// Example: at 60 frames per second, seconds is 0.016, so each frame
							// adds about 0.013.
							mAcceleration += AccelerationStep * seconds;
							mAcceleration = MathHelper.Clamp(mAcceleration, MinAcceleration, MaxAcceleration);
							// Only X is clamped to plus or minus 14; Y keeps the slope component
							// and gravity.
							Actor.LinearVelocity = new Vector2(MathHelper.Clamp(Actor.LinearVelocity.X, -AttackingVelocity, AttackingVelocity), Actor.LinearVelocity.Y);
						}
						break;

					case SpikeyState.JustKilled:
						Actor.LinearVelocity = Vector2.Zero;
						break;
				}
				
				// After the zeroing states the velocity is exactly (0, 5).
				Actor.LinearVelocity += LocalGravity;

				// The sprite is flipped only when the player is to the right.
				if (sign <= 0)
				{
					m2DObject.FlipEffect = SpriteEffects.None;
				}
				else
				{
					m2DObject.FlipEffect = SpriteEffects.FlipHorizontally;
				}
				mPreviousSign = sign;
			}
		}

		public override bool EditorSerialize(XmlElement objectNode)
		{
			// The base result is ignored, so this always returns true.
			base.EditorSerialize(objectNode);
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

		public static Spikey InstantiateFromXmlElement(XElement element)
		{
			// A missing position attribute makes Attribute return null and Value throw;
			// ParentUnserialize then applies the shared collidable properties.
			Spikey plat = new Spikey(LevelLoader.UnserializeVector2(element.Attribute("position").Value));
			CollidableGameObject.ParentUnserialize(element, plat);

			return plat;
		}
	}
}
