/*
 * Adjusts the camera only when its Z position changes, running the base update and then shifting
 * Position so the view's centre stays put.
 */
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Cameras;

namespace Flipper.GameObjects.Cameras
{
    public class EditorCamera : Ue2DCamera
    {
        public EditorCamera(string id, Vector3 position, Point referenceResolution)
            : base(id, position, referenceResolution)
        {
        }

        public override void Update(GameTime gameTime)
        {
            if (this.Position.Z != mLastPositionZ)
            {
                float lastWidth = Width;
                float lastHeight = Height;

                base.Update(gameTime);

                // Example: width grows from 800 to 1000, so X moves back by 100.
                this.Position -= new Vector3((Width - lastWidth) * 0.5f, (Height - lastHeight) * 0.5f, 0);
            }
        }
    }
}
