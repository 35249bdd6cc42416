/*
 * Checks sprites built from the engine's resource manager. The Smoke sheet is played frame by
 * frame past its end, and the frame index and the end event are recorded. A plain sprite's change
 * events are read back. A texture is cut into a vertical strip of frames. The animation test draws
 * inside one SpriteBatch Begin/End pair.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.Scene2D;
using Xunit;

namespace Flipper.Tests.Engine
{
    [Collection("Game")]
    public class SpriteSheetTests
    {
        private readonly GameFixture mGame;

        public SpriteSheetTests(GameFixture game)
        {
            mGame = game;
        }

        [Fact]
        public void BootSheetAnimatesToItsLastFrameAndEnds()
        {
            mGame.Do(() =>
            {
                SpriteSheet sheet = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Smoke");
                UeAnimatedSprite sprite = UeAnimatedSprite.CreateSpriteSheet(sheet, false);
                int ended = 0;
                sprite.OnAnimationEnded += delegate { ended++; };
                // Each step is one frame's length in whole milliseconds plus one, so every Draw
                // covers just over one frame's time. For example, a FrameRate of 20 gives 1000 /
                // 20 + 1 = 51 ms.
                var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(1000 / sheet.FrameRate + 1));
                var shown = new List<int>();

                UnleashedEngine.Instance.GetSpriteBatch().Begin();
                // There are NumberOfFrames + 1 draws, one more than the frame count, so the sprite
                // is drawn again after its last frame.
                for (int i = 0; i <= sprite.NumberOfFrames; i++)
                {
                    sprite.Draw(frame, null);
                    shown.Add(sprite.CurrentFrameIndex);
                }
                UnleashedEngine.Instance.GetSpriteBatch().End();

                int last = sheet.GetFileNames().Length - 1;
                Assert.Equal(SpriteSheetType.SpriteSheet, sheet.Type);
                Assert.Equal(sheet.SourceRectangle(0).Width, sprite.Width);
                // If each Draw advances one frame from 0, draw i shows frame i + 1. So shown[last
                // - 1] is where the last frame first appears, and shown[last + 1] is two draws
                // later. The index must still be there rather than wrapped to the start.
                Assert.Equal(last, shown[last - 1]);
                Assert.Equal(last, shown[last + 1]);
                // Raised once, not again on each later draw of the last frame.
                Assert.Equal(1, ended);
            });
        }

        [Fact]
        public void ChangeEventsSeeTheNewVisibilityAndDrawOrder()
        {
            mGame.Do(() =>
            {
                var sprite = new UeSprite("waypointMarker");
                // Both start values differ from the values set below, so each assertion passes
                // only if its handler ran after the new value was stored.
                bool visibleSeen = true;
                float orderSeen = 0;
                sprite.VisibleChanged += delegate { visibleSeen = sprite.Visible; };
                sprite.DrawOrderChanged += delegate { orderSeen = sprite.DrawSortOrder; };
                sprite.Visible = false;
                sprite.DrawSortOrder = 0.5f;
                Assert.False(visibleSeen);
                Assert.Equal(0.5f, orderSeen);
            });
        }

        [Fact]
        public void VerticalStripIsCutIntoFramesDownTheTexture()
        {
            mGame.Do(() =>
            {
                var texture = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteSheet>("Smoke").Textures[0];
                // The window is a quarter of the texture high. Stepping it down the full height
                // gives 4 frames.
                var window = new Rectangle(0, 0, texture.Width, texture.Height / 4);
                UeAnimatedSprite sprite = UeAnimatedSprite.CreateSpriteSheet(texture, window, SpriteSheetOrientation.Vertical, 10);
                Assert.Equal(4, sprite.NumberOfFrames);
            });
        }
    }
}
