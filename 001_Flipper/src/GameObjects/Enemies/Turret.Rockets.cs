using Microsoft.Xna.Framework;

namespace Flipper.GameObjects.Enemies
{
    public partial class Turret
    {
        /// <summary>
        /// A cannon whose pool holds Rockets, which home in on the player at the given turn speed.
        /// </summary>
        public Turret(Vector2 position, float speed, float turnSpeed)
            : base(position, speed, null, "CannonIdle")
        {
            for (int i = 0; i < mBullets.Length; i++)
            {
                mBullets[i] = new Rocket { Speed = speed };
            }

            mRocketsTurnSpeed = turnSpeed;
            TurnSpeed = turnSpeed;
        }
    }
}
