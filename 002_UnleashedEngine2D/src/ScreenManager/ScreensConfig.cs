/*
 * Holds one screen instance per role: gameplay, options and main menu, plus a separately typed
 * background screen.
 */
using UnleashedEngine2D.ScreenManager;
namespace UnleashedEngine2D.ScreenManager
{

    public class ScreensConfig
    {
        public UeGameScreen GameplayScreen;

        public UeGameScreen OptionsScreen;
        public UeGameScreen MainMenuScreen;
        public UeBackgroundScreen BackgroundScreen;
    }
}
