using System.Collections.Generic;

namespace UnleashedEngine2D.Cameras
{
    /// <summary>
    /// The cameras of a plane, by id, and the one that draws it.
    /// </summary>
    public class UeCamerasManager
    {
        private readonly Dictionary<string, UeCamera> mCameras = new Dictionary<string, UeCamera>();
        private UeCamera mActiveCamera;

        public void AddCamera(UeCamera camera)
        {
            mCameras[camera.Id] = camera;
        }

        public void RemoveCamera(UeCamera camera)
        {
            mCameras.Remove(camera.Id);
            if (mActiveCamera == camera)
                mActiveCamera = null;
        }

        /// <summary>
        /// Makes the camera the active one, registering it first if it was never added.
        /// </summary>
        public void Activate(UeCamera camera)
        {
            AddCamera(camera);
            mActiveCamera = camera;
        }

        public UeCamera GetCamera(string id)
        {
            UeCamera camera;
            mCameras.TryGetValue(id, out camera);
            return camera;
        }

        public UeCamera GetActiveCamera()
        {
            return mActiveCamera;
        }
    }
}
