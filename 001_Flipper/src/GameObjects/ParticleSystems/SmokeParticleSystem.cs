/*
 * A smoke emitter that releases puffs at a rate set by birthRate and bends its plume sideways when
 * the player passes through it. InitializeConstants fills in default emission ranges unless the
 * full constructor already supplied them, and it derives the puff interval. Each Draw advances the
 * puff timer and tests the player against a rectangle that SetPosition keeps above the emitter.
 * When the player enters, Draw pushes live particles sideways and, for two seconds, tilts the
 * direction PickRandomDirection gives new particles. The eleven settings move under identical
 * names between property dictionaries, editor XML and level XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.GameScene.Scene2D.Particles;
using Flipper.LevelLoading;
using System.Xml.Linq;
using System.Xml;

namespace Flipper.GameObjects.ParticleSystems
{
    public class SmokeParticleSystem : ParticleEmitterGameObject
    {
        #region Fields

        /// <summary>
        /// Counts down in Draw and starts at zero, so the first Draw with elapsed time emits a puff
        /// at once.
        /// </summary>
        private TimeSpan mTimeTillTrailPuff;
        /// <summary>
        /// Seconds between puffs, kept as 1 / birthRate by both InitializeConstants and
        /// ImportProperties.
        /// </summary>
        private float mTimeBetweenPuffs;
        /// <summary>
        /// True only when the full constructor set the emission values, which tells
        /// InitializeConstants not to overwrite them with defaults.
        /// </summary>
        private bool mAlreadyInitialized;
        private float birthRate;
        private float minAngle;
        private float maxAngle;
        /// <summary>
        /// Waypoint sprite marking where the emitter sits; Draw puts it on a layer only while the
        /// editor is active.
        /// </summary>
        private UeSprite mMarker;
        /// <summary>
        /// Trigger area above the emitter that Draw tests the player's position against.
        /// </summary>
        private Rectangle mCollisionRectangle;
        /// <summary>
        /// Holds -1, 0 or 1, taken from the sign of the player's horizontal velocity when the
        /// player entered the trigger area.
        /// </summary>
        private int mWindDirection;
        /// <summary>
        /// Set when the player enters the area and cleared when the player leaves, so the sideways
        /// push fires once per entry rather than every frame.
        /// </summary>
        private bool mAlreadyChangedSpeed;
        /// <summary>
        /// Time left for the sideways tilt in PickRandomDirection; each entry into the area sets it
        /// to two seconds.
        /// </summary>
        private TimeSpan mSimulatingWindTimeSpan;

        #endregion

        #region Initialization

        public SmokeParticleSystem(Microsoft.Xna.Framework.Vector2 position)
            : base(position, 150)
        {
            this.Initialize();
        }

        public SmokeParticleSystem(Microsoft.Xna.Framework.Vector2 position, float minInitialSpeed, float maxInitialSpeed, float minAcceleration,
            float maxAcceleration, float minLifetime, float maxLifetime, float minScale, float maxScale, float birthRate, float minAngle,
            float maxAngle) 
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
            // Marks the values above as supplied, so InitializeConstants keeps them in place
            // instead of writing the defaults.
            this.mAlreadyInitialized = true;

            this.Initialize();
        }

        /// <summary>
        /// Rewrite this to change important properties of the emitter.
        /// For example, set the particle filename(s) to use, the
        /// miniumum and maximum number of particles that can be alive at any given moment, etc... 
        /// </summary>
        protected override void InitializeConstants()
        {
            isAnimated = true;
            isAnimationLoopable = true;
            fadeWithLife = true;

            textureFilename = new String[] { "Smoke" };

            // The defaults apply only to the position-only constructor.
            if (!this.mAlreadyInitialized)
            {
                minInitialSpeed = 20f;
                maxInitialSpeed = 100f;
                minAcceleration = 10;
                maxAcceleration = 0;
                minLifetime = 2;
                maxLifetime = 3;
                minScale = 1;
                maxScale = 2;
                birthRate = 10;
                minAngle = 0;
                maxAngle = 0;
            }


            minNumParticles = 1;
            maxNumParticles = 1;
            // With the default birthRate of 10 this gives 0.1 s between puffs. A birthRate of 0
            // gives infinity, and Draw then emits nothing.
            mTimeBetweenPuffs = (1.0f / birthRate);
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;
            spriteBlendMode = BlendState.AlphaBlend;


            // Destroy hides this marker, and Draw shows it only in the editor.
            mMarker = new UeSprite("waypointMarker", null);

            LoadContent();
        }

        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            base.SetPosition(position, isUpdate);
            // Spans 40 units either side of the emitter and 200 units up to it. At (100, 500) it
            // covers X 60–140 and Y 300–500. Contains excludes the right and bottom edges, so a
            // player exactly at Y 500 counts as outside.
            this.mCollisionRectangle = new Rectangle((int)(position.X - 40), (int)(position.Y - 200), 80, 200);
        }

        public override void Destroy()
        {
            base.Destroy();
            // Removing the marker from its layer and hiding it means it is no longer drawn once
            // the emitter is destroyed.
            this.mMarker.Layer = null;
            this.mMarker.Visible = false;
        }

        protected override Vector2 PickRandomDirection()
        {
            // While the wind timer runs, new particles go up and sideways: wind direction 1 gives
            // (0.8, -1), and direction 0 gives straight along negative Y.
            if (mSimulatingWindTimeSpan > TimeSpan.Zero)
            {
                return new Vector2(mWindDirection * 0.8f, -1.0f);
            }

            return -Vector2.UnitY;
        }

        #endregion

        #region Standard Functions

        /// <summary>
        /// Rewrite this to change the behaviour of the particle system.
        /// </summary>
        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {

            // Assigning a null layer keeps the marker off screen during play; its position follows
            // the emitter on every Draw.
            mMarker.Layer = GameManager.Instance.InEditor ? Layer : null;
            mMarker.Position = Position;

            // Wind handling needs a player; without one, the tilt timer also stops counting down.
            if (GameManager.Instance.PlayerChar != null)
            {

                if (mSimulatingWindTimeSpan > TimeSpan.Zero)
                {
                    // The timer advances on Draw calls, so it runs only while the emitter is being
                    // drawn.
                    mSimulatingWindTimeSpan -= gameTime.ElapsedGameTime;
                }

                if (!mAlreadyChangedSpeed && this.mCollisionRectangle.Contains(new Point((int)GameManager.Instance.PlayerChar.Position.X, (int)GameManager.Instance.PlayerChar.Position.Y)))
                {
                    // Math.Sign gives -1, 0 or 1, so a player standing still sets direction 0, and
                    // the loop below then zeroes every particle's sideways motion.
                    this.mWindDirection = Math.Sign(GameManager.Instance.PlayerChar.Actor.LinearVelocity.X);

                    foreach (var particle in this.particles)
                    {
                        // Each live particle's X velocity is overwritten with the full maximum
                        // initial speed in the wind direction; Y velocity is left as it was.
                        particle.Velocity.X = mWindDirection * maxInitialSpeed;
                    }

                    this.mAlreadyChangedSpeed = true;
                    this.mSimulatingWindTimeSpan = TimeSpan.FromSeconds(2);
                }
                else if (this.mAlreadyChangedSpeed && !this.mCollisionRectangle.Contains(new Point((int)GameManager.Instance.PlayerChar.Position.X, (int)GameManager.Instance.PlayerChar.Position.Y)))
                {
                    this.mAlreadyChangedSpeed = false;
                }
            }

            // Draw adds at most one puff per call, so frames longer than the interval cap the rate
            // at the frame rate: with 0.1 s between puffs and 0.25 s frames, one puff comes every
            // 0.25 s.
            mTimeTillTrailPuff -= gameTime.ElapsedGameTime;
            if (!float.IsInfinity(mTimeBetweenPuffs) && mTimeTillTrailPuff < TimeSpan.Zero)
            {
                AddParticles(Vector2.Zero);
                // Resetting to the full interval drops any overshoot: a timer at -0.03 s becomes
                // 0.1 s, not 0.07 s.
                mTimeTillTrailPuff = TimeSpan.FromSeconds(mTimeBetweenPuffs);
            }

            base.Draw(gameTime, activeCamera);
        }

        public override Dictionary<string, string> ExportProperties()
        {
            // Keys match the names ImportProperties reads, and invariant culture writes a decimal
            // point in any locale, so this output can be read back by ImportProperties.
            return new Dictionary<string, string>()
            {
                {"minInitialSpeed", this.minInitialSpeed.ToString(CultureInfo.InvariantCulture)},
                {"maxInitialSpeed", this.maxInitialSpeed.ToString(CultureInfo.InvariantCulture)},
                {"minAcceleration", this.minAcceleration.ToString(CultureInfo.InvariantCulture)},
                {"maxAcceleration", this.maxAcceleration.ToString(CultureInfo.InvariantCulture)},
                {"minLifetime", this.minLifetime.ToString(CultureInfo.InvariantCulture)},
                {"maxLifetime", this.maxLifetime.ToString(CultureInfo.InvariantCulture)},
                {"minScale", this.minScale.ToString(CultureInfo.InvariantCulture)},
                {"maxScale", this.maxScale.ToString(CultureInfo.InvariantCulture)},
                {"birthRate", this.birthRate.ToString(CultureInfo.InvariantCulture)},
                {"minAngle", this.minAngle.ToString(CultureInfo.InvariantCulture)},
                {"maxAngle", this.maxAngle.ToString(CultureInfo.InvariantCulture)}
            };
        }

        public override void ImportProperties(Dictionary<string, string> properties)
        {
            // A missing key leaves the current value untouched. A present but malformed value
            // makes float.Parse throw, and the keys already read stay applied.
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
                // birthRate is the only setting with a derived value, so the puff interval is
                // recomputed here; a rate of 4 gives 0.25 s.
                this.mTimeBetweenPuffs = (1.0f / birthRate);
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

        public override bool EditorSerialize(System.Xml.XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            // Writes the same eleven attribute names that InstantiateFromXmlElement requires.
            objectNode.SetAttribute("minInitialSpeed", this.minInitialSpeed.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxInitialSpeed", this.maxInitialSpeed.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minAcceleration", this.minAcceleration.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxAcceleration", this.maxAcceleration.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minLifetime", this.minLifetime.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxLifetime", this.maxLifetime.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minScale", this.minScale.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxScale", this.maxScale.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("birthRate", this.birthRate.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minAngle", this.minAngle.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxAngle", this.maxAngle.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        #endregion

        #region Static Functions

        public static SmokeParticleSystem InstantiateFromXmlElement(XElement element)
        {
            // Every attribute is required: a missing one makes Attribute return null, and .Value
            // then throws NullReferenceException before any emitter is built.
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


            // Uses the full constructor so that these values survive InitializeConstants instead
            // of being replaced by the defaults.
            return new SmokeParticleSystem(LevelLoader.UnserializeVector2(element.Attribute("position").Value), minInitialSpeed, maxInitialSpeed,
                minAcceleration, maxAcceleration, minLifetime, maxLifetime, minScale, maxScale, birthRate, minAngle, maxAngle);
        }
        #endregion
    }
}
