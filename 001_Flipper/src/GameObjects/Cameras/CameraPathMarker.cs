/*
 * Marks a rectangular camera-path region in the editor, bounded by two waypoint markers at
 * opposite corners. Each instance adds itself to the static CameraPathMarkers list when built and
 * leaves it in Destroy. RecalculateDirection turns the two marker positions into the cached
 * rectangle, then stretches and centres the tile sprite over it. The region is drawn only in the
 * editor, and its marker positions round-trip through EditorSerialize and
 * InstantiateFromXmlElement.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;


namespace Flipper.GameObjects.Cameras {
    public class CameraPathMarker : NonCollidableGameObject, IMoveableObject
    {
        public WaypointMarker StartMarker { get { return mStartMarker; } }
        public WaypointMarker EndMarker { get { return mEndMarker; } }

        /// <summary>
        /// Both constructors add to this list and only Destroy removes from it, so a marker that is
        /// never destroyed stays listed.
        /// </summary>
        public static List<CameraPathMarker> CameraPathMarkers = new List<CameraPathMarker>();

        private readonly WaypointMarker mStartMarker;
        private readonly WaypointMarker mEndMarker;
        private Rectangle mRectangle;
        private bool mVisible = false;
        /// <summary>
        /// Holds whether V was down on the last update, so one press toggles mVisible only once.
        /// </summary>
        private bool mWasKeyDown;

        /// <summary>
        /// The markers start 100 units up-left and down-right of position, which gives a 200×200
        /// region centred on it with scale (2, 2).
        /// </summary>
        public CameraPathMarker(Vector2 position) : base(position, "camPathMarkerTile", false) {
            mStartMarker = new WaypointMarker(this, position + new Vector2(-100, -100), "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, position + new Vector2(100, 100), "waypointMarker", false);
            RecalculateDirection();
            CameraPathMarkers.Add(this);
            mVisible = true;
            // Puts the sprite on the last layer of the current plane's layer list, so at least one
            // layer must exist.
            m2DObject.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[
                UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers.Count - 1];
            mStartMarker.Layer = Layer;
            mEndMarker.Layer = Layer;
        }
        
        /// <summary>
        /// Called only by InstantiateFromXmlElement. RecalculateDirection replaces the position
        /// argument with the centre of the saved markers.
        /// </summary>
        private CameraPathMarker(Vector2 position, Vector2 startMarkerPosition, Vector2 endMarkerPosition) : base(position, "camPathMarkerTile", false) {
            mStartMarker = new WaypointMarker(this, startMarkerPosition, "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, endMarkerPosition, "waypointMarker", false);
            RecalculateDirection();
            CameraPathMarkers.Add(this);
            // Loaded markers start hidden, which overrides the true set by RecalculateDirection;
            // pressing V or a later recalculation shows them again.
            mVisible = false;
            m2DObject.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[
                UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers.Count - 1];
            mStartMarker.Layer = Layer;
            mEndMarker.Layer = Layer;
        }

        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            // Outside the editor the marker cannot be moved; in the editor both waypoints shift by
            // the same offset, so the region keeps its size.
            if (GameManager.Instance.InEditor)
            {
                Vector2 diff = position - Position;
                mStartMarker.Position += diff;
                mEndMarker.Position += diff;
                base.SetPosition(position, isUpdate);
            }
        }
        
        /// <summary>
        /// Left empty: the size comes only from the markers, through RecalculateDirection.
        /// </summary>
        public override void SetScale(Vector2 scale)
        {
        }
        
        public override void Reset()
        {
        }
        
        /// <summary>
        /// Left empty, so the layer stays the one chosen in the constructor.
        /// </summary>
        public override void SetLayer(UeLayer2D layer)
        {
        }
        
        public override void Destroy()
        {
            CameraPathMarkers.Remove(this);
            base.Destroy();
            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
        }

        public void RecalculateDirection()
        {
            // Width and height are end minus start, truncated to ints. For start (0, 0) and end
            // (200, 100) this gives width 200, height 100, scale (2, 1) and centre (100, 50).
            mRectangle = new Rectangle((int)mStartMarker.Position.X, (int)mStartMarker.Position.Y, (int)(mEndMarker.Position.X - mStartMarker.Position.X), (int)(mEndMarker.Position.Y - mStartMarker.Position.Y));
            Scale = new Vector2(mRectangle.Width * 0.01f, mRectangle.Height * 0.01f);
            Position = new Vector2(mRectangle.X + mRectangle.Width * 0.5f, mRectangle.Y + mRectangle.Height * 0.5f);
            // Any recalculation makes the region visible again, even after a V toggle or a load.
            mVisible = true;
        }

        /// <summary>
        /// Returns the rectangle cached by the last RecalculateDirection.
        /// </summary>
        public Rectangle GetRectangle()
        {
            return mRectangle;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            var state = Keyboard.GetState();
            if (state.IsKeyDown(Keys.V) && !mWasKeyDown)
            {
                mVisible = !mVisible;
                mWasKeyDown = true;
            }
            else if (mWasKeyDown && state.IsKeyUp(Keys.V))
            {
                mWasKeyDown = false;
            }

            // The V toggle hides only the region sprite; the markers show whenever the editor is
            // active.
            m2DObject.Visible = GameManager.Instance.InEditor && mVisible;
            mStartMarker.Visible = GameManager.Instance.InEditor;
            mEndMarker.Visible = GameManager.Instance.InEditor;
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            // The base's return value is ignored; this method always reports success after adding
            // both marker positions.
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("startMarkerPosition", LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(mEndMarker.Position));
            return true;
        }

        public static CameraPathMarker InstantiateFromXmlElement(XElement element)
        {
            // A missing attribute makes .Value throw a NullReferenceException.
            var camPathMarker = new CameraPathMarker(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value),
                LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value)
            );

            return camPathMarker;
        }
    }
}
