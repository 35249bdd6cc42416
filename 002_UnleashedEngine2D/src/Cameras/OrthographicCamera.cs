namespace UnleashedEngine2D.Cameras
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    // An OrthographicCamera defines the parameters for an orthographic view port. 
    // Applications can construct an arbitrary view port by defining the left, 
    // right, top, bottom, near, and far value. The implementation defines the 
    // coordinates in eye coordinate space. 

    public class OrthographicCamera : UeCamera
    {
        // Creates a new instance of the OrthographicCamera class.
        public OrthographicCamera(string id, float xMin, float xMax, float yMin, float yMax, float nearClip, float farClip, Vector3 position, Vector3 look)
            : base(id)
        {
            this.nearPlane = nearClip;
            this.farPlane = farClip;
            // Off-centre projection: the view volume is the box from xMin to xMax and yMin to
            // yMax, given directly.
            Matrix.CreateOrthographicOffCenter(xMin, xMax, yMin, yMax, nearClip, farClip, out projection);
            mPosition = position;
            // The look-at view is replaced with identity at once, so this constructor renders with
            // no view transform whatever position and look are given.
            view = Matrix.CreateLookAt(position, look, Vector3.Up);
            view = Matrix.Identity;
        }

        public OrthographicCamera(string id, int widht, int height, float nearClip, float farClip, Vector3 position, Vector3 look)
            : base(id)
        {
            this.nearPlane = nearClip;
            this.farPlane = farClip;
            this.Position = position;
            // Centred projection that spans width by height around the view axis.
            Matrix.CreateOrthographic(widht, height, nearClip, farClip, out projection);
            view = Matrix.CreateLookAt(position, look, Vector3.Up);
        }

        public override Vector3 CalculateVelocity()
        {
            return Vector3.Zero;
        }

        public void SetViewMatrix(ref Matrix viewMatrix)
        {
            // The camera position is the translation of the inverse of the view matrix.
            this.mPosition = Matrix.Invert(viewMatrix).Translation;
            this.view = viewMatrix;
        }

        // Used to explicitly force the View Matrix
        public void UpdateViewMatrix(Vector3 position, Vector3 look)
        {
            this.mPosition = position;
            this.view = Matrix.CreateLookAt(position, look, Vector3.Up);
        }
	}
}
