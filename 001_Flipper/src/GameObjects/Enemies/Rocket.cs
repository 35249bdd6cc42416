/*
 * A homing projectile that, once fired, steers each frame toward the player's current position and
 * kills the player on contact. Shoot aims it straight at the player and makes it visible. Update
 * then feeds the heading of its physics velocity to Util.TurnToFace and rebuilds mVelocity at
 * constant mSpeed along the new facing before calling the base update. OnCollision hides it when
 * it meets a Wall.
 */
using Flipper.GameObjects.Characters;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects.Enemies
{
    public class Rocket : Bullet
    {
        /// <summary>
        /// Turn rate passed to Util.TurnToFace on each update; neither Shoot nor Update changes it.
        /// </summary>
        protected float mTurnSpeed;

        public float TurnSpeed
        {
            get { return mTurnSpeed; }
            set { mTurnSpeed = value; }
        }

        protected override void OnCollision(object o, UeCollisionEventArgs args)
        {
            CollidableGameObject hitActorObject = GetActorObject(args.HitTarget.Actor);

            if (Visible)
            {
                // Hitting any ControllableChar kills the player held by GameManager; hits on
                // objects other than walls are ignored and the rocket keeps flying.
                if (hitActorObject is ControllableChar)
                {
                    GameManager.Instance.PlayerChar.Die();
                }
                else if (hitActorObject is Wall)
                {
                    Visible = false;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Visible)
            {
                mTimeToLive -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (mTimeToLive <= 0)
                {
                    Visible = false;
                    return;
                }

                Vector2 target = GameManager.Instance.PlayerChar.Position;
                Vector2 linVel = Actor.LinearVelocity;
                // The heading comes from the physics velocity, not from Orientation; with zero
                // velocity Atan2(0,0) gives 0, so the rocket counts as pointing along +X.
                float heading = (float)System.Math.Atan2(linVel.Y, linVel.X);

                float facing = Util.TurnToFace(Actor.Position, target, heading, mTurnSpeed);
                Actor.Orientation = facing;
                // Only the direction changes: facing 0 gives (1,0)*mSpeed and facing π/2 gives
                // (0,1)*mSpeed, so the speed stays mSpeed.
                mVelocity = new Vector2((float)System.Math.Cos(facing), (float)System.Math.Sin(facing)) * mSpeed;
            }

            base.Update(gameTime);
        }

        public override void SetVelocity(Vector2 velocity)
        {
            mVelocity = velocity;
        }

        public override void Shoot(Vector2 position, Vector2 dir)
        {
            // The dir argument is replaced by the normalized vector from the launch position to
            // the player.
            dir = GameManager.Instance.PlayerChar.Position - position;
            dir.Normalize();
            Position = position;
            mVelocity = dir * mSpeed;
            // Subtracting frame seconds from float.MaxValue never reaches zero, so in practice the
            // rocket ends by hitting a Wall rather than by timing out.
            mTimeToLive = float.MaxValue;
            Visible = true;
        }
    }
}
