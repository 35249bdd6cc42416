/*
 * Builds collidable platforms whose physics polygon comes from a vertex table keyed by texture
 * name, covering rectangular blocks, rising and falling slopes, and thin line strips. Walkers read
 * MovementDirection and Angle, which come from the texture's proportions in the type-name
 * constructor and from the polygon's first edge after SetScale. SetScale rebuilds the polygon at
 * the new scale and swaps it into the physics actor, with keyboard and mouse state able to pin one
 * axis. The texture name is written to XML and read back by InstantiateFromXmlElement, which then
 * re-applies scale so the shape matches.
 */
using System;
using System.Collections.Generic;
using UnleashedEngine2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using UnleashedEngine2D.Physics;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    public class Wall : CollidableGameObject, IWalkablePlatform
    {
        /// <summary>
        /// The direction the walk along this wall.
        /// Usually the X-Axis (1, 0)
        /// </summary>
        public Vector2 MovementDirection { get; set; }
        /// <summary>
        /// The angle the wall goes upwards.
        /// </summary>
        public float Angle { get; set; }
        /// <summary>
        /// The texture name also selects the vertex table in GetVertexList and is saved as the
        /// texture attribute.
        /// </summary>
        private string mTextureResourceName;
        /// <summary>
        /// Only SetScale assigns this in this class; the constructors leave it null.
        /// </summary>
        private List<Vector2> mVertexList;
        public List<Vector2> VertexList { get { return mVertexList; } set { mVertexList = value; } }

        /// <summary>
        /// Names starting with "Wall-Up" slope up to the right (screen y grows downward), names
        /// starting with "Wall-Down" slope down, and any other name keeps UnitX. For a 64x32
        /// Wall-Up texture the direction is (64,-32) normalised, about (0.894,-0.447), and Angle is
        /// atan(-0.5), about -0.464 rad.
        /// </summary>
        public Wall(Vector2 position, string typeName)
            : base(position, UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(typeName),
                    GetVertexList(typeName), 0f, ActorType.Static, false)
        {
            Vector2 direction = Vector2.UnitX;

            if (typeName.StartsWith("Wall-Up"))
            {
                direction = new Vector2(m2DObject.Width, -m2DObject.Height);
            }
            else if (typeName.StartsWith("Wall-Down"))
            {
                direction = new Vector2(m2DObject.Width, m2DObject.Height);
            }

            direction.Normalize();

            MovementDirection = direction;
            // X is the texture width and so positive, which keeps Angle within (-π/2, π/2).
            Angle = (float)Math.Atan(MovementDirection.Y / MovementDirection.X);

            mTextureResourceName = typeName;
        }

        public Wall(Vector2 position, string textureName, float mass, ActorType actorType)
            : base(position, UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(textureName), mass, Vector2.Zero, actorType)
        {
            MovementDirection = Vector2.UnitX;
            Angle = 0f;

            mTextureResourceName = textureName;
        }

        public Wall(Vector2 position, string resourceName, int width, int height)
            : base(position, UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(resourceName), width, height, 0f, Vector2.Zero, ActorType.Static)
        {
            MovementDirection = Vector2.UnitX;
            Angle = 0f;

            mTextureResourceName = resourceName;
        }

        public Wall(Vector2 position, string resourceName, int width, int height, float mass, ActorType actorType)
            : base(position, UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(resourceName), width, height, mass, Vector2.Zero, actorType)
        {
            MovementDirection = Vector2.UnitX;
            Angle = 0f;

            mTextureResourceName = resourceName;
        }

        /// <summary>
        /// Returns a polygon centred on the origin in texture pixels. Each half-extent grows by
        /// (scale-1) times itself, which equals multiplying it by the scale: a 64-wide block at
        /// scale X 2 has halfWidth 32 plus xOffset 32, so it spans ±64. An unknown name yields an
        /// empty list.
        /// </summary>
        private static List<Vector2> GetVertexList(string typeName, Vector2? scale = null)
        {
            Vector2 Scale = scale ?? Vector2.One;
            Texture2D texture = UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(typeName);

            List<Vector2> vertexList = new List<Vector2>();

            float halfWidth = texture.Width / 2f;
            float halfHeight = texture.Height / 2f;
            
            float xOffset = (Scale.X - 1f) * halfWidth;
            float yOffset = (Scale.Y - 1f) * halfHeight;

            switch (typeName)
            {
                case "Wall-Block":
                case "Wall-Block2":
                case "Wall-Block4":
                case "Wall-Block16":
                case "Wall-Block8-8":
                    vertexList.Add(new Vector2(-halfWidth - xOffset, -halfHeight - yOffset));
                    vertexList.Add(new Vector2(halfWidth + xOffset, -halfHeight - yOffset));
                    vertexList.Add(new Vector2(halfWidth + xOffset, halfHeight + yOffset));
                    vertexList.Add(new Vector2(-halfWidth - xOffset, halfHeight + yOffset));
                    break;
                case "Wall-Up15":
                case "Wall-Up30":
                case "Wall-Up45":
                case "Wall-Up60":
                case "Wall-Up75":
                    // The corners run bottom-left, top-right, bottom-right, so the first edge is
                    // the rising diagonal.
                    vertexList.Add(new Vector2(-halfWidth - xOffset, halfHeight + yOffset));
                    vertexList.Add(new Vector2(halfWidth + xOffset, -halfHeight - yOffset));
                    vertexList.Add(new Vector2(halfWidth + xOffset, halfHeight + yOffset));
                    break;
                // This rectangle ignores scale and always keeps the texture's size.
                case "Wall-UpSpikey":
                    vertexList.Add(new Vector2(-halfWidth, -halfHeight));
                    vertexList.Add(new Vector2(halfWidth, -halfHeight));
                    vertexList.Add(new Vector2(halfWidth, halfHeight));
                    vertexList.Add(new Vector2(-halfWidth, halfHeight));
                    break;
                case "Wall-Down15":
                case "Wall-Down30":
                case "Wall-Down45":
                case "Wall-Down60":
                case "Wall-Down75":
                    // The corners run top-left, bottom-right, bottom-left, so the first edge is
                    // the falling diagonal.
                    vertexList.Add(new Vector2(-halfWidth - xOffset, -halfHeight - yOffset));
                    vertexList.Add(new Vector2(halfWidth + xOffset, halfHeight + yOffset));
                    vertexList.Add(new Vector2(-halfWidth - xOffset, halfHeight + yOffset));
                    break;
                case "Wall-Line":
                    // An 8-pixel-thick strip along the top edge whose height ignores the Y scale.
                    vertexList.Add(new Vector2(-halfWidth - xOffset, -halfHeight));
                    vertexList.Add(new Vector2(halfWidth + xOffset, -halfHeight));
                    vertexList.Add(new Vector2(halfWidth + xOffset, 8f - halfHeight));
                    vertexList.Add(new Vector2(-halfWidth - xOffset, 8f - halfHeight));
                    break;
            }

            return vertexList;
        }

        public override bool EditorSerialize(System.Xml.XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("texture", mTextureResourceName);

            return true;
        }

        public override void SetScale(Vector2 scale)
        {
            // Holding Q keeps the current Y scale; otherwise holding the right mouse button keeps
            // the current X scale, so only the other axis changes.
            if (Keyboard.GetState().IsKeyDown(Keys.Q))
            {
                scale.Y = m2DObject.Scale.Y;
            }
            else if (Mouse.GetState().RightButton == ButtonState.Pressed)
            {
                scale.X = m2DObject.Scale.X;
            }

            List<Vector2> vertexList = GetVertexList(mTextureResourceName, scale);

            // A line's sprite never stretches vertically, matching its strip, whose height ignores
            // scale.Y.
            if (!mTextureResourceName.StartsWith("Wall-Line"))
            {
                m2DObject.Scale = new Vector2(scale.X, scale.Y);
            }
            else
            {
                m2DObject.Scale = new Vector2(scale.X, 1f);
            }

            Actor.ReplaceShape(vertexList, 0f);

            VertexList = vertexList;

            // Slopes are triangles whose first two vertices run along the walkable diagonal.
            if (vertexList.Count == 3)
            {
                // For a 64x32 Wall-Up at scale (2,1), v0=(-64,16) and v1=(64,-16) give (128,-32),
                // so Angle becomes atan(-0.25), about -0.245 rad, and stretching flattens the
                // slope. Four-vertex and empty shapes keep the previous direction.
                Vector2 direction = vertexList[1] - vertexList[0];
                direction.Normalize();
                MovementDirection = direction;
                Angle = (float)Math.Atan(MovementDirection.Y / MovementDirection.X);
            }
        }

        #region IGameComponent Members

        /// <summary>
        /// Enabled is tied to the sprite's visibility.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return m2DObject.Visible;
            }
            set
            {
                m2DObject.Visible = value;
            }
        }

        #endregion

        #region IUpdateable Members

        public override int UpdateOrder
        {
            get { return 0; }
        }

        #endregion

        #region IGameComponent Member

        public override event EventHandler<EventArgs> EnabledChanged;

        #endregion

        #region IUpdateable Member

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        /// <summary>
        /// Uses the type-name constructor, so the texture must name a wall type. SetScale runs
        /// after ParentUnserialize, rebuilding the shape, VertexList and slope direction from the
        /// wall's Scale at that point.
        /// </summary>
        public static Wall InstantiateFromXmlElement(XElement element)
        {
            Vector2 position = LevelLoader.UnserializeVector2(element.Attribute("position").Value);

            string texture = element.Attribute("texture").Value;

            Wall wall = new Wall(position, texture);

            CollidableGameObject.ParentUnserialize(element, wall);
            wall.SetScale(wall.Scale);

            return wall;
        }

        /// <summary>
        /// Exposes the physics actor to code that walks on the platform.
        /// </summary>
        UePxActor IWalkablePlatform.Actor
        {
            get { return Actor; }
        }
    }
}
