/*
 * Plays the game's levels through the running game. Most tests start level 0 the way Main Menu's
 * Play does, via LevelFlow, then wait on game state and check it inside mGame.Do or mGame.Get. The
 * level files are loaded object by object, and together they must reach each type with an
 * InstantiateFromXmlElement. Other tests cover a spike death restarting the level and being
 * logged, a SpikeyWall's reset after a flip, a DirectionField setting the runner's
 * SpeedMultiplier, and finishing a level saving progress. Tests that start a level end with
 * LeaveToMainMenu, so the next test begins at the main menu.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Flipper.GameObjects;
using Flipper.GameObjects.Characters;
using Flipper.LevelLoading;
using Flipper.Screens;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.ScreenManager;
using Xunit;

namespace Flipper.Tests.Game
{
    /// <summary>
    /// The three levels of Content/Levels, loaded and played through the game's own code.
    /// </summary>
    [Collection("Game")]
    public class LevelTests
    {
        private readonly GameFixture mGame;

        public LevelTests(GameFixture game)
        {
            mGame = game;
        }

        /// <summary>
        /// This is a property, so the gameplay screen is looked up again on each access.
        /// </summary>
        private static FlipperGameScreen Screen { get { return GameManager.Instance.CurrentGamePlayScreen; } }

        private static UeGameScreen Top { get { return LevelFlow.Top; } }

        /// <summary>
        /// Starts the first level as Main Menu's Play does on a fresh save, and waits for it to run.
        /// </summary>
        private FlipperChar StartFirstLevel()
        {
            LevelFlow.Start(mGame, 0);
            // This runs after Start has waited for LevelStarted, so the player character exists.
            // The cast expects that character to be a FlipperChar.
            return mGame.Get(() => (FlipperChar)GameManager.Instance.PlayerChar);
        }

        [Fact]
        public void EveryLevelFileLoadsWithEveryObjectAndTogetherTheyCoverTheLoader()
        {
            var covered = new HashSet<string>();
            mGame.Do(() =>
            {
                foreach (LevelData data in GameManager.Instance.LevelSettings.Levels)
                {
                    // The layers are read straight from the XML so they can be compared, index by
                    // index, with the layers the loader built.
                    List<XElement> layers = XDocument.Load(Path.Combine("Content", "Levels", data.FileName)).Root.Elements("Layer").ToList();
                    Level level = LevelLoader.LoadLevel(data);
                    try
                    {
                        Assert.NotNull(level.Character);
                        for (int i = 0; i < layers.Count; i++)
                        {
                            List<string> types = layers[i].Descendants("Object").Select(o => o.Attribute("type").Value).ToList();
                            // Type names must match in order. The ?. turns a null object into a
                            // null name, so an element the loader turned into null fails the
                            // comparison instead of throwing.
                            Assert.Equal(types, level.Layers[i].Objects.Select(o => o?.GetType().Name));
                            covered.UnionWith(types);
                        }
                    }
                    finally
                    {
                        // Unload runs even when an assertion fails, so a failing level does not
                        // leave its objects loaded.
                        level.Unload();
                    }
                }
            });
            // LevelLoader's switch hands each type name to that type's InstantiateFromXmlElement.
            IEnumerable<string> loadable = typeof(LevelLoader).Assembly.GetTypes()
                .Where(t => t.GetMethod("InstantiateFromXmlElement", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly, null, new[] { typeof(XElement) }, null) != null)
                .Select(t => t.Name);
            // Every type in the game assembly that declares a public static
            // InstantiateFromXmlElement(XElement) must appear in some level. Except leaves any
            // such type that no level file uses.
            Assert.Empty(loadable.Except(covered));
        }

        [Fact]
        public void ADeathRestartsTheLevelAndIsCounted()
        {
            FlipperChar runner = StartFirstLevel();
            // This reads the deaths already logged for level 0, or 0 if there is no entry yet. The
            // check below then counts only this death.
            int logged = mGame.Get(() => SaveManager.Instance.ExecutionLog.LevelData.TryGetValue(0, out LevelLogData log) ? log.NumberOfDeaths : 0);

            // Left alone the runner runs off the floor into the spikes below it.
            Assert.True(mGame.WaitUntil(() => Screen.DeathCount == 1, 20));
            mGame.Do(() =>
            {
                // By now the level has restarted: the runner is back at the spawn point and the
                // game is not over.
                Assert.Equal(LevelFlow.SpawnPoint, runner.Position);
                Assert.False(GameManager.Instance.IsGameOver);
                Assert.Equal(logged + 1, SaveManager.Instance.ExecutionLog.LevelData[0].NumberOfDeaths);
                Assert.Equal("Spike", SaveManager.Instance.ExecutionLog.LevelData[0].Deaths.Last().Killer);
            });
            LevelFlow.LeaveToMainMenu(mGame);
        }

        [Fact]
        public void ASpikeyWallResetAfterAFlipPutsItsSpikeBackUpright()
        {
            StartFirstLevel();
            mGame.Do(() =>
            {
                SpikeyWall wall = LevelFlow.Level.Layers.SelectMany(layer => layer.Objects).OfType<SpikeyWall>().First();
                // spike is a private field, read by reflection. Reset runs first so the upright
                // position is a known start, not whatever earlier play left.
                var spike = (CollidableGameObject)typeof(SpikeyWall).GetField("spike", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wall);
                wall.Reset();
                Vector2 upright = spike.Position;

                // One flip cycle (1.4 s) while the player lives turns the spike under the wall.
                wall.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.5)));
                Assert.NotEqual(upright, spike.Position);
                // A second Reset must undo the flip, restoring both the spike's position and its
                // orientation to match the wall's.
                wall.Reset();
                Assert.Equal(upright, spike.Position);
                Assert.Equal(wall.Orientation, spike.Orientation);
            });
            LevelFlow.LeaveToMainMenu(mGame);
        }

        [Fact]
        public void ASpeedFieldHoldsItsSpeedOverAllItsTilesAndResetsItOnceLeft()
        {
            FlipperChar runner = StartFirstLevel();
            Rectangle tile = Rectangle.Empty;
            IGameObject field = mGame.Get(() =>
            {
                // Four tiles in a row on the runner's way, loaded as a level file gives them.
                tile = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("DirectionFieldRight").SourceRectangle(0);
                // The tile is placed 100 units ahead of the runner's right edge and centred
                // vertically on the runner's position, so the runner runs into it.
                tile.Location = new Point(runner.BoundingBox.Right + 100, (int)runner.Position.Y - tile.Height / 2);
                // The markers span four tile widths, from the first tile's top-left to the
                // bottom-right of the last. For example, a 64×64 tile at (500, 300) gives 500;300
                // and 756;364.
                return LevelLoader.InstantiateObjectFromXmlElement(XElement.Parse("<Object type=\"DirectionField\" startMarkerPosition=\"" + tile.X + ";" + tile.Y
                    + "\" endMarkerPosition=\"" + (tile.X + 4 * tile.Width) + ";" + tile.Bottom + "\" resourceName=\"DirectionFieldRight\" speedMultiplier=\"1.5;1\" />"));
            });

            // Past the first tile, and not yet past the last.
            Assert.True(mGame.WaitUntil(() => runner.BoundingBox.Left > tile.Right + 10, 10));
            mGame.Do(() =>
            {
                // The runner is still inside the field here, so the (1.5, 1) from speedMultiplier
                // must apply.
                Assert.True(runner.BoundingBox.Right < tile.X + 4 * tile.Width);
                Assert.Equal(new Vector2(1.5f, 1), runner.SpeedMultiplier);
            });
            // Ten units past the field's right end the runner has left it.
            Assert.True(mGame.WaitUntil(() => runner.BoundingBox.Left > tile.X + 4 * tile.Width + 10, 10));
            mGame.Do(() =>
            {
                Assert.Equal(Vector2.One, runner.SpeedMultiplier);
                // The field was added by this test, not by the level file, so it is destroyed
                // here.
                field.Destroy();
            });
            LevelFlow.LeaveToMainMenu(mGame);
        }

        [Fact]
        public void ReachingEndLevelSavesProgressAndUnlocksTheNextLevel()
        {
            // Progress of a player who has not finished the first level yet.
            mGame.Do(() =>
            {
                SaveGameData progress = SaveManager.Instance.SavedProgress;
                progress.LevelData.Remove(0);
                // Removing level 0's record and zeroing both counters means finishing the level
                // must write a new record and unlock level 1.
                progress.NextLevel = progress.LastUnlockedLevel = 0;
            });
            FlipperChar runner = StartFirstLevel();

            // A flip on the floor sends the runner up to the ceiling, along it past the shiny and
            // into EndLevel.
            Assert.True(mGame.WaitUntil(() => runner.Actor.IsColliding() && runner.Jump(), 10));
            Assert.True(mGame.WaitUntil(() => Top is LevelFinishedScreen, 20));
            mGame.Do(() =>
            {
                SaveGameData progress = SaveManager.Instance.SavedProgress;
                LevelSaveData saved = progress.LevelData[0];
                Assert.True(saved.Completed);
                Assert.Equal(1, progress.NextLevel);
                Assert.Equal(1, progress.LastUnlockedLevel);
                // BestTime must equal this attempt's timer to 3 decimal places, because the record
                // was removed and this run is the only one.
                Assert.Equal(Screen.CurrentAttemptTimer, saved.BestTime, 3);
                Assert.Equal(Screen.DeathCount, saved.DeathCount);
                Assert.Equal(1, saved.ShinyCount);
            });
            LevelFlow.LeaveToMainMenu(mGame);
        }
    }
}
