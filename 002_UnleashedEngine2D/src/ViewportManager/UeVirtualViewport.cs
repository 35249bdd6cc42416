/*
 * Holds the active camera for a viewport and scales its aspect ratio to a slot layout. The first
 * camera added by id becomes Camera and fixes OriginalAspectRatio.
 */
namespace UnleashedEngine2D.ViewportManager
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;
    using UnleashedEngine2D.Cameras;
    using UnleashedEngine2D.Helpers;

    public class UeVirtualViewport
    {
        private Dictionary<string, UeCamera> cameras = new Dictionary<string, UeCamera>();
        private Dictionary<string, UeCamera>.Enumerator camerasIter;

        public UeCamera Camera { get; set; }

        public Matrix Projection { get; set; }

        public Viewport DeviceViewport { get; set; }

        public float OriginalAspectRatio { get; set; }

        public float AspectRatio { get; set; }

        public int XPosition { get; set; }

        public int YPosition { get; set; }

        public UeVirtualViewport(UeCamera camera)
        {
            Camera = camera;
            OriginalAspectRatio = camera.AspectRatio;
        }

        /// <summary>
        /// Leaves Camera null, so AddCamera must run before UpdateAspectRatio.
        /// </summary>
        public UeVirtualViewport()
        {
        }

        public void AddCamera(UeCamera camera)
        {
            // Dictionary.Add throws ArgumentException on a repeated Id; the enumerator is then
            // taken afresh because adding invalidates earlier ones.
            cameras.Add(camera.Id, camera);
            camerasIter = cameras.GetEnumerator();

            if (cameras.Count == 1)
            {
                Camera = camera;
                OriginalAspectRatio = camera.AspectRatio;
            }
        }

        public void SwitchCamera()
        {
        }

        public void UpdateAspectRatio(int widthSlots, int heightSlots)
        {
            // An original ratio of 1.6 with 2 width slots and 1 height slot gives 1.6 * 0.5 = 0.8;
            // zero width slots gives infinity or NaN, not an exception.
            AspectRatio = OriginalAspectRatio * ((float)heightSlots / (float)widthSlots);
            Camera.AspectRatio = AspectRatio;
        }
    }
}
