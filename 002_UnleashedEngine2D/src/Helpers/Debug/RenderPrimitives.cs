/*
 * Debug geometry helpers for models. The extension method copies each mesh part's vertices out of
 * its vertex buffer, keeps only their positions, builds bounding boxes from them and returns half
 * the extents of the first mesh's box. The private helper merges the mesh bounding spheres and
 * returns the merged radius.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.GameScene.SceneNodes;

namespace UnleashedEngine2D.Helpers.Debug
{
    public static class RenderPrimitives
    {
        static readonly List<UeSceneNode> JunkNodes = new List<UeSceneNode>();

        public static Vector3 GetBoundingBoxDimensionsFromModel(this Model model)
        {
            int count = 0;
            // Both jagged arrays are indexed by mesh, then mesh part, then vertex.
            Vector3[][][] VertexPositions = new Vector3[model.Meshes.Count][][];
            VertexPositionNormalTexture[][][] VertexArrays = new VertexPositionNormalTexture[model.Meshes.Count][][];
            
            foreach (ModelMesh mesh in model.Meshes)
            {
                int vertexCount = 0;
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    vertexCount += meshPart.NumVertices;
                
                // count is the index of the current mesh, advanced at the end of each foreach
                // pass.
                VertexArrays[count] = new VertexPositionNormalTexture[mesh.MeshParts.Count][];
                for (int i = 0; i < mesh.MeshParts.Count; i++)
                {
                    // Each part reads only its own vertices, starting at its offset in the buffer.
                    ModelMeshPart part = mesh.MeshParts[i];
                    // Passing the declared stride makes GetData step by the buffer's real vertex
                    // size while filling VertexPositionNormalTexture elements.
                    int stride = part.VertexBuffer.VertexDeclaration.VertexStride;
                    VertexArrays[count][i] = new VertexPositionNormalTexture[part.NumVertices];
                    part.VertexBuffer.GetData(part.VertexOffset * stride, VertexArrays[count][i], 0, part.NumVertices, stride);
                }

                count = count + 1;
            }

            // The second pass keeps only the Position of each vertex; normals and texture
            // coordinates are dropped.
            for (int i = 0; i < VertexArrays.Length; i++)
            {
                VertexPositions[i] = new Vector3[VertexArrays[i].Length][];
                // count is reused here as the mesh part index, after the first loop has finished
                // with it.
                for (count = 0; count < VertexArrays[i].Length; count++)
                {
                    VertexPositions[i][count] = new Vector3[VertexArrays[i][count].Length];
                    for (int j = 0; j < VertexArrays[i][count].Length; j++)
                    {
                        VertexPositions[i][count][j] = VertexArrays[i][count][j].Position;
                    }
                }
            }

            BoundingBox[] boundingBoxes = new BoundingBox[VertexPositions.Length];
            for (int i = 0; i < VertexPositions.GetLength(0); i++)
            {
                for (int j = 0; j < VertexPositions[i].Length; j++)
                {
                    boundingBoxes[i] = BoundingBox.CreateFromPoints(VertexPositions[i][j]);
                }
            }
            //Floats are not precise, but it suffices for what we need to do.
            BoundingBox combinedBoundingBox = boundingBoxes[0];
            // Each axis is the absolute difference of Max and Min, halved on return. For example,
            // Min (-2,0,-1) and Max (2,4,1) give (4,4,2) and return (2,2,1). A model with no
            // meshes leaves boundingBoxes empty, so reading index 0 throws.
            Vector3 dimensions = new Vector3(System.Math.Abs(combinedBoundingBox.Max.X - combinedBoundingBox.Min.X), System.Math.Abs(combinedBoundingBox.Max.Y - combinedBoundingBox.Min.Y), System.Math.Abs(combinedBoundingBox.Max.Z - combinedBoundingBox.Min.Z));
            return dimensions / 2;
        }

        /// <summary>
        /// Starts from a default sphere, which is zero radius at the origin, and grows it by
        /// merging in each mesh's bounding sphere.
        /// </summary>
        private static float CalculateBoundingSphereRadius(Model model)
        {
            BoundingSphere combinedBounds = new BoundingSphere();
            foreach (ModelMesh mesh in model.Meshes)
            {
                combinedBounds = BoundingSphere.CreateMerged(combinedBounds, mesh.BoundingSphere);
            }
            return combinedBounds.Radius;
        }
    }
}
