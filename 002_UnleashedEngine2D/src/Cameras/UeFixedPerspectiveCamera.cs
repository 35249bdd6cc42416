/*
 * Builds a camera whose perspective projection is fixed at construction, either from an off-center
 * view volume or from a width and height, and whose view looks from a position toward a target
 * with Vector3.Up as up; the view can later be replaced or rebuilt, and the camera always reports
 * zero velocity.
 */
using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.Cameras
{
    public class UeFixedPerspectiveCamera : UeCamera
    {

        public UeFixedPerspectiveCamera(string id, float xMin, float xMax, float yMin, float yMax, float nearClip, float farClip, Vector3 position, Vector3 look) : base(id) {

            this.nearPlane = nearClip;
            this.farPlane = farClip;

            Position = position;
            Matrix.CreatePerspectiveOffCenter(xMin, xMax, yMin, yMax, nearClip, farClip, out projection);
            view = Matrix.CreateLookAt(position, look, Vector3.Up);
        }

        public UeFixedPerspectiveCamera(string id, int width, int height, float nearClip, float farClip, Vector3 position, Vector3 look) : base(id) {

            this.nearPlane = nearClip;
            this.farPlane = farClip;
            Position = position;
            // Width and height are the size of the view volume at the near plane.
            Matrix.CreatePerspective(width, height, nearClip, farClip, out projection);
            view = Matrix.CreateLookAt(position, look, Vector3.Up);
        }

        public override Vector3 CalculateVelocity()
        {
            return Vector3.Zero;
        }


        public void SetViewMatrix(ref Matrix viewMatrix){
            view = viewMatrix;
        }

        public void UpdateViewMatrix(Vector3 position, Vector3 look) {
            view = Matrix.CreateLookAt(position, look, Vector3.Up);
        }

    }
}
