using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace Flipper.Localization
{
    /// <summary>
    /// Handles the localization of strings.
    /// </summary>
    public sealed class LocalizationManager
    {
        /// <summary>
        /// Files are looked up as this folder plus the culture name plus ".txt", e.g.
        /// Localization\en-US.txt.
        /// </summary>
        public const string LocalizationDir = "Localization\\";

        private static readonly LocalizationManager instance = new LocalizationManager();

        /// <summary>
        /// Singleton instance of the class.
        /// </summary>
        public static LocalizationManager Instance
        {
            get { return instance; }
        }

        private Dictionary<string, string> mStringMap;

        /// <summary>
        /// Public constructor lets other instances exist beside Instance; each needs its own
        /// Initialize.
        /// </summary>
        public LocalizationManager()
        {
        }

        /// <summary>
        /// Loads the localization file
        /// </summary>
        public void Initialize()
        {
            // No saved language falls back to en-US, so that file must always ship.
            string lang = SaveManager.Instance.SavedSettings.Language ?? "en-US";
            // OpenStream throws if no file exists for the saved language; there is no fallback to
            // en-US then.
            var stream = TitleContainer.OpenStream(LocalizationDir + lang + ".txt");
            mStringMap = new Dictionary<string, string>();
            using (StreamReader file = new StreamReader(stream))
            {
                string line;
                while ((line = file.ReadLine()) != null)
                {
                    // Each line must be key=value; a line without '=' throws on index 1, and text
                    // after a second '=' is dropped.
                    string[] keyValue = line.Split('=');
                    // A repeated key throws, so each key may appear only once per file.
                    mStringMap.Add(keyValue[0], keyValue[1]);
                }
            }
        }

        /// <summary>
        /// Returns the localized string given an id. In case the id is not included inside the localization file, return the id itself.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetLocalizedString(string key)
        {
            // Calling this before Initialize throws because the map is still null.
            if (!mStringMap.ContainsKey(key))
                return key;

            return mStringMap[key];
        }
    }
}
