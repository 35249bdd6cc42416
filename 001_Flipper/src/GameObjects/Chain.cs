/*
 * Wraps a physics chain scene node as a level object with a fixed 64×64 footprint centred on the
 * chain's position. The node is built from two textures and a node count. Changing the count
 * through ImportProperties rebuilds the node in place and carries over its position, layer and
 * tint. Reset returns the chain to StartPosition, and the node count round-trips through
 * EditorSerialize and InstantiateFromXmlElement.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes;
using UnleashedEngine2D.Input;

namespace Flipper.GameObjects
{
    public class Chain : IGameObject
    {
        private const float LinearDamping = 0.0f;
        private UePxChainNode mChainNode;
        private int mNumberOfNodes;

        public Vector2 StartPosition { get; set; }
        public Vector2 Position { get { return mChainNode.Position; } }
        public int Width { get { return 64; } }
        public int Height { get { return 64; } }
        public UeLayer2D Layer { get { return mChainNode.Layer; } set { mChainNode.Layer = value; } }
        /// <summary>
        /// Centred on Position: position (100, 200) gives the rectangle (68, 168, 64, 64).
        /// </summary>
        public Rectangle BoundingBox { get { return new Rectangle((int) (Position.X - Width/2), (int) (Position.Y - Height/2), Width, Height); } }

        public Color ColorToMultiply { get { return mChainNode.ColorToMultiply; } set { mChainNode.ColorToMultiply = value; } }

        public Vector2 Scale { get { return Vector2.One; } }

        public float Orientation { get { return 0.0f; } }

        public bool Visible { get { return mChainNode.Visible; } set { mChainNode.Visible = value; } }

        /// <summary>
        /// This initialiser runs for each instance before either constructor body, so both textures
        /// are fetched from the resource manager for every new chain.
        /// </summary>
        private readonly Texture2D[] TextureArray = new[]{ UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("Chain1"),
                                                           UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("Chain2"), };

        public Chain(Vector2 position)
        {
            // Default length when no count is given.
            mNumberOfNodes = 10;
            StartPosition = position;

            mChainNode = new UePxChainNode(TextureArray, mNumberOfNodes, position, LinearDamping);
        }

        public Chain(Vector2 position, int numberOfNodes)
        {
            mNumberOfNodes = numberOfNodes;
            StartPosition = position;

            mChainNode = new UePxChainNode(TextureArray, mNumberOfNodes, position, LinearDamping);
        }
        
        public void Destroy()
        {
            ((Ue2DSceneNode) mChainNode).Dispose();
        }

        public void Reset()
        {
            // Moves the node back to where the chain was created; SetPosition never changes
            // StartPosition.
            mChainNode.Position = StartPosition;
        }

        public void SetPosition(Vector2 position, bool isUpdate)
        {
            // Position calls made during updates are ignored, so only direct placement moves the
            // chain.
            if (!isUpdate)
            {
                mChainNode.Position = position;
            }
        }
        
        public void SetScale(Vector2 scale)
        {
        }
        
        public void SetOrientation(float orientation)
        {
        }
        
        public void SetLayer(UeLayer2D layer)
        {
            mChainNode.Layer = layer;
        }
        
        public bool EditorSerialize(XmlElement objectNode)
        {
            // Writes the node's current position, not StartPosition.
            objectNode.SetAttribute("position", LevelLoader.SerializeVector2(Position));
            objectNode.SetAttribute("type", GetType().Name);
            objectNode.SetAttribute("numberOfNodes", mNumberOfNodes.ToString(CultureInfo.InvariantCulture));
            return true;
        }
        
        public void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("numberOfNodes"))
            {
                // int.Parse throws on a value that is not an invariant-culture integer.
                int numberOfNodes = int.Parse(properties["numberOfNodes"], CultureInfo.InvariantCulture);
                // If the count is unchanged, the existing node is kept as it is.
                if (numberOfNodes != mNumberOfNodes)
                {
                    mNumberOfNodes = numberOfNodes;
                    // Position, layer and tint are read before Dispose and reapplied to the new
                    // node. Visibility is not carried over.
                    Vector2 position = mChainNode.Position;
                    UeLayer2D layer = mChainNode.Layer;
                    Color color = mChainNode.ColorToMultiply;
                    ((Ue2DSceneNode) mChainNode).Dispose();
                    mChainNode = new UePxChainNode(TextureArray, mNumberOfNodes, position, LinearDamping);
                    mChainNode.Layer = layer;
                    mChainNode.ColorToMultiply = color;
                }
            }
        }

        /// <summary>
        /// The node count is the only property exposed; it is the key that ImportProperties reads.
        /// </summary>
        public Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>
            {
                {"numberOfNodes", mNumberOfNodes.ToString(CultureInfo.InvariantCulture)},
            };
        }
        
        public static Chain InstantiateFromXmlElement(XElement element)
        {
            // A missing position or numberOfNodes attribute makes .Value throw.
            Chain chain = new Chain(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                int.Parse(element.Attribute("numberOfNodes").Value, CultureInfo.InvariantCulture)
            );

            return chain;
        }
    }
}
