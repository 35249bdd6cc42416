/*
 * Defines a wall on a dynamic physics body that cannot rotate and ignores scaling, and loads one
 * from a level XML element.
 */
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Xml.Linq;
using UnleashedEngine2D;

namespace Flipper.GameObjects
{
    /// <summary>
    /// Floating wall.
    /// </summary>
    public class FloatingWall : Wall {
		/// <summary>Floating wall</summary>
		public FloatingWall(Vector2 position, string resourceBaseName) :
            base(position, resourceBaseName, 1.0f, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType.Dynamic) {
            // Keeps the dynamic body upright when it is pushed or hit.
            Actor.FixedRotation = true;
        }

        public static FloatingWall InstantiateFromXmlElement(XElement element)
        {
            // Reads position and texture first, then ParentUnserialize applies the shared
            // collidable data.
            FloatingWall obj = new FloatingWall(LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                                                element.Attribute("texture").Value);
            CollidableGameObject.ParentUnserialize(element, obj);
            return obj;
        }

        /// <summary>
        /// Left empty, so scale requests have no effect.
        /// </summary>
        public override void SetScale(Vector2 scale) {
        }

        public override void Reset() {
            base.Reset();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
	}
}
