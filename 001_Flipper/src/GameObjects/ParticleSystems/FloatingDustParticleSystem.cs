/*
 * Spawns dust particles at random points inside a rectangle with half-extents mHalfWidth and
 * mHalfHeight, centred on the emitter and rotated by its Orientation. Tuning values come either
 * from the defaults in InitializeConstants or from constructor arguments, and mAlreadyInitialized
 * decides which. Spawning is timed in Draw: a countdown reaches zero, ten particles are added, and
 * the timer restarts at 1/birthRate. The same eleven values round-trip through a string dictionary
 * and through XML attributes, all in invariant culture. An editor marker sprite tracks the emitter
 * but is attached to a layer only in the editor.
 */
using System;
 using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;

namespace Flipper.GameObjects.ParticleSystems
{
    public class FloatingDustParticleSystem : ParticleEmitterGameObject
    {
        public FloatingDustParticleSystem(Vector2 position)
            : base(position, 200)
        {
            Initialize();
            // Set after Initialize, giving a 600 × 600 spawn area.
            mHalfWidth = 300;
            mHalfHeight = 300;
        }

        //used to instantiate the emitters using a position and all the other attributes
        public FloatingDustParticleSystem(Vector2 position, float minInitialSpeed, float maxInitialSpeed, float minAcceleration, float maxAcceleration,
                                          float minLifetime, float maxLifetime, float minScale, float maxScale, float birthRate, float halfWidth, float halfHeight)
            : base(position, 200)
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
            // The flag and fields are set before Initialize, so InitializeConstants keeps these
            // values instead of overwriting them with defaults.
            mAlreadyInitialized = true;
            mHalfWidth = halfWidth;
            mHalfHeight = halfHeight;

            Initialize();
        }

        protected override void InitializeConstants()
        {
            isAnimated = false;
            fadeWithLife = true;
            textureFilename = new string[] { "FloatingDust" };
            if (!mAlreadyInitialized)
            {
                minInitialSpeed = 5;
                maxInitialSpeed = 10;
                minAcceleration = 0;
                maxAcceleration = 3;
                minLifetime = .5f;
                maxLifetime = 2f;
                minScale = .5f;
                maxScale = 1;
                // With the default birthRate of 60 the interval is 1/60 s. Draw checks the timer
                // once per call, so a rate above the frame rate still yields at most one puff per
                // frame.
                birthRate = 60;
            }
            minNumParticles = 1;
            maxNumParticles = 1;
            // A birthRate of zero gives an infinite interval in float arithmetic, and Draw then
            // schedules no puff.
            mTimeBetweenPuffs = 1.0f / birthRate;
            minRotationSpeed = 0;
            maxRotationSpeed = 0;
            spriteBlendMode = BlendState.AlphaBlend;
            // Created again each time this runs; Draw attaches it to a layer only in the editor.
            mMarker = new UeSprite("waypointMarker");
            LoadContent();
        }

        public override void Destroy()
        {
            base.Destroy();
            mMarker.Layer = null;
            mMarker.Visible = false;
        }

        protected override Vector2 PickRandomDirection()
        {
            // A uniform angle is turned into a unit vector with Y negated, so 90° gives (0,-1),
            // which points up in screen coordinates.
            float radians = Util.RandomBetweenF(MathHelper.ToRadians(0), MathHelper.ToRadians(360));
            Vector2 result = Vector2.Zero;
            result.X = (float)Math.Cos(radians);
            result.Y = -(float)Math.Sin(radians);

            return result;
        }

        //increments the time and if it's time to create a new puff, creates the new puff and adds it to particleList.
        public override void Draw(GameTime gameTime, Ue2DCamera activeCamera)
        {
            // Re-synced on every draw, so the marker follows moves and rotations made in the
            // editor.
            mMarker.Layer = GameManager.Instance.InEditor? Layer:null;
            mMarker.Position = Position;
            mMarker.Orientation = Orientation;
            // The timer starts at zero, so the first Draw with a positive elapsed time spawns a
            // puff at once.
            mTimeTillTrailPuff -= gameTime.ElapsedGameTime;
            if (!float.IsInfinity(mTimeBetweenPuffs) && mTimeTillTrailPuff < TimeSpan.Zero)
            {
                for (int i = 0; i < 10; i++)
                {
                    // The offset is uniform in the unrotated rectangle and is then rotated about
                    // the emitter: (300,0) with Orientation π/2 becomes (0,300).
                    Vector2 pos = new Vector2(Util.RandomBetweenF(-mHalfWidth, mHalfWidth), Util.RandomBetweenF(-mHalfHeight, mHalfHeight));
                    AddParticles(Vector2.Transform(pos, Matrix.CreateRotationZ(Orientation)));
                }

                // The timer restarts at the full interval with no carry-over, so a long frame
                // produces one puff, not a burst.
                mTimeTillTrailPuff = TimeSpan.FromSeconds(mTimeBetweenPuffs);
            }
            base.Draw(gameTime, activeCamera);
        }

