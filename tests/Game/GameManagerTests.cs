/*
 * Drives GameManager on the running game's thread through the shared GameFixture. It checks that
 * gravity changes reach the scene, its plane's physics system and the OnGravityChanged listeners.
 * It checks that the soundtrack playlist moves MediaPlayer from song to song across Update calls,
 * and that the bloom effect draws one render target into another. Each check runs inside mGame.Do,
 * between frames, and the gravity test puts the scene's gravities back in a finally block so later
 * tests in the collection see them unchanged.
 */
using System;
using System.Collections.Generic;
using Flipper.HelperTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using UnleashedEngine2D;
using UnleashedEngine2D.GameScene;
using Xunit;

namespace Flipper.Tests.Game
{
    /// <summary>
    /// Shares the one GameFixture with the other Game collection classes, and xUnit never runs
    /// their tests in parallel with these.
    /// </summary>
    [Collection("Game")]
    public class GameManagerTests
    {
        private readonly GameFixture mGame;

        public GameManagerTests(GameFixture game)
        {
            mGame = game;
        }

        [Fact]
        public void GravityChangesReachTheScenePhysicsAndTheListeners()
        {
            mGame.Do(() =>
            {
                GameManager gm = GameManager.Instance;
                UeSceneManager scene = UnleashedEngine.Instance.GetSceneManager();
                // Both gravities are kept before any change so the finally block can restore them,
                // whatever the assertions do.
                Vector2 sceneGravity = scene.Gravity;
                Vector2 planeGravity = scene.ActualPlane.PhysicsSystem.Gravity;
                var events = new List<GravityEventArgs>();
                // Records events in order. Four are expected, one per call, so events[1] is the
                // inversion from (0, 9.8) to (0, -9.8) and events[3] is the final reset from (2,
                // 5).
                EventHandler<GravityEventArgs> listener = (sender, args) => events.Add(args);
                gm.OnGravityChanged += listener;
                try
                {
                    // Gives a known start of (0, 9.8) whatever an earlier test left, and raises
                    // events[0].
                    gm.ResetGravity();
                    gm.InvertGravity();
                    Assert.Equal(new Vector2(0, -9.8f), gm.CurrentGravity);
                    Assert.Equal(new Vector2(0, -9.8f), scene.ActualPlane.PhysicsSystem.Gravity);
                    gm.ChangeGravity(new Vector2(2, 5));
                    Assert.Equal(new Vector2(2, 5), scene.Gravity);
                    gm.ResetGravity();
                    Assert.Equal(new Vector2(0, 9.8f), scene.ActualPlane.PhysicsSystem.Gravity);
                    Assert.Equal(new Vector2(0, -9.8f), events[1].NewGravity);
                    Assert.Equal(new Vector2(0, 9.8f), events[1].OldGravity);
                    Assert.Equal(new Vector2(2, 5), events[3].OldGravity);
                    Assert.Equal(4, events.Count);
                }
                finally
                {
                    gm.OnGravityChanged -= listener;
                    scene.Gravity = sceneGravity;
                    scene.ActualPlane.PhysicsSystem.Gravity = planeGravity;
                }
            });
        }

        [Fact]
        public void PlaylistPlaysItsSongsInTurnAndNullSilences()
        {
            Song Song(int n) => UnleashedEngine.Instance.GetResourceManager().GetResource<Song>("soundtrackSong" + n);
            GameManager gm = GameManager.Instance;
            mGame.Do(() =>
            {
                gm.PlayingMusic = true;
                gm.CurrentSoundtrackPlayList = new List<int> { 3, 5 };
                gm.Update(new GameTime());
                Assert.Same(Song(3), MediaPlayer.Queue.ActiveSong);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                // Stopping the player ends the song, so the next Update moves on to the playlist's
                // second entry, 5.
                MediaPlayer.Stop();
                gm.Update(new GameTime());
                Assert.Same(Song(5), MediaPlayer.Queue.ActiveSong);
                // The music is expected to stop as soon as the playlist is cleared, before any
                // further Update.
                gm.CurrentSoundtrackPlayList = null;
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                gm.EnteredMenu();
                gm.Update(new GameTime());
                Assert.Same(Song(1), MediaPlayer.Queue.ActiveSong);
                Assert.False(gm.ErrorPlayingMusic);
            });
        }

        [Fact]
        public void BloomDrawsTheFrameThroughItsThreePasses()
        {
            mGame.Do(() =>
            {
                GameManager.Instance.EnableEffects("OrangeRamp");
                GraphicsDevice device = UnleashedEngine.Instance.GetGraphicsDevice();
                using (var input = new RenderTarget2D(device, 64, 36))
                using (var output = new RenderTarget2D(device, 64, 36))
                {
                    device.SetRenderTarget(input);
                    device.Clear(Color.Magenta);
                    GameManager.Instance.BloomEffect.Draw(new GameTime(), input, output);
                    // Returns the device to the back buffer before output's 64 by 36, or 2304,
                    // pixels are read back.
                    device.SetRenderTarget(null);
                    var pixels = new Color[64 * 36];
                    output.GetData(pixels);
                    // The placeholder shaders pass colours through unchanged.
                    Assert.All(pixels, p => Assert.Equal(Color.Magenta, p));
                }
            });
        }
    }
}
