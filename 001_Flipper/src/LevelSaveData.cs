/*
 * Records per-level progress: completion, best time, deaths and shinies. It is marked Serializable
 * so the runtime can serialize it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;

namespace Flipper
{
    [Serializable]
    public struct LevelSaveData
    {
        public bool Completed;
        public double BestTime;
        public int DeathCount;
        public int ShinyCount;
    }
}
