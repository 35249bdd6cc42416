/*
 * A hopping enemy that rises and falls in place, driving its physics actor's vertical velocity
 * itself instead of using engine gravity, and kills the player on contact. It cycles through
 * Waiting, GoingUp and GoingDown. Update counts down the wait, launches the jump and adds gravity
 * each frame. OnCollision ends a fall on a Wall, or turns a rising jump into a fall on a Wall
 * contact whose normal has positive Y. Four animated sprites share one layer and one pivot offset,
 * and SwitchAnimation swaps between them as the state changes. In the editor and after the player
 * dies the frog is held still.
 */
using Microsoft.Xna.Framework;
using System;
using System.Xml.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Input;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using System.Xml;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;

namespace Flipper.GameObjects.Enemies
{
	public class Frog : CollidableGameObject
	{
		private enum FrogState { GoingDown, GoingUp, Waiting }

		#region Constants

		/// <summary>
		/// The jump starts at -22 and gravity adds 40 per second, so the rise lasts 22 / 40 = 0.55
		/// s before GoingDown.
		/// </summary>
		private const float JumpVelocity = -22;
		private const float GravityAcceleration = 40;
		/// <summary>
		/// Milliseconds between landing and the next jump.
		/// </summary>
		private const int TimeWaiting = 1000;

        private const int CollisionWidth = 160;
        private const int CollisionHeightJumping = 120;
        private const int CollisionHeightWaiting = 120;

		#endregion

		#region Attributes

		/// <summary>
		/// Defaults to GoingDown, the first enum value, so a newly built frog falls until it meets
		/// a Wall; Reset sets Waiting instead.
		/// </summary>
		private FrogState mState;
		private float mCurrentVelocity;
		/// <summary>
		/// Counts down in whole milliseconds, because each frame's elapsed time is truncated to an
		/// int.
		/// </summary>
		private int mWaitingTimeRemaining;
		private UeAnimatedSprite FrogIdleAnimation;
		private UeAnimatedSprite FrogLiftAnimation;
		private UeAnimatedSprite FrogLandAnimation;
		private UeAnimatedSprite FrogFallAnimation;

		#endregion

		#region Static
		/// <summary>
		/// Static initializers load each sheet once for all frogs, so the resource manager must
		/// already hold these sheets when the Frog type is first used.
		/// </summary>
		private static SpriteSheet FrogIdleSpriteSheet
			= UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Frog-Idle");
		private static SpriteSheet FrogLiftSpriteSheet
			= UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Frog-Lift");
		private static SpriteSheet FrogLandSpriteSheet
			= UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Frog-Land");
		private static SpriteSheet FrogFallSpriteSheet
			= UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Frog-Fall");
		#endregion

		#region Constructor
		public Frog(Vector2 position)
			: base(position, FrogIdleSpriteSheet, true, CollisionWidth, CollisionHeightJumping, 2, Vector2.Zero, ActorType.Dynamic)
		{
			// IgnoreGravity hands vertical motion to Update, which sets LinearVelocity every frame
			// from mCurrentVelocity.
			Actor.OnCollision += OnCollision;
			Actor.IgnoreGravity = true;
			Actor.FixedRotation = true;

			// This offset is subtracted from each sprite's pivot Y, the same for all four
			// animations, so swapping between them keeps the drawing aligned.
			float localXOffset = 55;
			// The base constructor built the idle sprite from FrogIdleSpriteSheet; the other three
			// are created here, hidden, on the same layer.
			FrogIdleAnimation = (UeAnimatedSprite)m2DObject;
			FrogIdleAnimation.CenterPivot();
			FrogIdleAnimation.Pivot = new Vector2(FrogIdleAnimation.Pivot.X, FrogIdleAnimation.Pivot.Y - localXOffset);
			FrogLiftAnimation = UeAnimatedSprite.CreateSpriteSheet(FrogLiftSpriteSheet, false);
			FrogLiftAnimation.Layer = m2DObject.Layer;
			FrogLiftAnimation.Visible = false;
			FrogLiftAnimation.CenterPivot();
			FrogLiftAnimation.Pivot = new Vector2(FrogLiftAnimation.Pivot.X, FrogLiftAnimation.Pivot.Y - localXOffset);
			FrogLandAnimation = UeAnimatedSprite.CreateSpriteSheet(FrogLandSpriteSheet, false);
			FrogLandAnimation.Layer = m2DObject.Layer;
			FrogLandAnimation.Visible = false;
			FrogLandAnimation.CenterPivot();
			// When the landing animation finishes, the frog switches to the idle sprite.
			FrogLandAnimation.OnAnimationEnded += FrogLandAnimation_OnAnimationEnded;
			FrogLandAnimation.Pivot = new Vector2(FrogLandAnimation.Pivot.X, FrogLandAnimation.Pivot.Y - localXOffset);

			FrogFallAnimation = UeAnimatedSprite.CreateSpriteSheet(FrogFallSpriteSheet, false);
			FrogFallAnimation.Layer = m2DObject.Layer;
			FrogFallAnimation.Visible = false;
			FrogFallAnimation.CenterPivot();
			FrogFallAnimation.Pivot = new Vector2(FrogFallAnimation.Pivot.X, FrogFallAnimation.Pivot.Y - localXOffset);

			mWaitingTimeRemaining = TimeWaiting;
		}

