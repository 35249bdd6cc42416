using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics;
using UnleashedEngine2D.Physics.PhsicsWrapper;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;

namespace Flipper.GameObjects.Enemies
{
    public class ShooterBoy : CollidableGameObject
    {
        /// <summary>
        /// The values that represent the state that this shooter boy is in: 
        /// Idle
        /// Attacking
        /// </summary>
        private enum ShooterBoyState
        {
            Idle,
            Attacking
        }

        private readonly Vector2 HeadOffset = new Vector2(0.0f, -46.0f);
        private readonly Vector2 WeaponOffset = new Vector2(47.5f, 0.0f);
        private const float TimeBetweenBullets = 1.5f;

        /// <summary>
        /// The current state that this object is in
        /// </summary>
        private ShooterBoyState mState;
        /// <summary>
        /// The head sprite that is currently shown
        /// </summary>
        private UeSprite mCurrentHeadSprite;
        /// <summary>
        /// The time left until the next bullet is shot.
        /// </summary>
        private float mTimeUntilNextBullet = TimeBetweenBullets;
        /// <summary>
        /// The PhysicsSystem that will control the movements and collisions of the child objects of this class
        /// </summary>
        private UePxPhysicsSystemFp mPhysicsSystem;
        /// <summary>
        /// If the player has been seen by this shooter boy
        /// </summary>
        private bool mSeenPlayer;

        /// <summary>
        /// The sprite when he is not aiming at the player
        /// </summary>
        private UeSprite mNeutralHeadSprite;
        /// <summary>
        /// The sprite when he points left
        /// </summary>
        private UeSprite mLeftHeadSprite;
        /// <summary>
        /// The sprite when he points right
        /// </summary>
        private UeSprite mRightHeadSprite;

        /// <summary>
        /// The index in the array of Bullet where the next free bullet is
        /// </summary>
        private int mNextFreeBullet = 0;

        /// <summary>
        /// These ten bullets are created once in the constructor and reused. They are never
        /// allocated per shot.
        /// </summary>
        private Bullet[] mBullets;

        /// <summary>
        /// Main public constructor, sets the position of the Object and the Texture of the body
        /// </summary>
        /// <param name="position"></param>
        public ShooterBoy(Vector2 position)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("ShooterBoy-Body"), 2.0f,
                Vector2.Zero, ActorType.Static)
        {
            // Sets the collision handleer of the Actor UePhysicsActor (which is in the base class of this class)
            Actor.OnCollision += this.OnCollision;

            // Sets up the head sprites of this object and its looking directions
            mNeutralHeadSprite = new UeSprite(UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("ShooterBoy-HeadNeutral"));
            mNeutralHeadSprite.CenterPivot();
            mNeutralHeadSprite.Layer = Layer;
            mNeutralHeadSprite.Visible = true;

            mLeftHeadSprite = new UeSprite(UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("ShooterBoy-HeadLeft"));
            mLeftHeadSprite.CenterPivot();
            mLeftHeadSprite.Layer = Layer;
            mLeftHeadSprite.Visible = false;

            mRightHeadSprite = new UeSprite(UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>("ShooterBoy-HeadRight"));
            mRightHeadSprite.CenterPivot();
            mRightHeadSprite.Layer = Layer;
            mRightHeadSprite.Visible = false;

            mCurrentHeadSprite = mNeutralHeadSprite;

            // Gets the current physics system of the UnleashedEngine (which is Farseer)
            mPhysicsSystem = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem;

            //Initializes the array of Bullet
            mBullets = new Bullet[10];

            for (int i = 0; i < mBullets.Length; ++i)
            {
                // Every bullet in the pool uses the same texture and the same 8.0 value.
                mBullets[i] = new Bullet("ShooterBoy-Bullet", 8.0f, false);
            }
        }

        /// <summary>
        /// Resets the ShooterBoy to its default values
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            mState = ShooterBoyState.Idle;

            // Sets the default sprite
            if (mCurrentHeadSprite != mNeutralHeadSprite)
                mCurrentHeadSprite.Visible = false;

            mCurrentHeadSprite = mNeutralHeadSprite;
            mCurrentHeadSprite.Visible = true;

