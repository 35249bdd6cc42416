/*
 * Serializable data records: SaveGameData is the progress record kept across sessions and keyed by
 * level index, while ExecutionData, LevelLogData and DeathInfo make up a per-session log of
 * completions, times and deaths that SaveManager writes to its own file.
 */
namespace Flipper
{
    /// <summary>
    /// Provides data persistence across sessions.
    /// </summary>

    [System.Serializable()]
    public class SaveGameData
    {
        public int NextLevel;
        /// <summary>
        /// Highest level index the level selection lets the player start; SetInitialProgress sets
        /// it to 9 and Save raises it by one per newly completed level, clamped to the last level.
        /// </summary>
        public int LastUnlockedLevel;
        public Flipper.HelperTypes.SerializableDictionary<int, LevelSaveData> LevelData;
        
    }

    [System.Serializable()]
    public class DeathInfo
    {
        public Microsoft.Xna.Framework.Vector2 Position;
        public string Killer;
    }

    [System.Serializable()]
    public class LevelLogData
    {
        public bool Completed;
        public string Name;
        public int Index;
        public int ShinyCount;
        public double BestTime;
        public double TotalTime;
        public int NumberOfDeaths;
        public System.Collections.Generic.List<DeathInfo> Deaths;
    }

    [System.Serializable()]
    public class ExecutionData
    {
        public System.TimeSpan Duration;
        public Flipper.HelperTypes.SerializableDictionary<int, LevelLogData> LevelData; 
        public string ExceptionStack;
        public System.DateTime Date;
    }
}
