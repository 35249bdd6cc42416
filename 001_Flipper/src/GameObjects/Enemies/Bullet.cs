/*
 * Bullets are pooled projectiles that stay hidden until Shoot places them, gives them a velocity
 * and a lifetime, and starts their flight animation. Each Update pushes the stored velocity into
 * the physics actor, counts down the lifetime and, for homing bullets, turns the velocity toward
 * the player. A collision with a character or wall while visible stops the bullet, kills the
 * player when a character was hit, and swaps in the hit animation. The bullet hides itself again
 * when that animation ends or when its lifetime runs out.
 */
namespace Flipper.GameObjects.Enemies
{
    using System;
    using Flipper.GameObjects.Characters;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using UnleashedEngine2D;
    using UnleashedEngine2D.Components;
    using UnleashedEngine2D.GameScene.Scene2D;
    using UnleashedEngine2D.Helpers;
    using UnleashedEngine2D.Physics.PhsicsWrapper;

    public class Bullet : CollidableGameObject
    {
        /// <summary>
        /// Lifetime in seconds that each Shoot grants; Update subtracts the elapsed seconds from
        /// mTimeToLive and hides the bullet once the value is at or below zero.
        /// </summary>
        protected const float TimeToLive = 10;
        protected float mTimeToLive;

        /// <summary>
        /// Shown in place of the flight animation after a hit; its end handler hides the bullet,
        /// which frees it for the next Shoot.
        /// </summary>
        public UeAnimatedSprite mHitAnimation;

        public UeAnimatedSprite mResourceAnimation;

        private static readonly SpriteSheet FireballHitSpriteSHeet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("FireballHit");

        /// <summary>
        /// When true, Update steers the velocity toward the player each frame until the hit
        /// animation takes over.
        /// </summary>
        private bool mFollowPlayer;
        /// <summary>
        /// Changing Speed leaves the current velocity as it is; the new value applies from the next
        /// Shoot or the next homing step.
        /// </summary>
        public float Speed
        {
            get
            {
                return mSpeed;
            }

            set
            {
                mSpeed = value;
            }
        }

        /// <summary>
        /// Written to the physics actor on every Update, so it replaces whatever velocity the
        /// physics step left on the actor.
        /// </summary>
        protected Vector2 mVelocity = Vector2.Zero;
        protected float mSpeed = 8;

        public Bullet(string resourceName = "ShooterBoy-Bullet", float initialSpeed = 8, bool followPlayer = false)
            : base(Vector2.Zero, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceName), true, null, null, 1f, Vector2.Zero, ActorType.Dynamic)
        {
            base.Actor.IgnoreGravity = true;
            base.Actor.FixedRotation = true;
            base.Actor.CollisionEnabled = false;
            base.Actor.OnCollision += this.OnCollision;
            // The bullet starts hidden, and Visible gates the lifetime countdown, the homing and
            // the collision handling.
            this.Visible = false;
            this.mSpeed = initialSpeed;
            mFollowPlayer = followPlayer;
            // For fireball sheets the actor's first shape is disabled, and a single added shape at
            // offset (37, 0) becomes the active one.
            if (resourceName.ToLower().Contains("fireball"))
            {
                UePxShape shape = base.Actor.Shapes[0];
                shape.Enabled = false;
                shape = base.Actor.AddShape(26, 2, new Vector2(37, 0));
                shape.Enabled = true;
            }

            this.mResourceAnimation = UeAnimatedSprite.CreateSpriteSheet(UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceName), true);
            this.mResourceAnimation.Layer = this.m2DObject.Layer;
            this.mResourceAnimation.Visible = false;
            this.mResourceAnimation.CenterPivot();

            this.mHitAnimation = UeAnimatedSprite.CreateSpriteSheet(FireballHitSpriteSHeet, false);
            this.mHitAnimation.Layer = this.m2DObject.Layer;
            this.mHitAnimation.Visible = false;
            this.mHitAnimation.CenterPivot();
            this.mHitAnimation.OnAnimationEnded += this.mHitAnimation_OnAnimationEnded;
        }

        private void mHitAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            this.Visible = false;
        }

        /// <summary>
        /// Collisions are ignored while the bullet is hidden or already showing the hit animation,
        /// so each shot kills or stops at most once. Hitting any ControllableChar kills
        /// GameManager's current player character. A hit on a character or wall zeroes the
        /// velocity, turns the bullet to the contact normal and starts the hit animation; other
        /// targets leave the velocity unchanged.
        /// </summary>
        protected virtual void OnCollision(object o, UeCollisionEventArgs args)
        {
            if (Visible)
            {
                if (args.CollisionEventType == UeCollisionEventType.Colliding
                    && !m2DObject.Equals(mHitAnimation))
                {
                    CollidableGameObject actorObject = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
                    if (actorObject is ControllableChar && GameManager.Instance.PlayerChar != null)
                    {
                        GameManager.Instance.PlayerChar.Die();
                    }

                    if (!m2DObject.Equals(mHitAnimation))
                    {
                        if (actorObject is ControllableChar || actorObject is Wall)
                        {
                            this.mVelocity = Vector2.Zero;
                            if (args.ContactNormal != null)
                            {
                                Orientation = Util.FindAngleBetweenTwoVectors(args.ContactNormal.Value, Vector2.UnitY);
                            }
                            SwitchAnimation(mHitAnimation);
                        }
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            base.Actor.LinearVelocity = mVelocity;
            if (Visible)
            {
                mTimeToLive -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (mTimeToLive <= 0)
                {
                    Visible = false;
                }
                if (mFollowPlayer && this.m2DObject != mHitAnimation)
                {
                    var player = GameManager.Instance.PlayerChar;
                    if (!GameManager.Instance.InEditor && player != null && player.IsAlive)
                    {
                        // The blend factor is 0.0001 per elapsed millisecond, so a 16 ms frame
                        // moves only 0.0016 of the way from the velocity toward the offset to the
                        // player. The result is normalized and rescaled to mSpeed, so homing
                        // changes only the direction.
                        var newDir = Vector2.Lerp(mVelocity, player.Position-Position, 0.1f * gameTime.ElapsedGameTime.Milliseconds * 0.001f);
                        newDir.Normalize();
                        this.Orientation = Util.FindAngleBetweenTwoVectors(newDir, Vector2.UnitX);
                        mVelocity = newDir * this.mSpeed;
                    }
                }
            }
        }

        /// <summary>
        /// The velocity is used exactly as given, without scaling by Speed, and the next Update
        /// pushes it to the actor.
        /// </summary>
        public virtual void SetVelocity(Vector2 velocity)
        {
            mVelocity = velocity;
        }

        /// <summary>
        /// Reuses this instance for a new shot by moving it, resetting its lifetime to 10 seconds
        /// and restarting the flight animation. The velocity's magnitude equals Speed only when dir
        /// has unit length.
        /// </summary>
        public virtual void Shoot(Vector2 position, Vector2 dir)
        {
            this.Position = position;
            this.mVelocity = dir * this.mSpeed;
            this.mTimeToLive = Bullet.TimeToLive;
            this.Visible = true;
            Orientation = Util.FindAngleBetweenTwoVectors(dir, Vector2.UnitX);
            SwitchAnimation(this.mResourceAnimation);
        }
    }
}
