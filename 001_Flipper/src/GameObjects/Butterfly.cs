/*
 * A decorative animated butterfly that drifts inside a rectangle spanned by two waypoint markers
 * and flees when the player character enters that rectangle. The two markers define mIdleArea.
 * RecalculateDirection rebuilds that rectangle, recentres the butterfly and picks a random
 * heading, and it runs after construction, after editor moves and on Reset. Outside the editor,
 * Update switches between wandering, running away while the player is inside the area, and
 * returning toward the centre once the player has left. The markers are visible only in the editor
 * and are saved as extra XML attributes that InstantiateFromXmlElement reads back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Globalization;
using System.Xml.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using System.Xml;

namespace Flipper.GameObjects
{
    public class Butterfly : NonCollidableGameObject, IMoveableObject
    {
        /// <summary>
        /// Corner of mIdleArea that the rectangle is measured from.
        /// </summary>
        private readonly WaypointMarker mStartMarker;
        public WaypointMarker StartMarker { get { return mStartMarker; } }

        /// <summary>
        /// Width and height of mIdleArea are this marker's coordinates minus mStartMarker's.
        /// </summary>
        private readonly WaypointMarker mEndMarker;
        public WaypointMarker EndMarker { get { return mEndMarker; } }

        #region Constructor

        /// <summary>
        /// Intended to use when creating a new Butterfly in the Editor
        /// </summary>
        public Butterfly(Vector2 position)
            : base(position, "Butterfly" + Util.RandomBetween(1, 3), true)
        {
            // Markers start 100 units either side on both axes, so for position (500, 300) the
            // idle area is (400, 200) sized 200 by 200, and its centre is the given position
            // again.
            mStartMarker = new WaypointMarker(this, new Vector2(position.X - 100, position.Y - 100), "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, new Vector2(position.X + 100, position.Y + 100), "waypointMarker", false);

            // Runs only after both markers exist because it reads them.
            RecalculateDirection();
        }

        /// <summary>
        /// Intended to use when building from serialized level data
        /// </summary>
        private Butterfly(Vector2 position, Vector2 startMarkerPosition, Vector2 endMarkerPosition)
            : base(position, "Butterfly" + Util.RandomBetween(1, 3), true)
        {
            mStartMarker = new WaypointMarker(this, startMarkerPosition, "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, endMarkerPosition, "waypointMarker", false);

            // Recentres Position between the loaded markers, so the saved position argument
            // survives only as StartPosition.
            RecalculateDirection();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Speeds in units per second; Update multiplies them by elapsed seconds, so in a 1/60 s
        /// frame a fleeing butterfly moves about 4.2 units.
        /// </summary>
        const int Velocity = 70;
        const int RunningVelocity = 250;

        /// <summary>
        /// Rectangle the butterfly wanders in; only RecalculateDirection rebuilds it.
        /// </summary>
        private Rectangle mIdleArea;
        /// <summary>
        /// Heading, renormalized after each change so speed comes only from the velocity constants.
        /// </summary>
        private Vector2 mCurrentDirection;

        /// <summary>
        /// mRunningAway and mReturning are never both true, because every branch that sets one
        /// clears the other.
        /// </summary>
        private bool mRunningAway = false;
        private bool mReturning = false;

        public override void SetPosition(Vector2 position, bool isUpdate)
        {
			// In the editor the markers are shifted by the same offset, measured from the old
			// Position before base.SetPosition overwrites it.
			if (GameManager.Instance.InEditor)
			{
				//Move the markers with the object
				Vector2 op = position - Position;

				mStartMarker.Position += op;
				mEndMarker.Position += op;

				// Recentres Position between the moved markers; base.SetPosition then sets the
				// requested position exactly.
				RecalculateDirection();
			}
            
            base.SetPosition(position, isUpdate);
        }

        public override void SetLayer(UeLayer2D layer)
        {
            base.SetLayer(layer);
            // Markers share the butterfly's layer and are detached along with it in Destroy.
            mStartMarker.Layer = layer;
            mEndMarker.Layer = layer;
        }
        
        /// <summary>
        /// Reads both markers, so call this after moving a marker to refresh the area, the centred
        /// position and a new random heading.
        /// </summary>
        public void RecalculateDirection()
        {
            //Calculate the idle area
            mIdleArea = new Rectangle(
                (int)mStartMarker.Position.X,
                (int)mStartMarker.Position.Y,
                (int)(mEndMarker.Position.X - mStartMarker.Position.X),
                (int)(mEndMarker.Position.Y - mStartMarker.Position.Y));

            //Center initial position
            Position = new Vector2(
                mStartMarker.Position.X + (mIdleArea.Width * 0.5f), 
                mStartMarker.Position.Y + (mIdleArea.Height * 0.5f));

            //Calculate initial direction
            mCurrentDirection = new Vector2(Util.RandomBetweenF(-1, 1), Util.RandomBetweenF(-1, 1));
            mCurrentDirection.Normalize();
        }

        /// <summary>
        /// Flags are cleared so wandering resumes; base.Reset restores StartPosition, then
        /// RecalculateDirection recentres between the markers.
        /// </summary>
        public override void Reset()
        {
            mRunningAway = false;
            mReturning = false;

            base.Reset();

			RecalculateDirection();
        }

        public override void Destroy()
        {
            base.Destroy();

            // Clearing the markers' layer detaches them, just as base.Destroy does for the sprite.
            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // In the editor nothing moves; only marker visibility below is updated.
            if (!GameManager.Instance.InEditor)
            {
                // The player counts as inside when its truncated integer position lies in
                // mIdleArea; this fires once and not again until the player has left.
                if (!mRunningAway && GameManager.Instance.PlayerChar != null   
                    && mIdleArea.Contains(new Point((int)GameManager.Instance.PlayerChar.Position.X, (int)GameManager.Instance.PlayerChar.Position.Y)))
                {
                    //Started to run away
                    mRunningAway = true;
                    mReturning = false;

                    // Flee heading has Y of -1 and X between 0 and 1; for example X 0.5 normalizes
                    // to about (0.45, -0.89).
                    mCurrentDirection = new Vector2(Util.RandomBetweenF(0, 1), -1);
                    mCurrentDirection.Normalize();
                }
                else if (mRunningAway && GameManager.Instance.PlayerChar != null
                    && !mIdleArea.Contains(new Point((int)GameManager.Instance.PlayerChar.Position.X, (int)GameManager.Instance.PlayerChar.Position.Y)))
                {
                    //No longer needs to run away
                    mRunningAway = false;
                    mReturning = true;

                    //Direction is going back to mIdleArea (start to return)
                    mCurrentDirection = new Vector2(mIdleArea.Center.X, mIdleArea.Center.Y) - Position;
                    mCurrentDirection.Normalize();
                }
                else if(mReturning && mIdleArea.Contains(new Point((int)Position.X, (int)Position.Y)))
                {
                    mReturning = false;
                }

                //Update position
                Position = Position + mCurrentDirection * (mRunningAway ? RunningVelocity : Velocity)
                    * (float)gameTime.ElapsedGameTime.TotalSeconds;

                Point int2DPos = new Point((int)Position.X, (int)Position.Y);

                // While wandering, the heading changes when outside the area or on a random roll.
                // Inside the area both mods stay 0, so the heading keeps its components and is
                // only renormalized.
                if (!mRunningAway && !mReturning
                    && (!mIdleArea.Contains(int2DPos) || Util.RandomBetween(0, 10) < 4))
                {
                    //Change direction if left mIdleArea
                    int modX = 0;
                    // For each axis outside the area, the new component points back in. Left of
                    // the area gives modX 1 and a new X in 0..1, right of it gives -1. An axis
                    // still in range keeps its old component.
                    if (int2DPos.X < mIdleArea.X)
                        modX = 1;
                    else if (int2DPos.X > mIdleArea.X + mIdleArea.Width)
                        modX = -1;

                    int modY = 0;
                    if (int2DPos.Y < mIdleArea.Y)
                        modY = 1;
                    else if (int2DPos.Y > mIdleArea.Y + mIdleArea.Height)
                        modY = -1;

                    mCurrentDirection = new Vector2(
                        modX == 0 ? mCurrentDirection.X : modX * Util.RandomBetweenF(0, 1),
                        modY == 0 ? mCurrentDirection.Y : modY * Util.RandomBetweenF(0, 1));
                    mCurrentDirection.Normalize();
                }

                //Flip sprite to face the direction of movement
                m2DObject.FlipEffect = mCurrentDirection.X > 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            }

            // Markers are shown only while editing.
            mStartMarker.Visible = GameManager.Instance.InEditor;
            mEndMarker.Visible = GameManager.Instance.InEditor;
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            // Base writes position, scale, orientation and the other common attributes; the marker
            // positions are appended for InstantiateFromXmlElement.
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("startMarkerPosition", LevelLoading.LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoading.LevelLoader.SerializeVector2(mEndMarker.Position));
            return true;
        }

        #endregion

        #region Static

        /// <summary>
        /// The saved resourceName is not read here, so each load picks the sprite variant at random
        /// again.
        /// </summary>
        public static Butterfly InstantiateFromXmlElement(XElement element)
        {
            Butterfly btr = new Butterfly(
                    LevelLoading.LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                    LevelLoading.LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value),
                    LevelLoading.LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value)
                   );

            // A missing scale or orientation attribute throws inside this block and is swallowed,
            // leaving the defaults; if scale is missing, orientation is skipped as well.
            try
            {
                btr.Scale = LevelLoading.LevelLoader.UnserializeVector2(element.Attribute("scale").Value);
                btr.Orientation = float.Parse(element.Attribute("orientation").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }

            return btr;
        }

        #endregion
    }
}
