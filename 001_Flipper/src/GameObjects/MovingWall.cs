using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using UnleashedEngine2D;

namespace Flipper.GameObjects
{
    /// <summary>
    /// Moving wall that goes back and forth from start marker to end marker
    /// The wall moves from start to end and, once there, turns back towards
    /// the start, and once there turns back again
    /// </summary>
    public class MovingWall : Wall, IMoveableObject
    {
        #region Editor Serialization

        /// <summary>
        /// Name of the linear velocity key
        /// </summary>
        private const string LinearVelocityKey = "LinearVelocity";

        /// <summary>
        /// Name of the start time offset key
        /// </summary>
        private const string StartTimeOffsetKey = "StartTimeOffset";

        #endregion

        /// <summary>
        /// Start waypoint marker
        /// </summary>
        private WaypointMarker mStartMarker;
        /// <summary>
        /// get start waypoint marker
        /// </summary>
        public WaypointMarker StartMarker
        {
            get { return mStartMarker; }
        }

        /// <summary>
        /// End waypoint marker.
        /// </summary>
        private WaypointMarker mEndMarker;
        /// <summary>
        /// get end waypoint marker
        /// </summary>
        public WaypointMarker EndMarker
        {
            get { return mEndMarker; }
        }

        /// <summary>
        /// index in MovingWallsTex array.
        /// </summary>
        private int mIndex;

        /// <summary>
        /// Moving wall Linear velocity (units/sec)
        /// </summary>
        private float mLinearVelocity;

        /// <summary>
        /// True while travelling from the start marker to the end marker; false on the way back.
        /// </summary>
        private bool mGoingForward;

        /// <summary>
        /// Direction vector
        /// </summary>
        private Vector2 mDirection;

        /// <summary>
        /// Start time offset in seconds
        /// </summary>
        private float mStartTimeOffset;

        /// <summary>
        /// Creates a new moving wall
        /// </summary>
        /// <param name="position">Starting position</param>
        /// <param name="resourceBaseName">Texture resource name</param>
        /// <param name="index">Index in the moving wall textures</param>
        public MovingWall(Vector2 position, string resourceBaseName, int index)
            : base(position, resourceBaseName, MovingWallTex[index].Width - 4, MovingWallTex[index].Height - 4, 0f, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType.Dynamic)
        {            
            // When ignoring gravity it wont accelerate down
            Actor.IgnoreGravity = true;
            // Gravity is off and rotation fixed so the only motion is the velocity set in Update.
            Actor.FixedRotation = true;            
            // Create start marker and end marker
            mStartMarker = new WaypointMarker(this, position + new Vector2(-m2DObject.Width - 100, 0.0F), "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, position + new Vector2(m2DObject.Width + 100, 0.0F), "waypointMarker", false);

            mDirection = Vector2.UnitX;
            mLinearVelocity = 1f;
            mIndex = index;
            mGoingForward = true;
        }
        /// <summary>
        /// Used when loading; missing marker positions fall back to the same defaults as the public
        /// constructor.
        /// </summary>
        private MovingWall(Vector2 position, string textureResourceName, Vector2? startMarkerPosition, Vector2? endMarkerPosition, int index) :
            base(position, textureResourceName, MovingWallTex[index].Width - 4, MovingWallTex[index].Height - 4, 0f, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType.Dynamic)
        {            
            Actor.IgnoreGravity = true;
            Actor.FixedRotation = true;
            mStartMarker = new WaypointMarker(this, startMarkerPosition.HasValue ?
                startMarkerPosition.Value : position + new Vector2(-m2DObject.Width - 100, 0.0F), "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, endMarkerPosition.HasValue ?
                endMarkerPosition.Value : position + new Vector2(m2DObject.Width + 100, 0.0F), "waypointMarker", false);
            mDirection = Vector2.UnitX;
            mLinearVelocity = 1f;
            mGoingForward = true;
            mIndex = index;
            // Points the wall from start to end and snaps it onto the start marker.
            RecalculateDirection();
        }



        #region Class Methods

        /// <summary>
        /// Destroys the moving wall and hides its markers
        /// </summary>
        public override void Destroy()
        {
            // Remove waypoints from render manager            
            base.Destroy();
            // Clearing the layer stops the markers being rendered once the wall is gone.
            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
        }

        /// <summary>
        /// Ignore this message when dealing with moving walls
        /// </summary>
        /// <param name="scale"></param>
        public override void SetScale(Vector2 scale)
        {
        }

        /// <summary>
        /// Markers move with the wall so the path keeps its shape when the wall is dragged.
        /// </summary>
        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            // Delta movement
            Vector2 displacement = position - this.Position;
            // Move waypoints to match with this move wall
            mStartMarker.Position += displacement;
            mEndMarker.Position += displacement;
            // Recalculate direction
            mDirection = mEndMarker.Position - mStartMarker.Position;
            // Normalize on coincident markers gives a NaN direction.
            mDirection.Normalize();

            base.SetPosition(position, isUpdate);
        }

