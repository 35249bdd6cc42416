/*
 * A static hazard that ends the game when the player's actor finishes a contact with it. Its
 * texture and collision polygon come from one of four numbered variants of a base resource name,
 * picked at random. The constructor draws the variant into the static Variant field while
 * evaluating its base arguments, and GenerateVertexList builds a polygon centred on the origin,
 * sized from that variant's texture. Only the base name is kept, so saving and reloading a level
 * draws a fresh variant.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using Microsoft.Xna.Framework.Graphics;
using Flipper.GameObjects.Characters;
using System.Xml;
using Flipper.LevelLoading;
using UnleashedEngine2D;
using System.Xml.Linq;

namespace Flipper.GameObjects
{
    public class Spike : CollidableGameObject
    {
        /// <summary>
        /// Shared by all spikes; each construction overwrites Variant and reads it back only within
        /// its own base-constructor call.
        /// </summary>
        private static Random Randomizer = new Random();
        private static int Variant;

        private string mTextureResourceName;

        /// <summary>
        /// Randomizer.Next(1, 5) gives a variant from 1 to 4, drawn once, so the texture drawn and
        /// the collider shape come from the same variant.
        /// </summary>
        public Spike(Vector2 position, string textureResourceName)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(textureResourceName + (Variant = Randomizer.Next(1, 5))), GenerateVertexList(textureResourceName + Variant), 0f, ActorType.Static, true)
        {
            mTextureResourceName = textureResourceName;
            base.Actor.OnCollision += OnCollision;
        }

        /// <summary>
        /// C# evaluates arguments left to right, so Variant is already assigned when this receives
        /// its name.
        /// </summary>
        static List<Vector2> GenerateVertexList(string colliderResourceName)
        {
            Texture2D tex = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(colliderResourceName);
            float hw = tex.Width / 2f;
            float hh = tex.Height / 2f;
            List<Vector2> vertices = new List<Vector2>();
            // Names starting with "Spike-Many" get the full texture rectangle; any other name gets
            // a triangle with its apex at (0,-hh). For example, a 32x16 texture gives (-16,8),
            // (0,-8), (16,8).
            if (colliderResourceName.StartsWith("Spike-Many"))
            {
                vertices.Add(new Vector2(-hw, -hh));
                vertices.Add(new Vector2(hw, -hh));
                vertices.Add(new Vector2(hw, hh));
                vertices.Add(new Vector2(-hw, hh));
            }
            else
            {
                vertices.Add(new Vector2(-hw, hh));
                vertices.Add(new Vector2(0, -hh));
                vertices.Add(new Vector2(hw, hh));
            }
            return vertices;
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            // Only CollisionEnd kills: the engine raises it on each step while the shapes still
            // touch and once more when they part, so the first touch alone (AboutToCollide,
            // Colliding) does not trigger game over.
            if (args.CollisionEventType != UeCollisionEventType.CollisionEnd)
            {
                return;
            }

            // The player must exist, be the actor that was hit and still be alive, so contacts
            // from other actors, or after death, do not call GameOver.
            if (GameManager.Instance.PlayerChar != null
                && GameManager.Instance.PlayerChar.Actor == args.HitTarget.Actor
                && GameManager.Instance.PlayerChar.IsAlive)
            {
                GameManager.Instance.GameOver("Spike", false);
            }
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            objectNode.SetAttribute("texture", mTextureResourceName);

            return true;
        }

        public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        public override int UpdateOrder
        {
            // Fixed at 0 with no setter.
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;
        
        /// <summary>
        /// Position and base texture name come from attributes, and the constructor draws a new
        /// variant.
        /// </summary>
        public static Spike InstantiateFromXmlElement(XElement element)
        {
            Spike result = new Spike(LevelLoader.UnserializeVector2(element.Attribute("position").Value), element.Attribute("texture").Value);
            ParentUnserialize(element, result);
            return result;
        }
    }
}
