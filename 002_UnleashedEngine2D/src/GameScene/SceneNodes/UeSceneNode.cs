/*
 * Forms the scene graph's node tree, where each node holds an id, position, offset, orientation,
 * visibility, an optional controller and a collection of children linked back through Parent. New
 * nodes can attach themselves to the current scene graph's root on construction. Update hands the
 * node to its controller each frame, Draw restores the usual 3D render state for subclasses, and
 * Destroy marks the node, detaches it from its parent and destroys its children recursively.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.GameScene.Controllers;
using UnleashedEngine2D.GameScene.SceneNodes;
using UnleashedEngine2D.Helpers;

namespace UnleashedEngine2D.GameScene.SceneNodes
{
    public class UeSceneNode : IDestroyable
    {
        protected string mId;
        private readonly SceneNodeCollection mChildrens = new SceneNodeCollection();
        private Matrix mAbsoluteTransform = Matrix.Identity;
        private bool mEnabled = true;
        private IController mController;
        private Vector3 mOffset = Vector3.Zero;
        protected Vector3 mPosition = Vector3.Zero;
        private bool mVisible = true;
        private Matrix mOrientation = Matrix.Identity;


        public UeSceneNode(string id, bool addToSceneGraph)
        {
            this.mId = id;
            // All nodes are automatically added to the scene sceneGraph by default
            if (addToSceneGraph)
            {
                // Uses the scene graph of the scene manager's current plane, so the plane that
                // receives the node is whichever one is ActualPlane at construction time.
                UnleashedEngine.Instance.GetSceneManager().ActualSceneGraph.RootNode.AddChildren(this);
            }
        }

        //Set/Get properties

        public bool Enabled { get { return mEnabled; } set { mEnabled = value; } }

        public bool IsDestroyed { get; set; }

        public UeSceneNode Parent { get; set; }

        /// <summary>
        /// Each read builds a new read-only snapshot, so iterating it is unaffected by children
        /// being added or removed meanwhile.
        /// </summary>
        public ReadOnlyCollection<UeSceneNode> Childrens { get { return mChildrens.ToList().AsReadOnly(); } }

        public virtual Vector3 Position { 
            get{
                return mPosition;
            }
            set
            {
                mPosition = value;
            }
        }

        public Vector3 Offset
        {
            get { return mOffset; }
            set { mOffset = value; }
        }

        public Matrix Orientation
        {
            get { return mOrientation; }
            set{
                mOrientation = value;
            }
        }

        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        public BoundingSphere BoundingSphere
        {
            get { return GetBoundingSphere(); }
        }

        public Matrix AbsoluteTransform
        {
            get { return mAbsoluteTransform; }
            set { mAbsoluteTransform = value; }

        }

        public object Tag
        {
            get;
            set;
        }

        public string Id
        {
            get { return mId; }
        }

        public IController Controller { get {return mController;}
            set {mController = value;}
        }

        protected virtual BoundingSphere GetBoundingSphere()
        {
            // Subclasses override this; the default is a point at Position with radius zero.
            return new BoundingSphere(Vector3.Zero, 0) { Center = Position };

        }


        public void AddChildren(UeSceneNode children)
        {
            // A child that already has a parent is ignored without error; it has to be detached
            // with RemoveChildren before it can move.
            if (children.Parent == null)
            {
                children.Parent = this;
                mChildrens.Add(children);
            }
        }

        public virtual void RemoveChildren(UeSceneNode children) {
            // A child with no parent is left alone; one owned by another node throws
            // ArgumentException.
            if (children.Parent != null){
                if (children.Parent.Equals(this))
                {
                    children.Parent = null;
                    mChildrens.Remove(children);
                }
                else if (!children.Parent.Equals(this)) {
                    throw new System.ArgumentException("I'm not parent of this children", "children");
                }
            }
        }


        public void CleanChildrens() {
            foreach (UeSceneNode node in mChildrens) {
                // Clears depth-first, so each child's list is emptied before this node's list.
                node.CleanChildrens();
            }

            mChildrens.Clear();
        }

        public virtual void Update(UeSceneGraph sceneGraph)
        {
            if (mController != null)
            {
                // The controller receives the graph's GameTime; without a controller Update does
                // nothing.
                mController.UpdateSceneNode(this, sceneGraph.GameTime);
            }
        }

        public virtual void Draw(UeSceneGraph sceneGraph)
        {
            RenderUtils.RestoreRenderStateForUsual3D(UnleashedEngine.Instance.GetGraphicsDevice());
        }

        public virtual void Draw(Effect effect)
        {
            RenderUtils.RestoreRenderStateForUsual3D(UnleashedEngine.Instance.GetGraphicsDevice());
        }

        public virtual void Destroy()
        {
            this.IsDestroyed = true;

            if (Parent != null)
            {
                Parent.RemoveChildren(this);
            }

            // Childrens is a snapshot, which is needed because each child's Destroy calls
            // RemoveChildren on this node and shrinks mChildrens during the loop.
            foreach (UeSceneNode c in Childrens){
                c.Destroy();
            }
        }
    }
}
