/*
 * Checks SaveManager through its own instances rather than SaveManager.Instance, each loading from
 * a fresh folder that the constructor names in XNA_STORAGE_ROOT. One test saves progress and
 * settings and reads them back through a second instance. One plants unreadable save files and
 * expects defaults. One writes an execution log and reads it back with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Flipper.Tests.Game
{
    /// <summary>
    /// SaveManager over the storage stand-in, each test in a storage root of its own. In the game's
    /// collection, so the level list is loaded and no other test loads saves meanwhile.
    /// </summary>
    [Collection("Game")]
    public class SaveManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test's folder is save- plus a 32-digit
        /// N-format Guid.
        /// </summary>
        private readonly string mRoot = Path.Combine(GameFixture.StorageRoot, "save-" + Guid.NewGuid().ToString("N"));

        public SaveManagerTests()
        {
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", mRoot);
        }

        public void Dispose()
        {
            // Puts the shared root back for later tests, such as the menu tests that read
            // settings.sav.
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", GameFixture.StorageRoot);
        }

        private static SaveManager Loaded()
        {
            SaveManager saves = new SaveManager();
            saves.Load();
            return saves;
        }

        [Fact]
        public void ProgressAndSettingsAreWrittenAndReadBack()
        {
            SaveManager saves = Loaded();
            Assert.Equal(0, saves.SavedProgress.NextLevel);
            // Level 0 is saved twice. The lower time, 40 against 42.5, is read back, while the
            // death count is 3 from the first save and the shiny count is 1 from the second.
            saves.Save(0, 42.5, 3, 0);
            saves.Save(0, 40, 5, 1);
            saves.SavedSettings.MusicVolume = 0.7f;
            saves.SavedSettings.Controls.Jump = Keys.Space;
            saves.SaveSettings();

            SaveManager again = Loaded();
            LevelSaveData level = again.SavedProgress.LevelData[0];
            Assert.Equal(40, level.BestTime);
            Assert.Equal(3, level.DeathCount);
            Assert.Equal(1, level.ShinyCount);
            Assert.True(level.Completed);
            Assert.Equal(1, again.SavedProgress.NextLevel);
            // Capped by the level list, so 6 levels give 5 and 20 levels give 10.
            Assert.Equal(Math.Min(10, GameManager.Instance.LevelSettings.Levels.Count - 1), again.SavedProgress.LastUnlockedLevel);
            Assert.Equal(0.7f, again.SavedSettings.MusicVolume);
            Assert.Equal(Keys.Space, again.SavedSettings.Controls.Jump);
        }

        [Fact]
        public void CorruptFilesAreDeletedAndReplacedByDefaults()
        {
            string folder = Path.Combine(mRoot, "SavedGames");
            Directory.CreateDirectory(folder);
            // A cut-off XML document and an empty file are both expected to be deleted on Load and
            // replaced by defaults.
            File.WriteAllText(Path.Combine(folder, "game.sav"), "<SaveGameData><NextLevel>x");
            File.WriteAllText(Path.Combine(folder, "settings.sav"), "");

            SaveManager saves = Loaded();
            Assert.False(File.Exists(Path.Combine(folder, "game.sav")));
            Assert.False(File.Exists(Path.Combine(folder, "settings.sav")));
            Assert.Equal(9, saves.SavedProgress.LastUnlockedLevel);
            Assert.Empty(saves.SavedProgress.LevelData);
            Assert.Equal("en-US", saves.SavedSettings.Language);
            Assert.Equal(Keys.V, saves.SavedSettings.Controls.Jump);
        }

        [Fact]
        public void ExecutionLogIsWrittenToTheLogsContainer()
        {
            SaveManager saves = Loaded();
            saves.StartExecutionLog();
            saves.IncreaseDeathCount(2, null, Microsoft.Xna.Framework.Vector2.One, "Saw");
            saves.SaveExecutionLog();

            // Exactly one file must be in Logs, and the level 2 death is read back from
            // LevelData[2].
            string file = Assert.Single(Directory.GetFiles(Path.Combine(mRoot, "Logs")));
            using (Stream stream = File.OpenRead(file))
            {
                ExecutionData log = (ExecutionData)new XmlSerializer(typeof(ExecutionData)).Deserialize(stream);
                Assert.Equal("Saw", log.LevelData[2].Deaths[0].Killer);
            }
        }
    }
}
