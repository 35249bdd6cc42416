using System.Collections.Generic;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;

namespace Flipper.GameObjects.Cameras
{
    /// <summary>
    /// A point of the FlipperCam rail. Waypoints join the static list in level order and leave it
    /// on Destroy; the marker is shown only in the editor.
    /// </summary>
    public class CameraWaypoint : NonCollidableGameObject
    {
        public static List<CameraWaypoint> CameraWaypoints = new List<CameraWaypoint>();

        public CameraWaypoint(Vector2 position)
            : base(position, "waypointMarker", false)
        {
            CameraWaypoints.Add(this);
            m2DObject.Layer = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers
                [UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers.Count - 1];
        }

        public override void SetLayer(UeLayer2D layer)
        {
        }

        public override void Destroy()
        {
            CameraWaypoints.Remove(this);
            base.Destroy();
        }

        public override void Update(GameTime gameTime)
        {
            m2DObject.Visible = GameManager.Instance.InEditor;
        }

        public static CameraWaypoint InstantiateFromXmlElement(XElement element)
        {
            return new CameraWaypoint(LevelLoader.UnserializeVector2(element.Attribute("position").Value));
        }
    }
}
