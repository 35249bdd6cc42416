#region File Description

//-----------------------------------------------------------------------------
// SpikeyWall.cs
//
// GameObject that wraps/encapsulates a Wall and Spike object 
//-----------------------------------------------------------------------------

#endregion File Description

#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;

using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;

using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;

using UnleashedEngine2D.Helpers;
using UnleashedEngine2D;

#endregion Using Statements

namespace Flipper.GameObjects
{
	/// <summary>
	/// Pairs a static wall with a triangular spike collider placed at an offset from the wall and
	/// rotated with it; every cycle the wall jitters and then the spike flips to the wall's other
	/// side, and the player touching the spike ends the game.
	/// </summary>
	public class SpikeyWall : Ue2DSceneNode, IGameObject
	{
		private const string spikeResource = "spike";
		private const string wallSpikeResource = "Wall-UpSpikey";
		
		/// <summary>
		/// Jitter range in pixels; random.Next(-3, 3) yields -3 to 2.
		/// </summary>
		private const int jiteringOffset = 3;
		/// <summary>
		/// Length of one cycle: mChangeTime counts down from 1400 ms, the wall stays still until
		/// 700 ms remain, jitters for the last 700 ms, and then flips.
		/// </summary>
		private const int jiteringTotalTime = 1400;
		private const int jiteringStartTime = 700;
		
		/// <summary>
		/// Static fields shared by every SpikeyWall, so walls updated in the same frame reuse one
		/// drawn offset and jitter together.
		/// </summary>
		private static Random random = new Random();
		private static int sActualRandomTimeStamp = 0;
        private static int sActualRandom = 0;

		private CollidableGameObject spike;
		private CollidableGameObject wall;
		private Rectangle mBoundingBox;
		private int mSpikeVerticalOffset;
		private float mActualSpikeOrientation;
		private TimeSpan mChangeTime = TimeSpan.FromMilliseconds(jiteringTotalTime);
		
		#region Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="position">Position of the <see cref="SpikeyWall" /></param>
		public SpikeyWall(Vector2 position)
		{
			Texture2D spikeRes = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(SpikeyWall.spikeResource);
			Texture2D spikeyWallRes = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(SpikeyWall.wallSpikeResource);

			// Half extents of the spike texture, used to centre the collision triangle on the
			// spike position.
			float widthF = spikeRes.Width / 2.0f;
			float heightF = spikeRes.Height / 2.0f;

			// Create list of vertices that describe shape of spike, start in upper left corner
			List<Vector2> spikeVertices = new List<Vector2>();

			// Triangle with its base corners at +half height and its apex at -half height, centred
			// horizontally.
			spikeVertices.Add(new Vector2(-widthF, heightF));
			spikeVertices.Add(new Vector2(0f, -heightF));
			spikeVertices.Add(new Vector2(widthF, heightF));

			// Create spike
			this.spike = new CollidableGameObject(position, spikeRes, spikeVertices, 0f, ActorType.Static, true);

			spikeVertices.Clear();

			// The spike starts one spike-texture height in negative Y from the wall position,
			// before rotation; flipping later changes the sign.
			mSpikeVerticalOffset = -spikeRes.Height;

			// Position must be same as wall
			wall = new Wall(position, SpikeyWall.wallSpikeResource, spikeyWallRes.Width, spikeyWallRes.Height);

			// Combined box takes the smaller X and Y and the larger width and height of the two
			// parts.
			mBoundingBox = new Rectangle(Math.Min(spike.BoundingBox.X, wall.BoundingBox.X),
				Math.Min(spike.BoundingBox.Y, wall.BoundingBox.Y), Math.Max(spike.BoundingBox.Width,  wall.BoundingBox.Width), 
				Math.Max(spike.BoundingBox.Height, wall.BoundingBox.Height));


			// Only the spike's actor is hooked, so only the spike reacts to contact.
			spike.Actor.OnCollision += OnCollision;
		}

		#endregion Initialization

		private void CorrectSpikeyPosition()
		{
			// Rotates the offset point about the wall position by the wall's angle; with the wall
			// at (100, 200), offset -32 and orientation 0, the spike lands at (100, 168).
			spike.Position = Util.RotateAboutOrigin(wall.Position + new Vector2(0f, mSpikeVerticalOffset),
				wall.Position, wall.Orientation);
			// Spike angle is its own flip angle (0 or π) plus the wall's angle.
			spike.Orientation = mActualSpikeOrientation + wall.Orientation;
		}

		/// <summary>
		/// This is fired when the collidable object collides with anything.
		/// </summary>
		private void OnCollision(object o, UeCollisionEventArgs args)
		{
			// at this point it is safe to use args.HitTarget etc.
			switch (args.CollisionEventType)
			{
				case UeCollisionEventType.AboutToCollide:
					// Only AboutToCollide events that hit the player's actor end the game; other
					// hits and event types are ignored.
					if (GameManager.Instance.PlayerChar != null &&
						GameManager.Instance.PlayerChar.Actor == args.HitTarget.Actor)
					{
						GameManager.Instance.GameOver("SpikeyWall", false);
					}
					break;
			}
		}

		#region IEditorObject Members

		public bool EditorSerialize(XmlElement objectNode)
		{
			objectNode.SetAttribute("position", LevelLoader.SerializeVector2(Position));
			objectNode.SetAttribute("scale", LevelLoader.SerializeVector2(Scale));
			// Orientation is written in invariant culture, matching the parse in
			// InstantiateFromXmlElement.
			objectNode.SetAttribute("orientation", wall.Orientation.ToString(CultureInfo.InvariantCulture));
			objectNode.SetAttribute("type", GetType().Name);

			return true;
		}

		#endregion IEditorObject Members

		#region IGameObject Members

		#region Ue2DSceneNode Members

