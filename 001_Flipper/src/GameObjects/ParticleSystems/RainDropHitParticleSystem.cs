/*
 * Emits splash particles of the "RainDropHit" texture in bursts along a horizontal span centred on
 * the emitter. The first constructor uses default lifetime, scale and birthRate. The second takes
 * these values from the caller, and mAlreadyInitialized tells InitializeConstants not to overwrite
 * them. Emission is driven from Draw: a countdown derived from birthRate triggers ten AddParticles
 * calls per burst. Settings round-trip as invariant-culture strings through
 * ExportProperties/ImportProperties and as XML attributes through
 * EditorSerialize/InstantiateFromXmlElement.
 */
#region using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Cameras;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using System.Globalization;
#endregion

namespace Flipper.GameObjects.ParticleSystems
{
    public class RainDropHitParticleSystem : ParticleEmitterGameObject
    {
        /// <summary>
        /// Countdown to the next burst; it starts at zero, so the first Draw with positive elapsed
        /// time already emits.
        /// </summary>
        TimeSpan mTimeTillTrailPuff;
        /// <summary>
        /// Seconds between bursts, always derived as 1 / birthRate and recomputed whenever
        /// birthRate is set.
        /// </summary>
        float mTimeBetweenPuffs;

        /// <summary>
        /// When true, InitializeConstants keeps the lifetime, scale and birthRate already assigned
        /// instead of resetting them to defaults.
        /// </summary>
        bool mAlreadyInitialized;

        /// <summary>
        /// Each spawned vector gets an X drawn between -mHalfLength and mHalfLength; the first
        /// constructor uses 300.
        /// </summary>
        float mHalfLength;

        float birthRate;

        /// <summary>
        /// Editor-only marker whose layer and visibility are managed by Draw and Destroy.
        /// </summary>
        UeSprite mMarker;

        public RainDropHitParticleSystem(Vector2 position)
            : base(position, 500)
        {
            this.Initialize();
            // This constructor leaves mAlreadyInitialized false, so lifetime, scale and birthRate
            // take the defaults from InitializeConstants.
            mHalfLength = 300f;
        }

        public RainDropHitParticleSystem(Vector2 position, float minLifetime, float maxLifetime, 
            float minScale, float maxScale, float birthRate, float halfLength)
            : base(position, 500)
        {
            // Edit the lifetime and scale properties here
            this.minLifetime = minLifetime;
            this.maxLifetime = maxLifetime;
            this.minScale = minScale;
            this.maxScale = maxScale;

            this.birthRate = birthRate;

            // Set before Initialize so InitializeConstants, whenever it runs, keeps the values
            // just assigned; birthRate must already hold the caller's value there because
            // mTimeBetweenPuffs is derived from it.
            mAlreadyInitialized = true;

            mHalfLength = halfLength;

            this.Initialize();
        }

        protected override void InitializeConstants()
        {
            this.isAnimated = true;
            this.isAnimationLoopable = true;
            this.fadeWithLife = false;
            this.textureFilename = new string [] { "RainDropHit" };

            // Only these four settings and birthRate depend on the flag; speed, acceleration and
            // rotation below are always zero and the particle count range is always 1 to 1.
            if (!mAlreadyInitialized)
            {
                this.minLifetime = 1f;
                this.maxLifetime = 1f;
                this.minScale = 1f;
                this.maxScale = 1f;

                this.birthRate = 10f;
            }

            this.minInitialSpeed = 0;
            this.maxInitialSpeed = 0;
            this.minAcceleration = 0;
            this.maxAcceleration = 0;

            this.minNumParticles = 1;
            this.maxNumParticles = 1;

            this.fixedAngle = 0.0f;

            // Puff interval in seconds, e.g. birthRate 10 gives 0.1 s; a zero birthRate yields
            // infinity and Draw then emits nothing.
            mTimeBetweenPuffs = 1 / birthRate;

            this.minRotationSpeed = 0.0f;
            this.maxRotationSpeed = 0.0f;

            this.spriteBlendMode = BlendState.AlphaBlend;

            // The marker is created anew each time this runs; Destroy hides it and detaches it
            // from its layer.
            mMarker = new UeSprite("waypointMarker");

            base.LoadContent();
        }

        public override void Destroy()
        {
            base.Destroy();

            // Clearing the layer and hiding the marker keep it from lingering in the scene after
            // the emitter is gone.
            mMarker.Layer = null;
            mMarker.Visible = false;
        }


        // This function is used to generate the direction in which each particle is emitted
        protected override Vector2 PickRandomDirection()
        {
            Vector2 direction = Vector2.Zero;
            direction.X = 0;
            direction.Y = -1;
            return direction;
        }

        // Overriding the Draw method to produce the trail from the moving object
        // Default particle class does not possess this property
        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            // The marker joins the emitter's layer only in the editor; outside it, the marker is
            // detached every frame.
            mMarker.Layer = (GameManager.Instance.InEditor)? Layer : null;
            mMarker.Position = Position;

            // Emission is timed in Draw, so bursts follow rendered frames and stop whenever Draw
            // is not called.
            mTimeTillTrailPuff -= gameTime.ElapsedGameTime;

