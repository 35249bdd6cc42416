using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace UnleashedEngine2D.GameScene.MultiplePlaneSystem
{
    /// <summary>
    /// Textured quad placed in 3D space, drawn as two triangles from the stored vertex and index
    /// arrays.
    /// </summary>
    public class UePlaneRenderer
    {
        private AlphaTestEffect mEffect;
        private GraphicsDevice mGraphicsDevice;
        public Vector3 Origin { get; private set; }
        public Vector3 UpperLeft { get; private set; }
        public Vector3 LowerLeft { get; private set; }
        public Vector3 UpperRight { get; private set; }
        public Vector3 LowerRight { get; private set; }
        public Vector3 Normal { get; private set; }
        public Vector3 Up { get; private set; }
        public Vector3 Left { get; private set; }
        public VertexPositionNormalTexture[] Vertices { get; private set; }
        public short[] Indexes { get; private set; }

        public Matrix Projection
        {
            get { return mEffect.Projection; }
            set { mEffect.Projection = value; }
        }

        public Matrix View
        {
            get { return mEffect.View; }
            set { mEffect.View = value; }
        }

        public UePlaneRenderer(Vector3 origin, Vector3 normal, Vector3 up, float width, float height)
        {
            Vertices = new VertexPositionNormalTexture[4];
            Indexes = new short[6];

            Origin = origin;
            Normal = normal;
            Up = up;

            // The left vector is perpendicular to the normal and to the up vertex
            // Because the up vertex is not really respective to the plane, only to the world.
            Left = Vector3.Cross(normal, Up);

            Vector3 u2 = Up * height / 2;
            // c is the midpoint of the top edge. The left and right corners are half the width
            // either side of it, and the lower corners sit one full height below.
            Vector3 c = u2 + origin;
            UpperLeft = c + Left * width / 2;
            UpperRight = c - Left * width / 2;
            LowerLeft = UpperLeft - Up * height;
            LowerRight = UpperRight - Up * height;

            mGraphicsDevice = UnleashedEngine.Instance.GetGraphicsDevice();
            mEffect = new AlphaTestEffect(mGraphicsDevice);

            FillVertices();
        }

        /// <summary>
        /// Generate the array of vertices' positions and the array of indexes
        /// </summary>
        private void FillVertices()
        {
            // Fill in texture coordinates
            Vector2 topLeftTexCoord = new Vector2(0, 0);
            Vector2 topRightTexCoord = new Vector2(1, 0);
            Vector2 bottomLeftTexCoord = new Vector2(0, 1);
            Vector2 bottomRightTexCoord = new Vector2(1, 1);

            for (int i = 0; i < Vertices.Length; i++)
                Vertices[i].Normal = Normal;

            // The vertex order must match the index pattern below: 0 and 2 are the lower corners,
            // 1 and 3 the upper ones.
            Vertices[0].Position = LowerLeft;
            Vertices[0].TextureCoordinate = bottomLeftTexCoord;
            Vertices[1].Position = UpperLeft;
            Vertices[1].TextureCoordinate = topLeftTexCoord;
            Vertices[2].Position = LowerRight;
            Vertices[2].TextureCoordinate = bottomRightTexCoord;
            Vertices[3].Position = UpperRight;
            Vertices[3].TextureCoordinate = topRightTexCoord;

            // Set the index buffer for each vertex, using
            // clockwise winding
            Indexes[0] = 0; Indexes[1] = 1; Indexes[2] = 2;
            // The two triangles share the 1–2 diagonal. Changing the winding would cull the quad
            // under CullCounterClockwise.
            Indexes[3] = 2; Indexes[4] = 1; Indexes[5] = 3;
            
            // Correct by 0.5f the positions, before applying any transformation
            // This means to objetc in the center of the screen.
            for (int i = 0; i < Vertices.Length; i++)
            {
                // The shift is applied in model space, so the world matrix given to Draw works on
                // the shifted corners. Z is left unchanged.
                Vertices[i].Position.X -= 0.5f;
                Vertices[i].Position.Y -= 0.5f;
            }
        }

        /// <summary>
        /// Draws the plane with the given world transformation and texture.
        /// </summary>
        /// <param name="world">The world transformation used to place the plane in 3d space.</param>
        /// <param name="texture">The texture that should be used to render the plane.</param>
        public void Draw(Matrix world, Texture2D texture)
        {
            mEffect.World = world;
            mEffect.Texture = texture;

            // Draws 4 vertices as 2 triangles, one call for each effect pass.
            foreach (EffectPass pass in mEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                mGraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList,
                        Vertices, 0, 4, Indexes, 0, 2);
            }
        }

        /// <summary>
        /// Draws the plane using the given effect
        /// </summary>
        /// <param name="effect">The effect to be used to draw the plane</param>
        public void Draw(Effect effect)
        {
            // The caller must have set World, View, Projection and texture on the effect. This
            // overload does not touch them.
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                mGraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList,
                        Vertices, 0, 4, Indexes, 0, 2);
            }
        }
    }
}
