/*
 * Drives a collectible through a caught flag and two sprites. The collision handler accepts the
 * first qualifying player contact, then plays the sound, increments the game screen's counter and
 * switches to the catch sprite. When the catch animation ends, the whole object is hidden. Reset
 * clears the flag and switches back to the idle sprite. The three resources are shared statics, so
 * every shiny uses the same sheets and sound.
 */
using System;
using System.Xml.Linq;
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    /// <summary>
    /// Collectible: the player's first touch plays shinySfx, counts one shiny on the game screen
    /// and plays the catch animation, after which it stays hidden until Reset.
    /// </summary>
    public class Shiny : CollidableGameObject
    {
        /// <summary>
        /// Static initialisers run once, before the type is first used, so these resources must be
        /// available to the resource manager by the time the first Shiny is created.
        /// </summary>
        private static readonly SpriteSheet ShinySpriteSheet =
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Shiny");

        private static readonly SpriteSheet CatchSpriteSheet =
            UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("ShinyCatch");

        private static readonly SoundEffect ShinySfx =
            UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("shinySfx");

        private readonly UeAnimatedSprite mIdleAnimation;
        private readonly UeAnimatedSprite mCatchAnimation;
        private bool mCaught;

        public Shiny(Vector2 position)
            : base(position, ShinySpriteSheet, true, null, null, 0f, Vector2.Zero, ActorType.Static)
        {
            Actor.CollisionEnabled = false;
            Actor.OnCollision += OnCollision;

            // The base class built the idle sprite from ShinySpriteSheet; keeping it lets Reset
            // switch back to it.
            mIdleAnimation = (UeAnimatedSprite)m2DObject;
            mCatchAnimation = UeAnimatedSprite.CreateSpriteSheet(CatchSpriteSheet, false);
            mCatchAnimation.Layer = m2DObject.Layer;
            mCatchAnimation.Visible = false;
            mCatchAnimation.CenterPivot();
            mCatchAnimation.OnAnimationEnded += OnCatchEnded;
        }

        private void OnCatchEnded(object sender, EventArgs e)
        {
            Visible = false;
        }

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            // mCaught makes each shiny count once per Reset. Contacts in the editor, non-Colliding
            // events and any actor other than the player's are ignored, and PlayerChar is checked
            // for null before its Actor is read.
            if (!mCaught && !GameManager.Instance.InEditor && args.CollisionEventType == UeCollisionEventType.Colliding &&
                GameManager.Instance.PlayerChar != null && args.HitTarget.Actor == GameManager.Instance.PlayerChar.Actor)
            {
                mCaught = true;
                GameManager.Instance.PlaySfx(ShinySfx);
                // The counter lives on the game screen, and nothing here decrements it, so a Reset
                // of this shiny leaves the count unchanged.
                GameManager.Instance.CurrentGamePlayScreen.ShinyCount++;
                SwitchAnimation(mCatchAnimation);
            }
        }

        /// <summary>
        /// Clearing mCaught lets the same shiny be collected again after a level reset, with the
        /// idle sprite shown again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            mCaught = false;
            SwitchAnimation(mIdleAnimation);
        }

        public override void SetLayer(UeLayer2D layer)
        {
            mIdleAnimation.Layer = layer;
            // Both sprites are moved, so the catch animation appears on the same layer as the idle
            // one.
            mCatchAnimation.Layer = layer;
        }

        public static Shiny InstantiateFromXmlElement(XElement element)
        {
            var shiny = new Shiny(LevelLoader.UnserializeVector2(element.Attribute("position").Value));
            ParentUnserialize(element, shiny);
            return shiny;
        }
    }
}
