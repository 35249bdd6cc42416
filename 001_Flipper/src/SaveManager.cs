/*
 * Holds one shared instance that loads, keeps and writes the player's progress and settings
 * through an XNA storage device, and keeps a per-session execution log. Load must run first: it
 * blocks until the user picks a device, then reads game.sav and settings.sav from the SavedGames
 * container with XmlSerializer. A file that fails to deserialize is deleted and replaced by
 * defaults in memory. Save, SaveSettings and SaveExecutionLog update the in-memory objects right
 * away, but the writes happen later in container callbacks, and only when Load found a device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework;
using System.Threading;
using Flipper.HelperTypes;
using UnleashedEngine2D.Helpers;
using Microsoft.Xna.Framework.Input;

namespace Flipper
{
    public sealed class SaveManager
    {
        /// <summary>
        /// Created once when the type is initialized; callers go through Instance.
        /// </summary>
        private static readonly SaveManager instance = new SaveManager();
        private static readonly Point DefaultResolution = new Point(1280, 900);

        private const string ProgressFileName = "game.sav";
        /// <summary>
        /// Progress and settings share this container; execution logs go to LogFolder instead.
        /// </summary>
        private const string ProgressFolder = "SavedGames";
        private const string LogFolder = "Logs";
        private const string SettingsFileName = "settings.sav";

        /// <summary>
        /// This is the singleton property.
        /// </summary>
        public static SaveManager Instance
        {
            get { return instance; }
        }

        public SaveGameData SavedProgress { get; private set; }
        /// <summary>
        /// The constructor fills this with a default-constructed object, so it is not null even
        /// when Load finds no device and SetDefaultSettings never runs.
        /// </summary>
        public SettingsSaveData SavedSettings { get; private set; }
        public ExecutionData ExecutionLog { get; private set; }
        /// <summary>
        /// Set by GotDevice; null when the selector returned nothing, which makes every save method
        /// skip its write.
        /// </summary>
        StorageDevice mDevice;

        public SaveManager()
        {
            SavedSettings = new SettingsSaveData();
        }

        /// <summary>
        ///  Use the StorageDevice.BeginShowSelector method to prompt the 
        ///  user to pick a device, and then retrieve the device.
        /// </summary>
        public void Load()
        {
            // No callback is passed; waiting on the handle makes Load block the calling thread
            // until the user has picked a device.
            IAsyncResult result = StorageDevice.BeginShowSelector(null, null);
            result.AsyncWaitHandle.WaitOne();
            GotDevice(result);
        }

        /// <summary>
        ///  This method is called when a device is selected, and then
        ///  we start the process to retrieve the container.
        /// </summary>
        /// <param name="result">The async result.</param>
        void GotDevice(IAsyncResult result)
        {
            mDevice = StorageDevice.EndShowSelector(result);

            // With no device or a disconnected one, nothing is loaded and progress starts from
            // the initial values in memory only.
            if (mDevice != null && mDevice.IsConnected)
            {
                IAsyncResult containerResult = mDevice.BeginOpenContainer(ProgressFolder, null, null);
 
                // Wait for the WaitHandle to become signaled.
                containerResult.AsyncWaitHandle.WaitOne();

                GotContainerForLoad(containerResult);
            }
            else
            {
                SetInitialProgress();
            }
        }

        /// <summary>
        ///  This method is called when the user has selected
        ///  a container.
        /// </summary>
        /// <param name="result">The async result.</param>
        void GotContainerForLoad(IAsyncResult result)
        {
            // Get the selected storage container
            StorageContainer container = mDevice.EndOpenContainer(result);

            if (container != null)
            {
                if (container.FileExists(ProgressFileName))
                {
                    // Any exception during deserialization takes the catch path below.
                    try
                    {
                        // Open a file for reading
                        using (Stream stream = container.OpenFile(ProgressFileName, FileMode.Open))
                        {
                        // Read the data from the file
                        XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                        SavedProgress = (SaveGameData)serializer.Deserialize(stream);
                        stream.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // The unreadable file is removed so the next load does not fail on it
                        // again, and progress restarts from the initial values.
                        container.DeleteFile(ProgressFileName);
                        SetInitialProgress();
                    }
                }
                else
                {
                    SetInitialProgress();
                }

                // Settings are read independently of progress, so a broken game.sav does not
                // discard valid settings and the reverse.
                if (container.FileExists(SettingsFileName))
                {
                    try
                    {
                        // Open a file for reading
                        using (Stream stream = container.OpenFile(SettingsFileName, FileMode.Open))
                        {
                        // Read the data from the file
                        XmlSerializer serializer = new XmlSerializer(typeof(SettingsSaveData));
                        SavedSettings = (SettingsSaveData)serializer.Deserialize(stream);
                        stream.Close();
                        }
                    }
                    catch (Exception)
                    {
                        container.DeleteFile(SettingsFileName);
                        SetDefaultSettings();
                    }
                }
                else
                {
                    SetDefaultSettings();
                }

                container.Dispose();
            }
        }

        /// <summary>
        /// Runs when the container opened by Save is ready; it writes whatever SavedProgress holds
        /// at that moment, not at the time Save was called.
        /// </summary>
        void GotContainerToSave(IAsyncResult result)
        {
            StorageContainer container = mDevice.EndOpenContainer(result);

            if (container != null)
            {
                // The old file is deleted first so the new file is created fresh with only the
                // current data.
                if (container.FileExists(ProgressFileName))
                {
                    container.DeleteFile(ProgressFileName);
                }

                Stream stream = container.CreateFile(ProgressFileName);
                XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));
                serializer.Serialize(stream, SavedProgress);
                stream.Close();

                container.Dispose();
            }
        }

        void GotContainerToSaveSettings(IAsyncResult result)
        {
            StorageContainer container = mDevice.EndOpenContainer(result);

            if (container != null)
            {
                if (container.FileExists(SettingsFileName))
                {
                    container.DeleteFile(SettingsFileName);
                }

                Stream stream = container.CreateFile(SettingsFileName);
                XmlSerializer serializer = new XmlSerializer(typeof(SettingsSaveData));
                serializer.Serialize(stream, SavedSettings);
                stream.Close();

                container.Dispose();
            }
        }

        /// <summary>
        /// Records a completed level. A level already on record keeps the lower death count and
        /// higher shiny count, while BestTime is replaced by the value passed. Example: stored
        /// deaths 3 and shinies 1, then Save(4, 31.2, 5, 0) stores deaths 3, shinies 1, best time
        /// 31.2.
        /// </summary>
        public void Save(int currentLevelIndex, double bestTime, int deathCount, int shinyCount)
        {
            var levelSaveData = new LevelSaveData { BestTime = bestTime, Completed = true, DeathCount = deathCount, ShinyCount = shinyCount };

            if (SavedProgress.LevelData.ContainsKey(currentLevelIndex))
            {
                levelSaveData.DeathCount = Math.Min(levelSaveData.DeathCount, SavedProgress.LevelData[currentLevelIndex].DeathCount);
                levelSaveData.ShinyCount = Math.Max(levelSaveData.ShinyCount, SavedProgress.LevelData[currentLevelIndex].ShinyCount);
                SavedProgress.LevelData[currentLevelIndex] = levelSaveData;
            }
            else
            {
                // The first completion of a level unlocks one more level. Example with 12 levels:
                // LastUnlockedLevel 9 becomes 10, while at 11 it is raised to 12 and clamped back
                // to 11.
                SavedProgress.LevelData.Add(currentLevelIndex, levelSaveData);
                SavedProgress.LastUnlockedLevel++;
                SavedProgress.LastUnlockedLevel = Math.Min(GameManager.Instance.LevelSettings.Levels.Count - 1, SavedProgress.LastUnlockedLevel);
            }

            // NextLevel only moves forward and never past the last index. Example: with NextLevel
            // 2, completing level 4 sets 5; completing level 1 afterwards leaves it at 5.
            if (currentLevelIndex + 1 < GameManager.Instance.LevelSettings.Levels.Count)
            {
                SavedProgress.NextLevel = Math.Max(SavedProgress.NextLevel, currentLevelIndex + 1);
            }

            if (mDevice != null)
            {
                // The write is started asynchronously and this method returns before the file is
                // written.
                mDevice.BeginOpenContainer(ProgressFolder, GotContainerToSave, null);
            }
        }

        public void SaveSettings()
        {
            if (mDevice != null)
            {
                mDevice.BeginOpenContainer(ProgressFolder, GotContainerToSaveSettings, null);
            }
        }

        /// <summary>
        /// Ten levels, indices 0 to 9, are open from the start because LastUnlockedLevel begins at
        /// 9.
        /// </summary>
        void SetInitialProgress()
        {
            SavedProgress = new SaveGameData
                                {
                                    NextLevel = 0,
                                    LastUnlockedLevel = 9,
                                    LevelData = new SerializableDictionary<int, LevelSaveData>()
                                };
        }

        void SetDefaultSettings()
        {
            SavedSettings = new SettingsSaveData
                                {
                                    IsFullScreen = true,
                                    MusicVolume = 0.4f,
                                    SfxVolume = 1f,
                                    Resolution = new Point(0, 0),
                                    Language = "en-US",
                                    Controls = new ControlsConfiguration
                                                   {
                                                        Left = Keys.Left,
                                                        Right = Keys.Right,
                                                        Jump = Keys.V,
                                                        Crouch = Keys.C,
                                                   }
                                };
        }

        /// <summary>
        /// A level with no record returns 0, which callers cannot tell apart from a stored time of
        /// zero.
        /// </summary>
        public double GetBestTime(int currentLevelIndex)
        {
            if (SavedProgress.LevelData.ContainsKey(currentLevelIndex))
            {
                return SavedProgress.LevelData[currentLevelIndex].BestTime;
            }

            return 0;
        }

        /// <summary>
        /// Until this runs ExecutionLog is null, and the logging methods and SaveExecutionLog
        /// return without doing anything.
        /// </summary>
        public void StartExecutionLog()
        {
            ExecutionLog = new ExecutionData();
            ExecutionLog.LevelData = new SerializableDictionary<int, LevelLogData>();
            ExecutionLog.Date = DateTime.Now;
        }

        public void SaveExecutionLog()
        {
            if (ExecutionLog != null && mDevice != null)
            {
                // Duration is the wall-clock time since StartExecutionLog stamped Date.
                ExecutionLog.Duration = DateTime.Now - ExecutionLog.Date;
                mDevice.BeginOpenContainer(LogFolder, GotContainerToLogExecution, null);
            }
        }

        void GotContainerToLogExecution(IAsyncResult result)
        {
            StorageContainer container = mDevice.EndOpenContainer(result);

            if (container != null)
            {
                // Each log gets a new GUID file name, so every call adds a new file rather than
                // replacing an earlier one.
                Stream stream = container.CreateFile(Guid.NewGuid().ToString());
                XmlSerializer serializer = new XmlSerializer(typeof(ExecutionData));
                serializer.Serialize(stream, ExecutionLog);
                stream.Close();
                container.Dispose();
            }
        }

        /// <summary>
        /// Adds completion data to the session log. TotalTime adds up over repeated completions of
        /// the same level, while BestTime and ShinyCount take the latest values passed.
        /// </summary>
        public void LogLevelCompleted(int currentLevelIndex, string name, double totalTime, double bestTime, int shinyCount)
        {
            if (ExecutionLog == null)
            {
                return;
            }

            if (ExecutionLog.LevelData.ContainsKey(currentLevelIndex))
            {
                ExecutionLog.LevelData[currentLevelIndex].Name = name;
            }
            else
            {
                ExecutionLog.LevelData.Add(currentLevelIndex, new LevelLogData());
                // The Deaths list is created together with the entry so IncreaseDeathCount can
                // append to it without a null check.
                ExecutionLog.LevelData[currentLevelIndex].Deaths = new List<DeathInfo>();
            }
            ExecutionLog.LevelData[currentLevelIndex].TotalTime += totalTime;
            ExecutionLog.LevelData[currentLevelIndex].BestTime = bestTime;
            ExecutionLog.LevelData[currentLevelIndex].ShinyCount = shinyCount;
            ExecutionLog.LevelData[currentLevelIndex].Completed = true;
        }

        /// <summary>
        /// Creates the level's log entry on first death if needed, then bumps the counter and
        /// appends the position and killer together, so NumberOfDeaths always equals Deaths.Count.
        /// </summary>
        public void IncreaseDeathCount(int currentLevelIndex, string name, Vector2 position, string killer)
        {
            if (ExecutionLog == null)
            {
                return;
            }

            if (!ExecutionLog.LevelData.ContainsKey(currentLevelIndex))
            {
                ExecutionLog.LevelData.Add(currentLevelIndex, new LevelLogData());
                ExecutionLog.LevelData[currentLevelIndex].Deaths = new List<DeathInfo>();
            }
            ExecutionLog.LevelData[currentLevelIndex].NumberOfDeaths++;
            ExecutionLog.LevelData[currentLevelIndex].Deaths.Add(
                new DeathInfo
                    {
                        Position = position,
                        Killer = killer
                    });
        }

        /// <summary>
        /// False both for a level with no record and for one completed without a shiny.
        /// </summary>
        public bool HasShiny(int currentLevelIndex)
        {
            return SavedProgress.LevelData.ContainsKey(currentLevelIndex)
                   && SavedProgress.LevelData[currentLevelIndex].ShinyCount > 0;
        }

        /// <summary>
        /// Formats seconds as whole seconds and hundredths without splitting out minutes. Example:
        /// 75.437 gives "75.43"; 125.5 gives "125.50".
        /// </summary>
        public string FormatTime(double currentAttemptTimer)
        {
            TimeSpan ts = TimeSpan.FromSeconds(currentAttemptTimer);
            // Milliseconds / 10 is integer division, so hundredths are truncated rather than
            // rounded.
            return Math.Floor(ts.TotalSeconds).ToString("00") + "." + (ts.Milliseconds / 10).ToString("00");
        }
    }
}
