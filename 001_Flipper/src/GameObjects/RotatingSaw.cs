/*
 * A rotating saw is an arm that spins around its own position and carries a separate blade object
 * at the end of the arm. Each Update places the blade at the arm length along the arm's current
 * angle, and stops the arm while there is no living player. A blade collision with the living
 * player kills that player and halts the arm. Speeds and the start angle are stored both as editor
 * properties, in degrees, and as level XML, in radians, and the XML loader applies them to the
 * actors.
 */
namespace Flipper.GameObjects
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Linq;
    using Flipper.GameObjects.Characters;
    using Flipper.LevelLoading;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using UnleashedEngine2D;
    using UnleashedEngine2D.GameScene.Scene2D;
    using UnleashedEngine2D.Physics.PhsicsWrapper;

    public class RotatingSaw : CollidableGameObject
    {
        /// <summary>
        /// The key's text says "Linear", but it holds the blade's angular speed in degrees.
        /// </summary>
        private const string BladeAngularVelocityKey = "BladeLinearVelocity";
        private const string AngularVelocityKey = "AngularVelocity";
        private const string StartAngleKey = "StartAngle";

        /// <summary>
        /// The angle the arm returns to on Reset. It is set from import or XML, and in the XML
        /// loader also becomes the arm's first orientation.
        /// </summary>
        private float mStartAngle;

        private readonly int mStickSize = 128;
        /// <summary>
        /// The arm's configured angular speed in radians per second. Update reapplies it every
        /// frame while the player is alive, because a kill or a Reset sets the actor's speed to 0.
        /// </summary>
        private float mAngleVel;

        private string mTextureResourceName;
        private string mBaseTextureResourceName;

        private CollidableGameObject mBlade;

        public RotatingSaw(Vector2 position, string textureResourceName, string baseResourceName)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(baseResourceName), 2.0f, ActorType.Dynamic)
        {
            base.Actor.IgnoreGravity = true;
            base.Actor.CollisionEnabled = false;
            base.Actor.AngularVelocity = (float)(Math.PI * 0.25);
            mAngleVel = base.Actor.AngularVelocity;
            // The arm length comes from the numeric suffix of the base resource name: for example,
            // "RotatingSawStick128" gives 128. A name without an integer suffix makes int.Parse
            // throw.
            this.mStickSize = int.Parse(baseResourceName.Remove(0, "RotatingSawStick".Length));

            this.mBlade = new CollidableGameObject(position + new Vector2(0, 0),
                                           UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(textureResourceName), 1.0f, ActorType.Dynamic);
            this.mBlade.Actor.OnCollision += this.OnCollision;
            this.mBlade.Actor.IgnoreGravity = true;
            this.mBlade.Actor.AngularVelocity = (float)(Math.PI * 0.5);
            this.mTextureResourceName = textureResourceName;
            this.mBaseTextureResourceName = baseResourceName;
        }

        /// <summary>
        /// Attached to the blade's actor, so only blade contacts can kill. The current arm speed is
        /// saved before the arm is stopped, and Update restores it once a living player exists
        /// again.
        /// </summary>
        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            if (args.CollisionEventType == UeCollisionEventType.Colliding)
            {
                if (GameManager.Instance.PlayerChar != null && GameManager.Instance.PlayerChar.Actor == args.HitTarget.Actor && GameManager.Instance.PlayerChar.IsAlive)
                {
                    this.mAngleVel = base.Actor.AngularVelocity;
                    base.Actor.AngularVelocity = 0;
                    GameManager.Instance.PlayerChar.Die();
                }
            }
        }

        public override Vector2 Scale
        {
            get
            {
                return this.mBlade.Scale;
            }
            set
            {
                this.mBlade.Scale = value;
            }
        }

        public override void Destroy()
        {
            this.mBlade.Destroy();
            base.Destroy();
        }

        public override void SetLayer(UnleashedEngine2D.GameScene.MultiplePlaneSystem.UeLayer2D layer)
        {
            base.SetLayer(layer);
            mBlade.SetLayer(layer);
        }

        public override void SetOrientation(float orientation)
        {
            //Do nothing
        }

        public override void SetScale(Vector2 scale)
        {
            //Do nothing
        }

        /// <summary>
        /// Returns the arm to its start angle with zero speed and moves the blade to match. The
        /// next Update restores mAngleVel if the player is alive.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.Actor.Orientation = mStartAngle;
            this.Actor.AngularVelocity = 0;
            mBlade.SetPosition(Position + Vector2.Transform(new Vector2(0, -mStickSize), Matrix.CreateRotationZ(Actor.Orientation)), false);
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            ControllableChar playerChar = GameManager.Instance.PlayerChar;
            // With no player, or a dead one, the arm freezes and the blade is not repositioned or
            // recoloured this frame.
            if (playerChar == null || !playerChar.IsAlive)
            {
                Actor.AngularVelocity = 0;
                return;
            }

            Actor.AngularVelocity = mAngleVel;

            // Blade collisions are off in the editor, so editing a level cannot kill the player.
            mBlade.Actor.CollisionEnabled = !GameManager.Instance.InEditor;
            // The offset (0, -stick) is rotated by the arm's angle. With a stick of 128, angle 0
            // puts the blade 128 above the pivot, and angle pi/2 puts it at (128, 0), to the
            // right.
            mBlade.SetPosition(Position + Vector2.Transform(new Vector2(0, -mStickSize), Matrix.CreateRotationZ(Actor.Orientation)), false);
            mBlade.ColorToMultiply = this.ColorToMultiply;
        }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;


        /// <summary>
        /// Enabled is tied to the arm sprite's visibility.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return this.m2DObject.Visible;
            }
            set
            {
                this.m2DObject.Visible = value;
            }
        }

        public override int UpdateOrder
        {
            get
            {
                return 0;
            }
        }

        public override Dictionary<string, string> ExportProperties()
        {
            // This exports the arm's configured speed in mAngleVel, not its current speed, which is
            // 0 after a kill or a Reset.
            return new Dictionary<string, string>() { { AngularVelocityKey, MathHelper.ToDegrees(mAngleVel).ToString(CultureInfo.InvariantCulture) },
                { BladeAngularVelocityKey, MathHelper.ToDegrees(mBlade.Actor.AngularVelocity).ToString(CultureInfo.InvariantCulture) },
                { StartAngleKey, mStartAngle.ToString(CultureInfo.InvariantCulture) }};
        }

        /// <summary>
        /// Speeds arrive in degrees and are converted to radians. The start angle is stored
        /// unconverted and only takes effect at the next Reset.
        /// </summary>
        public override void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey(AngularVelocityKey))
            {
                Actor.AngularVelocity = MathHelper.ToRadians(float.Parse(properties[AngularVelocityKey], CultureInfo.InvariantCulture));
                mAngleVel = Actor.AngularVelocity;
            }
            if (properties.ContainsKey(BladeAngularVelocityKey))
            {
                mBlade.Actor.AngularVelocity = MathHelper.ToRadians(float.Parse(properties[BladeAngularVelocityKey], CultureInfo.InvariantCulture));
            }
            if (properties.ContainsKey(StartAngleKey))
            {
                mStartAngle = float.Parse(properties[StartAngleKey], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Unlike ExportProperties, the XML writes both angular speeds in radians, which is the
        /// unit InstantiateFromXmlElement reads back.
        /// </summary>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("texture", this.mTextureResourceName);
            objectNode.SetAttribute("baseTexture", this.mBaseTextureResourceName);
            objectNode.SetAttribute("angularVelocity", this.mAngleVel.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("bladeAngularVelocity", this.mBlade.Actor.AngularVelocity.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("startAngle", this.mStartAngle.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("bladeScale", LevelLoader.SerializeVector2(mBlade.Sprite.Scale));

            return true;
        }

        public static RotatingSaw InstantiateFromXmlElement(XElement element)
        {
            // Each optional attribute is parsed in its own try block, so a missing or malformed
            // value keeps its default: pi/4 for the arm, pi/2 for the blade, and 0 for the start
            // angle.
            var rotatingSaw = new RotatingSaw(LevelLoader.UnserializeVector2(element.Attribute("position").Value), element.Attribute("texture").Value, element.Attribute("baseTexture").Value);
            try
            {
                rotatingSaw.Actor.AngularVelocity = float.Parse(element.Attribute("angularVelocity").Value, CultureInfo.InvariantCulture);
                rotatingSaw.mAngleVel = rotatingSaw.Actor.AngularVelocity;
            }
            catch (Exception)
            {
            }
            try
            {
                rotatingSaw.mBlade.Actor.AngularVelocity = float.Parse(element.Attribute("bladeAngularVelocity").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {   
            }

            try
            {
                rotatingSaw.Actor.Orientation = rotatingSaw.mStartAngle = float.Parse(element.Attribute("startAngle").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {   
            }

            ParentUnserialize(element, rotatingSaw);
            // bladeScale is required, and is applied after ParentUnserialize. The blade's
            // collision shape is then rebuilt from half the blade sprite's width.
            rotatingSaw.mBlade.Sprite.Scale = LevelLoader.UnserializeVector2(element.Attribute("bladeScale").Value);
            rotatingSaw.mBlade.Actor.ReplaceShape(rotatingSaw.mBlade.Sprite.Width * 0.5f, 0, Vector2.Zero);

            return rotatingSaw;
        }
    }
}
