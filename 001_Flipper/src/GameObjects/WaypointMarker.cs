/*
 * Editor handle for a point belonging to another moving object. It is drawn as a non-collidable
 * object, but destruction, orientation, and property import and export all go to the parent it was
 * built with.
 */
#region Using Statements
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
#endregion

namespace Flipper.GameObjects
{
    /// <summary>
    /// Waypoint Marker
    /// </summary>
    public class WaypointMarker : NonCollidableGameObject
    {
        private IMoveableObject mParentObj;
        public IMoveableObject ParentObject { get { return mParentObj; } }

        public WaypointMarker(IMoveableObject parentObj, Vector2 position, string resourceName, bool isAnimated) : base(position, resourceName, isAnimated)
        {
            mParentObj = parentObj;
        }

        public override void Destroy()
        {
            // Destroying the marker destroys its parent object.
            mParentObj.Destroy();
        }

        public override void SetPosition(Vector2 position, bool isUpdate)
        {
            // Moves only in the editor and only for direct placement, not for per-frame moves made
            // with isUpdate true; after moving, the parent recalculates its direction from the new
            // point.
            if (GameManager.Instance.InEditor && (!isUpdate))
            {
                base.SetPosition(position, false);
                mParentObj.RecalculateDirection();
            }
        }

        public override void SetOrientation(float orientation)
        {
            // Orientation is passed on only when the parent is also an IGameObject; otherwise it
            // is ignored.
            if (mParentObj is IGameObject)
            {
                ((IGameObject)mParentObj).SetOrientation(orientation);
            }
        }

        public override void ImportProperties(Dictionary<string, string> properties)
        {
            mParentObj.ImportProperties(properties);
        }

        public override Dictionary<string, string> ExportProperties()
        {
            return mParentObj.ExportProperties();
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            // Returns false without writing anything to the node.
            return false;
        }
    }
}