		public override bool Enabled
		{
			get
			{
				// Reports enabled only when both parts are visible.
				return spike.Visible && wall.Visible;
			}

			set
			{
				spike.Visible = value;
				wall.Visible = value;
			}
		}

		public override int UpdateOrder
		{
			get
			{
				return 0;
			}
		}

		#endregion Ue2DSceneNode Members

		public static SpikeyWall InstantiateFromXmlElement(XElement element)
		{
			SpikeyWall newSpikeyWall = new SpikeyWall(LevelLoader.UnserializeVector2(element.Attribute("position").Value));
			// Only position and orientation are read back; the serialized scale is ignored.
			newSpikeyWall.SetOrientation(float.Parse(element.Attribute("orientation").Value, CultureInfo.InvariantCulture));

			return newSpikeyWall;
		}

		public Vector2 StartPosition
		{
			get
			{
				return wall.Position;
			}

			set
			{
				// Both parts get the same start position, while the getter returns the wall's
				// current position.
				wall.StartPosition = value;
				spike.StartPosition = value;
			}
		}

		public Vector2 Position
		{
			get
			{
				return wall.Position;
			}
		}

		public int Width
		{
			get
			{
				return spike.Width;
			}
		}

		public int Height
		{
			get
			{
				return spike.Height;
			}
		}

		public UeLayer2D Layer
		{
			get
			{
				return spike.Layer;
			}
		}

		public Rectangle BoundingBox
		{
			get
			{
				return mBoundingBox;
			}
		}

		public Color ColorToMultiply
		{
			get
			{
				return spike.ColorToMultiply;
			}

			set
			{
				spike.ColorToMultiply = value;
				wall.ColorToMultiply = value;
			}
		}

		public Vector2 Scale
		{
			get
			{
				return spike.Scale;
			}
		}

		public float Orientation
		{
			get
			{
				return wall.Orientation;
			}
		}

		public bool Visible
		{
			get
			{
				return wall.Visible;
			}

			set
			{
				spike.Visible = value;
				wall.Visible = value;
			}
		}

		public void Destroy()
		{
			spike.Destroy();
			wall.Destroy();
		}

		public void Reset()
		{
			spike.Reset();
			wall.Reset();

			mActualSpikeOrientation = 0f;

			// Restores the offset to its negative starting sign, since flips may have left it
			// positive, before the spike is placed from it.
			mSpikeVerticalOffset = -Math.Abs(mSpikeVerticalOffset);

			// Re-places the spike from the reset offset, and the countdown restarts so the next
			// flip is again a full cycle away.
			CorrectSpikeyPosition();
			mChangeTime = TimeSpan.FromMilliseconds(jiteringTotalTime);
		}

		public void SetPosition(Vector2 position, bool isUpdate)
		{
			wall.SetPosition(position, isUpdate);
			// The spike is re-placed from the moved wall before the combined box is rebuilt.
			CorrectSpikeyPosition();

			mBoundingBox = new Rectangle(Math.Min(spike.BoundingBox.X, wall.BoundingBox.X),
				Math.Min(spike.BoundingBox.Y, wall.BoundingBox.Y), Math.Max(spike.BoundingBox.Width,  wall.BoundingBox.Width), 
				Math.Max(spike.BoundingBox.Height, wall.BoundingBox.Height));

		}

		public void SetScale(Vector2 scale)
		{
		}

		public void SetOrientation(float orientation)
		{
			// Orientation lives on the wall; the spike follows through CorrectSpikeyPosition.
			wall.SetOrientation(orientation);
			CorrectSpikeyPosition();
		}

		public void SetLayer(UeLayer2D layer)
		{
			spike.SetLayer(layer);
			wall.SetLayer(layer);
		}

		public void ImportProperties(Dictionary<string, string> properties)
		{
		}

		public Dictionary<string, string> ExportProperties()
		{
			return null;
		}
		
		#endregion IGameObject Members

		#region Ue Scene Node

		public override event EventHandler<EventArgs> EnabledChanged;
		public override event EventHandler<EventArgs> UpdateOrderChanged;

		#endregion Ue Scene Node

		#region Updating

		public override void  Update(GameTime gameTime)
		{
			ControllableChar playerChar = GameManager.Instance.PlayerChar;
			// Without a living player the countdown pauses and the wall stays where it is.
			if (playerChar == null || !playerChar.IsAlive)
				return;

			mChangeTime -= gameTime.ElapsedGameTime;

			if (mChangeTime.TotalMilliseconds < jiteringStartTime)
			{
				// A new offset is drawn only when the milliseconds component of total game time
				// has changed since the last draw.
				if (sActualRandomTimeStamp != gameTime.TotalGameTime.Milliseconds)
				{
					sActualRandom = random.Next(-jiteringOffset, jiteringOffset);
					sActualRandomTimeStamp = gameTime.TotalGameTime.Milliseconds;
				}

				// The same offset goes on X and Y, so the wall shakes diagonally around its start
				// position.
				wall.Position = new Vector2(wall.StartPosition.X + sActualRandom, wall.StartPosition.Y + sActualRandom);
				CorrectSpikeyPosition();

				if (mChangeTime < TimeSpan.Zero)
				{
					// Flip: the offset sign inverts, moving the spike to the opposite side, the
					// wall snaps back, and the spike angle alternates 0, π, 0.
					mSpikeVerticalOffset *= -1;
					wall.Position = wall.StartPosition;
					mActualSpikeOrientation = (mActualSpikeOrientation + (float)Math.PI) % (float)(2 * Math.PI);
					CorrectSpikeyPosition();
					// Any overshoot below zero is discarded when the cycle restarts.
					mChangeTime = TimeSpan.FromMilliseconds(jiteringTotalTime);
				}
			}
		}

		#endregion
	}
}
