/*
 * Menu screen showing two chapter entries at fixed positions. Choosing one pushes a
 * LevelSelectionScreen on top, passing the chapter number, which that screen uses as its initially
 * selected entry index. Cancelling closes the screen. While nothing covers it, the screen keeps
 * the music playing and drives GameManager's per-frame update.
 */
#region Using Statements

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;
using TiledLib;
using Flipper.Screens;
using Microsoft.Xna.Framework.Input.Touch;

#endregion

namespace Flipper.Screens
{
    public class ChapterSelectionScreen : MenuScreen
    {
        #region Constants

        public static Color NormalTextColor = new Color(132, 155, 107);
        public static Color SelectedTextColor = new Color(46, 104, 74);

        #endregion

        #region Fields

        Texture2D mBackgroundTexture;

        #endregion

        #region Initialization

        /// <summary>
        /// The empty string passes no menu title to the base screen.
        /// </summary>
        public ChapterSelectionScreen()
            : base("")
        {
            GameManager.Instance.EnteredMenu();

            
            // Each entry takes a screen position followed by its selected and unselected sprite
            // asset paths.
            FlipperSimpleTwoStatesOptionMenuEntry chapterOneEntry = new FlipperSimpleTwoStatesOptionMenuEntry(new Vector2(960, 146), @"Sprites\GUI\Menu\chapter_1_selected", @"Sprites\GUI\Menu\chapter_1_unselected");
            FlipperSimpleTwoStatesOptionMenuEntry chapterTwoEntry = new FlipperSimpleTwoStatesOptionMenuEntry(new Vector2(960, 338), @"Sprites\GUI\Menu\chapter_2_selected", @"Sprites\GUI\Menu\chapter_2_unselected");

            chapterOneEntry.Selected += new EventHandler<PlayerIndexEventArgs>(chapterOne_Selected);
            chapterTwoEntry.Selected += new EventHandler<PlayerIndexEventArgs>(chapterTwo_Selected);

            MenuEntries.Add(chapterOneEntry);
            MenuEntries.Add(chapterTwoEntry);
        }

        void chapterTwo_Selected(object sender, PlayerIndexEventArgs e)
        {
            // The argument becomes LevelSelectionScreen's selectedEntry, so chapter 2 opens with
            // entry index 2 selected.
            ScreenManager.AddScreen(new LevelSelectionScreen(2), e.PlayerIndex);
        }

        void chapterOne_Selected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new LevelSelectionScreen(1), e.PlayerIndex);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Left empty so the entries stay at the positions given in the constructor instead of
        /// being moved by the base layout.
        /// </summary>
        protected override void UpdateMenuEntryLocations()
        {
        }

        // When the user cancels the menu, leave this screen
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }

        /// <summary>
        /// Load graphics content for the screen.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            mBackground = UnleashedEngine.Instance.GetDebugContentManager().Load<Texture2D>(@"Sprites\GUI\Menu\chapter_menu_back");
        }

        #region Update and Draw
        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(GameTime gameTime,
                                               bool otherScreenHasFocus,
                                               bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // While LevelSelectionScreen sits on top, this screen skips GameManager.Update, and
            // the screen on top runs it instead, so it is called once per frame rather than twice.
            if (!coveredByOtherScreen)
            {
                GameManager.Instance.PlayingMusic = true;
                GameManager.Instance.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }


        #endregion
        #endregion
    }
}
