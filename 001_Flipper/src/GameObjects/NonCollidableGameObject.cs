/*
 * A scene node that wraps a single sprite, static or animated, loaded from the resource manager by
 * name, and exposes its position, size, scale, rotation, colour, layer and visibility by
 * delegating to that sprite. The start position is kept separately so that Reset can return to it
 * and EditorSerialize can save it. Level data round-trips through EditorSerialize, which writes
 * attributes, and InstantiateFromXmlElement, which reads them back and picks a constructor by
 * whether randomStartFrame was saved. Update does nothing here; behaviour comes from subclasses
 * overriding the virtual methods.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.Input;
using System.Xml;
using Flipper.LevelLoading;
using System.Xml.Linq;
using System.Globalization;

namespace Flipper.GameObjects
{
    public class NonCollidableGameObject : Ue2DSceneNode, IGameObject
    {
        /// <summary>
        /// Set by the constructors to the first position; Reset and EditorSerialize use it, not the
        /// current Position.
        /// </summary>
        public Vector2 StartPosition { get; set; }

		public Vector2 Position
		{
			get { return m2DObject.Position; }
			set { m2DObject.Position = value; }
		}

		public int Width { get { return m2DObject.Width; } }
		public int Height { get { return m2DObject.Height; } }

		public UeLayer2D Layer
		{
			get { return m2DObject.Layer; }
			set { m2DObject.Layer = value; }
		}

		/// <summary>
		/// Relies on the centred pivot. Position (100, 50) with a 40 by 20 sprite gives the box
		/// (80, 40, 40, 20); fractional corners from odd sizes are truncated by the int cast.
		/// </summary>
		public Rectangle BoundingBox
		{
			get
			{
				return new Rectangle((int)(m2DObject.Position.X - (m2DObject.Width / 2.0f)),
													 (int)(m2DObject.Position.Y - (m2DObject.Height / 2.0f)),
													 m2DObject.Width,
													 m2DObject.Height);
			}
		}

		public Color ColorToMultiply
		{
			get { return m2DObject.ColorToMultiply; }
			set { m2DObject.ColorToMultiply = value; }
		}

		public Vector2 Scale
		{
			get { return m2DObject.Scale; }
			set { m2DObject.Scale = value; }
		}

		public float Orientation
		{
			get { return m2DObject.Orientation; }
			set { m2DObject.Orientation = value; }
		}

		public bool Visible
		{
			get { return m2DObject.Visible; }
			set { m2DObject.Visible = value; }
		}

        /// <summary>
        /// These fields are kept so EditorSerialize can write the constructor arguments back out.
        /// </summary>
        private bool mIsAnimated;
        private bool mRandomStartFrame;
        protected string mResourceName;

        /// <summary>
        /// Casts m2DObject to UeAnimatedSprite, so it is meant only for objects built with
        /// isAnimated true.
        /// </summary>
        public int FramesPerSecond
        {
            get { return ((UeAnimatedSprite)m2DObject).FramesPerSecond; }
            set { ((UeAnimatedSprite)m2DObject).FramesPerSecond = value; }
        }

		#region Constructor

        /// <summary>
        /// Leaves mRandomStartFrame false, so false is what gets saved.
        /// </summary>
        public NonCollidableGameObject(Vector2 position, string resourceName, bool isAnimated)
		{
            mIsAnimated = isAnimated;
            mResourceName = resourceName;

			if (isAnimated)
			{
                m2DObject = UeAnimatedSprite.CreateSpriteSheet(
                    UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceName), true);
			}
			else
			{
                m2DObject = new UeSprite(UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(resourceName));
			}

			m2DObject.Position = position;
			StartPosition = position;
			// Centring the pivot makes Position the sprite's centre, which BoundingBox depends on.
			m2DObject.CenterPivot();
			Enabled = true;
		}

        public NonCollidableGameObject(Vector2 position, string resourceName, bool isAnimated, bool randomStartFrame)
        {
            mIsAnimated = isAnimated;
            mRandomStartFrame = randomStartFrame;
            mResourceName = resourceName;

            if (isAnimated)
            {
                var newObject = UeAnimatedSprite.CreateSpriteSheet(
                    UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceName), true);
                
                // With 8 frames the range passed is 0 to 7; static sprites ignore
                // randomStartFrame.
                if (randomStartFrame)
                    newObject.CurrentFrameIndex = Util.RandomBetween(0, (int)(newObject.NumberOfFrames - 1));

                m2DObject = newObject;
            }
            else
            {
                m2DObject = new UeSprite(UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(resourceName));
            }

            m2DObject.Position = position;
            StartPosition = position;
            m2DObject.CenterPivot();
            Enabled = true;
        }

		#endregion

		public virtual void Destroy()
		{
			// Clearing the layer is all this base teardown does.
			m2DObject.Layer = null;
		}

		public virtual void Reset()
		{
			Position = StartPosition;
		}

		public virtual void SetPosition(Vector2 position, bool isUpdate)
		{
			Position = position;
		}

		public virtual void SetScale(Vector2 scale)
		{
			Scale = scale;
		}

		public virtual void SetOrientation(float orientation)
		{
			Orientation = orientation;
		}

		public virtual void SetLayer(UeLayer2D layer)
		{
			m2DObject.Layer = layer;			
		}

		/// <summary>
		/// Empty defaults that subclasses with editable properties can override.
		/// </summary>
		public virtual void ImportProperties(Dictionary<string, string> properties)
		{
		}

		public virtual Dictionary<string, string> ExportProperties()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
            return result;
		}

		public virtual bool EditorSerialize(XmlElement objectNode)
		{
			objectNode.SetAttribute("position", LevelLoader.SerializeVector2(StartPosition));
			objectNode.SetAttribute("scale", LevelLoader.SerializeVector2(Scale));
			objectNode.SetAttribute("orientation", Orientation.ToString(CultureInfo.InvariantCulture));
			// type holds the runtime class name, so a Butterfly writes Butterfly. Booleans are
			// written as True or False, which Boolean.Parse reads back.
			objectNode.SetAttribute("type", GetType().Name);
			objectNode.SetAttribute("resourceName", mResourceName);
			objectNode.SetAttribute("isAnimated", mIsAnimated.ToString());
            objectNode.SetAttribute("randomStartFrame", mRandomStartFrame.ToString());
			return true;
		}

		#region Not Implemented

		public override void Update(GameTime gameTime)
		{
		}

		#endregion

        #region Not Implemented

		/// <summary>
		/// Plain auto-property; both constructors set it to true.
		/// </summary>
		public override bool Enabled { get; set; }
        public override event EventHandler<EventArgs> EnabledChanged;
		public override int UpdateOrder { get { return 0; } }
		public override event EventHandler<EventArgs> UpdateOrderChanged;

		public static NonCollidableGameObject InstantiateFromXmlElement(XElement element)
		{
            // Data without a randomStartFrame attribute uses the three-argument constructor.
            // position, resourceName and isAnimated must be present, or reading .Value throws.
            XAttribute randomStartFrameAttr = element.Attribute("randomStartFrame");

            NonCollidableGameObject result;
            if (randomStartFrameAttr != null)
            {
                result = new NonCollidableGameObject(
                    LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                    element.Attribute("resourceName").Value,
                    Boolean.Parse(element.Attribute("isAnimated").Value),
                    Boolean.Parse(randomStartFrameAttr.Value)
                );
            }
            else
            {
                result = new NonCollidableGameObject(
                    LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                    element.Attribute("resourceName").Value,
                    Boolean.Parse(element.Attribute("isAnimated").Value)
                );
            }
			
			// A missing scale or orientation is swallowed, keeping the sprite defaults; a missing
			// scale also skips orientation.
			try
			{
				result.Scale = LevelLoader.UnserializeVector2(element.Attribute("scale").Value);
				result.Orientation = float.Parse(element.Attribute("orientation").Value, CultureInfo.InvariantCulture);
			}
			catch(Exception)
			{
			}

			return result;
		}

		#endregion
    }
}
