#region File Description

//-----------------------------------------------------------------------------
// JumpParticleSystem.cs
//
// Particle system
//-----------------------------------------------------------------------------

#endregion File Description

#region Using

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Helpers;
using System;

#endregion Using

namespace Flipper.GameObjects.ParticleSystems 
{
    /// <summary>
    /// Dust emitter that releases small bursts of grey-tinted particles fanned across one
    /// quarter-circle whose orientation is set by Direction.
    /// </summary>
    public class JumpParticleSystem : ParticleEmitterGameObject
    {
		string mTextureName;

		/// <summary>
		/// Per-axis multiplier on emitted directions; the default (1, 1) keeps both components
		/// nonnegative, and (-1, 1) mirrors the fan to the left.
		/// </summary>
		public Vector2 Direction = Vector2.One;

        public JumpParticleSystem(Vector2 position)
            : base(position, 100)
        {
            mTextureName = "Dust";

            ColorToMultiply = Color.Gray;

            Initialize();
        }

        protected override void InitializeConstants()
        {
            // Relies on mTextureName already being set, which the constructor does before calling
            // Initialize.
            textureFilename = new[] {mTextureName};

            minInitialSpeed = 50;
            maxInitialSpeed = 100;

			minAcceleration = 10;
			maxAcceleration = 25;

            minLifetime = 0.5f;
			maxLifetime = 0.7f;

            minScale = 0.4f;
			maxScale = 0.7f;

            // Every burst emits exactly four particles.
            minNumParticles = 4;
			maxNumParticles = 4;

            minRotationSpeed = -(float)Math.PI / 4f;
            maxRotationSpeed = (float)Math.PI / 4f;

            spriteBlendMode = BlendState.AlphaBlend;

            // Call base to finish loading
            base.LoadContent();
        }

        protected override Vector2 PickRandomDirection()
        {
			// An angle between 0 and π/2 yields a unit vector in the first quadrant, which
			// Direction then scales per axis; at π/3 the result is (0.5, 0.866) times Direction.
			float fi = Util.RandomBetweenF(0, MathHelper.PiOver2);
			
			Vector2 returnDirection = Vector2.Zero;
			
			returnDirection.X = Direction.X * (float)Math.Abs(Math.Cos(fi));
			returnDirection.Y = Direction.Y * (float)Math.Abs(Math.Sin(fi));
			
			return returnDirection;
        }

    }
} 
