// Replacement for TiledLib's content reader. The XNB holds only the name of a Tiled .tmx file
// beside it, which is parsed here: orthogonal map, CSV tile data, one tileset whose image is
// loaded as a Texture2D through the same ContentManager, and object groups with properties.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TiledLib
{
    public class MapReader : ContentTypeReader<Map>
    {
        protected override Map Read(ContentReader input, Map existingInstance)
        {
            string dir = Path.GetDirectoryName(input.AssetName);
            XElement xml;
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(input.ContentManager.RootDirectory, dir, input.ReadString())))
                xml = XDocument.Load(stream).Root;

            Map map = new Map
            {
                Width = (int)xml.Attribute("width"),
                Height = (int)xml.Attribute("height"),
                TileWidth = (int)xml.Attribute("tilewidth"),
                TileHeight = (int)xml.Attribute("tileheight"),
            };
            // Only the first tileset element is read, and every layer's tiles are cut from its
            // image by their id counted from its firstgid.
            XElement tileset = xml.Element("tileset");
            int firstGid = (int)tileset.Attribute("firstgid");
            int tileWidth = (int)tileset.Attribute("tilewidth");
            int tileHeight = (int)tileset.Attribute("tileheight");
            string image = (string)tileset.Element("image").Attribute("source");
            // The image is loaded as built content with its extension removed, so it must be a
            // Texture2D asset in the map's folder.
            Texture2D texture = input.ContentManager.Load<Texture2D>(Path.Combine(dir, Path.ChangeExtension(image, null)));
            int columns = texture.Width / tileWidth;

            foreach (XElement element in xml.Elements())
            {
                if (element.Name == "layer")
                {
                    TileLayer layer = new TileLayer { Width = (int)element.Attribute("width"), Height = (int)element.Attribute("height") };
                    layer.Tiles = new Tile[layer.Width, layer.Height];
                    int[] gids = element.Element("data").Value.Split(',').Select(s => int.Parse(s.Trim())).ToArray();
                    for (int i = 0; i < gids.Length; i++)
                    {
                        int id = gids[i] - firstGid;
                        if (id >= 0)
                            layer.Tiles[i % layer.Width, i / layer.Width] = new Tile { Texture = texture, Source = new Rectangle(id % columns * tileWidth, id / columns * tileHeight, tileWidth, tileHeight) };
                    }
                    map.Layers.Add(layer);
                }
                else if (element.Name == "objectgroup")
                {
                    MapObjectLayer layer = new MapObjectLayer();
                    foreach (XElement o in element.Elements("object"))
                    {
                        MapObject mapObject = new MapObject { Bounds = new Rectangle((int)(float)o.Attribute("x"), (int)(float)o.Attribute("y"), (int)(float)o.Attribute("width"), (int)(float)o.Attribute("height")) };
                        foreach (XElement p in o.Descendants("property"))
                            mapObject.Properties[(string)p.Attribute("name")] = new Property { RawValue = (string)p.Attribute("value") };
                        layer.Objects.Add(mapObject);
                    }
                    map.Layers.Add(layer);
                }
            }
            return map;
        }
    }
}
