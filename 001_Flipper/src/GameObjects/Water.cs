/*
 * Models a rectangular body of water whose area is set by two waypoint markers. The top-left start
 * marker and the bottom-right end marker produce a rectangle, and RecalculateDirection sets the
 * object's scale and center from it. A buoyancy controller is added to the current plane's physics
 * system for that area and removed again in Destroy. In the editor, moving the water shifts both
 * markers, and only there are the markers visible. Saved levels store the two marker positions,
 * and loading rebuilds the rectangle from them.
 */
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    /*
     * A class that represents water. Two markers are neccessary to define an area for it.
     */
    public class Water : NonCollidableGameObject, IMoveableObject
    {
        /// <summary>
        /// Horizontal spacing in pixels between the surface segments built by InitRope.
        /// </summary>
        private const float TopElementWidth = 20;

        private readonly WaypointMarker mStartMarker;
        private readonly WaypointMarker mEndMarker;
        /// <summary>
        /// Derived only from the marker positions; it is stale until RecalculateDirection runs
        /// after a marker moves.
        /// </summary>
        private Rectangle mRectangle;
        /// <summary>
        /// Kept so Destroy can remove this exact controller from the physics system.
        /// </summary>
        private UePxController mBuyoancyController;

        public WaypointMarker StartMarker => mStartMarker;
        public WaypointMarker EndMarker => mEndMarker;

        private List<UePxSpriteNode> mRopeElements = new List<UePxSpriteNode>();

        public Water(Vector2 position)
            : base(position, "camPathMarkerTile", false)
        {
            var plane = UnleashedEngine.Instance.GetSceneManager().ActualPlane;
            // The default markers sit 300 px left and 100 px above, and 300 px right and 100 px
            // below, giving a 600 x 200 area around position.
            mStartMarker = new WaypointMarker(this, position + new Vector2(-300, -100), "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, position + new Vector2(300, 100), "waypointMarker", false);

            RecalculateDirection();
            // Places the water on the last layer of the current plane's scene, and the markers on
            // the same layer.
            m2DObject.Layer = plane.Scene2DManager.Layers[plane.Scene2DManager.Layers.Count - 1];
            mStartMarker.Layer = Layer;
            mEndMarker.Layer = Layer;

            // The 600 x 200 size matches the default marker offsets, so the controller covers the
            // initial rectangle.
            mBuyoancyController = ((UePxPhysicsSystem)plane.PhysicsSystem).AddBuoyancyController(position, 600, 200, 2f, 2f, 1, plane.PhysicsSystem.Gravity);

        }

        /// <summary>
        /// Used by the loader; the markers come from saved positions, and RecalculateDirection then
        /// recenters Position between them.
        /// </summary>
        private Water(Vector2 position, Vector2 startMarkerPosition, Vector2 endMarkerPosition)
            : base(position, "camPathMarkerTile", false)
        {
            UePlane plane = UnleashedEngine.Instance.GetSceneManager().ActualPlane;
            mStartMarker = new WaypointMarker(this, startMarkerPosition, "waypointMarker", false);
            mEndMarker = new WaypointMarker(this, endMarkerPosition, "waypointMarker", false);

            RecalculateDirection();
            m2DObject.Layer = plane.Scene2DManager.Layers[plane.Scene2DManager.Layers.Count - 1];
            mStartMarker.Layer = Layer;
            mEndMarker.Layer = Layer;

            // Sized from the rectangle and placed at the recentered Position rather than at the
            // position argument.
            mBuyoancyController = ((UePxPhysicsSystem)plane.PhysicsSystem).AddBuoyancyController(Position, mRectangle.Width, mRectangle.Height, 1.5f, 1.6f, 1.1f, plane.PhysicsSystem.Gravity);
        }

        /// <summary>
        /// Builds a chain of 20 x 10 surface segments along the top edge, 5 px above it: static
        /// segments at both ends and dynamic ones between, each joined to the one before by a
        /// revolute joint.
        /// </summary>
        private void InitRope()
        {
            float yoffset = 5;
            // Width over 20, rounded; e.g. width 600 gives 30, so 29 dynamic segments sit between
            // the first static one and the closing static one at the right edge.
            int elementcount = (int)Math.Round((double)(mRectangle.Width / TopElementWidth));
            UePxSpriteNode element = new UePxSpriteNode("waterTopTile", 20, 10, 1f, Vector2.Zero, null, ActorType.Static);
            element.Position = new Vector2(mRectangle.X, mRectangle.Y - yoffset);
            mRopeElements.Add(element);
            UePxActor lastElem = element.Actor;
            for (int i = 1; i < elementcount; i++)
            {
                UePxSpriteNode elem = new UePxSpriteNode("waterTopTile", 20, 10, 1f, Vector2.Zero, null, ActorType.Dynamic);
                elem.Position = new Vector2(mRectangle.X + i * TopElementWidth, mRectangle.Y - yoffset);
                elem.Sprite.Scale = new Vector2(1);
                mRopeElements.Add(elem);

                // The joint sits 10 px left of the new segment's position, half a segment width,
                // where it meets the previous segment.
                lastElem.AddRevoluteJoint(elem.Actor, elem.Position - new Vector2(10, 0));
                lastElem = elem.Actor;
            }
            UePxSpriteNode lastFixed = new UePxSpriteNode("waterTopTile", 20, 10, 1f, Vector2.Zero, null, ActorType.Static);
            lastFixed.Position = new Vector2(mRectangle.X + mRectangle.Width, mRectangle.Y - yoffset);
            mRopeElements.Add(lastFixed);
            // Closes the chain by joining the right-edge static segment to the last dynamic one,
            // 10 px right of that segment's position.
            lastFixed.Actor.AddRevoluteJoint(lastElem, lastElem.Position + new Vector2(10, 0));
        }

        /// <summary>
        /// Moves the water only in the editor; both markers are shifted by the same offset so the
        /// area keeps its size.
        /// </summary>
        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            if (GameManager.Instance.InEditor)
            {
                Vector2 diff = position - Position;
                mStartMarker.Position += diff;
                mEndMarker.Position += diff;
                base.SetPosition(position, isUpdate);
            }
        }

        public override void SetScale(Vector2 scale)
        {
        }

        public override void Reset()
        {
        }

        public override void SetLayer(UeLayer2D layer)
        {
        }
        /// <summary>
        /// After the base cleanup, the markers are detached from their layer and the buoyancy
        /// controller is removed from the current plane's physics system.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            mStartMarker.Layer = null;
            mEndMarker.Layer = null;
            ((UePxPhysicsSystem)UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem).RemoveController(mBuyoancyController);
        }

        public void RecalculateDirection()
        {
            // The start marker is the top-left corner, and the size is end minus start; e.g. start
            // (700, 400) and end (1300, 600) give X 700, Y 400, W 600, H 200.
            mRectangle = new Rectangle((int)mStartMarker.Position.X, (int)mStartMarker.Position.Y, (int)(mEndMarker.Position.X - mStartMarker.Position.X), (int)(mEndMarker.Position.Y - mStartMarker.Position.Y));
            // Scale is one hundredth of the size in pixels, so a 600 x 200 area gives (6, 2).
            Scale = new Vector2(mRectangle.Width * 0.01f, mRectangle.Height * 0.01f);
            // Centers the object in the rectangle; the example above gives (1000, 500).
            Position = new Vector2(mRectangle.X + mRectangle.Width * 0.5f, mRectangle.Y + mRectangle.Height * 0.5f);
        }

        public Rectangle GetRectangle()
        {
            return mRectangle;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Shows the markers only while the editor is active, every frame.
            mStartMarker.Visible = GameManager.Instance.InEditor;
            mEndMarker.Visible = GameManager.Instance.InEditor;
        }

        /// <summary>
        /// Saves the marker positions; the loader rebuilds the area and center from them.
        /// </summary>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("startMarkerPosition", LevelLoader.SerializeVector2(mStartMarker.Position));
            objectNode.SetAttribute("endMarkerPosition", LevelLoader.SerializeVector2(mEndMarker.Position));

            return true;
        }

        #region InstantiateFromXmlElement
        /// <summary>
        /// Reads the position and both marker positions; all three attributes must exist.
        /// </summary>
        public static Water InstantiateFromXmlElement(XElement element)
        {
            // Create the water itself
            Water water = new Water(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                LevelLoader.UnserializeVector2(element.Attribute("startMarkerPosition").Value),
                LevelLoader.UnserializeVector2(element.Attribute("endMarkerPosition").Value));
                
            return water;
        }
        #endregion
    }
}