        /// <summary>
        /// Keys match ImportProperties and the XML attribute names; orientation is not included.
        /// </summary>
        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>()
                {
                    { "minInitialSpeed", minInitialSpeed.ToString(CultureInfo.InvariantCulture) },
                    { "maxInitialSpeed", maxInitialSpeed.ToString(CultureInfo.InvariantCulture) },
                    { "minAcceleration", minAcceleration.ToString(CultureInfo.InvariantCulture) },
                    { "maxAcceleration", maxAcceleration.ToString(CultureInfo.InvariantCulture) },
                    { "minLifetime", minLifetime.ToString(CultureInfo.InvariantCulture) },
                    { "maxLifetime", maxLifetime.ToString(CultureInfo.InvariantCulture) },
                    { "minScale", minScale.ToString(CultureInfo.InvariantCulture) },
                    { "maxScale", maxScale.ToString(CultureInfo.InvariantCulture) },
                    { "birthRate", birthRate.ToString(CultureInfo.InvariantCulture) },
                    { "halfWidth", mHalfWidth.ToString(CultureInfo.InvariantCulture) },
                    { "halfHeight", mHalfHeight.ToString(CultureInfo.InvariantCulture) }
                };
        }

        /// <summary>
        /// Only keys that are present change anything, and float.Parse throws on text it cannot
        /// read. A new birthRate also refreshes the interval so Draw uses the new rate.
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
                // Without this the spawn timer would keep the old rate even though birthRate
                // changed.
                mTimeBetweenPuffs = 1.0f / birthRate;
            }
            if (properties.ContainsKey("halfWidth"))
            {
                mHalfWidth = float.Parse(properties["halfWidth"], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey("halfHeight"))
            {
                mHalfHeight = float.Parse(properties["halfHeight"], CultureInfo.InvariantCulture);
            }
        }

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
            objectNode.SetAttribute("halfWidth", mHalfWidth.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("halfHeight", mHalfHeight.ToString(CultureInfo.InvariantCulture));
            // Orientation is written only here, not in ExportProperties.
            objectNode.SetAttribute("orientation", Orientation.ToString(CultureInfo.InvariantCulture));

            return true;
        }

        /// <summary>
        /// All eleven tuning attributes and position are required; a missing one makes Attribute
        /// return null and .Value throw. Only orientation is optional.
        /// </summary>
        public static FloatingDustParticleSystem InstantiateFromXmlElement(XElement element)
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
            var halfWidth = float.Parse(element.Attribute("halfWidth").Value, CultureInfo.InvariantCulture);
            var halfHeight = float.Parse(element.Attribute("halfHeight").Value, CultureInfo.InvariantCulture);
            var position = LevelLoader.UnserializeVector2(element.Attribute("position").Value);
            var fp = new FloatingDustParticleSystem(position, minInitialSpeed, maxInitialSpeed, minAcceleration, maxAcceleration,
                                                    minLifetime, maxLifetime, minScale, maxScale, birthRate, halfWidth, halfHeight);


            //try to parse orientation, if old file this fails so skip
            try
            {
                fp.Orientation = float.Parse(element.Attribute("orientation").Value, CultureInfo.InvariantCulture);
                // The marker's orientation is set too, so it matches before the first Draw.
                fp.mMarker.Orientation = fp.Orientation;
            }
            catch (Exception)
            {
            }

            return fp;

        }

        private TimeSpan mTimeTillTrailPuff;
        private float mTimeBetweenPuffs;
        /// <summary>
        /// Read by InitializeConstants to skip the defaults when the full constructor supplied
        /// values.
        /// </summary>
        private bool mAlreadyInitialized = false;
        private float mHalfWidth;
        private float mHalfHeight;
        float birthRate;
        private UeSprite mMarker;
     }
}
