// Replacement for the parts of TiledLib (a Tiled map library for XNA, in no registry) that
// LevelSelectionScreen uses: a map with tile layers and object layers. Read by MapReader; no
// drawing, tile properties, flipped tiles or other Tiled features.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TiledLib
{
    public class Map
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int TileWidth { get; set; }
        public int TileHeight { get; set; }
        public List<Layer> Layers { get; } = new List<Layer>();
    }

    public class Layer
    {
    }

    public class TileLayer : Layer
    {
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Indexed [x, y]; null where the layer has no tile.
        /// </summary>
        public Tile[,] Tiles { get; set; }
    }

    public class Tile
    {
        public Texture2D Texture { get; set; }
        public Rectangle Source { get; set; }
    }

    public class MapObjectLayer : Layer
    {
        public List<MapObject> Objects { get; } = new List<MapObject>();
    }

    public class MapObject
    {
        public Rectangle Bounds { get; set; }
        public Dictionary<string, Property> Properties { get; } = new Dictionary<string, Property>();
    }

    public class Property
    {
        public string RawValue { get; set; }
    }
}
