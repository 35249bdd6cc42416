/*
 * Sets up a wind area in the current plane's physics system. The constructor adds a wind
 * controller and gives it the position and radius converted from pixels to meters, and Destroy
 * removes that controller from the plane that is current at that moment. The radius is kept in
 * pixels only for EditorSerialize, while direction and strength are read back from the controller.
 * The attributes written there are the ones InstantiateFromXmlElement parses, all using the
 * invariant culture.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;

namespace Flipper.GameObjects
{
    /// <summary>
    /// Wind area: a wind controller centred on the position pushes bodies within radius (px)
    /// along direction with the given strength. The marker is shown only in the editor.
    /// </summary>
    public class ForceField : NonCollidableGameObject
    {
        private readonly UePxController mController;
        /// <summary>
        /// Pixels, as passed in, so a saved file stores the same units the constructor takes; the
        /// controller holds the meter value.
        /// </summary>
        private readonly float mRadius;

        public ForceField(Vector2 position, float radius, Vector2 direction, float strength)
            : base(position, "waypointMarker", false)
        {
            mRadius = radius;
            // The controller lives in whichever plane is current during construction, and Destroy
            // removes it from whichever plane is current then, so both calls assume the same
            // plane.
            mController = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.AddWindController();
            mController.Position = UePxPhysicsSystemFp.ConvertPixelsToMeters(position);
            mController.Direction = direction;
            mController.Strength = strength;
            // Full strength up to the radius and none beyond it.
            mController.DecayStart = mController.DecayEnd = UePxPhysicsSystemFp.ConvertPixelsToMeters(radius);
        }

        public override void Destroy()
        {
            UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem.RemoveController(mController);
            base.Destroy();
        }

        public override void Update(GameTime gameTime)
        {
            m2DObject.Visible = GameManager.Instance.InEditor;
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            // The invariant culture keeps a decimal point in the file whatever the machine's
            // locale, so 12.5 is written as "12.5" and parses back to the same radius.
            objectNode.SetAttribute("radius", mRadius.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("direction", LevelLoader.SerializeVector2(mController.Direction));
            objectNode.SetAttribute("strength", mController.Strength.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public static ForceField InstantiateFromXmlElement(XElement element)
        {
            return new ForceField(LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                float.Parse(element.Attribute("radius").Value, CultureInfo.InvariantCulture),
                LevelLoader.UnserializeVector2(element.Attribute("direction").Value),
                float.Parse(element.Attribute("strength").Value, CultureInfo.InvariantCulture));
        }
    }
}
