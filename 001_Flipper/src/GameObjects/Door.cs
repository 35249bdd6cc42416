/*
 * Represents a static collidable door tied to a key id, kept in the shared static map
 * Key.KeyDoorMap from key id to list of doors. The KeyId setter moves the door from the list of
 * its old id to the list of its new one, creating that list on first use. Open turns off collision
 * and hides the sprite so the player can pass, and Reset undoes both. The editor save, the
 * property export and the XML factory write or read the id as invariant-culture text; importing
 * goes back through the setter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;

namespace Flipper.GameObjects
{
    public class Door : CollidableGameObject
    {
        /// <summary>
        /// Backing field for KeyId; starts at 0 until a constructor or an import sets it.
        /// </summary>
        int mKeyId = 0;
        public int KeyId
        {
            get
            {
                return mKeyId;
            }
            // Removes the door from the old id's list before adding it to the new one, so it sits
            // under one id at a time; e.g. going from 0 to 3 takes it out of map[0] and appends it
            // to map[3]. Setting the same id removes and re-adds it, leaving one entry. If the
            // door was not in the old list, Remove simply finds nothing.
            private set
            {
                if (Key.KeyDoorMap.ContainsKey(mKeyId))
                {
                    Key.KeyDoorMap[mKeyId].Remove(this);
                }
                if (!Key.KeyDoorMap.ContainsKey(value))
                {
                    Key.KeyDoorMap.Add(value, new List<Door>());
                }
                Key.KeyDoorMap[value].Add(this);
                mKeyId = value;
            }
        }

        public Door(Vector2 position)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("Door"),
                    0, Vector2.Zero, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType.Static)
        {
            Actor.OnCollision += OnCollision;
            // Goes through the setter, so this door is entered in the map's list for id 0.
            KeyId = 0;
        }

        public Door(Vector2 position, int keyId)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("Door"),
                    0, Vector2.Zero, UnleashedEngine2D.Physics.PhsicsWrapper.ActorType.Static)
        {
            Actor.OnCollision += OnCollision;
            // This is the constructor InstantiateFromXmlElement calls, with the id read from the
            // level's keyId attribute.
            mKeyId = keyId;
        }

        private void OnCollision(object o, UnleashedEngine2D.Physics.PhsicsWrapper.UeCollisionEventArgs args)
        {
            //Door is collideable.
        }

        public void Open()
        {
            // Disabling collision lets the player walk through; hiding the sprite makes the door
            // look gone.
            Actor.CollisionEnabled = false;
            m2DObject.Visible = false;
        }

        public override void Reset()
        {
            base.Reset();
            // Runs after the base reset so a door opened during play is solid and visible again.
            Actor.CollisionEnabled = true;
            m2DObject.Visible = true;
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            //Do parent tags.
            base.EditorSerialize(objectNode);

            //Attributes.
            objectNode.SetAttribute("keyId", KeyId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return true;
        }

        public override Dictionary<string, string> ExportProperties()
        {
            // Only keyId is exported; any properties of the base class are not added here.
            Dictionary<string, string> serializableData = new Dictionary<string, string>();
            serializableData.Add("keyId", KeyId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            return serializableData;
        }

        public override void ImportProperties(Dictionary<string, string> properties)
        {
            // With no keyId entry the current id is kept; a non-numeric value makes Int32.Parse
            // throw.
            if (properties.ContainsKey("keyId"))
            {
                KeyId = Int32.Parse(properties["keyId"], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public override bool Enabled
        {
            // Enabled only reads and sets sprite visibility; it does not touch collision.
            get
            {
                return m2DObject.Visible;
            }
            set
            {
                m2DObject.Visible = value;
            }
        }

        public override int UpdateOrder
        {
            get { return 0; }
        }
        public override event System.EventHandler<EventArgs> EnabledChanged;
        public override event System.EventHandler<EventArgs> UpdateOrderChanged;

        public static Door InstantiateFromXmlElement(XElement element)
        {

            // element.Attribute returns null when the attribute is absent, so a level element with
            // no position or keyId throws here.
            Door returnDoor = new Door(
                            LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                            int.Parse(element.Attribute("keyId").Value, System.Globalization.CultureInfo.InvariantCulture));

            // Applies the attributes shared by all collidable objects to the new door.
            ParentUnserialize(element, returnDoor);
            return returnDoor;
        }
    }
}
