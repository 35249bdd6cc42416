/*
 * Draws vegetation that plays an idle loop and bends when something collides with it. A collision
 * picks a left or right bend from the hitting actor's horizontal velocity, and the end of that
 * bend switches back to the loop. Two flags keep a bend from restarting until it has finished and
 * the contact is over. All three animations come from sprite sheets named by a common base plus a
 * fixed suffix, and only that base name is saved.
 */
using Flipper.LevelLoading;
using Microsoft.Xna.Framework;
using System;
using System.Xml;
using System.Xml.Linq;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.GameScene.Scene2D;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace Flipper.GameObjects
{
    public class Vegetation : CollidableGameObject
    {
        private UeAnimatedSprite mLoopAnimation;
        private UeAnimatedSprite mBendLeftAnimation;
        private UeAnimatedSprite mBendRightAnimation;

        /// <summary>
        /// True from the start of a bend until Update sees the bend finished and no contact
        /// remaining.
        /// </summary>
        private bool mBending;
        /// <summary>
        /// Set by OnBendEnded so Update knows the bend animation has played out before clearing
        /// mBending.
        /// </summary>
        private bool mBendAnimationEnded;

        private string mResourceBaseName;

        /// <summary>
        /// Reports a fixed 32 x 32 size, the same size passed to the base constructor.
        /// </summary>
        public override int Height => 32;
        public override int Width => 32;

        /// <summary>
        /// Loads resourceBaseName + "-Loop" as the main sprite; e.g. base "Grass" also needs
        /// "Grass-BendLeft" and "Grass-BendRight".
        /// </summary>
        public Vegetation(Vector2 position, string resourceBaseName)
            : base(position, UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceBaseName + "-Loop"), true, 32, 32, 0, Vector2.Zero, ActorType.Static)
        {
            Actor.CollisionEnabled = false;
            Actor.OnCollision += OnCollision;

            // The base-created sprite is kept as the loop animation to switch back to after each
            // bend.
            mLoopAnimation = (UeAnimatedSprite)m2DObject;

            // Left
            mBendLeftAnimation = UeAnimatedSprite.CreateSpriteSheet(UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceBaseName + "-BendLeft"), false);
            mBendLeftAnimation.OnAnimationEnded += OnBendEnded;
            mBendLeftAnimation.Layer = mLoopAnimation.Layer;
            mBendLeftAnimation.Visible = false;
            mBendLeftAnimation.CenterPivot();
            // Right
            mBendRightAnimation = UeAnimatedSprite.CreateSpriteSheet(UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>(resourceBaseName + "-BendRight"), false);
            mBendRightAnimation.OnAnimationEnded += OnBendEnded;
            mBendRightAnimation.Layer = mLoopAnimation.Layer;
            mBendRightAnimation.Visible = false;
            mBendRightAnimation.CenterPivot();

            mResourceBaseName = resourceBaseName;
        }


        /// <summary>
        /// Both bend animations share this handler; it restores the loop and marks the bend
        /// finished.
        /// </summary>
        private void OnBendEnded(object sender, EventArgs e)
        {
            SwitchAnimation(mLoopAnimation);
            mBendAnimationEnded = true;
        }

        public override void Reset()
        {
            base.Reset();

            SwitchAnimation(mLoopAnimation);
            // Clears mBending so the next collision can start a bend again.
            mBending = false;
        }

        #region Events

        private void OnCollision(object o, UeCollisionEventArgs args)
        {
            switch (args.CollisionEventType)
            {
                case UeCollisionEventType.Colliding:
                    // Ignores further contacts while a bend is running or its contact has not yet
                    // ended.
                    if (mBending)
                        return;
                    
                    // A hitter moving left or standing still (X velocity <= 0) bends the plant
                    // left; a positive X velocity bends it right.
                    SwitchAnimation(args.HitTarget.Actor.LinearVelocity.X <= 0 ? mBendLeftAnimation : mBendRightAnimation);
                    mBending = true;
                    mBendAnimationEnded = false;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Applies the new layer to all three animations so a switch never draws on a different
        /// layer.
        /// </summary>
        public override void SetLayer(UeLayer2D layer)
        {
            mLoopAnimation.Layer = layer;
            mBendLeftAnimation.Layer = layer;
            mBendRightAnimation.Layer = layer;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The bend can retrigger only after the animation ended and the actor is no longer
            // colliding.
            if (mBending && mBendAnimationEnded && !Actor.IsColliding())
            {
                mBending = false;
            }
        }

        public override bool EditorSerialize(XmlElement objectNode)
        {
            base.EditorSerialize(objectNode);

            // Saves only the base name; the loader rebuilds all three sprite sheet names from it.
            objectNode.SetAttribute("resourceBaseName", mResourceBaseName);
            return true;
        }


        #region Entity

        /// <summary>
        /// Enabled is the visibility of the current 2D object.
        /// </summary>
        public override bool Enabled
        {
            get { return m2DObject.Visible; }
            set { m2DObject.Visible = value; }
        }

        public override int UpdateOrder => 0;

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;

        #endregion
        

        /// <summary>
        /// Reads "resourceBaseName", as written by EditorSerialize, then lets ParentUnserialize
        /// apply the shared attributes.
        /// </summary>
        public static Vegetation InstantiateFromXmlElement(XElement element)
        {
            var vegetation = new Vegetation(LevelLoader.UnserializeVector2(element.Attribute("position").Value), element.Attribute("resourceBaseName").Value);
            // Set the specific properties
            ParentUnserialize(element, vegetation);
            return vegetation;
        }
    }
}
