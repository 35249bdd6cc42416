/*
 * Abstract base for player-driven characters that reads key bindings from the saved settings when
 * constructed, snapshots the keyboard and first gamepad on each Update, and answers input queries
 * that merge both devices. Subclasses supply the movement state (alive, falling, pushing, jumping,
 * gravity) and override Jump(JumpParams) to act on a jump; the parameterless Jump forwards the
 * character's own parameters to it. UpdateEnabled drives the physics actor's static flag, and
 * Die/Reset set and clear Dead. Input queries report the state captured by the most recent Update,
 * so they must run after it to see the current frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.Physics;

namespace Flipper.GameObjects.Characters
{
     public abstract class ControllableChar : CollidableGameObject
     {
          /// <summary>
          /// Starts false, but the setter is not run during construction, so Actor.IsStatic keeps
          /// whatever the base class gave it until UpdateEnabled is first assigned.
          /// </summary>
          private bool mUpdateEnabled = false;

          protected JumpParams mJumpParams;

          protected bool mCanLongJump = true;
          protected bool mCanJump = true;

          //the vector representing movement direction
          public virtual Vector2 MovementDirection { get; set; }
          public ControllableChar(Vector2 position, Texture2D sprite, Texture2D colliderTexture, float mass, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType actorType) : base(position, sprite, colliderTexture, mass, actorType) 
          {
               // Bindings are copied once here, so later changes to the saved controls take effect
               // only if InitializeControls is called again.
               InitializeControls();
          }
          
          public ControllableChar(Vector2 position, SpriteSheet spriteSheet, bool loopable, Texture2D colliderTexture, float mass, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType actorType)
                : base(position, spriteSheet, loopable, colliderTexture, mass, actorType)
          {
               InitializeControls();
          }

          public ControllableChar(Vector2 position, SpriteSheet spriteSheet, bool loopable, int width, int height, float mass, Vector2 offset, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType actorType)
               : base(position, spriteSheet, loopable, width, height, mass, offset, actorType)
          {
               InitializeControls();
          }

          public ControllableChar(Vector2 position, SpriteSheet spriteSheet, bool loopable, int radius, float mass, Vector2 offset, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType actorType)
               : base(position, spriteSheet, loopable, radius, mass, offset, actorType) 
          {
               InitializeControls();
          }

          public bool CanLongJump
          {
               get { return mCanLongJump; }
               set { mCanLongJump = value; }
          }

          public bool CanJump
          {
               get { return mCanJump; }
               set { mCanJump = value; }
          }
        #region Properties

          public virtual JumpParams CharJumpParams { get; private set; }

          public bool UpdateEnabled
          {
               get { return mUpdateEnabled; }
               set
               {
                    mUpdateEnabled = value;
                    // Enabling makes the actor dynamic; disabling marks it static so the physics
                    // step stops moving it.
                    if (value == true)
                    {
                         Actor.IsStatic = false;
                    }
                    else
                    {
                         Actor.IsStatic = true;
                    }
               }
          }


          public Vector2 SpeedMultiplier { get; set; }

          public abstract bool IsAlive { get; }

          public bool Dead { get; set; }

          public abstract bool Falling { get; }
          
          public abstract bool Pushing { get; }

          public abstract PushableObject ObjectBeingPushed { get; }

          public abstract bool Jumping { get; }

     #endregion

          public bool Jump()
          {
               // The result is whatever the override reports; this class itself always returns
               // false.
               return Jump(CharJumpParams);
          }

          public virtual bool Jump(JumpParams jparams) //This is dependent on the object, if it doesnt have jump...nice
          {
               //To be overriden
               return false;
          }

          public abstract float LocalGravity { get; }

          public virtual void Die()
          {
               // Only sets the flag; Reset is what clears it.
               Dead = true;
          }

          public override void Reset()
          {
               // Base state is restored first, then Dead is cleared.
               base.Reset();

               Dead = false;
          }

          public abstract void ResetXVelocity();
          #region Fields
          private Keys mLeftKey, mRightKey, mJumpKey, mCrouchKey;

          private KeyboardState mKeyboardState;
          private GamePadState mGamePadState;
          #endregion
          public override void Update(GameTime gameTime)
          {
               base.Update(gameTime);

               // Taken after base.Update, so anything in base.Update that queries input sees the
               // previous frame; before the first Update both states are defaults with every key
               // and button released.
               mKeyboardState = Keyboard.GetState();
               mGamePadState = GamePad.GetState(PlayerIndex.One);
          }

          public void InitializeControls()
          {
               mLeftKey = SaveManager.Instance.SavedSettings.Controls.Left;
               mRightKey = SaveManager.Instance.SavedSettings.Controls.Right;
               mJumpKey = SaveManager.Instance.SavedSettings.Controls.Jump;
               mCrouchKey = SaveManager.Instance.SavedSettings.Controls.Crouch;
          }

          public bool IsJumpKeyDown()
          {
               // Down when either device is pressed, while IsJumpKeyUp needs both released, so the
               // two are exact opposites for one snapshot.
               return mKeyboardState.IsKeyDown(mJumpKey) || mGamePadState.IsButtonDown(Buttons.A);
          }

          public bool IsJumpKeyUp()
          {
               return mKeyboardState.IsKeyUp(mJumpKey) && mGamePadState.IsButtonUp(Buttons.A);
          }

          public bool IsActionKeyDown()
          {
               // The crouch binding doubles as the action key, paired with gamepad B.
               return mKeyboardState.IsKeyDown(mCrouchKey) || mGamePadState.IsButtonDown(Buttons.B);
          }

          public bool IsActionKeyUp()
          {
               return mKeyboardState.IsKeyUp(mCrouchKey) && mGamePadState.IsButtonUp(Buttons.B);
          }

          public bool IsLeftKeyDown()
          {
               // Any negative left-stick X counts, with no threshold beyond what GamePad.GetState
               // applies; keyboard left plus stick right makes this and IsRightKeyDown both true.
               return mKeyboardState.IsKeyDown(mLeftKey) || mGamePadState.DPad.Left == ButtonState.Pressed || mGamePadState.ThumbSticks.Left.X < 0;
          }

          public bool IsRightKeyDown()
          {
               return mKeyboardState.IsKeyDown(mRightKey) || mGamePadState.DPad.Right == ButtonState.Pressed || mGamePadState.ThumbSticks.Left.X > 0;
          }

          protected void OnRespawnEnded()
          {
               // Clears the current gameplay screen's attempt timer; subclasses call this when a
               // respawn finishes.
               GameManager.Instance.CurrentGamePlayScreen.CurrentAttemptTimer = 0.0d;
          }

          /// <summary>
          /// A value type, so each copy handed to Jump is independent of CharJumpParams.
          /// </summary>
          public struct JumpParams
          {
               public float JumpMaxAirSpeedX;
               public float JumpMaxAirSpeedY;
               public float JumpAirAccelerationX;
               public float JumpAirAccelerationY;
               public float JumpAirDecayX;

               public float JumpWallMaxAirSpeedX;
               public float JumpWallAccelerationY;

               public float JumpFallMultiplier;
               public float JumpCeilingFactor;
               public float JumpForceX;
               public float JumpForceY;
               public float JumpWallInitialXVelocity;
               public float JumpWallInitialYVelocity;

               public float GravityAcceleration;
          }

     }
}
