using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Helpers;

namespace UnleashedEngine2D.GameScene.Scene2D.Particles
{
    /// <summary>
    /// Individual UeParticle, containing the position, velocity,
    /// acceleration, scale, angle, and time alive.
    /// </summary>
    public class UeParticle
    {
        /// <summary>
        /// Velocity of UeParticle.
        /// </summary>
        public Vector2 Velocity;
        /// <summary>
        /// Acceleration of UeParticle.
        /// </summary>
        public Vector2 Acceleration;
        /// <summary>
        /// The total amount of time that the UeParticle has to live.
        /// </summary>
        private float lifetime;
        /// <summary>
        /// The amount of time that the UeParticle has been alive.
        /// </summary>
        private float timeSinceStart;
        /// <summary>
        /// Scale of UeParticle.
        /// </summary>
        private float scale;
        /// <summary>
        /// Angle of UeParticle.
        /// </summary>
        private float rotation;
        /// <summary>
        /// Angle speed of UeParticle.
        /// </summary>
        private float rotationSpeed;
        /// <summary>
        /// Position of UeParticle.
        /// </summary>
        private Vector2 position;
        /// <summary>
        /// Texture of the UeParticle.
        /// </summary>
        public Texture2D Texture;
        /// <summary>
        /// Animated Sprite of the UeParticle.
        /// </summary>
        public UeAnimatedSprite AnimatedSprite;

        /// <summary>
        /// Lifetime accessor.
        /// </summary>
        public float Lifetime
        {
            get { return lifetime; }
            set { lifetime = value; }
        }

        /// <summary>
        /// TimeSinceStart accessor.
        /// </summary>
        public float TimeSinceStart
        {
            get { return timeSinceStart; }
            set { timeSinceStart = value; }
        }

        /// <summary>
        /// Scale accessor.
        /// </summary>
        public float Scale
        {
            get { return scale; }
            set { scale = value; if (AnimatedSprite != null) AnimatedSprite.Scale = new Vector2(value); }
        }

        /// <summary>
        /// Rotation accessor.
        /// </summary>
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; if (AnimatedSprite != null) AnimatedSprite.Orientation = value; }
        }

        /// <summary>
        /// RotationSpeed accessor.
        /// </summary>
        public float RotationSpeed
        {
            get { return rotationSpeed; }
            set { rotationSpeed = value; }
        }

        /// <summary>
        /// Position accessor.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; if (AnimatedSprite != null) { AnimatedSprite.Position = position; } }
        }

        /// <summary>
        /// Time existed accessor.
        /// Return true if time alive is less than lifetime.
        /// </summary>
        public bool Active
        {
            // A particle is alive while its age is less than its lifetime; a lifetime of zero or
            // less makes it inactive at once.
            get {  return TimeSinceStart < Lifetime; }
        }

        /// <summary>
        /// Initialize UeParticle.
        /// </summary>
        /// <param name="position">Position of UeParticle</param>
        /// <param name="velocity">Velocity of UeParticle</param>
        /// <param name="acceleration">Acceleration of UeParticle</param>
        public void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration, float lifetime, float scale, float rotationSpeed, float fixedAngle)
        {
            // Set through properties so that an attached animated sprite receives the same
            // position and scale.
            Position = position;
            Velocity = velocity;
            Acceleration = acceleration;
            // Each use starts at fixedAngle, so no rotation carries over from the previous use.
            Rotation = fixedAngle;
            this.lifetime = lifetime;
            Scale = scale;
            this.rotationSpeed = rotationSpeed;

            this.timeSinceStart = 0.0f;
        }

        /// <summary>
        /// Update individual UeParticle position
        /// according to velocity and acceleration.
        /// </summary>
        /// <param name="dt">Amount of time since last tick.</param>
        public void Update(float dt)
        {
            // Semi-implicit Euler: velocity is updated first, so the new velocity moves this
            // tick's position.
            Velocity += Acceleration * dt;
            Position += Velocity * dt;
            // Goes through the Rotation setter so an attached sprite turns with the particle.
            Rotation += RotationSpeed * dt;

            this.TimeSinceStart += dt;
        }
    }
}
