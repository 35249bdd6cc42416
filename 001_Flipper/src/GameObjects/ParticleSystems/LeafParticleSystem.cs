/*
 * Emits leaf particles from a fixed position at a steady rate. Each particle gets a random heading
 * within an angle range and a random spin, and fades over its life. A marker sprite shows at the
 * emitter while the editor is active. The short constructor uses the built-in default settings;
 * the long one takes its values as arguments, and InstantiateFromXmlElement fills those from level
 * XML. Draw runs a countdown and calls AddParticles whenever it drops below zero, then restarts it
 * at 1 / birthRate seconds. EditorSerialize saves the same settings, and ExportProperties and
 * ImportProperties exchange them as strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using UnleashedEngine2D;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Flipper.GameObjects.ParticleSystems
{
    public class LeafParticleSystem : ParticleEmitterGameObject
    {
        private string mTextureName;
        private TimeSpan mTimeTillTrailPuff;
        /// <summary>
        /// Seconds between emissions, equal to 1 / birthRate. A birthRate of 0 makes it infinite,
        /// which stops emission.
        /// </summary>
        private float mTimeBetweenPuffs;
        /// <summary>
        /// The full constructor sets this so that InitializeConstants keeps the passed values
        /// instead of overwriting them with defaults.
        /// </summary>
        private bool mAlreadyInitialized;
        private float birthRate;
        private float minAngle;
        private float maxAngle;
        private bool mIsAnimated;
        /// <summary>
        /// Sprite drawn at the emitter position so the invisible emitter can be seen while editing.
        /// Outside the editor it has no layer.
        /// </summary>
        private UeSprite mMarker;

        /// <summary>
        /// Leaves mAlreadyInitialized false, so the emission settings come from the defaults in
        /// InitializeConstants.
        /// </summary>
        public LeafParticleSystem(Vector2 position, string textureName, bool isAnimated)
            : base(position, 150)
        {
            mTextureName = textureName;
            mIsAnimated = isAnimated;
            Initialize();
        }

        public LeafParticleSystem(Vector2 position, string textureName, float minInitialSpeed, float maxInitialSpeed,
                                     float minAcceleration, float maxAcceleration, float minLifetime,
                                     float maxLifetime, float minScale, float maxScale, float birthRate,
                                     float minAngle, float maxAngle, bool isAnimated)
            : base(position, 150)
        {
            this.minInitialSpeed = minInitialSpeed;
            this.maxInitialSpeed = maxInitialSpeed;
            this.minAcceleration = minAcceleration;
            this.maxAcceleration = maxAcceleration;
            this.minLifetime = minLifetime;
            this.maxLifetime = maxLifetime;
            this.minScale = minScale;
            this.maxScale = maxScale;
            this.birthRate = birthRate;
            this.minAngle = minAngle;
            this.maxAngle = maxAngle;
            mTextureName = textureName;
            mIsAnimated = isAnimated;
            // Must be set before Initialize, because InitializeConstants checks it to decide
            // whether to apply the defaults.
            mAlreadyInitialized = true;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            #region Particle Sprite Properties

            //The texture we would like to use as particle.
            isAnimated = mIsAnimated;
            // An animated leaf texture also loops its animation.
            isAnimationLoopable = mIsAnimated;
            fadeWithLife = true;
            textureFilename = new[] { mTextureName };

            #endregion

            // The defaults apply only to the short constructor. They give particles that live 15
            // to 25 seconds at 30 to 70 percent scale, three per second, heading between 250 and
            // 350 degrees.
            if (!mAlreadyInitialized)
            {
                #region Particle Initial Properties

                //Sets the minimum initial speed for particle when it's created.
                minInitialSpeed = 15f;

                //Sets the maximum initial speed for particle when it's created.
                maxInitialSpeed = 25f;

                #endregion

                #region Particle Flight Path Properties

                //Sets the minimum acceleration for particles.
                minAcceleration = 0f;

                //Sets the maximum acceleration for particles.
                maxAcceleration = 5.0f;

                #endregion

                #region Particle Duration Properties

                //Sets the minimum lifetime in seconds.
                minLifetime = 15.0f;

                //Sets the maximum lifetime in seconds.
                maxLifetime = 25.0f;

                #endregion

                #region Particle Look Properties

                //Sets the minimum scale for particle.
                minScale = 0.3f;

                //Sets the maximum scale for the particle.
                maxScale = 0.7f;

                birthRate = 3;

                minAngle = 250f;
                maxAngle = 350f;

                #endregion
            }


            #region Emitter Properties

            // The emission interval is derived after the defaults block, so it uses either the
            // default or the passed birthRate: the default of 3 gives 1/3 ≈ 0.333 s between
            // particles.
            minNumParticles = 1;
            maxNumParticles = 1;

            //The amount of time to wait until the next particle is emitted.
            //Less emit time equals more particles.
            mTimeBetweenPuffs = 1 / birthRate;

            #endregion

            //How fast particle will rotate after its born.
            minRotationSpeed = -MathHelper.Pi / 4;
            maxRotationSpeed = MathHelper.Pi / 4;

            //We have options for blend mode... Feel free to play with this.
            spriteBlendMode = BlendState.AlphaBlend;

            // Each run creates a new marker, and LoadContent then runs with the texture and
            // settings assigned above.
            mMarker = new UeSprite("waypointMarker");
            LoadContent();
        }

        /// <summary>
        /// Besides the base cleanup, detaches and hides the marker so it stops showing in the
        /// editor.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            mMarker.Layer = null;
            mMarker.Visible = false;
        }
        /// <summary>
        /// Draws an angle between minAngle and maxAngle degrees and turns it into a unit vector
        /// whose Y is the negated sine, so angles from 180 to 360 degrees give a positive Y.
        /// Examples: 300 degrees gives (0.5, 0.866), 250 gives about (-0.34, 0.94) and 350 about
        /// (0.98, 0.17).
        /// </summary>
        protected override Vector2 PickRandomDirection()
        {
            var angle = Util.RandomBetweenF(MathHelper.ToRadians(minAngle), MathHelper.ToRadians(maxAngle));
            var direction = Vector2.Zero;
            direction.X = (float)Math.Cos(angle);
            direction.Y = -(float)Math.Sin(angle);
            return direction;
        }

        /// <summary>
        /// Emission is paced here in Draw rather than in Update, so it follows draw calls. The
        /// countdown starts at zero, so the first Draw with nonzero elapsed time emits at once and
        /// restarts it.
        /// </summary>
        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            mMarker.Layer = GameManager.Instance.InEditor ? Layer : null;
            mMarker.Position = Position;
            mTimeTillTrailPuff -= gameTime.ElapsedGameTime;
            // An infinite interval (birthRate 0) never emits. A negative birthRate gives a
            // negative interval, so the countdown is below zero after every Draw and particles are
            // added each time.
            if (!float.IsInfinity(mTimeBetweenPuffs) && mTimeTillTrailPuff < TimeSpan.Zero)
            {
                AddParticles(Vector2.Zero);
                mTimeTillTrailPuff = TimeSpan.FromSeconds(mTimeBetweenPuffs);
            }

            base.Draw(gameTime, activeCamera);
        }

        /// <summary>
        /// Exposes the eleven numeric settings as invariant-culture strings; the texture and
        /// animation flag are not included.
        /// </summary>
        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>
            {
                {"minInitialSpeed", minInitialSpeed.ToString(CultureInfo.InvariantCulture)},
                {"maxInitialSpeed", maxInitialSpeed.ToString(CultureInfo.InvariantCulture)},
                {"minAcceleration", minAcceleration.ToString(CultureInfo.InvariantCulture)},
                {"maxAcceleration", maxAcceleration.ToString(CultureInfo.InvariantCulture)},
                {"minLifetime", minLifetime.ToString(CultureInfo.InvariantCulture)},
                {"maxLifetime", maxLifetime.ToString(CultureInfo.InvariantCulture)},
                {"minScale", minScale.ToString(CultureInfo.InvariantCulture)},
                {"maxScale", maxScale.ToString(CultureInfo.InvariantCulture)},
                {"birthRate", birthRate.ToString(CultureInfo.InvariantCulture)},
                {"minAngle", minAngle.ToString(CultureInfo.InvariantCulture)},
                {"maxAngle", maxAngle.ToString(CultureInfo.InvariantCulture)},
            };
        }

        /// <summary>
        /// Each key is optional and overwrites only its own field, unknown keys are ignored, and a
        /// malformed number makes float.Parse throw. birthRate is the only setting with a derived
        /// value, so it alone recomputes the interval straight away.
        /// </summary>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("minInitialSpeed"))
            {
                minInitialSpeed = float.Parse(properties["minInitialSpeed"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxInitialSpeed"))
            {
                maxInitialSpeed = float.Parse(properties["maxInitialSpeed"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("minAcceleration"))
            {
                minAcceleration = float.Parse(properties["minAcceleration"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxAcceleration"))
            {
                maxAcceleration = float.Parse(properties["maxAcceleration"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("minLifetime"))
            {
                minLifetime = float.Parse(properties["minLifetime"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxLifetime"))
            {
                maxLifetime = float.Parse(properties["maxLifetime"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("minScale"))
            {
                minScale = float.Parse(properties["minScale"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxScale"))
            {
                maxScale = float.Parse(properties["maxScale"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("birthRate"))
            {
                birthRate = float.Parse(properties["birthRate"], CultureInfo.InvariantCulture);
                //Sets the time between emitted particles.
                mTimeBetweenPuffs = 1 / birthRate;
            }
            if (properties.ContainsKey("minAngle"))
            {
                minAngle = float.Parse(properties["minAngle"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxAngle"))
            {
                maxAngle = float.Parse(properties["maxAngle"], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Attribute names match the ones InstantiateFromXmlElement reads, so a saved emitter loads
        /// back. Unlike ExportProperties, this also writes the texture and isAnimated.
        /// </summary>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("texture", mTextureName);
            objectNode.SetAttribute("minInitialSpeed", minInitialSpeed.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxInitialSpeed", maxInitialSpeed.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minAcceleration", minAcceleration.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxAcceleration", maxAcceleration.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minLifetime", minLifetime.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxLifetime", maxLifetime.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minScale", minScale.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxScale", maxScale.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("birthRate", birthRate.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minAngle", minAngle.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxAngle", maxAngle.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("isAnimated", isAnimated.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Position, texture and every numeric attribute are required, since a missing one makes
        /// .Value throw. Only isAnimated is optional; it falls back to false when absent or
        /// unparsable. The full constructor is used, so the loaded values replace the defaults.
        /// </summary>
        public static LeafParticleSystem InstantiateFromXmlElement(XElement element)
        {
            var minInitialSpeed = float.Parse(element.Attribute("minInitialSpeed").Value, CultureInfo.InvariantCulture);
            var maxInitialSpeed = float.Parse(element.Attribute("maxInitialSpeed").Value, CultureInfo.InvariantCulture);
            var minAcceleration = float.Parse(element.Attribute("minAcceleration").Value, CultureInfo.InvariantCulture);
            var maxAcceleration = float.Parse(element.Attribute("maxAcceleration").Value, CultureInfo.InvariantCulture);
            var minLifetime = float.Parse(element.Attribute("minLifetime").Value, CultureInfo.InvariantCulture);
            var maxLifetime = float.Parse(element.Attribute("maxLifetime").Value, CultureInfo.InvariantCulture);
            var minScale = float.Parse(element.Attribute("minScale").Value, CultureInfo.InvariantCulture);
            var maxScale = float.Parse(element.Attribute("maxScale").Value, CultureInfo.InvariantCulture);
            var birthRate = float.Parse(element.Attribute("birthRate").Value, CultureInfo.InvariantCulture);
            var minAngle = float.Parse(element.Attribute("minAngle").Value, CultureInfo.InvariantCulture);
            var maxAngle = float.Parse(element.Attribute("maxAngle").Value, CultureInfo.InvariantCulture);
            bool isAnimated = false;
            try
            {
                isAnimated = bool.Parse(element.Attribute("isAnimated").Value);
            }
            catch (Exception)
            {
            }
            return new LeafParticleSystem(LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                                     element.Attribute("texture").Value, minInitialSpeed, maxInitialSpeed,
                                     minAcceleration, maxAcceleration, minLifetime, maxLifetime, minScale,
                                     maxScale, birthRate, minAngle, maxAngle, isAnimated);
        }
    }
}
