/*
 * Pickup object that opens doors: a static map links each key id to its list of doors, and
 * collecting the key opens every door listed under its id and hides the sprite. Constructors
 * either claim the lowest free id or register a given one. The editor can change the id through
 * the property import, and Destroy removes the id's entry. Reset makes the key collectable and
 * visible again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

using Flipper.LevelLoading;

namespace Flipper.GameObjects
{
	public class Key : CollidableGameObject
	{
		/// <summary>
		/// Shared by every Key instance and keyed by key id; each live key keeps an entry, possibly
		/// with an empty door list.
		/// </summary>
		public static Dictionary<int, List<Door>> KeyDoorMap = new Dictionary<int, List<Door>>();

		private bool mPickedUp;

		private int mKeyId;
		private int KeyId
		{
			get { return mKeyId; }
			// Changing the id drops the old entry, door list included, and ensures the new id has
			// a list; an existing list for the new id is kept.
			set
			{
				KeyDoorMap.Remove(mKeyId);

				mKeyId = value;
				if (!KeyDoorMap.ContainsKey(mKeyId))
				{
					KeyDoorMap.Add(mKeyId, new List<Door>());
				}
			}
		}

		public Key(Vector2 position) : base(
		position,
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Key"),
		true,
		50,
		100,
		0,
		Vector2.Zero,
		ActorType.Static)
		{
			Actor.CollisionEnabled = false;
			Actor.OnCollision += OnCollision;

			// Claims the lowest unused id; with ids 0, 1 and 3 taken, the new key gets 2.
			int id = 0;
			while (KeyDoorMap.ContainsKey(id))
			{
				id++;
			}

			mKeyId = id;
			KeyDoorMap.Add(mKeyId, new List<Door>());

		}

		public Key(Vector2 position, int keyId) : base(
		position,
		UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Key"),
		true,
		50,
		100,
		0,
		Vector2.Zero,
		ActorType.Static)
		{
			Actor.CollisionEnabled = false;
			Actor.OnCollision += OnCollision;

			// An existing entry for this id is reused, so doors already listed under it stay
			// attached.
			mKeyId = keyId;

			if (!KeyDoorMap.ContainsKey(mKeyId))
			{
				KeyDoorMap.Add(mKeyId, new List<Door>());
			}
		}

		private void OnCollision(object o, UeCollisionEventArgs args)
		{
			// Any colliding actor can pick the key up, not only the player; mPickedUp limits this
			// to once per Reset.
			if (args.CollisionEventType == UeCollisionEventType.Colliding && !mPickedUp)
			{
				if (KeyDoorMap.ContainsKey(KeyId))
				{
					foreach (Door door in KeyDoorMap[KeyId])
					{
						door.Open();
					}
				}

				mPickedUp = true;
				m2DObject.Visible = false;
			}

		}

		public override void Reset()
		{
			base.Reset();

			mPickedUp = false;
			m2DObject.Visible = true;
		}

		public override void Destroy()
		{
			base.Destroy();
			
			KeyDoorMap.Remove(KeyId);
		}

		public override bool EditorSerialize(XmlElement objectNode)
		{
			base.EditorSerialize(objectNode);
			// Invariant culture keeps the number format stable across locales, and
			// ImportProperties parses it back the same way.
			objectNode.SetAttribute("keyId", KeyId.ToString(CultureInfo.InvariantCulture));
			return true;
		}

		public override Dictionary<string, string> ExportProperties()
		{
			return new Dictionary<string, string>()
			{
				{"keyId", KeyId.ToString(CultureInfo.InvariantCulture)}
			};
		}

		public override void ImportProperties(Dictionary<string, string> properties)
		{
			if (properties.ContainsKey("keyId"))
			{
				// int.Parse throws FormatException on non-numeric text, so a bad value stops the
				// import.
				KeyId = int.Parse(properties["keyId"], CultureInfo.InvariantCulture);
			}
		}

		#region Implementation of IUpdateable

		public override bool Enabled
		{
			get { return m2DObject.Visible; }
			set { m2DObject.Visible = value; }
		}

		public override int UpdateOrder
		{
			get { return 0; }
		}

		public override event EventHandler<EventArgs> EnabledChanged;
		public override event EventHandler<EventArgs> UpdateOrderChanged;

		#endregion

		public static Key InstantiateFromXmlElement(XElement element)
		{
			// A missing keyId attribute makes Attribute return null, so reading Value throws
			// NullReferenceException.
			var key = new Key(LevelLoader.UnserializeVector2(element.Attribute("position").Value), int.Parse(element.Attribute("keyId").Value, CultureInfo.InvariantCulture));

			ParentUnserialize(element, key);

			return key;
		}
	}
}
