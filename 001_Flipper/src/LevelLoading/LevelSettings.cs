/*
 * Reads the level list from Content/Levels/LevelSettings.xml at construction and turns each child
 * of Game/Levels into a LevelData. Each entry holds names, a par time, optional media references
 * and a soundtrack playlist. LastLevel is set to the highest index, so an empty list gives -1.
 */
using System;
using System.Collections.
    Generic;
using System.Globalization;
using System.Linq;
using UnleashedEngine2D;
using System.Xml.Linq;

namespace Flipper.LevelLoading
{
    public class LevelSettings
    {
        public int LastLevel { get; set; }
        public List<LevelData> Levels;

        public LevelSettings()
        {
            // Loading happens in the constructor, so a missing or malformed file makes
            // construction itself throw.
            Levels = LoadLevelSettingsFile();
        }

        private List<LevelData> LoadLevelSettingsFile()
        {
            XDocument doc = XDocument.Load(System.IO.Path.Combine("Content", "Levels", "LevelSettings.xml"), LoadOptions.None);
            List<LevelData> levelsCollection = new List<LevelData>();

            foreach (var level in doc.Element("Game").Elements("Levels").Elements())
            {
                // name, file and parTime are required: First() throws InvalidOperationException if
                // any one is absent. parTime is parsed in the invariant culture, so "90.5" reads
                // the same on every machine.
                LevelData levelInfo = new LevelData
                {
                    LevelName = level.Attributes("name").First().Value,
                    FileName = level.Attributes("file").First().Value,
                    ParTime =
                        Double.Parse(
                            level.Attributes("parTime").First().Value,
                            CultureInfo.InvariantCulture),
                };

                if (level.Attributes("splash").Count() > 0)
                {
                    levelInfo.SplashScreenName = level.Attributes("splash").First().Value;
                }

                if (level.Attributes("cinematic").Count() > 0)
                {
                    levelInfo.CinematicName = level.Attributes("cinematic").First().Value;
                }

                // -1 means no ambient sound, both when the attribute is missing and when it does
                // not parse.
                if (level.Attributes("ambientSfx").Count() > 0)
                {
                    if (!int.TryParse(level.Attributes("ambientSfx").First().Value, out levelInfo.AmbientSfx))
                    {
                        // TryParse writes 0 on failure, so -1 has to be restored explicitly.
                        levelInfo.AmbientSfx = -1;
                    }
                }
                else
                {
                    levelInfo.AmbientSfx = -1;
                }

                // Always allocated, so the list is empty rather than null when no playlist is
                // given.
                levelInfo.SoundtrackPlayList = new List<int>();
                if (level.Attributes("playlist").Count() > 0)
                {
                    // Takes comma-separated ids, so "3,5,7" gives [3, 5, 7]. An empty entry, as in
                    // "3,,7", makes int.Parse throw.
                    var soundtrackList = level.Attributes("playlist").First().Value.Split(',');
                    foreach (var soundtrackId in soundtrackList)
                    {
                        levelInfo.SoundtrackPlayList.Add(int.Parse(soundtrackId));
                    }
                }

                // Follows the same -1 default rules as ambientSfx.
                if (level.Attributes("storyIntro").Count() > 0)
                {
                    if (!int.TryParse(level.Attributes("storyIntro").First().Value, out levelInfo.StoryIntro))
                    {
                        levelInfo.StoryIntro = -1;
                    }
                }
                else
                {
                    levelInfo.StoryIntro = -1;
                }

                // Index is the level's position in file order, starting at 0.
                levelInfo.Index = levelsCollection.Count;
                levelsCollection.Add(levelInfo);
            }

            LastLevel = levelsCollection.Count - 1;

            return levelsCollection;
        }
    }
}
