/*
 * Shows a credits background image and closes it on menu cancel, menu select, or a left mouse
 * press that follows a mouse release noted by the base screen.
 */
using Microsoft.Xna.Framework;
using UnleashedEngine2D.Input;
using UnleashedEngine2D.ScreenManager;

namespace Flipper.Screens
{
    public class FlipperCreditsScreen : UeBackgroundScreen {
        public FlipperCreditsScreen(string textureName) : base(textureName)
        { }

        public override void HandleInput(UeInputState input)
        {
            base.HandleInput(input);

            // Serves only as the out slot for the checks below; its value is not used.
            PlayerIndex playerIndex;

            // The screen can also be closed by pressing the mouse button.
            if (input.IsMenuCancel(null, out playerIndex) || 
                input.IsMenuSelect(null, out playerIndex) || (mWasMouseReleased && input.IsLeftMouseButtonPressed())) {
                ExitScreen();
            }
        }
    }
}