		private void FrogLandAnimation_OnAnimationEnded(object sender, EventArgs e)
		{
			mState = FrogState.Waiting;
			SwitchAnimation(FrogIdleAnimation);
		}

		/// <summary>
		/// Assigns the layer to all four sprites so whichever animation is shown draws on it.
		/// </summary>
		public override void SetLayer(UeLayer2D layer)
		{
			FrogIdleAnimation.Layer = layer;
			FrogLiftAnimation.Layer = layer;
			FrogLandAnimation.Layer = layer;
			FrogFallAnimation.Layer = layer;
		}

		public override void Reset()
		{
			base.Reset();

			// Goes straight to Waiting with the full delay and zero speed.
			mState = FrogState.Waiting;
			SwitchAnimation(FrogIdleAnimation);
			
			mWaitingTimeRemaining = TimeWaiting;
			mCurrentVelocity = 0;
		}

		#endregion

		#region Methods

		private void OnCollision(object o, UeCollisionEventArgs args)
		{
			// Only the Colliding event type is handled.
			if (args.CollisionEventType == UeCollisionEventType.Colliding)
			{
				CollidableGameObject hit = CollidableGameObject.GetActorObject(args.HitTarget.Actor);

				if (hit != null)
				{
					if (hit is Wall)
					{
						// A Wall contact while falling is a landing that zeroes speed, restarts
						// the timer and plays the Land animation. The state is already Waiting, so
						// the countdown runs during that animation.
						if (mState == FrogState.GoingDown)
						{
							mCurrentVelocity = 0;
							mState = FrogState.Waiting;
							mWaitingTimeRemaining = TimeWaiting;
							SwitchAnimation(FrogLandAnimation);
						}
						else if (mState == FrogState.GoingUp)
						{
							// While rising, only a contact normal with positive Y ends the jump
							// early, starting the fall from zero speed; other contacts are
							// ignored.
							if (args.ContactNormal != null && args.ContactNormal.Value.Y > 0)
							{
								mState = FrogState.GoingDown;
								SwitchAnimation(FrogFallAnimation);
								mCurrentVelocity = 0;
							}
						}
					}
					else if (hit is ControllableChar)
					{
						// Hitting any ControllableChar kills the current PlayerChar if it is still
						// alive.
						if (GameManager.Instance.PlayerChar.IsAlive)
							GameManager.Instance.PlayerChar.Die();
					}
				}
			}
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// Collision is off in the editor, so placing a frog cannot cause a landing or kill the
			// player.
			Actor.CollisionEnabled = !GameManager.Instance.InEditor;

			ControllableChar player = GameManager.Instance.PlayerChar;
			// A null player does not freeze the frog; only the editor or a dead player does.
			if (GameManager.Instance.InEditor || (player != null && !player.IsAlive))
			{
				Actor.LinearVelocity = Vector2.Zero;
				return;
			}

			if (mState == FrogState.Waiting)
			{
				mWaitingTimeRemaining -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
				if (mWaitingTimeRemaining <= 0)
				{
					mState = FrogState.GoingUp;
					mCurrentVelocity = JumpVelocity;
					SwitchAnimation(FrogLiftAnimation);
				}
			}
			else
			{
				// Gravity is scaled per millisecond; a 16 ms frame adds 0.64 to the speed.
				mCurrentVelocity += GravityAcceleration * (float)gameTime.ElapsedGameTime.TotalMilliseconds * 0.001f;

				// Speed reaching zero marks the top of the jump, where the fall animation starts.
				if (mState == FrogState.GoingUp && mCurrentVelocity >= 0)
				{
					mState = FrogState.GoingDown;
					SwitchAnimation(FrogFallAnimation);
				}
			}

			// X is forced to zero every frame, so the frog moves only vertically.
			Actor.LinearVelocity = new Vector2(0, mCurrentVelocity);
		}

		public override bool EditorSerialize(XmlElement objectNode)
		{
			base.EditorSerialize(objectNode);
			return true;
		}

		#endregion

		#region Not Implemented

		/// <summary>
		/// Enabled reads and writes the visibility of the current m2DObject.
		/// </summary>
		public override bool Enabled { get { return m2DObject.Visible; } set { m2DObject.Visible = value; } }
		public override event EventHandler<EventArgs> EnabledChanged;
		public override int UpdateOrder { get { return 0; } }
		public override event EventHandler<EventArgs> UpdateOrderChanged;

		public static Frog InstantiateFromXmlElement(XElement element)
		{
			// Only position is read here; ParentUnserialize receives the element for the remaining
			// attributes.
			Frog result = new Frog(LevelLoader.UnserializeVector2(element.Attribute("position").Value));

			CollidableGameObject.ParentUnserialize(element, result);

			return result;
		}

		#endregion

	}
}
