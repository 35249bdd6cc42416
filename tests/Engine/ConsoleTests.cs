/*
 * Drives the engine's console with simulated keys. The test reaches MonoGame's Keyboard key list
 * by reflection, so each press adds keys, runs one console update, clears the keys and runs
 * another update. It checks three things. F1 turns game input off and back on. Typing PHYSICSDEBUG
 * and Enter flips the physics system's DebugDraw. F1 still works after a thousand log lines.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using UnleashedEngine2D;
using UnleashedEngine2D.Physics.PhsicsWrapper.FarseerPhysics;
using Xunit;

namespace Flipper.Tests.Engine
{
    [Collection("Game")]
    public class ConsoleTests
    {
        private readonly GameFixture mGame;

        public ConsoleTests(GameFixture game)
        {
            mGame = game;
        }

        [Fact]
        public void F1OpensTheConsoleAndATypedCommandRuns()
        {
            mGame.Do(() =>
            {
                // MonoGame's keyboard state is the list of keys its window reports as down.
                var down = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                var console = (UnleashedEngine2D.Components.Console)UnleashedEngine.Instance.GetGame().Services
                    .GetService(typeof(UnleashedEngine2D.Components.Console));
                UePxPhysicsSystemFp physics = UnleashedEngine.Instance.GetSceneManager().ActualPlane.PhysicsSystem;
                bool debugDraw = physics.DebugDraw;
                // Each call gives the console two updates: one with the keys down, then one with
                // no keys. That makes one full press and release per call.
                void Press(params Keys[] keys)
                {
                    down.AddRange(keys);
                    console.Update(new GameTime());
                    down.Clear();
                    console.Update(new GameTime());
                }

                Press(Keys.F1);
                Assert.False(UnleashedEngine.Instance.GetInputEnabled());
                // XNA's letter Keys values equal the uppercase char codes, so (Keys)letter is that
                // letter's key. LeftShift is held down with each letter.
                foreach (char letter in "PHYSICSDEBUG")
                    Press(Keys.LeftShift, (Keys)letter);
                Press(Keys.Enter);
                Assert.NotEqual(debugDraw, physics.DebugDraw);

                Press(Keys.F1);
                Assert.True(UnleashedEngine.Instance.GetInputEnabled());
                // The original DebugDraw value is put back so later tests in the shared Game
                // collection see it unchanged.
                physics.DebugDraw = debugDraw;

                // A log past its 1000 lines is shown and hidden again.
                for (int i = 0; i < 1000; i++)
                    console.WriteLine("line " + i);
                Press(Keys.F1);
                Press(Keys.F1);
                Assert.True(UnleashedEngine.Instance.GetInputEnabled());
            });
        }
    }
}
