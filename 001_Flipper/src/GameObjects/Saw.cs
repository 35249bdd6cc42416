/*
 * Drives a kinematic saw back and forth between a start and an end waypoint marker, and ends the
 * game when it touches the living player outside the editor. Update flips the travel direction
 * once the saw passes a marker and sets the actor's velocity along the normalized marker-to-marker
 * direction. Reset places the saw along that path from StartTimeOffset. SetPosition and
 * RecalculateDirection keep the direction in step with the markers. Speed, spin and offset are
 * saved both as a property dictionary and as XML attributes, and InstantiateFromXmlElement
 * rebuilds a saw from the XML.
 */
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;
using System.Globalization;

namespace Flipper.GameObjects
{
    public class Saw : CollidableGameObject, IMoveableObject
    {
        #region Constants
        /// <summary>
        /// Keys of the property dictionary; the XML attributes written by EditorSerialize use
        /// separate lower-case names.
        /// </summary>
        private const string LinearVelocityKey = "LinearVelocity";
        private const string AngularVelocityKey = "AngularVelocity";
        private const string StartTimeOffsetKey = "StartTimeOffset";
        private const float RespawnTimeOffset = 0.4f;
        #endregion

        #region String Fields
        string mTextureResourceName;
        #endregion

        #region Markers
        WaypointMarker mStartMarker;
        WaypointMarker mEndMarker;
        #endregion

        #region Fields
        /// <summary>
        /// Speed handed to the actor in physics units; Reset turns it into pixels with
        /// ConvertMetersToPixels.
        /// </summary>
        float mLinearVelocity;
        /// <summary>
        /// True while heading from the start marker toward the end marker.
        /// </summary>
        bool mGoingForward;
        /// <summary>
        /// Unit vector from start to end marker, renewed by SetPosition and RecalculateDirection
        /// after the constructor's UnitX.
        /// </summary>
        Vector2 mDirection;
        /// <summary>
        /// Seconds of travel the saw is advanced by when Reset places it.
        /// </summary>
        float mStartTimeOffset;
        #endregion

        #region Properties
        float StartTimeOffset {
            get {
                return mStartTimeOffset;
            }
            set {
                mStartTimeOffset = value;
            }
        }

        public WaypointMarker StartMarker {
            get {
                return mStartMarker;
            }
        }

