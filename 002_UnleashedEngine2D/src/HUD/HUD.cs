#region Using Statements

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnleashedEngine2D.Helpers;

#endregion

namespace UnleashedEngine2D.HUD
{
    /// <summary>
    /// The class in charge of displaying and editing the Heads Up Display, showing useful data to the user
    /// </summary>
    public class HeadUpDisplay : DrawableGameComponent
    {
        /// <summary>
        /// Fixed keys for the built-in debug lines. AddStringByRefToHud keys start at 10000, so
        /// they stay clear of these.
        /// </summary>
        private const int DEBUG_CAMERAPOS = 6;
        private const int DEBUG_FPS = 5;
        private const int DEBUG_GRAVITY = 7;
        private const int DEBUG_MODE = 1;
        private const int DEBUG_OBJECTS_CULLED = 3;
        private const int DEBUG_OBJECTS_CULLED_ENABLED = 4;
        /// <summary>
        /// Gap in pixels from the viewport edges. Top-left text uses MARGIN/2, which is 5 with
        /// integer division.
        /// </summary>
        private const int MARGIN = 10;
        private Vector3 cameraPos = Vector3.Zero;          //for debug mode
        private bool cullingEnabled = true;                //for debug mode

        //Dictionary to give order and position to the texts being shown
        private readonly Dictionary<string, string> bottomLeftHud = new Dictionary<string, string>();

        //Dictionary to give a fixed location and avoid overlapping to the textures being shown
        private readonly Dictionary<string, HudTexture> bottomLeftTextures = new Dictionary<string, HudTexture>();

        //List of the different corners where textures or texts are being shown
        private readonly List<string> bottomLeftTexturesList = new List<string>();

        //Same as above but for the bottom right corner
        private readonly Dictionary<string, string> bottomRightHud = new Dictionary<string, string>();
        private readonly Dictionary<string, HudTexture> bottomRightTextures = new Dictionary<string, HudTexture>();
        private readonly List<string> bottomRightTexturesList = new List<string>();

        //Same as above but for the center
        private readonly Dictionary<string, Texture2D> centerTextures = new Dictionary<string, Texture2D>();

        /// <summary>
        /// On-screen line order follows Dictionary enumeration order, not the numeric key.
        /// </summary>
        private readonly Dictionary<int, string> debugBottomLeftHud = new Dictionary<int, string>();
        private readonly Dictionary<int, string> debugBottomRightHud = new Dictionary<int, string>();
        private readonly Dictionary<int, string> debugTopLeftHud = new Dictionary<int, string>();
        private readonly Dictionary<int, string> debugTopRightHud = new Dictionary<int, string>();
        private readonly List<OldVsNewValue> refValues = new List<OldVsNewValue>();

        private readonly Dictionary<string, string> topLeftHud = new Dictionary<string, string>();
        private readonly Dictionary<string, string> topRightHud = new Dictionary<string, string>();

        /// <summary>
        /// Each AddStringByRefToHud call takes the next number. Calling it twice therefore adds two
        /// lines rather than replacing one.
        /// </summary>
        private int keys = 10000;
        private SpriteFont _consoleFont;
        private SpriteFont font;
        private int fps;                                   //for debug/editor mode

        private GraphicsDevice graphicsDevice;
        private bool isDebug;
        private int objectsCulled;                         //for debug mode
        private AlignedSpriteBatch spriteBatch;            //to draw the strings and the images
        private string gravity;    

