/*
 * Serves as the base for scene nodes backed by an optional 3D model, giving each one a random
 * colour, a bounding sphere sized from the model's meshes and scale, and a PhysicalController.
 * Constructors that take a model copy its absolute bone transforms and compute the sphere;
 * model-less ones use a zero-radius sphere at Offset. The scale setters recompute the sphere,
 * GetBoundingSphere recentres it on Position on each read, and Draw refreshes the bone transforms
 * each frame for subclasses, which also implement ApplyEffects.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.SceneNodes;
using System;
using UnleashedEngine2D.Helpers;

namespace UnleashedEngine2D.GameScene.PhysicalSceneNodes
{
    public abstract class UePhysicalSceneNode : UeSceneNode
    {
        protected Color color;
        protected Vector3 scale = Vector3.One;
        protected Model model;
        private BoundingSphere modelSphere;
        private Matrix[] bones;
        private Matrix[] boneTransforms;
        private int boneCount;
        protected bool debugDrawMe = true;
        protected static Random random = new Random();


        /// <summary>
        /// The base constructor adds the node to the scene graph before this body runs; model is
        /// read here, so a null model throws NullReferenceException.
        /// </summary>
        public UePhysicalSceneNode(string id, Model model)
            : base(id, true)
        {

            this.model = model;

            // random.Next(255) yields 0 to 254, so each channel lies between 0 and 254/255, and
            // alpha is always 1.
            color = new Color(random.Next(byte.MaxValue) / 255f, random.Next(byte.MaxValue) / 255f, random.Next(byte.MaxValue) / 255f, 1f);

            bones = new Matrix[model.Bones.Count]; ;

            model.CopyAbsoluteBoneTransformsTo(bones);

            // At this point scale is still Vector3.One, so the radius is the unscaled merged mesh
            // radius.
            CalculateBoundingSphere();

            Controller = new Controllers.PhysicalController(this);
        }

        public UePhysicalSceneNode(string id) : base(id, true)
        {
            model = null;
            color = new Color(random.Next(byte.MaxValue) / 255f, random.Next(byte.MaxValue) / 255f, random.Next(byte.MaxValue) / 255f, 1f);
            modelSphere = new BoundingSphere(Offset, 0);
            Controller = new Controllers.PhysicalController(this);
        }

        public UePhysicalSceneNode(string id, Model model, bool addToSceneGraph)
            : base(id, addToSceneGraph)
        {

            this.model = model;

            color = new Color(random.Next(byte.MaxValue) / 255f, random.Next(byte.MaxValue) / 255f, random.Next(byte.MaxValue) / 255f, 1f);

            bones = new Matrix[model.Bones.Count]; ;

            model.CopyAbsoluteBoneTransformsTo(bones);

            CalculateBoundingSphere();

            Controller = new Controllers.PhysicalController(this);
        }

        public UePhysicalSceneNode(string id, bool addToSceneGraph)
            : base(id, addToSceneGraph)
        {
            model = null;
            color = new Color(random.Next(byte.MaxValue) / 255f, random.Next(byte.MaxValue) / 255f, random.Next(byte.MaxValue) / 255f, 1f);
            modelSphere = new BoundingSphere(Offset, 0);
            Controller = new Controllers.PhysicalController(this);
        }


        public float Scale {
            get { return scale.X; }
            // Sets a uniform scale; the sphere is recomputed only when a model exists.
            set { scale = new Vector3(value); if (model != null) CalculateBoundingSphere(); }
        }

        public Vector3 ScaleVector
        {
            get { return scale; }
            // The sphere radius uses only the X component through Scale, so a vector such as
            // (2,1,1) doubles the radius while (1,2,2) leaves it unchanged.
            set { scale = value; if (model != null) CalculateBoundingSphere(); }
        }

        public override void Draw(UeSceneGraph sceneGraph)
        {
            base.Draw(sceneGraph);

            if (Enabled && model != null)
            {

                // The array is reallocated only on the first draw or when the model's bone count
                // changes, then refilled on every draw.
                if ((boneTransforms == null) || (boneCount != model.Bones.Count))
                {
                    boneTransforms = new Matrix[model.Bones.Count];
                    boneCount = model.Bones.Count;
                }
          
                model.CopyAbsoluteBoneTransformsTo(boneTransforms);
            }
        }

        private void CalculateBoundingSphere() {
            // Starts from a default sphere at the origin with radius zero and merges each mesh
            // sphere into it, so the origin stays inside the result; one mesh of radius 3 centred
            // at the origin with Scale 2 gives radius 6.
            modelSphere = new BoundingSphere();
            foreach(ModelMesh mesh in model.Meshes)
            {
                modelSphere = BoundingSphere.CreateMerged(modelSphere, mesh.BoundingSphere);
            }
            modelSphere.Radius = modelSphere.Radius * Scale;


        }

        protected override BoundingSphere GetBoundingSphere()
        {
            // Only the centre changes here; the radius stays as the last CalculateBoundingSphere
            // left it.
            modelSphere.Center = Position;
            return modelSphere;
        }

        public override void Destroy()
        {
            base.Destroy();

        }


        public abstract void ApplyEffects(BasicEffect effect);

       
    }

}