            // Rewinding the ring and parking every bullet means a restarted level begins with no
            // shots in flight.
            mNextFreeBullet = 0;
            mTimeUntilNextBullet = TimeBetweenBullets;
            foreach (Bullet bullet in mBullets)
            {
                bullet.Visible = false;
                bullet.SetVelocity(Vector2.Zero);
                bullet.Layer = Layer;
            }
        }

        /// <summary>
        /// Destroys the ShooterBoy
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            mLeftHeadSprite.Layer = null;
            mRightHeadSprite.Layer = null;
            mNeutralHeadSprite.Layer = null;

            foreach (Bullet bullet in mBullets)
            {
                bullet.Destroy();
            }
        }

        /// <summary>
        /// Sets the layer of the ShooterBoy
        /// </summary>
        /// <param name="layer">The layer to set</param>
        public override void SetLayer(UeLayer2D layer)
        {
            mNeutralHeadSprite.Layer = layer;
            mLeftHeadSprite.Layer = layer;
            mRightHeadSprite.Layer = layer;
            foreach (Bullet b in mBullets)
            {
                if (b != null)
                {
                    // Bullets take the object's Layer here, not the layer that was passed in.
                    b.Layer = Layer;
                }
            }
        }

        /// <summary>
        /// Handles the collision logic of this Object
        /// </summary>
        /// <param name="o">The object that raised the event</param>
        /// <param name="args">The UeCollisionEventArgs</param>
        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            // Gets the object the actor in UeCollisionEventArgs belongs to, if it belongs somewhere
            CollidableGameObject u = GetActorObject(args.HitTarget.Actor);
            // Any ControllableChar that touches the body kills the player from GameManager, not
            // necessarily the actor that collided.
            if (u != null && u is ControllableChar)
            {
                // Kills the PlayerChar if it collides with us
                GameManager.Instance.PlayerChar.Die();
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Only the current head follows the body. Hidden heads get the position copied in
            // SwitchSprite when they are shown.
            mCurrentHeadSprite.Position = Position + HeadOffset;
            // Collisions are off while in the editor, so the player is not killed while the level
            // is being placed.
            Actor.CollisionEnabled = !GameManager.Instance.InEditor;
            ControllableChar player = GameManager.Instance.PlayerChar;
            if (!GameManager.Instance.InEditor && player != null && !player.Dead)
            {
                // Perfoms the shooting logic of the Object
                switch (mState)
                {
                    case ShooterBoyState.Idle:
                        // The flag is set to true before the raycast, so if the ray reports no hit
                        // at all, the player still counts as seen.
                        mSeenPlayer = true;
                        // Checks wether the player is seeable
                        mPhysicsSystem.Raycast(Position + new Vector2(0, -60), player.Position, LightOfSightCallback);
                        // Only the horizontal distance is checked, so a player 1920 units away on
                        // X is in range no matter how far above or below they stand.
                        if (MathHelper.Distance(player.Position.X, Position.X) <= (15 * 128) && mSeenPlayer)
                        {
                            //Starts attacking when the player is seeable and inside a certain range
                            mState = ShooterBoyState.Attacking;
                            // The timer restarts on entry, so the first bullet leaves 1.5 s after
                            // the player is spotted rather than at once.
                            mTimeUntilNextBullet = TimeBetweenBullets;
                        }
                        break;

                    case ShooterBoyState.Attacking:
                        mSeenPlayer = true;
                        // Checks wether the player is seeable
                        mPhysicsSystem.Raycast(Position + new Vector2(0, -60), player.Position, LightOfSightCallback);
                        // Leaving needs the player beyond 15 * 96 = 1440 units, a shorter distance
                        // than the 15 * 128 = 1920 units needed to enter, so a player between 1440
                        // and 1920 units away is not attacked yet stops an attack already running.
                        if (MathHelper.Distance(player.Position.X, Position.X) > (15 * 96) || !mSeenPlayer)
                        {
                            //Stops attacking when the player is out of sight or out of range
                            mState = ShooterBoyState.Idle;
                            SwitchSprite(mNeutralHeadSprite);

                            break;
                        }
                        else
                        {
                            //Changes the Sprite of the head so the head is always pointing the player
                            if (player.Position.X < this.Position.X)
                                SwitchSprite(mLeftHeadSprite);
                            else
                                SwitchSprite(mRightHeadSprite);
                        }

                        // Gets the normal vector between the player's position and this object
                        Vector2 normal = Position - player.Position;
                        normal.Normalize();

                        // Sets the rotation of the head so its always pointing the player
                        mCurrentHeadSprite.Orientation = (float)Math.Atan(normal.Y / normal.X);

                        // Checks if it's time to shoot the next Bullet
                        mTimeUntilNextBullet -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // At most one bullet is fired per frame, even if a long frame overshoots
                        // the interval by more than 1.5 s.
                        if (mTimeUntilNextBullet <= 0.0f)
                        {
                            //Resets the timer until the next bullet
                            mTimeUntilNextBullet = TimeBetweenBullets;

                            //Calculates the world's position where the bullet will be instantiated and the direction it will travel
                            Vector2 bulletSpawnPosition = mCurrentHeadSprite.Position + Vector2.Transform((player.Position.X < Position.X) ? -WeaponOffset : WeaponOffset, Matrix.CreateRotationZ(mCurrentHeadSprite.Orientation));
            
                            // The direction is measured from the neutral head sprite. That sprite
                            // only moves through SwitchSprite, so its position can differ from the
                            // current head position.
                            Vector2 bulletDirection = player.Position - mNeutralHeadSprite.Position;
                            // If the player stands exactly on that point, the vector is zero and
                            // Normalize gives NaN components.
                            bulletDirection.Normalize();

                            //Shoots a bullet
                            mBullets[mNextFreeBullet++].Shoot(
                                position: bulletSpawnPosition,
                                dir: bulletDirection
                            );

                            //If the mNextFreeBullet is bigger than the length of the array of Bullet, the sets it to 0
                            if (mNextFreeBullet >= mBullets.Length)
                            {
                                mNextFreeBullet = 0;
                            }
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The callback function of the raycasting the Boy performs
        /// </summary>
        /// <param name="sender">Object that called the event</param>
        /// <param name="args">Arguments of the event</param>
        private void LightOfSightCallback(object sender, RayCastResultEventArgs args)
        {
            //Determines if the thing the raycast hits is seeable to the Boy
            mSeenPlayer = false;
            CollidableGameObject u = GetActorObject(args.Actor);
            if (u != null && u is ControllableChar)
            {
                mSeenPlayer = true;
            }
        }

        /// <summary>
        /// Switches the sprite in the boy's head
        /// </summary>
        /// <param name="newSprite">The sprite we want to switch to</param>
        private void SwitchSprite(UeSprite newSprite)
        {
            if (mCurrentHeadSprite != newSprite)
            {
                mCurrentHeadSprite.Visible = false;
                newSprite.Position = mCurrentHeadSprite.Position;
                // The new sprite inherits position and layer before it becomes visible, so it
                // never draws for a frame at a stale place.
                newSprite.Layer = mCurrentHeadSprite.Layer;

                mCurrentHeadSprite = newSprite;
                mCurrentHeadSprite.Visible = true;
            }
        }

        /// <summary>
        /// Only the base data is written here. There is nothing of ShooterBoy's own to save.
        /// </summary>
        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            return true;
        }

        //Methods from CollidableGameObject
        #region CollidableGameObject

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

        public override int UpdateOrder
        {
            get
            {
                return 0;
            }
        }

        #region EventHandlers

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #endregion

        /// <summary>
        /// Instantiates a ShooterBoy from a given XML element
        /// </summary>
        /// <param name="element">The element with all the data of this object</param>
        /// <returns></returns>
        public static ShooterBoy InstantiateFromXmlElement(XElement element)
        {
            // Only the position is read here. The remaining shared properties are applied by
            // ParentUnserialize.
            ShooterBoy flags = new ShooterBoy(
                      LevelLoader.UnserializeVector2(element.Attribute("position").Value));

            CollidableGameObject.ParentUnserialize(element, flags);

            return flags;
        }
    }
}
