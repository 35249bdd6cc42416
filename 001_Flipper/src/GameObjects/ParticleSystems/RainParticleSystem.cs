/*
 * Defines a rain emitter that spawns bursts of drops along a horizontal band centred on its
 * position and sends them downward, slanted by a configurable X direction. Settings come from one
 * of two constructors: one uses built-in defaults, the other takes explicit values.
 * InitializeConstants derives the burst interval and the fixed sprite angle from those settings.
 * Draw counts the interval down and adds each burst, so spawning only advances while the object is
 * drawn. The same eleven settings round-trip through a string dictionary and XML attributes, and
 * importing recomputes the derived values.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;

#endregion

namespace Flipper.GameObjects.ParticleSystems
{
    public class RainParticleSystem : ParticleEmitterGameObject
    {
        /// <summary>
        /// Countdown to the next burst. It starts at TimeSpan.Zero, so the first Draw with non-zero
        /// elapsed time fires a burst at once.
        /// </summary>
        private TimeSpan mTimeTillTrailPuff;
        /// <summary>
        /// Seconds between bursts, derived as 1 / birthRate. A birthRate of zero gives infinity,
        /// which Draw treats as "never spawn".
        /// </summary>
        private float mTimeBetweenPuffs;
        /// <summary>
        /// Set by the parameterised constructor before Initialize so InitializeConstants keeps the
        /// supplied values instead of overwriting them with defaults.
        /// </summary>
        private bool mAlreadyInitialized;

        /// <summary>
        /// Half the width of the spawn band; drops start anywhere from -mHalfLength to +mHalfLength
        /// on X.
        /// </summary>
        private float mHalfLength;

        private float birthRate;
        /// <summary>
        /// Horizontal component of the drop direction, paired with a fixed vertical component of 1;
        /// 0 means straight down.
        /// </summary>
        private float mXDirection;

        /// <summary>
        /// Marker sprite shown at the emitter's position only while the editor is active.
        /// </summary>
        private UeSprite mMarker;

        /// <summary>
        /// The flag stays false here, so InitializeConstants uses its defaults, including a half
        /// length of 300.
        /// </summary>
        public RainParticleSystem(Vector2 position) : base(position, 1500)
        {
            Initialize();
            mHalfLength = 300;
        }

        public RainParticleSystem(Vector2 position,
            float minInitialSpeed, float maxInitialSpeed, float minAcceleration,
            float maxAcceleration, float minLifetime, float maxLifetime, float minScale,
            float maxScale, float birthRate, float xDirection, float halfLength) : base(position, 1500)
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
            mXDirection = xDirection;
            // Must be set before Initialize below, or InitializeConstants would replace every
            // argument with its default.
            mAlreadyInitialized = true;
            mHalfLength = halfLength;
            Initialize();
        }

        protected override void InitializeConstants()
        {
            isAnimated = true;
            isAnimationLoopable = true;
            fadeWithLife = false;

            // InitializeConstants itself is not guarded by the flag; only the tunable values below
            // are.
            textureFilename = new[] {"RainDrop"};

            if (!mAlreadyInitialized)
            {
                mHalfLength = 300f;
                minInitialSpeed = 50f;
                maxInitialSpeed = 70f;
                minAcceleration = 20f;
                maxAcceleration = 30f;
                minLifetime = 5f;
                maxLifetime = 5f;
                minScale = .7f;
                maxScale = 1f;
                birthRate = 30f;
                mXDirection = 0f;
            }

            minNumParticles = 1;
            maxNumParticles = 1;
            // The sprite angle tilts with the fall direction: xDirection 0 gives angle 0, and
            // xDirection 1 gives -π/2.
            fixedAngle = -1 * mXDirection * MathHelper.PiOver2;

            // Example: the default birthRate of 30 gives about 0.033 s between bursts.
            mTimeBetweenPuffs = 1.0f/birthRate;

            minRotationSpeed = 0;
            maxRotationSpeed = 0;

            spriteBlendMode = BlendState.AlphaBlend;

            mMarker = new UeSprite("waypointMarker");

            LoadContent();
        }

        /// <summary>
        /// Besides the base cleanup, the marker is detached from its layer and hidden so it is not
        /// left drawn after the emitter is gone.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            mMarker.Layer = null;
            mMarker.Visible = false;
        }

        /// <summary>
        /// Returns (mXDirection, 1) without normalising it, so any non-zero X makes the vector
        /// longer than 1 and slants the fall. For example, 1 gives a 45° diagonal.
        /// </summary>
        protected override Vector2 PickRandomDirection()
        {
            var ret = Vector2.Zero;
            ret.X = mXDirection;
            ret.Y = 1f;

            return ret;
        }

        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            // Re-evaluated every frame, so toggling the editor shows or hides the marker without
            // rebuilding the emitter.
            mMarker.Layer = (GameManager.Instance.InEditor) ? (Layer) : null;
            mMarker.Position = Position;

            // Spawning runs here, on draw time, so an emitter that is not drawn produces no rain.
            mTimeTillTrailPuff -= gameTime.ElapsedGameTime;

            // The timer is reset to a full interval rather than carrying over the overshoot, so a
            // frame emits at most one burst. At 60 frames per second, a birthRate above about 60
            // cannot raise the spawn rate further.
            if (!float.IsInfinity(mTimeBetweenPuffs) && mTimeTillTrailPuff < TimeSpan.Zero)
            {
                for (int i = 0; i < 10; i++)
                {
                    // Ten drops per burst, each given a random X inside the band and Y of 0.
                    AddParticles(new Vector2(Util.RandomBetweenF(-1f * mHalfLength, mHalfLength), 0f));
                }

                mTimeTillTrailPuff = TimeSpan.FromSeconds(mTimeBetweenPuffs);
            }

            base.Draw(gameTime, activeCamera);
        }

        #region Serialization

        /// <summary>
        /// Uses the invariant culture so numbers always use '.' as the decimal separator and
        /// ImportProperties can parse them back. The keys must match those read in
        /// ImportProperties.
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
                {"xDirection", mXDirection.ToString(CultureInfo.InvariantCulture)},
                {"halfLength", mHalfLength.ToString(CultureInfo.InvariantCulture)}
            };
        }

        /// <summary>
        /// Each key is optional, and any field whose key is absent keeps its current value. A
        /// present value that is not a valid number makes Single.Parse throw.
        /// </summary>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("minInitialSpeed"))
            {
                minInitialSpeed = Single.Parse(properties["minInitialSpeed"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxInitialSpeed"))
            {
                maxInitialSpeed = Single.Parse(properties["maxInitialSpeed"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("minAcceleration"))
            {
                minAcceleration = Single.Parse(properties["minAcceleration"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxAcceleration"))
            {
                maxAcceleration = Single.Parse(properties["maxAcceleration"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("minLifetime"))
            {
                minLifetime = Single.Parse(properties["minLifetime"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxLifetime"))
            {
                maxLifetime = Single.Parse(properties["maxLifetime"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("minScale"))
            {
                minScale = Single.Parse(properties["minScale"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("maxScale"))
            {
                maxScale = Single.Parse(properties["maxScale"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("birthRate"))
            {
                birthRate = Single.Parse(properties["birthRate"], CultureInfo.InvariantCulture);
                // InitializeConstants does not run again here, so the derived interval must be
                // recomputed along with birthRate.
                mTimeBetweenPuffs = 1.0f/birthRate;
            }
            if (properties.ContainsKey("xDirection"))
            {
                mXDirection = Single.Parse(properties["xDirection"], CultureInfo.InvariantCulture);
                // The sprite angle is recomputed for the same reason, using the formula from
                // InitializeConstants.
                fixedAngle = -1*mXDirection*MathHelper.PiOver2;
            }
            // halfLength has no derived value; Draw reads it directly when it places the next
            // burst.
            if (properties.ContainsKey("halfLength"))
            {
                mHalfLength = Single.Parse(properties["halfLength"], CultureInfo.InvariantCulture);
            }
        }


        /// <summary>
        /// Writes the base attributes first, then the same eleven settings that
        /// InstantiateFromXmlElement reads back.
        /// </summary>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("minInitialSpeed", minInitialSpeed.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxInitialSpeed", maxInitialSpeed.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minAcceleration", minAcceleration.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxAcceleration", maxAcceleration.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minLifetime", minLifetime.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxLifetime", maxLifetime.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("minScale", minScale.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("maxScale", maxScale.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("birthRate", birthRate.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("xDirection", mXDirection.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("halfLength", mHalfLength.ToString(CultureInfo.InvariantCulture));

            return true;
        }

        /// <summary>
        /// Every one of the eleven attributes, plus position, is required. A missing one makes
        /// Attribute return null, and reading .Value then throws; a malformed number throws from
        /// Single.Parse. Building through the parameterised constructor keeps the loaded values
        /// from being replaced by defaults.
        /// </summary>
        public static RainParticleSystem InstantiateFromXmlElement(XElement element)
        {
            var minInitialSpeed = Single.Parse(element.Attribute("minInitialSpeed").Value, CultureInfo.InvariantCulture);
            var maxInitialSpeed = Single.Parse(element.Attribute("maxInitialSpeed").Value, CultureInfo.InvariantCulture);
            var minAcceleration = Single.Parse(element.Attribute("minAcceleration").Value, CultureInfo.InvariantCulture);
            var maxAcceleration = Single.Parse(element.Attribute("maxAcceleration").Value, CultureInfo.InvariantCulture);
            var minLifetime = Single.Parse(element.Attribute("minLifetime").Value, CultureInfo.InvariantCulture);
            var maxLifetime = Single.Parse(element.Attribute("maxLifetime").Value, CultureInfo.InvariantCulture);
            var minScale = Single.Parse(element.Attribute("minScale").Value, CultureInfo.InvariantCulture);
            var maxScale = Single.Parse(element.Attribute("maxScale").Value, CultureInfo.InvariantCulture);
            var birthRate = Single.Parse(element.Attribute("birthRate").Value, CultureInfo.InvariantCulture);
            var xDirection = Single.Parse(element.Attribute("xDirection").Value, CultureInfo.InvariantCulture);
            var halfLength = Single.Parse(element.Attribute("halfLength").Value, CultureInfo.InvariantCulture);

            return new RainParticleSystem(LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                minInitialSpeed, maxInitialSpeed, minAcceleration, maxAcceleration, minLifetime, maxLifetime, minScale, maxScale, birthRate, xDirection, halfLength);
        }

        #endregion
    }
}
