/*
 * Wraps a physics chain node as a level object. Position, layer, tint and visibility are read from
 * or forwarded to the chain, while size, scale and orientation are fixed. The start position is
 * remembered so Reset can move the chain back to it. The node count is the only editable property;
 * changing it disposes the chain and builds a new one in the same place. Position and node count
 * round-trip as XML attributes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes;
using UnleashedEngine2D;
using System.Xml;
using System.Xml.Linq;
using Flipper.LevelLoading;
using System.Globalization;

namespace Flipper.GameObjects
{
    public class Rope : IGameObject
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the texture is fetched before the
        /// chain node that uses it is created; every Rope repeats this lookup.
        /// </summary>
        private readonly Texture2D[] TextureArray = new Texture2D[]{ 
            UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("Rope") };

        private UePxChainNode mChainNode;
        private int mNumberOfNodes;

        /// <summary>
        /// Damping given to every chain node, including ones rebuilt in ImportProperties.
        /// </summary>
        private const float LinearDamping = 1.0f;

        public Vector2 StartPosition { get; set; }

        public Vector2 Position
        {
            // Reports the chain's current position, which can differ from StartPosition once the
            // chain has moved.
            get { return mChainNode.Position; }
        }

        public int Width
        {
            get { return 64; }
        }

        public int Height
        {
            get { return 64; }
        }

        public UeLayer2D Layer {
            get { return mChainNode.Layer; }
            set { mChainNode.Layer = value; } 
        }

        public Rectangle BoundingBox
        {
            // A fixed 64 by 64 box centred on Position; for Position (100, 200) its corner is at x
            // 68, y 168.
            get { return new Rectangle((int)(this.Position.X - Width/2f), (int)(this.Position.Y - (Height / 2f)), Width, Height); }
        }

        public Color ColorToMultiply
        {
            get { return mChainNode.ColorToMultiply; }
            set { mChainNode.ColorToMultiply = value; }
        }

        public Vector2 Scale
        {
            get { return Vector2.One; }
        }

        public float Orientation
        {
            get { return 0.0f; }
        }

        public bool Visible
        {
            get { return mChainNode.Visible; }
            set { mChainNode.Visible = value; }
        }

        public Rope(Vector2 position)
        {
            mNumberOfNodes = 12;
            StartPosition = position;
            mChainNode = new UePxChainNode(TextureArray, mNumberOfNodes, position, LinearDamping);
        }

        public Rope(Vector2 position, int numberOfNodes)
        {
            mNumberOfNodes = numberOfNodes;
            StartPosition = position;
            mChainNode = new UePxChainNode(TextureArray, mNumberOfNodes, position, LinearDamping);
        }

        public void Destroy()
        {
            mChainNode.Dispose();
        }

        public void Reset()
        {
            // Only moves the chain back; the node count is left as it is.
            mChainNode.Position = StartPosition;
        }

        public void SetPosition(Vector2 position, bool isUpdate)
        {
            // Calls flagged as updates are ignored, so only explicit placements move the chain.
            if (!isUpdate)
                mChainNode.Position = position;
        }

        public void SetScale(Vector2 scale)
        {
            // Nothing here
        }

        public void SetOrientation(float orientation)
        {
            // Nothing here
        }

        public void SetLayer(UeLayer2D layer)
        {
            mChainNode.Layer = layer;
        }

        public bool EditorSerialize(XmlElement objectNode)
        {
            // Writes the chain's current position, not StartPosition.
            objectNode.SetAttribute("position",
                LevelLoader.SerializeVector2(Position));

            objectNode.SetAttribute("type", this.GetType().Name);

            objectNode.SetAttribute("numberOfNodes",
                this.mNumberOfNodes.ToString(CultureInfo.InvariantCulture));

            return true;
        }


        public void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey("numberOfNodes"))
            {
                // int.Parse throws on non-numeric text; an unchanged count leaves the existing
                // chain untouched.
                int numberOfNodes = int.Parse(properties["numberOfNodes"], CultureInfo.InvariantCulture);

                if (numberOfNodes != this.mNumberOfNodes)
                {
                    // if the property is changed we need to restart the rope and the positions of the nodes.
                    mNumberOfNodes = numberOfNodes;
                    // Position, layer and tint are captured first because the old node is disposed
                    // next, and the new node receives only the position through its constructor.
                    Vector2 tempPos = mChainNode.Position;
                    UeLayer2D tempLayer = mChainNode.Layer;
                    Color tempColor = mChainNode.ColorToMultiply;

                    // Destroy current chain node
                    mChainNode.Dispose();
                    // Create one with the new properties
                    mChainNode = new UePxChainNode(TextureArray, mNumberOfNodes, tempPos, LinearDamping);
                    // Restore properties
                    mChainNode.Layer = tempLayer;
                    mChainNode.ColorToMultiply = tempColor;

                }

            }

        }


        public Dictionary<string, string> ExportProperties()
        {
            var properties = new Dictionary<string, string>();
            properties.Add("numberOfNodes", mNumberOfNodes.ToString(CultureInfo.InvariantCulture));        
            
            return properties;
        }

        public static Rope InstantiateFromXmlElement(XElement element)
        {
            // Both attributes must be present; a missing one makes Attribute return null, so
            // reading Value throws.
            var rope = new Rope(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                int.Parse(element.Attribute("numberOfNodes").Value, CultureInfo.InvariantCulture));
            return rope;
        }

    }
}
