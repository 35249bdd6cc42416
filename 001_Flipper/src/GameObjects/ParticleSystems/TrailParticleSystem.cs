/*
 * A gray-tinted dust emitter that releases one particle per emission, sent in a random direction
 * within a fan bounded by MinAngle and MaxAngle in degrees. The constructor stores the texture
 * name before calling Initialize. InitializeConstants copies that name into textureFilename, fills
 * the speed, acceleration, lifetime, scale and spin ranges, and loads content.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Helpers;

namespace Flipper.GameObjects.ParticleSystems
{
    public class TrailParticleSystem : ParticleEmitterGameObject
    {
        private String mTextureName;
        public float MinAngle;
        public float MaxAngle;

        public TrailParticleSystem(Vector2 position)
            : base(position, 1000)
        {
            mTextureName = "Dust";
            ColorToMultiply = Color.Gray;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            textureFilename = new String[1] { mTextureName };

            minInitialSpeed = 13;
            maxInitialSpeed = 20;

            minAcceleration = 8;
            maxAcceleration = 15;

            minLifetime = 0.5f;
            maxLifetime = 0.7f;

            minScale = 0.6f;
            maxScale = 1.5f;

            // These public fields are reset to ±90 each time InitializeConstants runs.
            MinAngle = -90f;
            MaxAngle = 90f;

            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = -MathHelper.Pi / 4.0f;
            maxRotationSpeed = MathHelper.Pi / 4.0f;

            spriteBlendMode = BlendState.AlphaBlend;

            base.LoadContent();
        }

        protected override Vector2 PickRandomDirection()
        {
            float angle = Util.RandomBetweenF(MathHelper.ToRadians(MinAngle), MathHelper.ToRadians(MaxAngle));
            Vector2 ret = Vector2.Zero;

            ret.X = (float)Math.Cos(angle);
            // Y is negated, so angle 90 gives (0,-1) and angle 0 gives (1,0); over the default ±90
            // range X is never negative.
            ret.Y = -(float)Math.Sin(angle);

            return ret;
        }
    }
}
