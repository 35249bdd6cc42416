/*
 * Rotates a decorative, non-colliding sprite at a constant angular speed. The constructor picks a
 * random speed and direction, Update turns the sprite by that speed every frame, and the level
 * loader can replace the speed with a stored value. EditorSerialize writes the speed back so a
 * saved level keeps the same spin.
 */
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    public class Cog : NonCollidableGameObject
    {
        /// <summary>
        /// In rad/s
        /// </summary>
        public float AngularVelocity { get; set; }

        /// <summary>
        /// Creates a cog at the given position with the named sprite resource; the spin speed is
        /// chosen at random here and may be overwritten later by InstantiateFromXmlElement.
        /// </summary>
        public Cog(Vector2 position, string resourceName)
            : base(position, resourceName, false)
        {
            var rnd = new Random();
            // Next(5, 18) yields 5..17, so the base speed is 0.5..1.7 rad/s, raised by 20% for
            // sprites wider than 100 px, and Next(10) < 5 gives each sign a 5-in-10 chance; e.g.
            // 10 with width 150 gives 10*0.1*1.2 = 1.2 rad/s.
            AngularVelocity = rnd.Next(5, 18) * 0.1f * (m2DObject.Width > 100 ? 1.2f : 1) * (rnd.Next(10) < 5 ? 1 : -1);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Only the per-frame step is wrapped into [-π, π], not the accumulated Orientation; at
            // 1.2 rad/s and 16 ms the step is about 0.019 rad.
            Orientation += MathHelper.WrapAngle(AngularVelocity * (float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("angularVelocity", AngularVelocity.ToString(CultureInfo.InvariantCulture));

            return true;
        }

        #region From XML Element

        public static NonCollidableGameObject InstantiateFromXmlElement(XElement element)
        {
            // Position and resourceName must exist; a missing one throws out of this method before
            // the try block.
            var object2D = new Cog(LevelLoader.UnserializeVector2(element.Attribute("position").Value), element.Attribute("resourceName").Value);

            // The attributes are read in order, so a missing or malformed one skips every later
            // assignment; e.g. without "scale" the random speed from the constructor is kept.
            try
            {
                object2D.Scale = LevelLoader.UnserializeVector2(element.Attribute("scale").Value);
                object2D.Orientation = float.Parse(element.Attribute("orientation").Value, CultureInfo.InvariantCulture);
                object2D.AngularVelocity = float.Parse(element.Attribute("angularVelocity").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }


            return object2D;
        }

        #endregion
    }
}
