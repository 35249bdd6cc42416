/*
 * Simulates a spider hanging from a swinging thread: this object draws the thread, and a second
 * collidable object, mSpider, draws the spider at the end of it. Reset places the spider at the
 * start angle. Each Update integrates the pendulum equation, moves mSpider to the thread's end,
 * turns the thread to match, and switches between four sprite-sheet animations by swing direction
 * and side. Only mSpider raises collisions, and touching a living player kills them. Angular
 * speed, start angle and length are exchanged with the editor and with level XML.
 */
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
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    public class Spider : CollidableGameObject
    {
        /// <summary>
        /// The four sheets are loaded once per type, when the class is first used, and each
        /// instance builds its own animated sprites from them.
        /// </summary>
        private static readonly SpriteSheet SpiderLeftCenterLeftSpriteSheet =
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("SpiderLeft-CenterLeft");

        private static readonly SpriteSheet SpiderLeftRightCenterSpriteSheet =
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("SpiderLeft-RightCenter");

        private static readonly SpriteSheet SpiderRightCenterRightSpriteSheet =
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("SpiderRight-CenterRight");

        private static readonly SpriteSheet SpiderRightLeftCenterSpriteSheet =
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("SpiderRight-LeftCenter");

        private const string AngularVelocityKey = "AngularVelocity";
        private const string StartAngleKey = "StartAngle";
        private const string LengthKey = "Length";

        /// <summary>
        /// Kept only so EditorSerialize can write the "texture" attribute that
        /// InstantiateFromXmlElement reads back.
        /// </summary>
        private string mTextureResourceName;
        
        /// <summary>
        /// Scales simulated time in Update, not the angle directly. It also sets the animation
        /// frame rate at Reset to twice this value, so 16 gives 32 frames per second.
        /// </summary>
        private float mVelocity = 16f;
        /// <summary>
        /// Current swing angle in radians. 0 places the spider straight along +Y from Position, and
        /// positive angles place it toward +X.
        /// </summary>
        private float mAngle;
        private float mAngleAccel;
        private float mAngleVelocity;
        /// <summary>
        /// Start angle in degrees, converted to radians in Reset. mStartAngle is read only there,
        /// so a new value takes effect on the next Reset.
        /// </summary>
        private float mStartAngle = 80f;
        /// <summary>
        /// True while the angle is decreasing. Update uses it to choose which animation pair is
        /// active.
        /// </summary>
        private bool mGoingLeft = true;
        /// <summary>
        /// Pendulum length in the same units as Position. It sets both the distance to mSpider and
        /// the thread sprite's vertical scale.
        /// </summary>
        private float mLength = 280f;

        private readonly UeAnimatedSprite mSpiderLeftCenterLeftAnimation;
        private readonly UeAnimatedSprite mSpiderLeftRightCenterAnimation;
        private readonly UeAnimatedSprite mSpiderRightCenterRightAnimation;
        private readonly UeAnimatedSprite mSpiderRightLeftCenterAnimation;

        /// <summary>
        /// Separate game object that draws and collides as the spider body. This instance creates
        /// it, forwards layer, scale and tint to it, and destroys it.
        /// </summary>
        private CollidableGameObject mSpider;

        #region Properties

        private float Length
        {
            get { return mLength; }
            set
            {
                mLength = value;
                // The thread stretches with the length: 280 gives a vertical scale of 280*2/250 =
                // 2.24, and 125 gives 1.
                Sprite.Scale = new Vector2(1, mLength*2/250);
            }
        }

        /// <summary>
        /// Scale is redirected to the spider body, so reading or writing it never touches the
        /// thread sprite, whose scale is driven by Length.
        /// </summary>
        public override Vector2 Scale
        {
            get { return mSpider.Scale; }
            set { mSpider.Scale = value; }
        }

        #endregion

        public Spider(Vector2 position, string textureResourceName)
            : base(position,
                UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(textureResourceName),
                2,
                ActorType.Kinematic
                )
        {
            // Constructor custom pentru ca se utilizeaza mai multe animatii ca sa imite un singur obiect

            Actor.IgnoreGravity = true;
            // The thread has no collisions; hits are detected only on mSpider's actor, which
            // OnCollision listens to.
            Actor.CollisionEnabled = false;

            // mAngle is still 0 here, so the thread starts at orientation Pi.
            Actor.Orientation = MathHelper.Pi - mAngle;
            
            // Each animation starts hidden on the thread's layer with a centred pivot; Update
            // hands one of them to mSpider through SwitchAnimation.
            mSpiderLeftCenterLeftAnimation = UeAnimatedSprite.CreateSpriteSheet(SpiderLeftCenterLeftSpriteSheet, false);
            mSpiderLeftCenterLeftAnimation.Layer = m2DObject.Layer;
            mSpiderLeftCenterLeftAnimation.Visible = false;
            mSpiderLeftCenterLeftAnimation.CenterPivot();

            mSpiderLeftRightCenterAnimation = UeAnimatedSprite.CreateSpriteSheet(SpiderLeftRightCenterSpriteSheet, false);
            mSpiderLeftRightCenterAnimation.Layer = m2DObject.Layer;
            mSpiderLeftRightCenterAnimation.Visible = false;
            mSpiderLeftRightCenterAnimation.CenterPivot();

            mSpiderRightCenterRightAnimation = UeAnimatedSprite.CreateSpriteSheet(SpiderRightCenterRightSpriteSheet, false);
            mSpiderRightCenterRightAnimation.Layer = m2DObject.Layer;
            mSpiderRightCenterRightAnimation.Visible = false;
            mSpiderRightCenterRightAnimation.CenterPivot();

            mSpiderRightLeftCenterAnimation = UeAnimatedSprite.CreateSpriteSheet(SpiderRightLeftCenterSpriteSheet, false);
            mSpiderRightLeftCenterAnimation.Layer = m2DObject.Layer;
            mSpiderRightLeftCenterAnimation.Visible = false;
            mSpiderRightLeftCenterAnimation.CenterPivot();

            mSpider = new CollidableGameObject(position,
                SpiderLeftRightCenterSpriteSheet,
                false,
                50,
                1,
                Vector2.Zero,
                ActorType.Kinematic);
            // Collision for the spider body is switched on and off each frame in Update, depending
            // on whether the editor is active.
            mSpider.Actor.OnCollision += OnCollision;
            mSpider.Actor.IgnoreGravity = true;

            mTextureResourceName = textureResourceName;
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            // Kills the player only on a Colliding event with the current player's own actor while
            // that player is alive, so repeated contacts do not call Die again after death.
            if(args.CollisionEventType == UeCollisionEventType.Colliding
                && GameManager.Instance.PlayerChar != null
                && GameManager.Instance.PlayerChar.Actor == args.HitTarget.Actor
                && GameManager.Instance.PlayerChar.IsAlive)
            {
                GameManager.Instance.PlayerChar.Die();
            }
        }

        public override void Destroy()
        {
            // mSpider is a separate object, so it has to be destroyed here; base.Destroy only
            // handles this object.
            mSpider.Destroy();
            base.Destroy();
        }

        #region Layer-related overrides

        public override void SetLayer(UeLayer2D layer)
        {
            base.SetLayer(layer);
            mSpider.SetLayer(layer);
        }

        /// <summary>
        /// Orientation is driven only by the swing angle in Update, so outside calls are ignored.
        /// </summary>
        public override void SetOrientation(float orientation)
        {
            // Doesn't allow orientation to be changed.
        }

        public override void SetScale(Vector2 scale)
        {
            // Doesn't allow scale to be changed.
        }

        #endregion

        #region Overrides of GameObjectBase

        public override void Reset()
        {
            base.Reset();
            // Uses mAngle as it stands before the lines below recompute it. The next Update sets
            // the orientation again from the new angle.
            Actor.Orientation = MathHelper.Pi - mAngle;

            // For example, the default 80 degrees becomes about 1.396 radians. With zero velocity,
            // the swing starts from rest at that angle.
            mAngle = MathHelper.ToRadians(mStartAngle);
            mAngleVelocity = 0;
            mAngleAccel = 0;
            mGoingLeft = true;
            // Starts every run in the left-moving state, to match mGoingLeft = true.
            mSpider.SwitchAnimation(mSpiderLeftRightCenterAnimation);
            Sprite.Scale = new Vector2(1, mLength*2/250);
            // Places the spider at the end of the thread: 80 degrees and length 280 give about
            // (+275.7, +48.6) from Position.
            mSpider.SetPosition(new Vector2((float) (Position.X + (float) (Math.Sin(mAngle)*mLength)),
                (float) (Position.Y + (float) (Math.Cos(mAngle)*mLength))), false);

            // The (int) cast truncates: an angular speed of 2.7 gives 5 frames per second.
            int framesPerSecond = (int) (2*mVelocity);
            mSpiderLeftCenterLeftAnimation.FramesPerSecond = framesPerSecond;
            mSpiderLeftRightCenterAnimation.FramesPerSecond = framesPerSecond;
            mSpiderRightCenterRightAnimation.FramesPerSecond = framesPerSecond;
            mSpiderRightLeftCenterAnimation.FramesPerSecond = framesPerSecond;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            var player = GameManager.Instance.PlayerChar;
            // While a player exists and is dead, the swing, animations and collision toggle all
            // stay frozen. With no player at all, the update continues.
            if (player != null &&
                !player.IsAlive)
            {
                // Dead player, no update.
                return;
            }

            // Set every frame, so collisions go off while the editor is active and come back once
            // it is left.
            mSpider.Actor.CollisionEnabled = !GameManager.Instance.InEditor;
            // Elapsed milliseconds are turned into scaled seconds. A 16 ms frame at mVelocity 16
            // gives 0.016*16 = 0.256 units of simulated time.
            float timeSeconds = (gameTime.ElapsedGameTime.Milliseconds)*0.001f*mVelocity;

            // Pendulum equation: angular acceleration = -g/L * sin(angle). With L = 280 and an
            // angle of 1.396 rad, this gives about -0.0345.
            mAngleAccel = -9.81f/mLength*(float) Math.Sin(mAngle);
            // The velocity is updated first and the angle then moves with that new velocity
            // (semi-implicit Euler). Swapping these two lines changes the integration scheme.
            mAngleVelocity += mAngleAccel*timeSeconds;
            mAngle += mAngleVelocity*timeSeconds;
            // Same end-of-thread formula as in Reset, so the spider follows the new angle.
            mSpider.SetPosition(new Vector2((float) (Position.X + (float) (Math.Sin(mAngle)*mLength)),
                (float) (Position.Y + (float) (Math.Cos(mAngle)*mLength))), false);
            // The thread's tint is copied to the body each frame, so effects applied to this
            // object show on the spider too.
            mSpider.ColorToMultiply = ColorToMultiply;

            // Two transitions per direction: a reversal of velocity flips the direction and its
            // animation, and crossing angle 0 swaps to the far-side animation of the same
            // direction. The GetSceneNode checks stop the far-side animation from being restarted
            // every frame.
            if (mGoingLeft)
            {
                // A positive velocity while going left means the swing has passed its left end and
                // turned back.
                if (mAngleVelocity > 0)
                {
                    mSpider.SwitchAnimation(mSpiderRightLeftCenterAnimation);
                    mGoingLeft = false;
                }
                else if (mAngle < 0 && mSpider.GetSceneNode() != mSpiderLeftCenterLeftAnimation)
                {
                    mSpider.SwitchAnimation(mSpiderLeftCenterLeftAnimation);
                }
            }
            else
            {
                // A negative velocity while going right means the swing has passed its right end
                // and turned back.
                if (mAngleVelocity < 0)
                {
                    mSpider.SwitchAnimation(mSpiderLeftRightCenterAnimation);
                    mGoingLeft = true;
                }
                else if (mAngle > 0 && mSpider.GetSceneNode() != mSpiderRightCenterRightAnimation)
                {
                    mSpider.SwitchAnimation(mSpiderRightCenterRightAnimation);
                }
            }
            // Keeps the thread sprite aimed at the spider; Pi - angle turns it so it lies along
            // the line to mSpider.
            Actor.Orientation = MathHelper.Pi - mAngle;
        }

        #endregion

        #region Overrides of Ue2DSceneNode

        /// <summary>
        /// Enabled is read and written as the visibility of the thread's 2D object.
        /// </summary>
        public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        /// <summary>
        /// Always reports update order 0.
        /// </summary>
        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;

        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region Overrides of IEditorSerializable

        /// <summary>
        /// All three values are written with the invariant culture so ImportProperties can parse
        /// them back on any machine.
        /// </summary>
        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>
            {
                {
                    AngularVelocityKey,
                    mVelocity.ToString(CultureInfo.InvariantCulture)
                },
                {
                    StartAngleKey,
                    mStartAngle.ToString(CultureInfo.InvariantCulture)
                },
                {
                    LengthKey,
                    mLength.ToString(CultureInfo.InvariantCulture)
                }
            };
        }

        public override void ImportProperties(Dictionary<string, string> properties)
        {
            if (properties.ContainsKey(AngularVelocityKey))
            {
                // mVelocity affects motion from the next Update, but the animation frame rate
                // changes only at the next Reset.
                mVelocity = float.Parse(properties[AngularVelocityKey], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey(StartAngleKey))
            {
                mStartAngle = float.Parse(properties[StartAngleKey], CultureInfo.InvariantCulture);
            }
            if (properties.ContainsKey(LengthKey))
            {
                // Assigned through Length so the thread's sprite scale is recalculated at once.
                Length = float.Parse(properties[LengthKey], CultureInfo.InvariantCulture);
            }
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            objectNode.SetAttribute("texture", mTextureResourceName);
            objectNode.SetAttribute("angularVelocity", mVelocity.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("startAngle", mStartAngle.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("length", mLength.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        #endregion

        public static Spider InstantiateFromXmlElement(XElement element)
        {
            var spider = new Spider(
                LevelLoader.UnserializeVector2(element.Attribute("position").Value),
                element.Attribute("texture").Value);
            // Each attribute is parsed in its own try block, so a missing or malformed one keeps
            // its field default (16, 80 or 280) without affecting the others.
            try
            {
                spider.mVelocity = float.Parse(element.Attribute("angularVelocity").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            try
            {
                // The parsed value goes into both mStartAngle and the actor's orientation. Reset
                // later replaces the orientation using the swing angle.
                spider.Actor.Orientation = spider.mStartAngle =
                    float.Parse(element.Attribute("startAngle").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            try
            {
                spider.Length = float.Parse(element.Attribute("length").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
            }
            // Applied after the spider-specific attributes so the shared base-class fields from
            // the element are set on the finished spider.
            ParentUnserialize(element, spider);
            return spider;
        }
    }
}
