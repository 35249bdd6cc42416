/*
 * Holds the game objects of one level layer, together with a grey tint and a parallax speed factor
 * read from level properties. ImportProperties sets both values, and ApplyProperties and Reset
 * push the tint onto objects. Update shifts every object each frame so the layer scrolls at a
 * different rate from the camera.
 */
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.Scene2D;
using Flipper.GameObjects;

namespace Flipper.LevelLoading
{
    public class Layer
    {
        private int mIndex;
        private List<IGameObject> mObjects;
        public List<IGameObject> Objects { get { return mObjects; } }
        private Color mTint = Color.White;
        private float mSpeedFactor = 1;
        public float SpeedFactor { get { return mSpeedFactor; } }

        public static readonly string Velocity = "velocity";
        public static readonly string Tint = "tint";

        public Layer(int index)
        {
            mIndex = index;
            mObjects = new List<IGameObject>();
        }

        public void ImportProperties(Dictionary<string,string> properties)
        {
            if (properties.ContainsKey(Velocity))
            {
                // Velocity is stored as a percentage: "50" gives a factor of 0.5, and the default
                // 1 means the layer moves with the world.
                mSpeedFactor = float.Parse(properties[Velocity],CultureInfo.InvariantCulture) / 100;
            }
            if (properties.ContainsKey(Tint))
            {
                // Tint is a single grey level used for all three channels, so "128" becomes
                // Color(128, 128, 128).
                int baseColor = int.Parse(properties[Tint]);
                mTint = new Color(baseColor,baseColor,baseColor);
            }
        }

        public Dictionary<string,string> ExportProperties()
        {
            Dictionary<string,string> properties = new Dictionary<string, string>();

            // Converts back to a whole percentage, truncating, and exports the red channel as the
            // grey level.
            properties[Velocity] = ((int)(mSpeedFactor * 100)).ToString();
            properties[Tint] = mTint.R.ToString();

            return properties;
        }

        public void ApplyProperties(IGameObject gameObject)
        {
            gameObject.ColorToMultiply = mTint;
        }

        public void Reset()
        {
            foreach (IGameObject obj in Objects)
            {
                // Null entries are skipped.
                if (obj != null)
                {
                    obj.ColorToMultiply = mTint;
                    obj.Reset();
                }
            }
        }

        public void Update(GameTime gameTime, Vector2 currentCameraVelocity)
        {
            // Objects are moved by how far their motion differs from normal world motion. Example:
            // factor 0.5, camera velocity 200 and 16 ms give diff = 200 * -0.5 * 0.016 = -1.6.
            // Each object then moves 1.6 along with the camera and seems to scroll at half speed.
            Vector2 diff = currentCameraVelocity * (mSpeedFactor - 1) * gameTime.ElapsedGameTime.Milliseconds * 0.001f;
            foreach (IGameObject obj in Objects)
            {
                obj.SetPosition(obj.Position - diff, true);
            }
        }
    }
}