            // The infinity check skips emission for a zero birthRate and also keeps
            // TimeSpan.FromSeconds from receiving infinity, which it rejects. A negative birthRate
            // gives a negative interval, so a burst fires on every Draw.
            if(!float.IsInfinity(mTimeBetweenPuffs) && mTimeTillTrailPuff < TimeSpan.Zero)
            {

                // With halfLength 300, each of the ten vectors has an X between -300 and 300 and a
                // Y of 0. With birthRate 10 this comes to about 100 calls per second.
                for (int i = 0; i < 10; ++i)
                    AddParticles(new Vector2(Util.RandomBetweenF(-mHalfLength, mHalfLength), 0));

                // The timer is reset rather than carried over, so any overshoot past zero is
                // dropped and the real interval is slightly longer than 1 / birthRate.
                mTimeTillTrailPuff = TimeSpan.FromSeconds(mTimeBetweenPuffs);
            }

            base.Draw(gameTime, activeCamera);
        }


        /// <summary>
        /// The speed and acceleration entries always report the zeros set in InitializeConstants.
        /// </summary>
        public override Dictionary<string, string> ExportProperties()
        {
            var properties = new Dictionary<string, string>();

            properties.Add("minInitialSpeed", this.minInitialSpeed.ToString(CultureInfo.InvariantCulture));
            properties.Add("maxInitialSpeed", this.maxInitialSpeed.ToString(CultureInfo.InvariantCulture));

            properties.Add("minAcceleration", this.minAcceleration.ToString(CultureInfo.InvariantCulture));
            properties.Add("maxAcceleration", this.maxAcceleration.ToString(CultureInfo.InvariantCulture));

            properties.Add("minLifetime", this.minLifetime.ToString(CultureInfo.InvariantCulture));
            properties.Add("maxLifetime", this.maxLifetime.ToString(CultureInfo.InvariantCulture));

            properties.Add("minScale", this.minScale.ToString(CultureInfo.InvariantCulture));
            properties.Add("maxScale", this.maxScale.ToString(CultureInfo.InvariantCulture));

            properties.Add("birthRate", this.birthRate.ToString(CultureInfo.InvariantCulture));
            properties.Add("halfLength", this.mHalfLength.ToString(CultureInfo.InvariantCulture));

            return properties;
        }

        public override void ImportProperties(Dictionary<string, string> properties)
        {
            // Only keys that are present are applied; float.Parse throws on text that is not an
            // invariant-culture number.
            if (properties.ContainsKey("minLifetime"))
                this.minLifetime = float.Parse(properties["minLifetime"], CultureInfo.InvariantCulture);
            if (properties.ContainsKey("maxLifetime"))
                this.maxLifetime = float.Parse(properties["maxLifetime"], CultureInfo.InvariantCulture);
            if (properties.ContainsKey("minScale"))
                this.minScale = float.Parse(properties["minScale"], CultureInfo.InvariantCulture);
            if (properties.ContainsKey("maxScale"))
                this.maxScale = float.Parse(properties["maxScale"], CultureInfo.InvariantCulture);

            if (properties.ContainsKey("birthRate"))
            {
                this.birthRate = float.Parse(properties["birthRate"], CultureInfo.InvariantCulture);
                // InitializeConstants does not run here, so the interval is recomputed directly to
                // stay in step with the new birthRate.
                mTimeBetweenPuffs = 1 / birthRate;
            }

            if (properties.ContainsKey("halfLength"))
                mHalfLength = float.Parse(properties["halfLength"], CultureInfo.InvariantCulture);
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            // The base writes its attributes first; the six written after it are exactly the ones
            // InstantiateFromXmlElement reads.
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("minLifetime",
                this.minLifetime.ToString(CultureInfo.InvariantCulture));

            objectNode.SetAttribute("maxLifetime",
                this.maxLifetime.ToString(CultureInfo.InvariantCulture));

            objectNode.SetAttribute("minScale",
                this.minScale.ToString(CultureInfo.InvariantCulture));

            objectNode.SetAttribute("maxScale",
                this.maxScale.ToString(CultureInfo.InvariantCulture));

            objectNode.SetAttribute("birthRate",
                this.birthRate.ToString(CultureInfo.InvariantCulture));

            objectNode.SetAttribute("halfLength",
                this.mHalfLength.ToString(CultureInfo.InvariantCulture));
            
            return true;
        }

        /// <summary>
        /// Needs the six attributes written by EditorSerialize plus "position". A missing one makes
        /// Attribute return null, so reading Value throws.
        /// </summary>
        public static RainDropHitParticleSystem InstantiateFromXmlElement(XElement element)
        {
            var minLifetime = float.Parse(element.Attribute("minLifetime").Value,
                CultureInfo.InvariantCulture);
            var maxLifetime = float.Parse(element.Attribute("maxLifetime").Value,
                CultureInfo.InvariantCulture);
            var minScale = float.Parse(element.Attribute("minScale").Value,
                CultureInfo.InvariantCulture);
            var maxScale = float.Parse(element.Attribute("maxScale").Value,
                CultureInfo.InvariantCulture);

            var birthRate = float.Parse(element.Attribute("birthRate").Value,
                CultureInfo.InvariantCulture);

            var halfLength = float.Parse(element.Attribute("halfLength").Value,
                CultureInfo.InvariantCulture);

            var particleSystem = new RainDropHitParticleSystem(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                minLifetime,
                maxLifetime,
                minScale,
                maxScale,
                birthRate,
                halfLength);

            return particleSystem;
        }

    }
}