        public WaypointMarker EndMarker {
            get {
                return mEndMarker;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Flipper.GameObjects.Saw"/> class.
        /// </summary>
        /// <param name="position">Position.</param>
        /// <param name="textureResourceName">Texture resource name.</param>
        /// <param name="startMarkerPosition">The start marker's position. Keep in mind that a <see langword="null"/>
        /// position means the default position will be used (an offset from <paramref name="position"/>).</param>
        /// <param name="endMarkerPosition">The end marker's position. Keep in mind that a <see langword="null"/>
        /// position means the default position will be used (an offset from <paramref name="position"/>).</param>
        public Saw(Vector2 position, string textureResourceName, Vector2? startMarkerPosition, Vector2? endMarkerPosition) :
            base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(textureResourceName),
                0, ActorType.Kinematic) {
            // Gravity is ignored so the kinematic saw keeps to its straight path.
            Actor.OnCollision += OnCollision;
            Actor.IgnoreGravity = true;
            // A null marker position defaults to the saw's width plus 100 px left or right of the
            // saw.
            mStartMarker = new WaypointMarker(this, startMarkerPosition.HasValue ? startMarkerPosition.Value : 
                position + new Vector2(-m2DObject.Width - 100, 0), "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, endMarkerPosition.HasValue ? endMarkerPosition.Value :
                position + new Vector2(m2DObject.Width + 100, 0), "waypointMarker", false);
            mDirection = Vector2.UnitX;
            mLinearVelocity = 1.0f;
            // A quarter turn per second, which ExportProperties reports as 90.
            Actor.AngularVelocity = MathHelper.PiOver2;
            mGoingForward = true;
            mTextureResourceName = textureResourceName;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Acts only on a Colliding event against the player's own actor while the player is alive,
        /// so hits after death do nothing.
        /// </summary>
        void OnCollision(object o, UeCollisionEventArgs args) {
            //Check that it's the player die
            if (!GameManager.Instance.InEditor &&
                (args.CollisionEventType == UeCollisionEventType.Colliding) &&
                (GameManager.Instance.PlayerChar != null) &&
                (GameManager.Instance.PlayerChar.Actor == args.HitTarget.Actor) &&
                GameManager.Instance.PlayerChar.IsAlive) {

                //Stop moving, for visual reinforcement
                Actor.LinearVelocity = Vector2.Zero;

                //Send player to the grave
                GameManager.Instance.GameOver("Saw", false);
            }
        }
        #endregion

        #region Public Methods
        public override void Destroy() {
            base.Destroy();

            // Takes the markers off their layer, as Update does outside the editor.
            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
        }

        public override void SetPosition(Vector2 position, bool isUpdate) {
            // Both markers shift by the same delta so the path moves with the saw before the
            // direction is renewed.
            Vector2 dif = position - Position;
            mStartMarker.Position += dif;
            mEndMarker.Position += dif;
            mDirection = mEndMarker.Position - mStartMarker.Position;
            mDirection.Normalize();
            base.SetPosition(position, isUpdate);
        }

        /// <summary>
        /// Sets the scale of the Saw.
        /// </summary>
        /// <param name="scale">Scale.</param>
        public override void SetScale(Vector2 scale) {
            // Only an X change rebuilds the shape, with half the scaled width as
            // InstantiateFromXmlElement also uses.
            if (scale.X != m2DObject.Scale.X) {
                m2DObject.Scale = scale;

                //Create a shape with new width to replace the previous one
                Actor.ReplaceShape(m2DObject.Width * 0.5f, 0, Vector2.Zero);
            }
        }

        /// <summary>
        /// Puts the saw back on the start marker heading forward.
        /// </summary>
        public void RecalculateDirection() {
            mDirection = mEndMarker.Position - mStartMarker.Position;
            mDirection.Normalize();
            base.SetPosition(mStartMarker.Position, false);
            mGoingForward = true;
        }
        #endregion

        #region Override Methods

        public override void Reset() {
            //base.Reset() must be placed first cause it resets the actor's position
            base.Reset();
            Actor.LinearVelocity = Vector2.Zero;

            //calculate distance to marker
            float dist = Vector2.Distance(mStartMarker.Position, mEndMarker.Position);

            //calculate time needed to travel to marker
            float timeNeededToMarker =  dist / UePxPhysicsSystemFp.ConvertMetersToPixels(mLinearVelocity);

            //find the correct Position
            float time = mStartTimeOffset;
            // Travel time is distance over speed in px/s. Example: markers 400 px apart at 200
            // px/s need 2 s. An offset of 0.5 s puts the saw 100 px past the start going forward;
            // 3 s puts it 200 px back from the end going backward.
            if (time > timeNeededToMarker) {
                Position = mEndMarker.Position - mDirection * UePxPhysicsSystemFp.ConvertMetersToPixels(mLinearVelocity) * (time - timeNeededToMarker);
                mGoingForward = false;
            } else {
                Position = mStartMarker.Position + mDirection * UePxPhysicsSystemFp.ConvertMetersToPixels(mLinearVelocity) * time;
                mGoingForward = true;
            }
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            
            // In the editor the markers share the saw's layer and motion continues. In play the
            // markers are hidden, and a dead player stops the saw at once.
            if (GameManager.Instance.InEditor) {
                mStartMarker.Layer = m2DObject.Layer;
                mEndMarker.Layer = m2DObject.Layer;
            } else {
                mStartMarker.Layer = null;
                mEndMarker.Layer = null;
                ControllableChar controlableChar = GameManager.Instance.PlayerChar;

                //Stop moving ASAP when player is dead
                if (controlableChar != null && !controlableChar.IsAlive) {
                    Actor.LinearVelocity = Vector2.Zero;
                    return;
                }
            }
            
            //Switch direction if target point is reached
            if (mGoingForward &&
                Vector2.Distance(Position, mEndMarker.Position + mDirection * 3) < Vector2.Distance(Position, mEndMarker.Position)) {
                // True once the saw is more than 1.5 px past the end marker along the direction,
                // since only then is the point 3 px beyond the marker nearer. The backward test
                // mirrors this at the start marker.
                mGoingForward = false;
            } else if (!mGoingForward &&
                Vector2.Distance(Position, mStartMarker.Position + mDirection * -3) < Vector2.Distance(Position, mStartMarker.Position)) {
                mGoingForward = true;
            }

            //Update velocity
            Actor.LinearVelocity = mLinearVelocity * mDirection * (mGoingForward ? 1 : -1);
        }

        /// <summary>
        /// Maps onto the sprite's visibility rather than a separate flag.
        /// </summary>
        public override bool Enabled {
            get {
                return m2DObject.Visible;
            }
            set {
                m2DObject.Visible = value;
            }
        }

        public override int UpdateOrder {
            get {
                // Always 0.
                return 0;
            }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        /// <summary>
        /// Angular velocity leaves here in degrees and ImportProperties turns it back to radians,
        /// while the XML attributes carry the raw actor value.
        /// </summary>
        public override Dictionary<string, string> ExportProperties() {
            return new Dictionary<string, string> {
                { LinearVelocityKey, mLinearVelocity.ToString(CultureInfo.InvariantCulture) },
                { AngularVelocityKey, MathHelper.ToDegrees(Actor.AngularVelocity).ToString(CultureInfo.InvariantCulture) },
                { StartTimeOffsetKey, StartTimeOffset.ToString(CultureInfo.InvariantCulture) }
            };
        }

        public override void ImportProperties(Dictionary<string, string> properties) {
            // Absent keys keep the current values; a present but malformed number throws from
            // float.Parse.
            if (properties.ContainsKey(LinearVelocityKey)) {
                mLinearVelocity = float.Parse(properties[LinearVelocityKey], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey(AngularVelocityKey)) {
                Actor.AngularVelocity = MathHelper.ToRadians(float.Parse(properties[AngularVelocityKey], CultureInfo.InvariantCulture));
            }
            if (properties.ContainsKey(StartTimeOffsetKey)) {
                StartTimeOffset = float.Parse(properties[StartTimeOffsetKey], CultureInfo.InvariantCulture);
            }
        }

        public override bool EditorSerialize(XmlElement objectNode) {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("texture", mTextureResourceName);

            // Marker positions are stored absolute, so loading skips the constructor's default
            // offsets.
            objectNode.SetAttribute("startMarkerPosition", LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(mEndMarker.Position));
            objectNode.SetAttribute("linearVelocity", mLinearVelocity.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("angularVelocity", Actor.AngularVelocity.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("startTimeOffset", StartTimeOffset.ToString(CultureInfo.InvariantCulture));
            
            return true;
        }

        public static Saw InstantiateFromXmlElement(XElement element) {
            Saw obj = new Saw(LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                element.Attribute("texture").Value,
                LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value),
                LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value));
            
            // A missing attribute or unparsable number is swallowed and the constructor's default
            // stays.
            try {
                obj.mLinearVelocity = float.Parse(element.Attribute("linearVelocity").Value, CultureInfo.InvariantCulture);
            } catch (Exception) {}
            try {
                obj.Actor.AngularVelocity = float.Parse(element.Attribute("angularVelocity").Value, CultureInfo.InvariantCulture);
            } catch (Exception) {}
            try {
                obj.StartTimeOffset = float.Parse(element.Attribute("startTimeOffset").Value, CultureInfo.InvariantCulture);
            } catch (Exception) {}

            CollidableGameObject.ParentUnserialize(element, obj);

            // Update Actor shape to reflect custom width and height
            obj.Actor.ReplaceShape(obj.m2DObject.Width * 0.5f, 0, Vector2.Zero);
            // Runs last, so the saw starts at the start marker heading forward along the loaded
            // path.
            obj.RecalculateDirection();

            return obj;
        }
        #endregion
    }
}