        public override void Reset()
        {
            // stop moving
            this.Actor.LinearVelocity = Vector2.Zero;
            mGoingForward = true;
            // Set to start position with offset movement
            Position = mStartMarker.Position + mDirection * mLinearVelocity * mStartTimeOffset * 50f;
        }
        #endregion
        public void RecalculateDirection()
        {
            mDirection = mEndMarker.Position - mStartMarker.Position;
            mDirection.Normalize();

            // Correct the position and make sure it is not moving
            base.SetPosition(mStartMarker.Position, false);
            mGoingForward = true;
        }
        /// <summary>
        /// Index must be 0, 1 or 2; the constructors read this array before anything else and throw
        /// on other values.
        /// </summary>
        private static Texture2D[] MovingWallTex = new Texture2D[] 
        {
            UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MovingWallSmall"),
            UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MovingWallMedium"),
            UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("MovingWallBig")
        };
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Markers are only rendered in the editor; during play they are hidden.
            if (GameManager.Instance.InEditor)
            {
                mStartMarker.Layer = m2DObject.Layer;
                mEndMarker.Layer = m2DObject.Layer;
            }
            else
            {
                mStartMarker.Layer = null;
                mEndMarker.Layer = null;
                var playerChar = GameManager.Instance.PlayerChar;
                // The wall stops while the player is dead and resumes once alive again.
                if (playerChar != null && !playerChar.IsAlive)
                {
                    Actor.LinearVelocity = Vector2.Zero;
                    return;
                }
            }
            // Turns around once a point 3 units past the end marker is closer than the marker
            // itself, meaning the wall has reached or passed it.
            if (mGoingForward && Vector2.Distance(Position, mEndMarker.Position + mDirection * 3) < Vector2.Distance(Position, mEndMarker.Position))
            {
                mGoingForward = false;
            }
            else if (!mGoingForward && Vector2.Distance(Position, mStartMarker.Position + mDirection * -3) < Vector2.Distance(Position, mStartMarker.Position))
            {
                mGoingForward = true;
            }

            // Velocity is reset every frame, so the speed stays fixed along the path whatever else
            // acts on the body.
            Actor.LinearVelocity = mLinearVelocity * mDirection * (mGoingForward ? 1 : -1);
        }

        /// <summary>
        /// Whether the moving wall is enabled (visible)
        /// </summary>
        public override bool Enabled
        {
            // Enabled only reflects visibility; Update does not read it.
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #region Export Functions

        /// <summary>
        /// Export moving wall Properties
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>
            {
                { LinearVelocityKey, mLinearVelocity.ToString(CultureInfo.InvariantCulture) },
                { StartTimeOffsetKey, mStartTimeOffset.ToString(CultureInfo.InvariantCulture) }
            };
        }

        /// <summary>
        /// Import moving wall Properties
        /// </summary>
        /// <param name="properties"></param>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            // Missing keys keep the current values.
            if (properties.ContainsKey(LinearVelocityKey))
                mLinearVelocity = float.Parse(properties[LinearVelocityKey], CultureInfo.InvariantCulture);
            if (properties.ContainsKey(StartTimeOffsetKey))
                mStartTimeOffset = float.Parse(properties[StartTimeOffsetKey], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Serialize moving wall for editor export
        /// </summary>
        /// <param name="objectNode"></param>
        /// <returns></returns>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            // Marker positions are written explicitly so editor-edited paths survive reloading.
            objectNode.SetAttribute("startMarkerPosition", Flipper.LevelLoading.LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", Flipper.LevelLoading.LevelLoader.SerializeVector2(mEndMarker.Position));
            objectNode.SetAttribute("linearVelocity", mLinearVelocity.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("startTimeOffset", mStartTimeOffset.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("index", mIndex.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Create moving wall from xml element
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static MovingWall InstantiateFromXmlElement(XElement element)
        {
            // Create moving wall
            int index = 0;
            // A missing or unparsable index leaves 0, the small texture.
            if (element.Attribute("index") != null)
                int.TryParse(element.Attribute("index").Value, out index);
            // Position, texture and both marker attributes are required; a missing one throws
            // here.
            MovingWall wall = new MovingWall(Flipper.LevelLoading.LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                element.Attribute("texture").Value,
                Flipper.LevelLoading.LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value),
                Flipper.LevelLoading.LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value),
                index);
            // Set linear velocity if element has it
            try
            {
                // Absent or malformed values leave the default velocity of 1.
                wall.mLinearVelocity = float.Parse(element.Attribute("linearVelocity").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            // Set Start time offset if has it
            try
            {
                // Absent or malformed values leave an offset of 0.
                wall.mStartTimeOffset = float.Parse(element.Attribute("startTimeOffset").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            // Applies the shared collidable attributes after the wall-specific ones.
            CollidableGameObject.ParentUnserialize(element, wall);
            return wall;
        }
        #endregion
    }
}
