using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace UnleashedEngine2D.Components
{
    public enum SpriteSheetType
    {
        /// <summary>A uniform horizontal strip of frames in Textures[0].</summary>
        SpriteSheet,
        /// <summary>An atlas in Textures[0] with named frames.</summary>
        Merged,
        /// <summary>One texture per frame.</summary>
        SeparatedTextures
    }

    public enum SpriteSheetOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Frames of an animation loaded as content: textures plus one named source rectangle per frame.
    /// </summary>
    public class SpriteSheet
    {
        private readonly string[] mFileNames;
        private readonly Rectangle[] mFrames;

        internal SpriteSheet(SpriteSheetType type, int frameRate, Texture2D[] textures, string[] fileNames, Rectangle[] frames)
        {
            Type = type;
            FrameRate = frameRate;
            Textures = textures;
            mFileNames = fileNames;
            mFrames = frames;
        }

        public SpriteSheetType Type { get; private set; }
        public int FrameRate { get; private set; }
        public Texture2D[] Textures { get; private set; }

        public string[] GetFileNames()
        {
            return mFileNames;
        }

        public Rectangle SourceRectangle(int index)
        {
            return mFrames[index];
        }

        public Rectangle SourceRectangle(string fileName)
        {
            return mFrames[Array.IndexOf(mFileNames, fileName)];
        }
    }

    /// <summary>
    /// Reads a SpriteSheet: int32 type, frame rate and texture count, the textures, then int32 frame
    /// count and per frame its name and x, y, width, height.
    /// </summary>
    public class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            var type = (SpriteSheetType)input.ReadInt32();
            int frameRate = input.ReadInt32();
            var textures = new Texture2D[input.ReadInt32()];
            for (int i = 0; i < textures.Length; i++)
                textures[i] = input.ReadObject<Texture2D>();

            var names = new string[input.ReadInt32()];
            var frames = new Rectangle[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = input.ReadString();
                frames[i] = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
            }
            return new SpriteSheet(type, frameRate, textures, names, frames);
        }
    }
}