        /// <summary>
        /// Constructor function
        /// </summary>
        /// <param name="game">The game this Heads up display is linked to and where it is located</param>
        public HeadUpDisplay(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Specifies if it is in debug mode or not (debug mode shows the FPS and the objects culled at the moment)
        /// </summary>
        private bool Debug { get; set; }

        /// <summary>
        /// Amount of objects culled at the moment
        /// </summary>
        public int ObjectsCulled
        {
            get { return objectsCulled; }
            set
            {
                objectsCulled = value;
                // Reusing the same key rewrites that line in place, so repeated sets never add
                // lines.
                AddDebugStringsToHud(DEBUG_OBJECTS_CULLED, "Objects Culled: " + objectsCulled, HudPositions.TOP_RIGHT);
            }
        }

        /// <summary>
        /// Specifies if region culling is enabled.. XNA Frustum culling is always enabled, it is too efficient not to use it. To see a comparison of the efficiency of the Region Culling vs Frustum culling, use the editor Cull Mode
        /// </summary>
        public bool CullingEnabled
        {
            get { return cullingEnabled; }
            set
            {
                cullingEnabled = value;
                AddDebugStringsToHud(DEBUG_OBJECTS_CULLED_ENABLED, "Culling: " + cullingEnabled, HudPositions.TOP_LEFT);
            }
        }

        /// <summary>
        /// Current FPS of the game
        /// </summary>
        public int FPS
        {
            get { return fps; }
            set
            {
                fps = value;
                AddDebugStringsToHud(DEBUG_FPS, "FPS: " + fps, HudPositions.TOP_LEFT);
            }
        }

        /// <summary>
        /// Current camera position
        /// </summary>
        public Vector3 CameraPos
        {
            get { return cameraPos; }
            set
            {
                cameraPos = value;
                AddDebugStringsToHud(DEBUG_CAMERAPOS, "Camera Pos: " + cameraPos, HudPositions.TOP_LEFT);
            }
        }

        /// <summary>
        /// Specifies if the debug mode is turned on or not (debug mode shows the FPS and the objects culled at the moment)
        /// </summary>
        public bool IsDebug
        {
            get { return isDebug; }
            set
            {
                isDebug = value;
                AddDebugStringsToHud(DEBUG_MODE, "Debug Draw: " + isDebug, HudPositions.TOP_RIGHT);
            }
        }

        public String Gravity
        {
            get { return gravity; }
            set
            {
                gravity = value;
                AddDebugStringsToHud(DEBUG_GRAVITY, "Gravity: " + gravity, HudPositions.TOP_RIGHT);
            }
        }

        /// <summary>
        /// Initializes the Heads up display and adds some default values if in debug mode
        /// </summary>
        public override void Initialize()
        {
            graphicsDevice = UnleashedEngine.Instance.GetGraphicsDevice();
            font = UnleashedEngine.Instance.GetResourceManager().GetResource<SpriteFont>("gameFont");
            _consoleFont = font;

            // Seeds every debug line so that it exists before its property is first set. A null
            // gravity shows as "Gravity: ", because concatenating null adds nothing.
            AddDebugStringsToHud(DEBUG_OBJECTS_CULLED, "Objects Culled: " + objectsCulled, HudPositions.TOP_RIGHT);


            AddDebugStringsToHud(DEBUG_OBJECTS_CULLED_ENABLED, "Culling: " + cullingEnabled, HudPositions.TOP_LEFT);
            AddDebugStringsToHud(DEBUG_MODE, "Debug Draw: " + isDebug, HudPositions.TOP_RIGHT);
            AddDebugStringsToHud(DEBUG_FPS, "FPS: " + fps, HudPositions.TOP_LEFT);
            AddDebugStringsToHud(DEBUG_CAMERAPOS, "Camera Pos: " + cameraPos, HudPositions.TOP_LEFT);
            AddDebugStringsToHud(DEBUG_GRAVITY, "Gravity: " + gravity, HudPositions.TOP_RIGHT);

            spriteBatch = UnleashedEngine.Instance.GetSpriteBatch();

            // Debug lines stay hidden until ToggleDebugInfo is called. IsDebug only changes the
            // "Debug Draw" text.
            Debug = false;
            base.Initialize();
        }

        /// <summary>
        /// Adds a string to the debug hud with a specific key and a corner where it will show up
        /// </summary>
        /// <param name="key">Key to locate the debug string and to be able to change it whenever we want</param>
        /// <param name="str">The string we want to add</param>
        /// <param name="corner">Where we want it to show up</param>
        public void AddDebugStringsToHud(int key, string str, HudPositions corner)
        {
            // Only the two top corners are handled. Any other position is ignored without error.
            switch (corner)
            {
                case HudPositions.TOP_LEFT:
                    // Add-or-replace: the same key always updates the existing line.
                    if (!debugTopLeftHud.ContainsKey(key))
                        debugTopLeftHud.Add(key, str);
                    else
                        debugTopLeftHud[key] = str;
                    break;
                case HudPositions.TOP_RIGHT:
                    if (!debugTopRightHud.ContainsKey(key))
                        debugTopRightHud.Add(key, str);
                    else
                        debugTopRightHud[key] = str;
                    break;
            }
        }

        /// <summary>
        /// Adds a string to the hud with a specific key and a corner where it will show up
        /// </summary>
        /// <param name="key">Key to locate the string and to be able to change it whenever we want</param>
        /// <param name="str">The string we want to add</param>
        /// <param name="corner">Where we want it to show up</param>
        public void AddStringToHud(string key, string str, HudPositions corner)
        {
            // CENTER is ignored for strings.
            switch (corner)
            {
                case HudPositions.TOP_LEFT:
                    if (!topLeftHud.ContainsKey(key))
                        topLeftHud.Add(key, str);
                    else
                        topLeftHud[key] = str;
                    break;
                case HudPositions.TOP_RIGHT:
                    if (!topRightHud.ContainsKey(key))
                        topRightHud.Add(key, str);
                    else
                        topRightHud[key] = str;
                    break;
                case HudPositions.BOTTOM_LEFT:
                    if (!bottomLeftHud.ContainsKey(key))
                        bottomLeftHud.Add(key, str);
                    else
                        bottomLeftHud[key] = str;
                    break;
                case HudPositions.BOTTOM_RIGHT:
                    if (!bottomRightHud.ContainsKey(key))
                        bottomRightHud.Add(key, str);
                    else
                        bottomRightHud[key] = str;
                    break;
            }
        }

        /// <summary>
        /// Removes a texture from the hud with a specific key 
        /// </summary>
        /// <param name="key">key of the item we want to remove</param>
        /// <param name="position">Corner of the item we want to remove</param>
        public void RemoveTextureFromHud(string key, HudPositions position)
        {
            // A key not present does nothing, as do the top corners. The key list must stay in
            // step with the dictionary, because Draw walks the list and indexes the dictionary
            // with each key.
            switch (position)
            {
                case HudPositions.BOTTOM_RIGHT:
                    if (bottomRightTextures.ContainsKey(key))
                    {
                        bottomRightTextures.Remove(key);
                        bottomRightTexturesList.Remove(key);
                    }
                    break;
                case HudPositions.BOTTOM_LEFT:
                    if (bottomLeftTextures.ContainsKey(key))
                    {
                        bottomLeftTextures.Remove(key);
                        bottomLeftTexturesList.Remove(key);
                    }
                    break;
                case HudPositions.CENTER:
                    if (centerTextures.ContainsKey(key))
                        centerTextures.Remove(key);
                    break;
            }
        }

        /// <summary>
        /// Removes a string from the hud with a specific key 
        /// </summary>
        /// <param name="key">key of the item we want to remove</param>
        /// <param name="position">Corner of the item we want to remove</param>
        public void RemoveStringFromHud(string key, HudPositions position)
        {
            // Only the bottom corners are handled, so top-corner strings cannot be removed here.
            switch (position)
            {
                case HudPositions.BOTTOM_RIGHT:
                    if (bottomRightHud.ContainsKey(key))
                        bottomRightHud.Remove(key);
                    break;
                case HudPositions.BOTTOM_LEFT:
                    if (bottomLeftHud.ContainsKey(key))
                    {
                        bottomLeftHud.Remove(key);
                        bottomLeftHud.Remove(key);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds a texture to the HUD with a specific key and a corner it will be shown on
        /// </summary>
        /// <param name="key">Key to locate the texture and being able to change it or remove it whenever we want</param>
        /// <param name="texture">Texture to add</param>
        /// <param name="position">corner where to locate it</param>
        /// <param name="screenPercentage">Percentage of the screen towards the width of the texture (scaled down to fit)</param>
        /// <param name="order">Order where to draw it</param>
        public void AddTextureToHud(string key, Texture2D texture, HudPositions position, float screenPercentage, int order)
        {
            // An existing key is updated in place and keeps its slot in the key list. Draw order
            // therefore follows the order in which keys were first added. Top corners are ignored.
            switch (position)
            {
                case HudPositions.CENTER:
                    if (centerTextures.ContainsKey(key))
                        centerTextures[key] = texture;
                    else
                        centerTextures.Add(key, texture);
                    break;
                case HudPositions.BOTTOM_RIGHT:
                    if (bottomRightTextures.ContainsKey(key))
                    {
                        bottomRightTextures[key].Image = texture;
                        bottomRightTextures[key].HudPosition = position;
                        bottomRightTextures[key].ScreenPercentage = screenPercentage;
                        bottomRightTextures[key].Order = order;
                    }
                    else
                    {
                        // All textures in a corner share one anchor. A newly added key is drawn
                        // after, and over, the earlier ones.
                        HudTexture hudTexture = new HudTexture();
                        hudTexture.Image = texture;
                        hudTexture.HudPosition = position;
                        hudTexture.ScreenPercentage = screenPercentage;
                        hudTexture.Order = order;
                        bottomRightTextures.Add(key, hudTexture);
                        bottomRightTexturesList.Add(key);
                    }
                    break;
                case HudPositions.BOTTOM_LEFT:
                    if (bottomLeftTextures.ContainsKey(key))
                    {
                        bottomLeftTextures[key].Image = texture;
                        bottomLeftTextures[key].HudPosition = position;
                        bottomLeftTextures[key].ScreenPercentage = screenPercentage;
                        bottomLeftTextures[key].Order = order;
                    }
                    else
                    {
                        HudTexture hudTexture = new HudTexture();
                        hudTexture.Image = texture;
                        hudTexture.HudPosition = position;
                        hudTexture.ScreenPercentage = screenPercentage;
                        hudTexture.Order = order;
                        bottomLeftTextures.Add(key, hudTexture);
                        bottomLeftTexturesList.Add(key);
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds a string to the HUD with a specific key, an object to keep track of it, and an intro
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <param name="intro"></param>
        public void AddStringByRefToHud<T>(ref T obj, string intro)
        {
            OldVsNewValue newValue;

            // The text is formatted once, with obj's value at the time of the call.
            newValue = new OldVsNewValue();
            newValue.actual = obj;
            newValue.old = newValue.actual;
            newValue.key = keys++;
            refValues.Add(newValue);

            AddDebugStringsToHud(newValue.key, string.Format("{0}: {1}", intro, obj), HudPositions.TOP_RIGHT);
        }

        /// <summary>
        /// Updates the heads up display
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            //The HUD doesn't need to update anything by itself
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the string on the taking the corners into acount
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Positions are rebuilt each frame from the viewport, so they follow size changes. At
            // 1280x800, bottomLeftPos is (35, 710); at 640x400, integer division makes it (22,
            // 355). bottomRightPos is always (width - 10, height - 10).
            Vector2 topLeftPos = new Vector2(MARGIN/2, 0);
            Vector2 topRightPos = new Vector2(graphicsDevice.Viewport.Width, 0);
            Vector2 bottomLeftPos = new Vector2(MARGIN + (25 * graphicsDevice.Viewport.Width)/1280, graphicsDevice.Viewport.Height - (90*graphicsDevice.Viewport.Height/800));
            Vector2 bottomRightPos = new Vector2(graphicsDevice.Viewport.Width - MARGIN, graphicsDevice.Viewport.Height - MARGIN);
            Vector2 centerPos = new Vector2(graphicsDevice.Viewport.Width/2f, graphicsDevice.Viewport.Height/2f);
            // Begin gets no transformation matrix, so HUD coordinates are real viewport pixels.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

            foreach (string order in bottomLeftTexturesList)
            {
                HudTexture value = bottomLeftTextures[order];
                float height;
                float width;
                // The longer side of the image takes ScreenPercentage of the matching viewport
                // side, and the other side keeps the aspect ratio. Example: 0.2 on a 1280-wide
                // viewport with a 200x100 image gives 256x128.
                if (value.Image.Width >= value.Image.Height)
                {
                   width = value.ScreenPercentage * graphicsDevice.Viewport.Width;
                   height = value.ScreenPercentage * graphicsDevice.Viewport.Width * value.Image.Height / value.Image.Width;
                }
               else
               {
                   height = value.ScreenPercentage * graphicsDevice.Viewport.Height;
                   width = value.ScreenPercentage * graphicsDevice.Viewport.Height * value.Image.Width / value.Image.Height;
               }
                // Anchored MARGIN pixels from the left and bottom edges. The float size is
                // truncated to whole pixels.
                Rectangle rect = new Rectangle(MARGIN, graphicsDevice.Viewport.Height - MARGIN - (int)height, (int)width, (int)height);
                spriteBatch.Draw(value.Image, rect, Color.White);
            }

            foreach (string order in bottomRightTexturesList)
            {
                HudTexture value = bottomRightTextures[order];
                float height;
                float width;
                if (value.Image.Width >= value.Image.Height)
                {
                    width = value.ScreenPercentage * graphicsDevice.Viewport.Width;
                    height = value.ScreenPercentage * graphicsDevice.Viewport.Width * value.Image.Height / value.Image.Width;
                }
                else
                {
                    height = value.ScreenPercentage * graphicsDevice.Viewport.Height;
                    width = value.ScreenPercentage * graphicsDevice.Viewport.Height * value.Image.Width / value.Image.Height;
                }
                // The right edge sits at width - MARGIN, mirroring the bottom-left corner.
                Rectangle rect = new Rectangle(graphicsDevice.Viewport.Width - MARGIN - (int)width, graphicsDevice.Viewport.Height - MARGIN  - (int)height, (int)width, (int)height);
                spriteBatch.Draw(value.Image, rect, Color.White);
            }


            #region Strings drawing
            foreach (string str in topLeftHud.Values)
            {
                spriteBatch.DrawString(font,
                                       str,
                                       topLeftPos,
                                       Color.White,
                                       0,
                                       new Vector2(0, 0),
                                       1,
                                       SpriteEffects.None,
                                       1);
                // Line spacing is a fixed 30 pixels, whatever the font height.
                topLeftPos.Y += 30;
            }

            foreach (string str in topRightHud.Values)
            {
                spriteBatch.DrawString(font,
                                       str,
                                       new Vector2(topRightPos.X - font.MeasureString(str).X, topRightPos.Y),
                                       Color.White,
                                       0,
                                       new Vector2(0, 0),
                                       1,
                                       SpriteEffects.None,
                                       1);
                topRightPos.Y += 30;
            }

            foreach (string str in bottomLeftHud.Values)
            {
                // The text scale follows viewport width: 0.6 at 1280 pixels and 0.3 at 640. The
                // lines stack upwards from bottomLeftPos.
                spriteBatch.DrawString(font,
                                       str,
                                       bottomLeftPos,
                                       Color.White,
                                       0,
                                       new Vector2(0, 0),
                                       0.6f * graphicsDevice.Viewport.Width / 1280,
                                       SpriteEffects.None,
                                       1);
                bottomLeftPos.Y -= 30;
            }

            foreach (string str in bottomRightHud.Values)
            {
                spriteBatch.DrawString(font,
                                       str,
                                       bottomRightPos - font.MeasureString(str),  //aligning the string to the right
                                       Color.White,
                                       Alignment.BottomRight);

                bottomRightPos.Y -= 30;
            }

            // Debug lines continue below the regular top-corner lines, starting where those left
            // off.
            if (Debug)
            {
                foreach (string str in debugTopLeftHud.Values)
                {
                    spriteBatch.DrawString(_consoleFont,
                                           str,
                                           topLeftPos,
                                           Color.White,
                                           0,
                                           new Vector2(0, 0),
                                           1,
                                           SpriteEffects.None,
                                           1);
                    topLeftPos.Y += 30;
                }

                foreach (string str in debugTopRightHud.Values)
                {
                    spriteBatch.DrawString(_consoleFont,
                                           str,
                                           new Vector2(topRightPos.X - font.MeasureString(str).X, topRightPos.Y),
                                           Color.White,
                                           0,
                                           new Vector2(0, 0),
                                           1,
                                           SpriteEffects.None,
                                           1);
                    topRightPos.Y += 30;
                }
            }
            #endregion

            #region Textures drawing

            // Centered by half the texture size, using integer halves: a 101x51 texture is shifted
            // by (50, 25). Textures are drawn at native size and last, so they cover the corners
            // and the text.
            foreach (Texture2D centerTexture in centerTextures.Values)
            {
                Vector2 position = centerPos;
                position.X -= centerTexture.Width/2;
                position.Y -= centerTexture.Height/2;
                spriteBatch.Draw(centerTexture, position, Color.White);
            }


            #endregion

            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Toggles the debug mode on and off
        /// </summary>
        public void ToggleDebugInfo()
        {
            // This only toggles whether debug lines are drawn. It leaves IsDebug untouched.
            Debug = !Debug;
        }
    }
}

namespace UnleashedEngine2D.Components
{
    /// <summary>
    /// Base for an in-game console: implementations register named commands with handlers, write
    /// output lines and raise show and hide events.
    /// </summary>
    public abstract class Console : DrawableGameComponent
    {

        public abstract event EventHandler onShow;

        public abstract event EventHandler onHide;

        public abstract void AddCommand(string command, Action<string, string[], Console> action);

        public abstract void AddCommand(string command, string helpMessage, Action<string, string[], Console> action);

        public abstract void WriteLine(string str);

        protected Console(Game game)
            : base(game)
        {
        }
    }
}
