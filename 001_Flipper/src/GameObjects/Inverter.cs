/*
 * Defines a static trigger that, when the player's character touches it, changes the game's
 * physics for that character type and plays a one-off activation animation. The cat character gets
 * gravity flipped on its vertical axis and an upward push; the flipper and girl characters are
 * told to invert. The mAlreadyActivated flag stops the trigger firing again on every collision
 * frame: OnCollision sets it and Update clears it only after the player's bounding box stops
 * overlapping the trigger's. When the activation animation ends, the idle animation is shown
 * again.
 */
using System;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.Physics;
using UnleashedEngine2D.GameScene;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;

using System.Xml.Linq;
using Flipper.GameObjects.Characters;

namespace Flipper.GameObjects
{
    public class Inverter : CollidableGameObject
    {
        /// <summary>
        /// The idle sprite built by the base constructor and the activation sprite; SwitchAnimation
        /// chooses which one shows.
        /// </summary>
        UeAnimatedSprite DefaultAnimation;
        UeAnimatedSprite ActiveAnimation;
        /// <summary>
        /// Latch that blocks repeated triggering while the player stays inside the trigger.
        /// </summary>
        bool mAlreadyActivated = false;

        public Inverter(Vector2 position)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("inverter"),
                  true, 90, 18, 0, new Vector2(0, 55), UnleashedEngine2D.Physics.PhsicsWrapper.ActorType.Static)
        {
            Actor.CollisionEnabled = false;
            Actor.OnCollision += OnCollision;

            // The base created m2DObject from the "inverter" sheet; it is kept as the idle
            // animation.
            DefaultAnimation = (UeAnimatedSprite)m2DObject;
            ActiveAnimation = UeAnimatedSprite.CreateSpriteSheet(UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("inverterActivate"), false);
            ActiveAnimation.OnAnimationEnded += OnActiveAnimationEnded;
            // The activation sprite shares the idle sprite's layer and pivot and stays hidden
            // until switched in, so the swap does not move it.
            ActiveAnimation.Layer = m2DObject.Layer;
            ActiveAnimation.Visible = false;
            ActiveAnimation.CenterPivot();
        }

        public override void SetLayer(UeLayer2D layer)
        {
            // Both sprites are moved so whichever is shown later draws on the same layer; the base
            // method is not called.
            DefaultAnimation.Layer = layer;
            ActiveAnimation.Layer = layer;
        }

        private void OnActiveAnimationEnded(object sender, EventArgs e)
        {
            SwitchAnimation(DefaultAnimation);
        }

        private void OnCollision(object o, UnleashedEngine2D.Physics.PhsicsWrapper.UeCollisionEventArgs args)
        {
            CollidableGameObject hitTarget = GetActorObject(args.HitTarget.Actor);
            // Fires only on a Colliding event from a ControllableChar while the latch is clear.
            if (!mAlreadyActivated && args.CollisionEventType == UnleashedEngine2D.Physics.PhsicsWrapper.UeCollisionEventType.Colliding && hitTarget is ControllableChar)
            {
                SwitchAnimation(ActiveAnimation);
                
                // The branch checks GameManager.Instance.PlayerChar, not hitTarget; all cases
                // other than the cat and the flipper are cast to GirlChar.
                if (GameManager.Instance.PlayerChar is PlatformerCatChar)
                {
                    // Multiplying by (1, -1) negates only the vertical part; gravity (0, 9.8)
                    // becomes (0, -9.8). The 350 impulse is then applied to the player.
                    GameManager.Instance.ChangeGravity(new Vector2(1, -1) * UnleashedEngine.Instance.GetSceneManager().Gravity);
                    ((PlatformerCatChar)GameManager.Instance.PlayerChar).VerticalImpulse(350.0f);
                }
                else if (GameManager.Instance.PlayerChar is FlipperChar)
                {
                    ((FlipperChar)GameManager.Instance.PlayerChar).Invert();
                }
                else
                {
                    ((GirlChar)GameManager.Instance.PlayerChar).Invert();
                }

                // Set after the effect so later collision events cannot undo the inversion until
                // the player leaves.
                mAlreadyActivated = true;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            ControllableChar player = GameManager.Instance.PlayerChar;

            // With no player the latch stays set, so the trigger cannot fire again.
            if (mAlreadyActivated && player != null)
            {
                // Clearing the latch needs the boxes to separate fully; touching an edge still
                // counts as inside.
                if (!player.BoundingBox.Intersects(BoundingBox))
                {
                    mAlreadyActivated = false;
                }
            }
        }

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
            get { return 0; }
        }
        public override event System.EventHandler<EventArgs> EnabledChanged;
        public override event System.EventHandler<EventArgs> UpdateOrderChanged;

        public static Inverter InstantiateFromXmlElement(XElement element)
        {

            // Reads only position here; ParentUnserialize then applies the shared attributes.
            Inverter returnInverter = new Inverter(
                           LevelLoading.LevelLoader.UnserializeVector2(element.Attribute("position").Value));

            ParentUnserialize(element, returnInverter);
            return returnInverter;
        }
    }
}
