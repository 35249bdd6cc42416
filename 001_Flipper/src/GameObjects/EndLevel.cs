/*
 * Finishes the level once when the player touches this static object outside the editor, playing a
 * sound and calling LevelFinished. Reset re-arms it, and InstantiateFromXmlElement builds it from
 * level XML.
 */
using System;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Flipper.LevelLoading;

namespace Flipper.GameObjects
{
	public class EndLevel : CollidableGameObject
	{
		private bool mActivated;

		private static readonly SoundEffect EndLevelSfx =
			UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("endlevelSfx");

		/// <summary>
		/// The 62×256 collision size is scaled together with the sprite.
		/// </summary>
		public EndLevel(Vector2 position, float scale) : base(position,
			UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("endLevel"), true, (int) (62*scale),
			(int) (256*scale), 0f, Vector2.Zero, ActorType.Static)
		{
			Actor.CollisionEnabled = false;
			Actor.OnCollision += OnCollision;
			m2DObject.Scale = new Vector2(scale);
		}

		/// <summary>
		/// Reacts only to the player's actor, only during play, and only once per activation.
		/// </summary>
		private void OnCollision(object o, UeCollisionEventArgs args)
		{
			if (!GameManager.Instance.InEditor && (args.CollisionEventType == UeCollisionEventType.Colliding) &&
			    GameManager.Instance.PlayerChar != null &&
			    (args.HitTarget.Actor == GameManager.Instance.PlayerChar.Actor) && !mActivated)
			{
				GameManager.Instance.PlaySfx(EndLevelSfx);
				GameManager.Instance.LevelFinished();
				// Prevents the level from finishing again on later collision frames until Reset
				// clears the flag.
				mActivated = true;
			}
		}

		public override void Reset()
		{
			base.Reset();
			mActivated = false;
		}

		#region Implementation of IUpdateable

		public override bool Enabled
		{
			// Enabled is tied to sprite visibility rather than to a separate flag.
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

		public static EndLevel InstantiateFromXmlElement(XElement element)
		{
			// Only the X component of the serialized scale vector is used, which makes the scaling
			// uniform.
			var endLevel = new EndLevel(LevelLoader.UnserializeVector2(element.Attribute("position").Value),
				LevelLoader.UnserializeVector2(element.Attribute("scale").Value).X);

			ParentUnserialize(element, endLevel);

			return endLevel;
		}
	}
}
