/*
 * Holds one loaded level and passes the per-frame update, reset and unload on to its layers and
 * its optional background. The property dictionary links it to the level file. ImportProperties
 * reads the zoom and background speed. ExportProperties writes the zoom and, when a background
 * exists, its scale and speed, all using the invariant culture. The background speed is applied
 * only if SetBackground has already run, so the background has to be set before properties are
 * imported.
 */
using System.Collections.Generic;
using System.Globalization;
using Flipper.GameObjects;
using Flipper.GameObjects.Characters;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D;

namespace Flipper.LevelLoading
{
    /// <summary>
    /// A loaded level: its character, background, the objects of each layer and the root properties.
    /// </summary>
    public class Level
    {
        /// <summary>
        /// Keys of the root property dictionary. BackgroundTileScale is written by ExportProperties
        /// but not read by ImportProperties; the scale reaches SetBackground as an argument
        /// instead.
        /// </summary>
        public static readonly string Zoom = "ZoomFactor";
        public static readonly string BackgroundTileScale = "BackgroundTileScale";
        public static readonly string BackgroundSpeed = "BackgroundSpeed";

        private List<Layer> mLayers = new List<Layer>();
        private Background mBackground;

        public string Name { get; private set; }
        public int Index { get; set; }
        public Vector2 SpawnPoint { get; set; }
        public ControllableChar Character { get; set; }
        public string ColorRamp { get; set; }
        public string BackgroundTileName { get; private set; }
        public List<int> SoundtrackPlaylist { get; set; }
        public int AmbientSfx { get; set; }
        public float ZoomFactor { get; private set; }
        public List<Layer> Layers { get { return mLayers; } }

        /// <summary>
        /// Defaults for files that leave these values out: no ambient sound (-1) and a zoom of 1.
        /// </summary>
        public Level(string fileName)
        {
            Name = fileName;
            AmbientSfx = -1;
            ZoomFactor = 1;

            // One layer per scene layer, so the loader can index them in file order.
            int count = UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers.Count;
            for (int i = 0; i < count; i++)
            {
                // Each Layer is given its scene index, so mLayers[i] matches scene layer i.
                mLayers.Add(new Layer(i));
            }
        }

        public void SetBackground(string tileName, float scale)
        {
            // The tile name is kept so it can be saved with the level; the texture comes from the
            // resource manager.
            BackgroundTileName = tileName;
            mBackground = new Background(UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(tileName), scale);
        }

        public void ImportProperties(Dictionary<string, string> properties)
        {
            // Missing keys leave the current values alone. For example, properties holding only
            // ZoomFactor "1.5" set the zoom to 1.5 and keep the background speed.
            if (properties.ContainsKey(Zoom))
            {
                ZoomFactor = float.Parse(properties[Zoom], CultureInfo.InvariantCulture);
            }
            if (mBackground != null && properties.ContainsKey(BackgroundSpeed))
            {
                mBackground.Speed = float.Parse(properties[BackgroundSpeed], CultureInfo.InvariantCulture);
            }
        }

        public Dictionary<string, string> ExportProperties()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            // The zoom is always exported, while the background keys appear only when a background
            // exists.
            properties[Zoom] = ZoomFactor.ToString(CultureInfo.InvariantCulture);
            if (mBackground != null)
            {
                properties[BackgroundTileScale] = mBackground.Scale.ToString(CultureInfo.InvariantCulture);
                properties[BackgroundSpeed] = mBackground.Speed.ToString(CultureInfo.InvariantCulture);
            }
            return properties;
        }

        public void Update(GameTime gameTime, Vector3 cameraPosition, Vector2 cameraSpeed)
        {
            foreach (Layer layer in mLayers)
            {
                // Layers receive only the camera speed; the background also receives the camera
                // position.
                layer.Update(gameTime, cameraSpeed);
            }
            if (mBackground != null)
            {
                mBackground.Update(gameTime, cameraPosition, cameraSpeed);
            }
        }

        public void Reset()
        {
            foreach (Layer layer in mLayers)
            {
                layer.Reset();
            }
            if (mBackground != null)
            {
                mBackground.Reset();
            }
        }

        public void Unload()
        {
            foreach (Layer layer in mLayers)
            {
                // Null slots are skipped, and each list is cleared once its objects are destroyed,
                // so no layer keeps destroyed objects.
                foreach (IGameObject obj in layer.Objects)
                {
                    if (obj != null)
                    {
                        obj.Destroy();
                    }
                }
                layer.Objects.Clear();
            }
            // The character is destroyed separately because it is not stored in any layer's list.
            if (Character != null)
            {
                Character.Destroy();
            }
            if (mBackground != null)
            {
                mBackground.Destroy();
            }
        }
    }
}
