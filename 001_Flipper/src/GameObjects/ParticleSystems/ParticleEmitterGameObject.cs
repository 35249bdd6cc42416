/*
 * Adapts an engine particle system into a game object that levels can place, reset, move and save.
 * It reports a fixed 64 by 64 size centred on its position and remembers its starting position for
 * Reset and the editor. Its explicit IGameObject members forward to the particle system's own
 * position, scale, orientation, color and visibility.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D.Particles;
using Microsoft.Xna.Framework.Content;

namespace Flipper.GameObjects.ParticleSystems
{
    public abstract class ParticleEmitterGameObject : UeParticleSystem, IGameObject
    {
        
        public Vector2 StartPosition { get; set; }

        public Rectangle BoundingBox
        {
            get
            {
                // The box is centred on Position: at (100, 200) it is (68, 168, 64, 64).
                return new Rectangle((int) (Position.X - Width / 2.0f), (int) (Position.Y - Height / 2.0f), Width, Height);
            }
        }

        /// <summary>
        /// Size is fixed at 64, and assignments are ignored, as they are for Width.
        /// </summary>
        public override int Height
        {
            get
            {
                return 64;
            }
            set
            {

            }
        }

        public override int Width
        {
            get
            {
                return 64;
            }
            set
            {

            }
        }

        public ParticleEmitterGameObject(Vector2 position, int howManyEffects) : base(howManyEffects)
        {
            Position = position;
            // Kept so that Reset can return here and EditorSerialize can save the placed position
            // rather than a later one.
            StartPosition = position;
            Enabled = true;
        }

        public virtual void Destroy()
        {
            // Detaches from its layer and stops updating and drawing before disposing.
            Layer = null;
            Enabled = false;
            Visible = false;
            Dispose();
        }

        public virtual void Reset()
        {
            Position = StartPosition;
        }

        public virtual void SetPosition(Vector2 position, bool isUpdate)
        {
            Position = position;
        }

        /// <summary>
        /// Scale is left unchanged for emitters.
        /// </summary>
        public void SetScale(Vector2 scale)
        {
        }

        public void SetOrientation(float orientation)
        {
            Orientation = orientation;
        }

        public void SetLayer(UeLayer2D layer)
        {
            Layer = layer;
        }

        public virtual void ImportProperties(Dictionary<string, string> properties)
        {

        }

        public virtual Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>();
        }

        public virtual bool EditorSerialize(System.Xml.XmlElement objectNode)
        {
            // Writes the start position and the concrete class name, so each subclass is saved
            // under its own type.
            objectNode.SetAttribute("position", Flipper.LevelLoading.LevelLoader.SerializeVector2(StartPosition));
            objectNode.SetAttribute("type", GetType().Name);
            return true;
        }

        /// <summary>
        /// Explicit interface members forward to the particle system's own properties.
        /// </summary>
        Vector2 IGameObject.Position
        {
            get
            {
                return Position;
            }
        }

        Color IGameObject.ColorToMultiply
        {
            get
            {
                return ColorToMultiply;
            }
            set
            {
                ColorToMultiply = value;
            }
        }

        Vector2 IGameObject.Scale
        {
            get
            {
                return Scale;
            }
        }

        float IGameObject.Orientation
        {
            get
            {
                return Orientation;
            }
        }

        bool IGameObject.Visible
        {
            get
            {
                return Visible;
            }
            set
            {
                Visible = value;
            }
        }
    }
}
