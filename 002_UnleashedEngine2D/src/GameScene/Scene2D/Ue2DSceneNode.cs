/*
 * Abstract base for 2D scene nodes: each constructor registers the new node with a plane's
 * Scene2DManager, either the scene manager's current plane or one passed in, and Dispose removes
 * it from that manager's updater. Subclasses supply Update, Enabled and the IUpdateable members,
 * and may set m2DObject.
 */
using System;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;

namespace UnleashedEngine2D.GameScene.Scene2D
{
    public abstract class Ue2DSceneNode : IUpdateable,IDisposable
    {
        protected Ue2DObject m2DObject;
        protected UePlane mPlane;

        public Ue2DObject GetSceneNode()
        {
            return m2DObject;
        }

        public abstract void Update(GameTime gameTime);
        public abstract bool Enabled { get; set; }
        public abstract int UpdateOrder { get; }

        public abstract event EventHandler<EventArgs> EnabledChanged;
        public abstract event EventHandler<EventArgs> UpdateOrderChanged;

        protected Ue2DSceneNode()
        {
            mPlane = UnleashedEngine.Instance.GetSceneManager().ActualPlane;
            mPlane.Scene2DManager.AddNode(this);
        }

        protected Ue2DSceneNode(UePlane plane)
        {
            mPlane = plane;
            plane.Scene2DManager.AddNode(this);
        }

        public virtual void Dispose()
        {
            mPlane.Scene2DManager.RemoveNodeFromUpdater(this);
        }
    }

}
