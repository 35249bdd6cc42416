// Stand-in for XNA's Video and VideoPlayer, compiled into the game because MonoGame DesktopGL has
// no video playback (its Video and VideoPlayer throw). A Video holds only the duration its
// placeholder XNB gives (int32 milliseconds). VideoPlayer.Play reports Playing for that long and
// then Stopped; it shows no picture (GetTexture returns null) and plays no sound.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Media
{
    public class Video
    {
        public TimeSpan Duration { get; set; }
    }

    public class VideoPlayer : IDisposable
    {
        private Video mVideo;
        private Stopwatch mClock = new Stopwatch();

        public float Volume { get; set; }

        public MediaState State
        {
            get { return mVideo != null && mClock.Elapsed < mVideo.Duration ? MediaState.Playing : MediaState.Stopped; }
        }

        public void Play(Video video)
        {
            mVideo = video;
            mClock.Restart();
        }

        public Texture2D GetTexture()
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public class VideoStandInReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            return new Video { Duration = TimeSpan.FromMilliseconds(input.ReadInt32()) };
        }
    }
}
