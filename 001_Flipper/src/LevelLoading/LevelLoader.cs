/*
 * Loads a level from an XML file into a Level object and writes a Level back to that XML format.
 * LoadLevel reads the root element's attributes to set up the character, colour ramp and
 * background. It then walks each Layer element, builds every Object element through the
 * InstantiateObjectFromXmlElement type switch, and attaches each object to both the level layer
 * and the scene layer at the same position. Doors and switchable walls are grouped by KeyId and
 * LeverId. After all layers are built, the groups are appended to the static Key.KeyDoorMap and
 * Lever.LeverWallMap entries that exist at that point. SaveLevel writes the same element and
 * attribute layout, keeping a .bak copy while it writes, and Vector2 values travel as "x;y"
 * strings.
 */
using Flipper.GameObjects;
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using UnleashedEngine2D;
using TiledLib;

namespace Flipper.LevelLoading
{
    public static class LevelLoader
    {
        /// <summary>
        /// Relative folder that is prefixed directly to the level name, so the name must carry any
        /// file extension. Loading reads it through TitleContainer while saving writes it through
        /// File.
        /// </summary>
        public const string LevelsPath = @"Content\Levels\";
        
        /// <summary>
        /// Returns null when the root element is not FlipperLevel. Objects are built in document
        /// order, and doors and walls are only linked to keys and levers after every layer has been
        /// read, so a key may sit in a later layer than its doors.
        /// </summary>
        public static Level LoadLevel(string levelName)
        {
            // Open the level file from the title container
            Stream stream = TitleContainer.OpenStream(LevelsPath + levelName);
            // The level keeps the file name as its Name, and SaveLevel builds its path from that
            // Name, so a loaded level saves back to the same file.
            Level newLevel = new Level(levelName);


            // Load the file into an XML Document
            XDocument doc = XDocument.Load(stream);
            // Element only looks at direct children of the document, so this matches the root
            // element and nothing deeper.
            XElement level = doc.Element("FlipperLevel");
            if (level == null)
            {
                return null;
            }

           
            List<Wall> walls = new List<Wall>();
            // Doors are grouped per KeyId so that several doors can share one key, for example two
            // doors with KeyId 3 end up in one list under key 3.
            Dictionary<int, List<Door>> doors = new Dictionary<int, List<Door>>();
            // Same grouping for switchable walls, keyed by LeverId.
            Dictionary<int, List<SwitchableWall>> switchableWalls = new Dictionary<int, List<SwitchableWall>>();

          
            // SpawnPoint and CharacterLayer are read only when Character is present, and both are
            // then required; a missing one throws.
            if (level.Attribute("Character") != null)
            {
                newLevel.SpawnPoint = UnserializeVector2(level.Attribute("SpawnPoint").Value);

                // An unrecognised name leaves Character unset, and the layer assignment below is
                // then skipped. SaveLevel writes the class name, so saved files use "FlipperChar"
                // rather than "Flipper".
                switch (level.Attribute("Character").Value)
                {
                    case "Flipper":
                    case "FlipperChar":
                        newLevel.Character = new GameObjects.Characters.FlipperChar(newLevel.SpawnPoint);
                        break;

                    case "PlatformerCatChar":
                        newLevel.Character = new GameObjects.Characters.PlatformerCatChar(newLevel.SpawnPoint);
                        break;

                    case "GirlChar":
                        newLevel.Character = new GameObjects.Characters.GirlChar(newLevel.SpawnPoint);
                        break;
                }

                if (newLevel.Character != null)
                {
                    // CharacterLayer is used as an index into the scene manager's layers while
                    // SaveLevel writes Layer.SortOrder, so a round trip holds only when a layer's
                    // sort order equals its position.
                    newLevel.Character.SetLayer(UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[int.Parse(level.Attribute("CharacterLayer").Value)]);
                }
            }

            if (level.Attribute("ColorRamp") != null && !String.IsNullOrEmpty(level.Attribute("ColorRamp").Value))
            {
                newLevel.ColorRamp = level.Attribute("ColorRamp").Value;
            }

            if (level.Attribute("BackgroundTile") != null && !String.IsNullOrEmpty(level.Attribute("BackgroundTile").Value))
            {
                // BackgroundTileScale must be present whenever BackgroundTile is non-empty, and it
                // is parsed with the invariant culture, so "0.5" works regardless of the machine's
                // locale.
                newLevel.SetBackground(level.Attribute("BackgroundTile").Value, float.Parse(level.Attribute("BackgroundTileScale").Value, System.Globalization.CultureInfo.InvariantCulture));
            }

            // Cleanup
            Key.KeyDoorMap.Clear();
            // Both maps are static and shared across loads; clearing them before any object is
            // built keeps keys and levers from a previously loaded level from receiving this
            // level's doors and walls.
            Lever.LeverWallMap.Clear();

            // Add every object on the level in the corresponding layer
            int currentLayer = 0;
            // Layer elements map by position to newLevel.Layers and to the scene manager's layers,
            // so both must have at least as many entries as there are Layer elements.
            foreach (XElement layer in level.Elements("Layer"))
            {
                // Descendants also finds Object elements nested deeper under the Layer, not only
                // direct children.
                foreach (XElement obj in layer.Descendants("Object"))
                {
                    // Returns null for an unknown type string.
                    IGameObject instance = LevelLoader.InstantiateObjectFromXmlElement(obj);

                    // Walls, doors and switchable walls are collected here in addition to being
                    // added to the layer below.
                    switch (obj.Attribute("type").Value)
                    {
                        
                        case "Wall":
                            walls.Add(instance as Wall);
                            break;

                        case "Door":
                            Door lDoor = (instance as Door);
                            if(!doors.ContainsKey(lDoor.KeyId))
                            {
                                doors.Add(lDoor.KeyId, new List<Door>());
                            }

                            doors[lDoor.KeyId].Add(lDoor);
                            break;

                        case "SwitchableWall":
                            SwitchableWall lSwitchWall = (instance as SwitchableWall);
                            if(!switchableWalls.ContainsKey(lSwitchWall.LeverId))
                            {
                                switchableWalls.Add(lSwitchWall.LeverId, new List<SwitchableWall>());
                            }

                            switchableWalls[lSwitchWall.LeverId].Add(lSwitchWall);
                            break;
                    }

                    // The instance is added to the layer's list even when it is null, but only
                    // non-null instances get a scene layer.
                    newLevel.Layers[currentLayer].Objects.Add(instance);

                    if (instance != null)
                    {
                        instance.SetLayer(UnleashedEngine.Instance.GetSceneManager().ActualPlane.Scene2DManager.Layers[currentLayer]);
                    }

                    // This runs once per object, so the same layer attributes are imported
                    // repeatedly, and a Layer element with no Object children never imports its
                    // attributes.
                    Dictionary<string, string> layerProperties = layer.Attributes().
                        ToDictionary(att => att.Name.LocalName, att => att.Value);

                    newLevel.Layers[currentLayer].ImportProperties(layerProperties);
                }

                // Called once per layer, after all of that layer's objects have been added.
                newLevel.Layers[currentLayer].Reset();

                currentLayer++;
            }

            // Only KeyIds that already have an entry in KeyDoorMap after instantiation receive
            // doors; doors whose KeyId has no entry stay unlinked.
            foreach(KeyValuePair<int, List<Door>> pair in Key.KeyDoorMap)
            {
                if (doors.ContainsKey(pair.Key))
                {
                    pair.Value.AddRange(doors[pair.Key]);
                }
            }

            // Like KeyDoorMap, LeverWallMap was cleared before this load, so only this level's
            // levers receive walls.
            foreach (KeyValuePair<int, List<SwitchableWall>> pair in Lever.LeverWallMap)
            {
                if (switchableWalls.ContainsKey(pair.Key))
                {
                    pair.Value.AddRange(switchableWalls[pair.Key]);
                }
            }
            // Import the properties of the level file
            Dictionary<string, string> properties = level.Attributes().ToDictionary(att => att.Name.LocalName, att => att.Value);
            // Every root attribute is passed on, including Character, SpawnPoint and the others
            // already handled above.
            newLevel.ImportProperties(properties);

            stream.Close();

            return newLevel;
        }

