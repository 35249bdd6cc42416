/*
 * Serializable settings records that SaveManager reads from and writes to settings.sav: music and
 * effects volume, full-screen flag, resolution, language, and a ControlsConfiguration that maps
 * four actions to keyboard keys.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;

namespace Flipper
{
    [System.Serializable()]
    public class ControlsConfiguration
    {
        public Microsoft.Xna.Framework.Input.Keys Left;
        public Microsoft.Xna.Framework.Input.Keys Right;
        public Microsoft.Xna.Framework.Input.Keys Jump;
        public Microsoft.Xna.Framework.Input.Keys Crouch;
    }

    /// <summary>
    /// Provides data persistence across sessions.
    /// </summary>

    [System.Serializable()]
    public class SettingsSaveData
    {
        /// <summary>
        /// SaveManager's defaults set music volume to 0.4 and effects volume to 1.
        /// </summary>
        public float MusicVolume;
        public float SfxVolume;
        public bool IsFullScreen;
        public Microsoft.Xna.Framework.Point Resolution;
        
        public string Language;

        public ControlsConfiguration Controls; 
    }
}
