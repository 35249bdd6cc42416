/*
 * Drives a bat enemy through a per-frame state machine: it rests at its start point, wakes when
 * the player comes within a horizontal range, and dives at a fixed velocity when the player comes
 * closer. When the dive hits a Wall, it plays a stop animation, flies back up to its start height,
 * plays a settling animation and rests again. Update handles the distance-driven transitions,
 * while OnCollision and two animation-end handlers handle the rest. Every state change goes with a
 * SwitchAnimation call. The four tunables come from XML or from the editor's property dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;




namespace Flipper.GameObjects.Enemies
{
    public class Bat : CollidableGameObject
    {        
        
        /// <summary>
        /// Keys of the editor property dictionary; they differ from the XML attribute names used by
        /// EditorSerialize and InstantiateFromXmlElement.
        /// </summary>
        protected const string AttackingVelocityKey = "Attack velocity";
        protected const string GoingBackVelocityKey = "Return to idle velocity";
        protected const string AwakeDetectionDistanceKey = "Awake distance detection";
        protected const string AttackDetectionDistanceKey = "Attack distance detection";
        private enum BatState // Estados de animacion del Bat
        {
            Idle,
            Awake,
            Attacking,
            Stopped,
            GoingBack,
            ToRest
        }

        /// <summary>
        /// Static initializers run before the first Bat is created, so the engine's resource
        /// manager must already hold these sheets by then.
        /// </summary>
        private static SpriteSheet BatIdleSpriteSheet = UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Bat-Idle");
        private static SpriteSheet BatAwakeSpriteSheet = UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Bat-Awake");
        private static SpriteSheet BatAttackSpriteSheet = UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Bat-Attack");
        private static SpriteSheet BatStopSpriteSheet = UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Bat-Stop");
        private static SpriteSheet BatFlySpriteSheet = UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Bat-Fly");
        private static SpriteSheet BatToRestSpriteSheet = UnleashedEngine2D.UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Bat-ToRest");

        /// <summary>
        /// Defaults used when neither ImportProperties nor the XML supplies a value; the attack
        /// moves toward larger Y and the return toward smaller Y.
        /// </summary>
        private Vector2 mAttackingVelocity = new Vector2( 0, 15.0f);
        private Vector2 mGoingBackVelocity = new Vector2(0, -7f);
        
        /// <summary>
        /// Half-widths of the horizontal detection bands centered on the bat's current X; only X is
        /// compared, never the player's height.
        /// </summary>
        private float mAwakeDetectionDistance = 350.0f;
        private float mAttackDetectionDistance = 100.0f;

        /// <summary>
        /// Starts as Idle by default; Stopped and ToRest have no case in Update and are left only
        /// through the animation-end handlers.
        /// </summary>
        private BatState mState;

        UeAnimatedSprite mBatIdleAnimation;
        UeAnimatedSprite mBatAwakeAnimation;
        UeAnimatedSprite mBatAttackAnimation;
        UeAnimatedSprite mBatStopAnimation;
        UeAnimatedSprite mBatFlyAnimation;
        UeAnimatedSprite mBatToRestAnimation;

        
        public Bat(Vector2 position)
            : base(position, BatIdleSpriteSheet, true, 50, 110, 2.0f, Vector2.Zero, ActorType.Dynamic)
        {
            Actor.OnCollision += OnCollision;


            Actor.IgnoreGravity = true;
            Actor.FixedRotation = true;

            // The base class built its sprite from the idle sheet, so that object becomes the idle
            // animation rather than creating a second one.
            mBatIdleAnimation = (UeAnimatedSprite)m2DObject;
            
            // Each extra animation starts hidden, on the base sprite's layer and with a centered
            // pivot so it lines up with the idle sprite.
            mBatAwakeAnimation = UeAnimatedSprite.CreateSpriteSheet(BatAwakeSpriteSheet,false);
            mBatAwakeAnimation.Layer = m2DObject.Layer;
            mBatAwakeAnimation.Visible = false;
            mBatAwakeAnimation.CenterPivot();

            mBatAttackAnimation = UeAnimatedSprite.CreateSpriteSheet(BatAttackSpriteSheet, true);
            mBatAttackAnimation.Layer = m2DObject.Layer;
            mBatAttackAnimation.Visible = false;
            mBatAttackAnimation.CenterPivot();

            mBatStopAnimation = UeAnimatedSprite.CreateSpriteSheet(BatStopSpriteSheet, false);
            mBatStopAnimation.Layer = m2DObject.Layer;
            mBatStopAnimation.Visible = false;
            mBatStopAnimation.CenterPivot();
            // The end of the stop animation is the only way out of Stopped.
            mBatStopAnimation.OnAnimationEnded += mBatStopAnimation_OnAnimationEnded;


            mBatFlyAnimation = UeAnimatedSprite.CreateSpriteSheet(BatFlySpriteSheet, true);
            mBatFlyAnimation.Layer = m2DObject.Layer;
            mBatFlyAnimation.Visible = false;
            mBatFlyAnimation.CenterPivot();

            mBatToRestAnimation = UeAnimatedSprite.CreateSpriteSheet(BatToRestSpriteSheet, false);
            mBatToRestAnimation.Layer = m2DObject.Layer;
            mBatToRestAnimation.Visible = false;
            mBatToRestAnimation.CenterPivot();
            // The end of the settling animation is the only way out of ToRest.
            mBatToRestAnimation.OnAnimationEnded += mBatToRestAnimation_OnAnimationEnded;

            
        }

        void mBatToRestAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            mState = BatState.Idle;
            SwitchAnimation(mBatIdleAnimation);
        }       
                
        void mBatStopAnimation_OnAnimationEnded(object sender, EventArgs e)
        {
            mState = BatState.GoingBack;
            SwitchAnimation(mBatFlyAnimation);
        }

        public override void Reset()
        {
            base.Reset();
            mState = BatState.Idle;
            SwitchAnimation(mBatIdleAnimation);
        }


        /// <summary>
        /// A wall contact matters only during an attack; other states ignore it, so the bat can
        /// touch walls while idle or returning.
        /// </summary>
        void OnCollision(object o, UeCollisionEventArgs args)
        {
            //Si el personaje tocado es la pared, dejo de atacar
            if (args.CollisionEventType == UeCollisionEventType.Colliding)
            {
                var gameObject = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
                if (gameObject != null && gameObject is Wall)
                {
                    if (mState == BatState.Attacking)
                    {
                        mState = BatState.Stopped;
                        //frenar y cambiar a animacion de freno
                        SwitchAnimation(mBatStopAnimation);
                    }

                }
            }
            else if (args.CollisionEventType == UeCollisionEventType.CollisionEnd)
            {

                var gameObject = CollidableGameObject.GetActorObject(args.HitTarget.Actor);
                // A contact with a ControllableChar kills the player only once the two separate,
                // not on first touch; it kills GameManager's PlayerChar rather than the collided
                // object.
                if (gameObject != null && gameObject is ControllableChar)
                {
                    if (GameManager.Instance.PlayerChar.IsAlive)
                        GameManager.Instance.PlayerChar.Die();
                }

            }
        }

        public override void Update(GameTime gameTime)
        {           
            base.Update(gameTime);
            // In the editor, collisions are turned off and the bat is held still, so placing it
            // neither kills the player nor starts a dive.
            Actor.CollisionEnabled = !GameManager.Instance.InEditor;
            if (GameManager.Instance.InEditor)
            {
                Actor.LinearVelocity = Vector2.Zero;
                return;
            }

            ControllableChar player = GameManager.Instance.PlayerChar;
            // Example: bat at X=1000 with the defaults gives an awake band of 650..1350 and an
            // attack band of 900..1100, both inclusive.
            float leftAwakeMax = this.Position.X - mAwakeDetectionDistance;
            float rightAwakeMax = this.Position.X + mAwakeDetectionDistance;
            float leftattackMax = this.Position.X - mAttackDetectionDistance;
            float rightattackMax = this.Position.X + mAttackDetectionDistance;

            switch (mState)
            {
                case BatState.Idle:
                    //Si no estamos atacando, esperamos que el jugador se acerque hasta cierto rango
                    //si se acerca demasiado, atacamos
                    // Si se acerca hasta cierto rango despertamos
                    Actor.LinearVelocity = Vector2.Zero;

                    if (player != null &&!player.Dead) 
                    {
                        // The attack band is checked first because it lies inside the awake band;
                        // a player at X=1050 attacks directly, one at X=1200 only wakes the bat.
                        if (player.Position.X >= leftattackMax && player.Position.X <= rightattackMax)
                        {
                             mState = BatState.Attacking;
                             SwitchAnimation(mBatAttackAnimation);
                        }
                        else if (player.Position.X >= leftAwakeMax && player.Position.X <= rightAwakeMax)
                        {
                            mState = BatState.Awake;
                            SwitchAnimation(mBatAwakeAnimation);
                        }
                                                
                    }
                    break;


                case BatState.Awake:
                    // Between the two bands the bat stays awake; at X=1400 it goes back to Idle,
                    // and at X=950 it attacks.
                    if (player != null && !player.Dead)
                    {
                        if (player.Position.X >= leftattackMax && player.Position.X <= rightattackMax)
                        {
                            mState = BatState.Attacking;
                            SwitchAnimation(mBatAttackAnimation);
                        }
                        else if (player.Position.X < leftAwakeMax || player.Position.X > rightAwakeMax)
                        {
                            mState = BatState.Idle;
                            SwitchAnimation(mBatIdleAnimation);
                        }
                    }

                    break;

                case BatState.Attacking:
                    // Velocity is reapplied every frame until a wall collision switches the state
                    // to Stopped.
                    Actor.LinearVelocity = mAttackingVelocity;
                    break;

                case BatState.GoingBack:
                    // The bat returns to rest once its Y is back at or past the start height;
                    // otherwise it keeps climbing at the return velocity.
                    if (this.Position.Y <= this.StartPosition.Y)
                    {
                        mState = BatState.ToRest;
                        SwitchAnimation(mBatToRestAnimation);
                        Actor.LinearVelocity = Vector2.Zero;
                    }
                    else
                    {
                        Actor.LinearVelocity = mGoingBackVelocity;
                 
                    }
                    break;

                    
            }

        }

        /// <summary>
        /// Writes full vectors and plain distances under attribute names that
        /// InstantiateFromXmlElement reads back, after the base fields.
        /// </summary>
        public override bool EditorSerialize(System.Xml.XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);
            
            objectNode.SetAttribute("attackingVelocity",
                                    LevelLoader.SerializeVector2(mAttackingVelocity));
            objectNode.SetAttribute("goingBackVelocity",
                                    LevelLoader.SerializeVector2(mGoingBackVelocity));
            
            objectNode.SetAttribute("attackingDetectionDistance",
                                    mAttackDetectionDistance.ToString(CultureInfo.InvariantCulture));
            objectNode.SetAttribute("awakeDetectionDistance",
                                    mAwakeDetectionDistance.ToString(CultureInfo.InvariantCulture));
            
            return true;
        }

        #region IGameObject implementation

        public override int UpdateOrder
        {
            get { return 0; }
        }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion

        #region IEditableGameObject implementation

        /// <summary>
        /// Enabled is tied to the visibility of the base sprite object.
        /// </summary>
        public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        /// <summary>
        /// Only the Y component of each velocity is exported; the X component is dropped and
        /// ImportProperties rebuilds it as zero.
        /// </summary>
        public override Dictionary<string, string> ExportProperties()
        {
            return new Dictionary<string, string>()
            {
                {AttackingVelocityKey, mAttackingVelocity.Y.ToString(CultureInfo.InvariantCulture)},             
                {GoingBackVelocityKey, mGoingBackVelocity.Y.ToString(CultureInfo.InvariantCulture)},
                {AttackDetectionDistanceKey, mAttackDetectionDistance.ToString(CultureInfo.InvariantCulture)},
                {AwakeDetectionDistanceKey, mAwakeDetectionDistance.ToString(CultureInfo.InvariantCulture)}
            };
        }

        public override void ImportProperties(Dictionary<string, string> properties)
        {
            // Each key is optional and a missing one keeps the current value; a present but
            // unparsable value makes float.Parse throw. Example: "20" becomes (0, 20).
            if (properties.ContainsKey(AttackingVelocityKey))
            {
                mAttackingVelocity =
                    new Vector2(0, float.Parse(properties[AttackingVelocityKey],
                                               CultureInfo.InvariantCulture));
            }
          
            if (properties.ContainsKey(GoingBackVelocityKey))
            {
                mGoingBackVelocity =
                    new Vector2(0, float.Parse(properties[GoingBackVelocityKey],
                                               CultureInfo.InvariantCulture));
            }
            if (properties.ContainsKey(AttackDetectionDistanceKey))
            {
                mAttackDetectionDistance = float.Parse(properties[AttackDetectionDistanceKey], CultureInfo.InvariantCulture);
              
            }
            if (properties.ContainsKey(AwakeDetectionDistanceKey))
            {
                mAwakeDetectionDistance = float.Parse(properties[AwakeDetectionDistanceKey], CultureInfo.InvariantCulture);
 
            }
        }

        /// <summary>
        /// Position is required and is read outside any try block. Each tunable is read in its own
        /// try block, so a missing or malformed attribute keeps that field's default and does not
        /// affect the others.
        /// </summary>
        public static new Bat InstantiateFromXmlElement(System.Xml.Linq.XElement element)
        {
            Bat bat = new Bat(LevelLoader.UnserializeVector2(element.Attribute("position").Value));
            
            try
            {
                bat.mAttackingVelocity = LevelLoader.UnserializeVector2(element.Attribute("attackingVelocity").Value);
            }
            catch (Exception)
            {}
            try
            {
                bat.mGoingBackVelocity = LevelLoader.UnserializeVector2(element.Attribute("goingBackVelocity").Value);
            }
            catch (Exception)
            {}            
            try
            {
                bat.mAttackDetectionDistance = float.Parse(element.Attribute("attackingDetectionDistance").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {}
            try
            {
                bat.mAwakeDetectionDistance = float.Parse(element.Attribute("awakeDetectionDistance").Value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {}

            // Base-class fields are restored last, on the already configured bat.
            ParentUnserialize(element, bat);

            return bat;
        }

        #endregion


    }
}
