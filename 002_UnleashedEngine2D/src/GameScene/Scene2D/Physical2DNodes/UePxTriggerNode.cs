/*
 * Defines a 2D scene node backed by a physics actor whose position and orientation drive the
 * attached 2D object. The rectangle constructor builds a static actor, moves it to the given
 * position and turns collision off. The vertex-list constructor builds an edge actor along the
 * given path. Each Update, while the node is enabled, copies the actor's position and orientation
 * onto m2DObject when one is set. The base constructor registers the node with a plane's scene
 * manager before either constructor body assigns mActor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Physics.PhsicsWrapper;

namespace UnleashedEngine2D.GameScene.Scene2D.Physical2DNodes
{
    public class UePxTriggerNode : Ue2DSceneNode
    {
        #region Ctors
        public UePxTriggerNode(int width, int height, Vector2 position)
        {
            mActor = UePxActorFactory.CreateRectangleActor(width, height, 1f, Vector2.Zero, ActorType.Static);
            mActor.IsStatic = true;
            mActor.Position = position;
            mActor.CollisionEnabled = false;
        }

        public UePxTriggerNode(List<Vector2> vertices)
        {
            mActor = UePxActorFactory.CreatePathEgdeActor(vertices);
        }
        #endregion

        #region Properties
        public Vector2 Position
        {
            get { return mActor.Position; }
            set { mActor.Position = value; }
        }
        public UePxActor Actor
        {
            get { return mActor; }
        }
        #endregion
        #region Fields
        private UePxActor mActor;
        private bool mEnabled = true;
        #endregion

        #region Members

        public override void Update(GameTime gameTime)
        {

            if (!mEnabled)
            {
                return;
            }

            if(m2DObject!=null)
            {
                m2DObject.Position = mActor.Position;
                m2DObject.Orientation = mActor.Orientation;
            }
        }

        public override bool Enabled
        {
            get { return mEnabled; }
            // Listeners are told after the value changes, so reading Enabled inside the handler
            // gives the new value.
            set { mEnabled = value; if (EnabledChanged!=null) EnabledChanged(this, null); }
        }

        public override int UpdateOrder
        {
            // Any caller that reads UpdateOrder gets NotImplementedException.
            get { throw new NotImplementedException("For while, Ue2DEngine do not support update order"); }
        }

        public override event EventHandler<EventArgs> EnabledChanged;
        public override event EventHandler<EventArgs> UpdateOrderChanged;
        #endregion
        
    }
}
