/*
 * Turns a physics-backed sprite node into a level object with a start position, editor save and
 * load hooks, and a static lookup from physics actor back to game object. Every constructor places
 * the sprite at the given position, records that as StartPosition and registers the actor in the
 * shared map. Destroy removes the map entry before disposing. Size, layer, tint, scale and
 * visibility forward to the drawn sprite, while Orientation forwards to the physics actor.
 * EditorSerialize writes position, scale, orientation and type name, ParentUnserialize reads
 * scale, orientation and start position back, and subclasses extend both through virtual
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using UnleashedEngine2D.Cameras;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D;

namespace Flipper.GameObjects
{
    public class CollidableGameObject : UePxSpriteNode, IGameObject
    {
        /// <summary>
        /// Static, so it spans every instance: it maps each physics actor to the object that owns
        /// it, which lets collision code resolve a hit actor through GetActorObject. The
        /// constructors add entries and only Destroy removes them. Dictionary.Add throws if the
        /// same actor is registered twice.
        /// </summary>
        private static readonly Dictionary<UePxActor, CollidableGameObject> ActorObjectMap = new Dictionary<UePxActor, CollidableGameObject>();
        /// <summary>
        /// Set at construction, or replaced by ParentUnserialize when loading; Reset moves the
        /// object back here.
        /// </summary>
        public Vector2 StartPosition { get; set; }

        public virtual int Width
        {
            get { return m2DObject.Width; }
            set { m2DObject.Width = value; }
        }

        public virtual int Height
        {
            get { return m2DObject.Height; }
            set { m2DObject.Height = value; }
        }

        public UeLayer2D Layer
        {
            get { return m2DObject.Layer; }
            set { m2DObject.Layer = value; }
        }

        Vector2 IGameObject.Position
        {
            get { return Position; }
        }

        /// <summary>
        /// Axis-aligned box centred on the sprite position that ignores orientation and scale.
        /// Example: position (100, 50) with width 40 and height 20 gives X = 80, Y = 40 and a size
        /// of 40 by 20.
        /// </summary>
        public Rectangle BoundingBox
        {
            get { return new Rectangle((int) (m2DObject.Position.X - m2DObject.Width / 2f), (int) (m2DObject.Position.Y - m2DObject.Height / 2f), m2DObject.Width, m2DObject.Height); }
        }

        public Color ColorToMultiply
        {
            get { return m2DObject.ColorToMultiply; }
            set { m2DObject.ColorToMultiply = value; }
        }

        public virtual Vector2 Scale
        {
            get { return m2DObject.Scale; }
            set { m2DObject.Scale = value; }
        }

        /// <summary>
        /// Unlike the other forwarding properties, this one reads and writes the physics actor, not
        /// the sprite.
        /// </summary>
        public float Orientation
        {
            get { return Actor.Orientation; }
            set { Actor.Orientation = value; }
        }

        public bool Visible
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        public CollidableGameObject(Vector2 position, Texture2D sprite, Texture2D colliderTexture, float mass, ActorType actorType)
            : base(sprite, colliderTexture, mass, null, actorType)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        public CollidableGameObject(Vector2 position, SpriteSheet spriteSheet, bool loopable, Texture2D colliderTexture, float mass, ActorType actorType)
            : base(spriteSheet, loopable, colliderTexture, mass, null, actorType)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        public CollidableGameObject(Vector2 position, Texture2D sprite, float mass, Vector2 offset, ActorType actorType)
            : base(sprite, sprite.Width, sprite.Height, mass, offset, null, actorType)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        public CollidableGameObject(Vector2 position, Texture2D sprite, int width, int height, float mass, Vector2 offset, ActorType actorType)
            : base(sprite, width, height, mass, offset, null, actorType)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        public CollidableGameObject(Vector2 position, Texture2D sprite, int radius, float mass, Vector2 offset, ActorType actorType)
            : base(sprite, (float)radius, mass, offset, null, actorType)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        /// <summary>
        /// Circle shape whose radius is half the texture width, with no offset: a 64-pixel-wide
        /// texture gives radius 32.
        /// </summary>
        public CollidableGameObject(Vector2 position, Texture2D sprite, float mass, ActorType actorType)
            : base(sprite, sprite.Width / 2f, mass, Vector2.Zero, null, actorType)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        public CollidableGameObject(Vector2 position, SpriteSheet sprite, bool loopable, int? width, int? height, float mass, Vector2 offset, ActorType actorType)
            : base(sprite, loopable, width, height, mass, offset, null, actorType)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        public CollidableGameObject(Vector2 position, SpriteSheet sprite, bool loopable, int radius, float mass, Vector2 offset, ActorType actorType)
            : base(sprite, loopable, (float)radius, mass, offset, actorType)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        public CollidableGameObject(Vector2 position, Texture2D sprite, IEnumerable<Vector2> vertices, float mass, ActorType actorType, bool needCollisionReport)
            : base(sprite, vertices, mass, null, actorType, needCollisionReport)
        {
            m2DObject.Position = position;
            StartPosition = position;
            ActorObjectMap.Add(Actor, this);
        }

        /// <summary>
        /// The map entry is removed first, so GetActorObject stops returning this object for its
        /// actor.
        /// </summary>
        public virtual void Destroy()
        {
            ActorObjectMap.Remove(Actor);
            this.Dispose();
        }

        public virtual void Reset()
        {
            Position = StartPosition;
        }

        /// <summary>
        /// Calls with isUpdate true leave the position unchanged.
        /// </summary>
        public virtual void SetPosition(Vector2 position, bool isUpdate)
        {
            if (!isUpdate)
            {
                Position = position;
            }
        }

        /// <summary>
        /// Does nothing at this level; scale changes through this method only happen in overrides.
        /// </summary>
        public virtual void SetScale(Vector2 scale)
        {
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
        /// Numbers are written with the invariant culture, which matches how ParentUnserialize
        /// parses them, so the values read back the same under any system locale. Returns true.
        /// </summary>
        public virtual bool EditorSerialize(XmlElement objectNode)
        {
            objectNode.SetAttribute("position", LevelLoader.SerializeVector2(Position));
            objectNode.SetAttribute("scale", LevelLoader.SerializeVector2(Scale));
            objectNode.SetAttribute("orientation", Orientation.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("type", GetType().Name);
            return true;
        }

        /// <summary>
        /// No properties exist at this level; subclasses override ImportProperties and
        /// ExportProperties to exchange their own string values.
        /// </summary>
        public virtual void ImportProperties(Dictionary<string, string> properties)
        {
        }

        public virtual Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns null for an actor that was never registered or whose object has been destroyed.
        /// </summary>
        public static CollidableGameObject GetActorObject(UePxActor hitTarget)
        {
            if (ActorObjectMap.ContainsKey(hitTarget))
                return ActorObjectMap[hitTarget];
            return null;
        }

        /// <summary>
        /// Restores scale, orientation and start position in that order. A missing attribute makes
        /// .Value throw, and that exception or a parse failure is swallowed, so values assigned
        /// before the failure stay in place. For example, with no orientation attribute the scale
        /// is applied, but orientation and StartPosition keep their constructor values. Only
        /// StartPosition is set, not Position.
        /// </summary>
        public static void ParentUnserialize(XElement element, CollidableGameObject obj)
        {
            try
            {
                obj.Scale = LevelLoader.UnserializeVector2(element.Attribute("scale").Value);
                obj.Orientation = float.Parse(element.Attribute("orientation").Value, CultureInfo.InvariantCulture);
                obj.StartPosition = LevelLoader.UnserializeVector2(element.Attribute("position").Value);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the drawn sprite with another animation and restarts it. Position, orientation,
        /// tint and flip carry over, and the old sprite is hidden. Passing the sprite already in
        /// use does nothing, so the running animation is not restarted.
        /// </summary>
        public void SwitchAnimation(UeAnimatedSprite anim)
        {
            if (!m2DObject.Equals(anim))
            {
                anim.ResetAnimation();
                anim.Position = Position;
                anim.Orientation = m2DObject.Orientation;
                anim.Visible = true;
                anim.ColorToMultiply = m2DObject.ColorToMultiply;
                anim.FlipEffect = m2DObject.FlipEffect;
                m2DObject.Visible = false;
                m2DObject = anim;
            }
        }
    }
}
