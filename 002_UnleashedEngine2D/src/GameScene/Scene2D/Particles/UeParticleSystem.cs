using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.Helpers;

namespace UnleashedEngine2D.GameScene.Scene2D.Particles
{
    /// <summary>
    /// A pool of particles emitted around Position, in the style of the XNA particle sample.
    /// Subclasses set the ranges in InitializeConstants. The system is drawn from its layer's
    /// custom-draw list: Draw steps the live particles, retires the expired ones and draws the rest
    /// in a batch of its own.
    /// </summary>
    public abstract class UeParticleSystem : Ue2DObject, IDisposable
    {
        private readonly int mHowManyEffects;
        private Queue<UeParticle> mFreeParticles;
        private object[] mTextures;

        protected UeParticle[] particles;
        protected string[] textureFilename;
        protected float minInitialSpeed, maxInitialSpeed;
        protected float minAcceleration, maxAcceleration;
        protected float minRotationSpeed, maxRotationSpeed;
        protected float minLifetime, maxLifetime;
        protected float minScale, maxScale;
        protected float fixedAngle;
        protected int minNumParticles, maxNumParticles;
        protected BlendState spriteBlendMode = BlendState.AlphaBlend;
        protected bool isAnimated, isAnimationLoopable, fadeWithLife;

        /// <summary>
        /// Particles only move while the system is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        protected UeParticleSystem(int howManyEffects)
        {
            mHowManyEffects = howManyEffects;
            mSpriteBacth = UnleashedEngine.Instance.GetSpriteBatch();
        }

        /// <summary>
        /// Runs InitializeConstants, which loads the textures, and then fills the pool with
        /// howManyEffects * maxNumParticles particles that take the textures in turn.
        /// </summary>
        public void Initialize()
        {
            InitializeConstants();
            particles = new UeParticle[mHowManyEffects * maxNumParticles];
            mFreeParticles = new Queue<UeParticle>(particles.Length);
            for (int i = 0; i < particles.Length; i++)
            {
                var particle = new UeParticle();
                object texture = mTextures[i % mTextures.Length];
                if (isAnimated)
                {
                    particle.AnimatedSprite = UeAnimatedSprite.CreateSpriteSheet((SpriteSheet)texture, isAnimationLoopable);
                    particle.AnimatedSprite.CenterPivot();
                }
                else
                    particle.Texture = (Texture2D)texture;
                particles[i] = particle;
                mFreeParticles.Enqueue(particle);
            }
        }

        protected abstract void InitializeConstants();

        /// <summary>
        /// Loads each textureFilename resource, as a SpriteSheet when isAnimated and as a Texture2D
        /// otherwise.
        /// </summary>
        protected virtual void LoadContent()
        {
            var resources = UnleashedEngine.Instance.GetResourceManager();
            mTextures = new object[textureFilename.Length];
            for (int i = 0; i < mTextures.Length; i++)
                mTextures[i] = isAnimated
                    ? (object)resources.GetResource<SpriteSheet>(textureFilename[i])
                    : resources.GetResource<Texture2D>(textureFilename[i]);
        }

        protected virtual Vector2 PickRandomDirection()
        {
            float angle = Util.RandomBetweenF(0, MathHelper.TwoPi);
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        /// <summary>
        /// Emits between minNumParticles and maxNumParticles particles at Position + offset, as
        /// many as the pool has free.
        /// </summary>
        public void AddParticles(Vector2 offset)
        {
            int count = Util.RandomBetween(minNumParticles, maxNumParticles + 1);
            for (int i = 0; i < count && mFreeParticles.Count > 0; i++)
            {
                UeParticle particle = mFreeParticles.Dequeue();
                Vector2 direction = PickRandomDirection();
                particle.Initialize(mPosition + offset,
                    direction * Util.RandomBetweenF(minInitialSpeed, maxInitialSpeed),
                    direction * Util.RandomBetweenF(minAcceleration, maxAcceleration),
                    Util.RandomBetweenF(minLifetime, maxLifetime), Util.RandomBetweenF(minScale, maxScale),
                    Util.RandomBetweenF(minRotationSpeed, maxRotationSpeed), fixedAngle);
                if (particle.AnimatedSprite != null)
                    particle.AnimatedSprite.ResetAnimation();
            }
        }

        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            if (Enabled && !UnleashedEngine.Instance.IsPaused())
            {
                float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
                foreach (UeParticle particle in particles)
                {
                    if (!particle.Active) continue;
                    particle.Update(elapsed);
                    if (!particle.Active)
                        mFreeParticles.Enqueue(particle);
                }
            }

            float zoom = GetZoomScale(activeCamera);
            mSpriteBacth.Begin(SpriteSortMode.Deferred, spriteBlendMode, null, null, null, null, Matrix.Identity);
            foreach (UeParticle particle in particles)
            {
                if (!particle.Active) continue;
                // With fadeWithLife the particle fades in and out: fully opaque at half its life.
                float life = particle.TimeSinceStart / particle.Lifetime;
                Color color = fadeWithLife ? mColorToMultiply * (4 * life * (1 - life)) : mColorToMultiply;
                if (particle.AnimatedSprite != null)
                {
                    particle.AnimatedSprite.ColorToMultiply = color;
                    particle.AnimatedSprite.Draw(gameTime, activeCamera);
                }
                else
                    mSpriteBacth.Draw(particle.Texture, GetScreenPosition(activeCamera, particle.Position), null, color,
                        particle.Rotation, new Vector2(particle.Texture.Width, particle.Texture.Height) * 0.5f,
                        particle.Scale * zoom, SpriteEffects.None, mDrawSortOrder);
            }
            mSpriteBacth.End();
        }

        /// <summary>
        /// Each particle is already drawn about its own centre.
        /// </summary>
        public override void CenterPivot()
        {
        }

        /// <summary>
        /// Registers with the layer's custom-draw list, so the system draws in its own batch.
        /// </summary>
        public override UeLayer2D Layer
        {
            get { return mLayer; }
            set
            {
                if (mLayer != null)
                    mLayer.RemoveCustomDraw(this);
                mLayer = value;
                if (value != null)
                    mLayer.AddCustomDrawObject(this);
            }
        }

        public void Dispose()
        {
            Layer = null;
        }
    }
}
