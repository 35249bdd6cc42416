using System;
using Microsoft.Xna.Framework;

namespace UnleashedEngine2D.ScreenManager
{
    /// <summary>
    /// An entry of a MenuScreen: drawn, sized and positioned by the menu, and raising Selected.
    /// </summary>
    public interface IMenuEntry
    {
        string Text { get; set; }
        Vector2 Position { get; set; }
        event EventHandler<PlayerIndexEventArgs> Selected;
        void OnSelectEntry(PlayerIndex playerIndex);
        void Update(MenuScreen screen, bool isSelected, GameTime gameTime);
        void Draw(MenuScreen screen, bool isSelected, GameTime gameTime);
        int GetHeight(MenuScreen screen);
        int GetWidth(MenuScreen screen);
        void LoadContent();
    }
}