        /// <summary>
        /// Instantiates and unserialize a game object from its corresponding Xml element
        /// </summary>
        /// <param name="obj">The XML Element of the object</param>
        /// <returns>The instance of the game object with its corresponding unserialized data</returns>
        public static IGameObject InstantiateObjectFromXmlElement(XElement obj)
        {
            // The type attribute is required; a missing one throws NullReferenceException before
            // the switch.
            String objectType = obj.Attribute("type").Value;

            // Each case hands the element to the matching class's static factory, which reads the
            // rest of the attributes. A new object type needs its own case here or it loads as
            // null.
            switch (objectType)
            {
                case "SmokeCube":
                    return SmokeCube.InstantiateFromXmlElement(obj);

                case "TimedBlock":
                    return TimedBlock.InstantiateFromXmlElement(obj);

                case "Wall":
                    return Wall.InstantiateFromXmlElement(obj);

                case "DirectionField":
                    return DirectionField.InstantiateFromXmlElement(obj);

                case "Inverter":
                    return Inverter.InstantiateFromXmlElement(obj);

                case "BigInverter":
                    return BigInverter.InstantiateFromXmlElement(obj);

                case "Spike":
                    return Spike.InstantiateFromXmlElement(obj);

                case "NonCollidableGameObject":
                    return NonCollidableGameObject.InstantiateFromXmlElement(obj);

                case "Cog":
                    return Cog.InstantiateFromXmlElement(obj);

                case "Saw":
                    return Saw.InstantiateFromXmlElement(obj);

                case "RotatingSaw":
                    return RotatingSaw.InstantiateFromXmlElement(obj);

                case "MovingWall":
                    return MovingWall.InstantiateFromXmlElement(obj);

                case "EndLevel":
                    return EndLevel.InstantiateFromXmlElement(obj);

                case "Grass":
                    return Grass.InstantiateFromXmlElement(obj);

                case "Vegetation":
                    return Vegetation.InstantiateFromXmlElement(obj);

                case "Key":
                    return Key.InstantiateFromXmlElement(obj);

                case "Door":
                    return Door.InstantiateFromXmlElement(obj);

                case "Lever":
                    return Lever.InstantiateFromXmlElement(obj);

                case "SwitchableWall":
                    return SwitchableWall.InstantiateFromXmlElement(obj);

                case "LeafParticleSystem":
                    return GameObjects.ParticleSystems.LeafParticleSystem.InstantiateFromXmlElement(obj);

                case "RainParticleSystem":
                    return GameObjects.ParticleSystems.RainParticleSystem.InstantiateFromXmlElement(obj);

                case "RainDropHitParticleSystem":
                    return GameObjects.ParticleSystems.RainDropHitParticleSystem.InstantiateFromXmlElement(obj);

                case "FloatingDustParticleSystem":
                    return GameObjects.ParticleSystems.FloatingDustParticleSystem.InstantiateFromXmlElement(obj);

                case "CameraPathMarker":
                    return GameObjects.Cameras.CameraPathMarker.InstantiateFromXmlElement(obj);

                case "CameraWaypoint":
                    return GameObjects.Cameras.CameraWaypoint.InstantiateFromXmlElement(obj);

                case "PushableObject":
                    return PushableObject.InstantiateFromXmlElement(obj);

                case "Dandelion":
                    return Dandelion.InstantiateFromXmlElement(obj);

                case "ForceField":
                    return ForceField.InstantiateFromXmlElement(obj);

                case "Water":
                    return Water.InstantiateFromXmlElement(obj);

                case "FloatingWall":
                    return FloatingWall.InstantiateFromXmlElement(obj);

                case "SmokeParticleSystem":
                    return GameObjects.ParticleSystems.SmokeParticleSystem.InstantiateFromXmlElement(obj);

                case "Butterfly":
                    return Butterfly.InstantiateFromXmlElement(obj);

                case "Chain":
                    return Chain.InstantiateFromXmlElement(obj);

                case "Rope":
                    return Rope.InstantiateFromXmlElement(obj);

                case "ZoomCheckpoint":
                    return GameObjects.Cameras.ZoomCheckpoint.InstantiateFromXmlElement(obj);

                case "Bat":
                    return GameObjects.Enemies.Bat.InstantiateFromXmlElement(obj);

                case "FloatingDanger":
                    return GameObjects.Enemies.FloatingDanger.InstantiateFromXmlElement(obj);

                case "Frog":
                    return GameObjects.Enemies.Frog.InstantiateFromXmlElement(obj);

                case "ShooterBoy":
                    return GameObjects.Enemies.ShooterBoy.InstantiateFromXmlElement(obj);

                case "HydraulicSpike":
                    return HydraulicSpike.InstantiateFromXmlElement(obj);

                case "Cannon":
                    return GameObjects.Enemies.Cannon.InstantiateFromXmlElement(obj);

                case "ExplosionPlant":
                    return GameObjects.Enemies.ExplosionPlant.InstantiateFromXmlElement(obj);

                case "Turret":
                    return GameObjects.Enemies.Turret.InstantiateFromXmlElement(obj);

                case "JumpingMine":
                    return GameObjects.Enemies.JumpingMine.InstantiateFromXmlElement(obj);

                case "Spider":
                    return Spider.InstantiateFromXmlElement(obj);

                case "Spikey":
                    return GameObjects.Enemies.Spikey.InstantiateFromXmlElement(obj);

                case "SpikeyWall":
                    return SpikeyWall.InstantiateFromXmlElement(obj);

                case "GravityBeam":
                    return GravityBeam.InstantiateFromXmlElement(obj);

                case "Mushroom":
                    return Mushroom.InstantiateFromXmlElement(obj);

                case "Balloon":
                    return Balloon.InstantiateFromXmlElement(obj);

                case "Shiny":
                    return Shiny.InstantiateFromXmlElement(obj);

                case "OneSideBlock":
                    return OneSideBlock.InstantiateFromXmlElement(obj);

                case "FloatingGravityInverter":
                    return FloatingGravityInverter.InstantiateFromXmlElement(obj);
                    
                // Unknown types return null; LoadLevel still adds that null to the layer's object
                // list.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Saves a level in XNA's content path
        /// </summary>
        /// <param name="level">The level</param>
        /// <returns>True if it saved succesfully; False otherwise.</returns>
        public static bool SaveLevel(Level level)
        {
            // The path is resolved with File against the working directory, not through
            // TitleContainer.
            string filePath = LevelsPath + level.Name;

            
            // If the level file already exists, backs up and overwrites it
            if (File.Exists(filePath))
            {
                // This runs outside the try, so a failure here, such as an existing .bak file,
                // reaches the caller as an exception rather than a false return.
                File.Move(filePath, filePath + ".bak");
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                XmlDeclaration xmlDecl;
                
                // The declaration is created here but only attached at the InsertBefore call
                // below.
                xmlDecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);

                XmlElement root = doc.CreateElement("FlipperLevel");

                // The root attributes and exported properties are written only when a character
                // exists. Without one, the root element is saved bare, and ColorRamp,
                // BackgroundTile and the level properties are not written.
                if (level.Character != null)
                {
                    // Replace turns a comma decimal separator into a dot, so that
                    // UnserializeVector2's invariant parse can read it back; for example "1,5;2"
                    // becomes "1.5;2".
                    root.SetAttribute("SpawnPoint", (level.SpawnPoint.X + ";" + level.SpawnPoint.Y).Replace(',', '.'));
                    root.SetAttribute("Character", level.Character.GetType().Name);
                    root.SetAttribute("CharacterLayer", level.Character.Layer.SortOrder.ToString());
                    root.SetAttribute("ColorRamp", level.ColorRamp);
                    root.SetAttribute("BackgroundTile", level.BackgroundTileName);

                    // Exported properties are written after the fixed attributes, so an exported
                    // key with the same name replaces that attribute's value.
                    Dictionary<string, string> properties = level.ExportProperties();
                    foreach (string key in properties.Keys)
                    {
                        root.SetAttribute(key, properties[key]);
                    }
                }

                // DocumentElement is still null here, and inserting before a null reference
                // appends, so the declaration ends up first and the root is appended after it.
                doc.InsertBefore(xmlDecl, doc.DocumentElement);
                doc.AppendChild(root);

                int currentLayer = 0;
                foreach (Layer l in level.Layers)
                {
                    XmlElement layer = doc.CreateElement("Layer");
                    XmlNode layerNode = root.AppendChild(layer);

                    foreach (IGameObject obj in l.Objects)
                    {
                        XmlElement node = doc.CreateElement("Object");
                     
                        // Objects whose EditorSerialize returns false are left out of the saved
                        // layer.
                        if (obj.EditorSerialize(node))
                        {
                            layerNode.AppendChild(node);
                        }
                    }

                    // currentLayer tracks the position of l, so this reads the same layer as l.
                    Dictionary<string, string> layerProperties = level.Layers[currentLayer].ExportProperties();
                    foreach (string key in layerProperties.Keys)
                    {
                        layer.SetAttribute(key, layerProperties[key]);
                    }

                    currentLayer++;
                }

                doc.Save(filePath);

                // Deletes the backup file
                if (File.Exists(filePath + ".bak"))
                {
                    // The backup is removed only after doc.Save has finished without throwing.
                    File.Delete(filePath + ".bak");
                }
                return true;

            }
            catch (Exception e)
            {
                // Deletes the just created corrupted file and restores the backup
                if (File.Exists(filePath + ".bak"))
                {
                    // The original file was moved to .bak before the try, so moving it back puts
                    // the previous contents under the level name again.
                    File.Move(LevelsPath + level.Name + ".bak", LevelsPath + level.Name);
                }
                Console.WriteLine("Saving error: " + e.Message);     
                return false;
            }
        }

        /// <summary>
        /// Converts a semicolon serialized string to its corresponding Vector2 representation
        /// </summary>
        /// <param name="value">The semicolon serialized string</param>
        /// <returns>A Vector2 instance with the serialized values</returns>
        public static Vector2 UnserializeVector2(string value)
        {
            try
            {
                // For example, "3.5;-2" splits into "3.5" and "-2", giving (3.5, -2). Parts after
                // the second are ignored.
                string[] values = value.Split(';');
                return new Vector2(float.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture));

            }
            catch (Exception e)
            {
                Console.WriteLine("Error unserializing Vector2: " + e.Message);
                // Malformed input, such as a missing semicolon or a non-numeric part, is logged
                // and yields Vector2.Zero instead of throwing.
                return Vector2.Zero;
            }

        }

        /// <summary>
        /// Converts a Vector2 instance to a string representation
        /// Note: The number representation is notated in English
        /// </summary>
        /// <param name="vector">The instance of the Vector2</param>
        /// <returns>String representation of the Vector2 values</returns>
        public static string SerializeVector2(Vector2 vector)
        {
            // Values are formatted with the current culture and then commas are swapped for dots,
            // so a comma-decimal locale gives "1.5;2" rather than "1,5;2".
            return (vector.X + ";" + vector.Y).Replace(',', '.');
        }

        /// <summary>
        /// Requires the file to have a FlipperLevel root, because a null result from LoadLevel is
        /// dereferenced on the next line. The extra fields are copied onto the loaded level after
        /// parsing.
        /// </summary>
        public static Level LoadLevel(LevelData levelData)
        {
            Level newLevel = LoadLevel(levelData.FileName);
            newLevel.Index = levelData.Index;
            newLevel.SoundtrackPlaylist = levelData.SoundtrackPlayList;
            newLevel.AmbientSfx = levelData.AmbientSfx;

            return newLevel;
        }
    }
}
