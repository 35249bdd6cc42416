/*
 * Runs a kinematic wall that slides back and forth between two waypoint markers: Switch sets the
 * physics actor's velocity, and Update stops the wall once it passes the marker it is heading for.
 * The LeverId setter keeps the wall listed in the shared static Lever.LeverWallMap, moving it from
 * the list of its old id to the list of the new one. SetPosition drags both markers along with the
 * wall, while RecalculateDirection snaps the wall back onto the start marker after the markers
 * change. Speed and lever id round-trip through the property dictionary, and marker positions also
 * round-trip through the XML attributes written by EditorSerialize and read by
 * InstantiateFromXmlElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnleashedEngine2D.Physics;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using System.Xml;
using Flipper.LevelLoading;
using System.Xml.Linq;
using System.Globalization;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Microsoft.Xna.Framework.Audio;

namespace Flipper.GameObjects
{
    public class SwitchableWall : Wall, IMoveableObject
    {
        /// <summary>
        /// Dictionary keys shared by ExportProperties and ImportProperties, so the two stay in
        /// step.
        /// </summary>
        private const string LinearVelocityKey = "LinearVelocity";
        private const string LeverIdKey = "LeverId";

        public WaypointMarker StartMarker { get { return mStartMarker; } }
        public WaypointMarker EndMarker { get { return mEndMarker; } }

        /// <summary>
        /// Both markers are created with this wall as their owner; the segment from start to end is
        /// the track the wall travels.
        /// </summary>
        private WaypointMarker mStartMarker, mEndMarker;
        /// <summary>
        /// Speed along the track, multiplied by the unit direction to give the actor's velocity; it
        /// defaults to 3.
        /// </summary>
        private float mLinearVelocity;
        /// <summary>
        /// Unit vector pointing from the start marker to the end marker.
        /// </summary>
        private Vector2 mDirection;
        /// <summary>
        /// mGoingForward tells which marker the current or next leg heads for. mReachedDestination
        /// is true while the wall rests at a marker, and it starts true so the first Switch does
        /// not reverse.
        /// </summary>
        private bool mGoingForward, mReachedDestination;

        private int mLeverId;
        public int LeverId
        {
            get { return mLeverId; }
            // Both branches remove the wall from the old id's list; they differ only in whether a
            // list must first be created for the new id. Moving from id 1 to id 2 when only id 1
            // has a list removes the wall from list 1, creates list 2 and adds the wall there.
            private set
            {
                if (Lever.LeverWallMap.ContainsKey(value))
                {
                    if (Lever.LeverWallMap.ContainsKey(mLeverId))
                    {
                        Lever.LeverWallMap[mLeverId].Remove(this);
                    }
                }
                else
                {
                    if (Lever.LeverWallMap.ContainsKey(mLeverId))
                    {
                        Lever.LeverWallMap[mLeverId].Remove(this);
                    }
                    Lever.LeverWallMap.Add(value, new List<SwitchableWall>());
                }

                // Adding after the removal means that setting the same id again still leaves a
                // single entry.
                Lever.LeverWallMap[value].Add(this);
                mLeverId = value;
            }
        }

        /// <summary>
        /// Editor constructor: the start marker sits on the wall and the end marker lies the wall's
        /// width plus 200 to the right, so the preset UnitX direction already matches. It does not
        /// register with any lever.
        /// </summary>
        public SwitchableWall(Vector2 position, string resourceBaseName)
            : base(position, resourceBaseName, 0f, ActorType.Kinematic)
        {
            Actor.IgnoreGravity = true;
            Actor.FixedRotation = true;

            mStartMarker = new WaypointMarker(this, position, "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, position + new Vector2(m2DObject.Width + 200, 0), "waypointMarker", false);

            mDirection = Vector2.UnitX;

            mLinearVelocity = 3f;
            mReachedDestination = true;
        }

        /// <summary>
        /// Loading constructor: a missing marker position falls back to the wall's width plus 100
        /// on either side. For a 64-wide wall at (500,300) that gives (336,300) and (664,300).
        /// RecalculateDirection then moves the wall onto the start marker.
        /// </summary>
        private SwitchableWall(Vector2 position, string textureResourceName, Vector2? startMarkerPosition, Vector2? endMarkerPosition, int leverId)
            : base(position, textureResourceName, 0f, ActorType.Kinematic)
        {
            Actor.IgnoreGravity = true;
            Actor.FixedRotation = true;

            mStartMarker = new WaypointMarker(this, startMarkerPosition.HasValue ? startMarkerPosition.Value : position + new Vector2(-m2DObject.Width - 100, 0), "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, endMarkerPosition.HasValue ? endMarkerPosition.Value : position + new Vector2(m2DObject.Width + 100, 0), "waypointMarker", false);

            mDirection = Vector2.UnitX;

            mLinearVelocity = 3f;
            mReachedDestination = true;
            mLeverId = leverId;
            RecalculateDirection();
        }

        /// <summary>
        /// Clearing the markers' layer is the same state Update uses to hide them outside the
        /// editor.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
        }

        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            // The offset is taken before base.SetPosition changes Position. Moving from (100,0) to
            // (150,20) shifts both markers by (50,20).
            Vector2 offset = position - Position;
            mStartMarker.Position += offset;
            mEndMarker.Position += offset;

            mDirection = mEndMarker.Position - mStartMarker.Position;
            mDirection.Normalize();

            base.SetPosition(position, isUpdate);
        }

        /// <summary>
        /// Returns to StartPosition rather than to the start marker, and leaves mGoingForward and
        /// mReachedDestination unchanged.
        /// </summary>
        public override void Reset()
        {
            Position = StartPosition;
            Actor.LinearVelocity = Vector2.Zero;
        }

        /// <summary>
        /// Calculates the direction this SwitchableWalls movement takes place in.
        /// </summary>
        public void RecalculateDirection()
        {
            mDirection = mEndMarker.Position - mStartMarker.Position;
            mDirection.Normalize();

            // This calls base.SetPosition on purpose, because the override would drag the markers
            // along and undo the snap.
            base.SetPosition(mStartMarker.Position, false);
            mGoingForward = true;

            Actor.LinearVelocity = Vector2.Zero;
        }

        /// <summary>
        /// Switches the moving direction.
        /// If it is moving from endMarker to StartMarker, it will change its moving direction so that it moves from StartMarker to EndMarker.
        /// If it is moving from StartMarker to EndMarker, it will change its moving direction so that it moves from EndMarker to StartMarker.
        /// </summary>
        public void Switch()
        {
            // While the wall is moving, a Switch reverses it. At rest, mGoingForward already
            // points away from the marker where it stopped, because Update flips the flag on
            // arrival. From the start marker a Switch moves the wall at +3 along the direction,
            // and a second Switch midway sends it back at -3.
            if (!mReachedDestination)
            {
                mGoingForward = !mGoingForward;
            }

            mReachedDestination = false;
            Actor.LinearVelocity = mLinearVelocity * mDirection * (mGoingForward ? 1 : -1);
        }

        public override void SetScale(Vector2 scale)
        {
            //do nothing
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // In the editor the markers share the wall's layer so they are shown; elsewhere a null
            // layer hides them.
            if (GameManager.Instance.InEditor)
            {
                mStartMarker.Layer = m2DObject.Layer;
                mEndMarker.Layer = m2DObject.Layer;
            }
            else
            {
                mStartMarker.Layer = null;
                mEndMarker.Layer = null;
            }

            if (mGoingForward && !mReachedDestination)
            {
                // The wall is nearer to the point 3 units beyond the end marker than to the marker
                // itself once it has gone more than 1.5 units past the marker along the direction.
                // It then stops where it is, without being clamped, and is turned around for the
                // next Switch.
                if (Vector2.Distance(Position, mEndMarker.Position + mDirection * 3f) < Vector2.Distance(Position, mEndMarker.Position))
                {
                    mGoingForward = false;
                    mReachedDestination = true;
                    Actor.LinearVelocity = Vector2.Zero;
                    // Returning here skips the backward test in the same frame the forward leg
                    // ends.
                    return;
                }
            }

            if (!mGoingForward)
            {
                // Mirror of the forward test: the wall stops once it is more than 1.5 units behind
                // the start marker.
                if (Vector2.Distance(Position, mStartMarker.Position + mDirection * -3f) < Vector2.Distance(Position, mStartMarker.Position))
                {
                    mGoingForward = true;
                    mReachedDestination = true;
                    Actor.LinearVelocity = Vector2.Zero;
                }
            }
        }

        #region IGameComponent members

        /// <summary>
        /// Enabled is tied to the sprite's visibility.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return m2DObject.Visible;
            }
            set
            {
                m2DObject.Visible = value;
            }
        }

        #endregion

        #region IUpdateable members

        public override int UpdateOrder
        {
            get { return 0; }
        }

        #endregion

        #region IGameComponent Member

        public override event EventHandler<EventArgs> EnabledChanged;

        #endregion

        #region IUpdateable Member

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        /// <summary>
        /// Invariant formatting writes 3.5 as "3.5" in every culture, so ImportProperties can parse
        /// it back.
        /// </summary>
        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>()
            {
                {SwitchableWall.LinearVelocityKey, mLinearVelocity.ToString(NumberFormatInfo.InvariantInfo)},
                {SwitchableWall.LeverIdKey, LeverId.ToString(NumberFormatInfo.InvariantInfo)}
            };
        }

        /// <summary>
        /// A missing key keeps the current value. The lever id goes through the setter, which
        /// re-registers the wall in the lever map.
        /// </summary>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey(SwitchableWall.LinearVelocityKey))
            {
                mLinearVelocity = float.Parse(properties[LinearVelocityKey], NumberFormatInfo.InvariantInfo);
            }

            if (properties.ContainsKey(SwitchableWall.LeverIdKey))
            {
                LeverId = int.Parse(properties[LeverIdKey], NumberFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// The attribute names written here must match those read by InstantiateFromXmlElement; the
        /// texture attribute comes from Wall.
        /// </summary>
        public override bool EditorSerialize(System.Xml.XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("startMarkerPosition", LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(mEndMarker.Position));

            objectNode.SetAttribute("linearVelocity", mLinearVelocity.ToString(NumberFormatInfo.InvariantInfo));

            objectNode.SetAttribute("leverId", LeverId.ToString(NumberFormatInfo.InvariantInfo));

            return true;
        }

        /// <summary>
        /// XElement.Attribute returns null for a missing attribute, so a missing position, marker,
        /// texture or leverId makes .Value throw.
        /// </summary>
        public static SwitchableWall InstantiateFromXmlElement(XElement element)
        {
            Vector2 position = LevelLoader.UnserializeVector2(element.Attribute("position").Value);
            Vector2 startMarkerPosition = LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value);
            Vector2 endMarkerPosition = LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value);
            string textureResourceName = element.Attribute("texture").Value;
            // The constructor stores the lever id without joining a lever list; LevelLoader links
            // the wall to that lever after loading.
            int leverId = int.Parse(element.Attribute("leverId").Value, NumberFormatInfo.InvariantInfo);

            SwitchableWall switchableWall = new SwitchableWall(position, textureResourceName, startMarkerPosition, endMarkerPosition, leverId);

            // Speed is optional: if it is missing or malformed the exception is swallowed and the
            // constructor's 3 is kept.
            try
            {
                switchableWall.mLinearVelocity = float.Parse(element.Attribute("linearVelocity").Value, NumberFormatInfo.InvariantInfo);
            }
            catch (Exception)
            {
            }

            CollidableGameObject.ParentUnserialize(element, switchableWall);

            return switchableWall;
        }
    }
}
