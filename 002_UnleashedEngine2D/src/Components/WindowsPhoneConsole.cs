/*
 * Gives the Console base a Windows Phone implementation whose command registration and WriteLine
 * have empty bodies, so calls to them change nothing. Show and hide subscriptions are stored in
 * private event fields through custom accessors, and nothing in this class invokes them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace UnleashedEngine2D.Components
{
    class WindowsPhoneConsole : Console
    {
        private event EventHandler showHandler;
        public override event EventHandler onShow
        {
            add { showHandler += value; }
            remove { showHandler -= value; }
        }

        private event EventHandler hideHandler;

        public override event EventHandler onHide
        {
            add { hideHandler += value; }
            remove { hideHandler -= value; }
        }


        public WindowsPhoneConsole(Game game)
            : base(game)
        {
        }

        public override void AddCommand(string command, Action<string, string[], Console> action)
        {
        }

        public override void AddCommand(string command, string helpMessage, Action<string, string[], Console> action)
        {
        }

        public override void WriteLine(string str)
        {
        }
    }
}
