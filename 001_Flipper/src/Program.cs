/*
 * Starts the game. It builds the list of content to load at boot, reads the saved settings,
 * derives a 16:9 render size and an optional vertically offset design area from the saved
 * resolution, passes all of this to the engine, and records any exception thrown while the engine
 * runs. The boot list is the fixed ReqAlwaysList table. GetBaseResourcesRequestList extends it in
 * place with entries found by scanning the Decor folder and with numbered cog, saw and
 * one-side-block series. Main builds that list before loading settings. It runs
 * CalculateRenderResolution before CreateContainer because CreateContainer reads the
 * RenderResolution field that CalculateRenderResolution writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AsyncResourceManager;
using Flipper.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using UnleashedEngine2D;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.ScreenManager;
using Point = Microsoft.Xna.Framework.Point;

namespace Flipper
{
    /// <summary>
    /// Static entry class whose only state is the static fields DecorDir, RenderResolution and
    /// ReqAlwaysList. C# runs static field initializers in the order they are declared, so DecorDir
    /// holds its combined path before anything else reads it. ReqAlwaysList is also fully built
    /// from its initializer before Main starts. RenderResolution, by contrast, stays at its default
    /// until Main reaches the engine configuration. Nothing here copies or locks these fields;
    /// every method works directly on the shared static values.
    /// </summary>
    public static class Program
    {
		/// <summary>
		/// Relative path with the system's separators. The prefix replacement in
		/// GetBaseResourcesRequestList only works while paths returned by the directory scan start
		/// with exactly this string.
		/// </summary>
		public static readonly string DecorDir = Path.Combine("Content", "Sprites", "Decor");

        /// <summary>
        /// Render size derived from the saved resolution. Its width equals the saved width and its
        /// height is the 16:9 height for that width. CalculateRenderResolution writes it and
        /// CreateContainer reads it, so it only holds a meaningful value once
        /// CalculateRenderResolution has run inside the EngineConfig initializer. Before that it is
        /// the default Point, (0, 0). Because it is public and static, the value stays available
        /// for the rest of the process after startup.
        /// </summary>
        public static Point RenderResolution;

        /// <summary>
        /// Runs startup in a fixed order: build the boot resource group, start the execution log,
        /// load the saved settings, then configure and run the engine. SavedSettings is read
        /// several times inside the EngineConfig initializer, so Load has to complete before it.
        /// Only the RunGame call sits inside the try block. Anything thrown while building the
        /// resource list, or by the two SaveManager calls, ends Main without reaching the catch
        /// that writes the execution log.
        /// </summary>
        static void Main(string[] args)
        {
            // GetBaseResourcesRequestList runs here, before settings load, and scans the Decor
            // folder on disk. A missing Content/Sprites/Decor folder therefore makes
            // Directory.GetDirectories throw at this point, outside the try block. The group pairs
            // the resulting request with GameManager's OnRequiredResourcesLoaded method as a
            // callback. The group is only handed to the engine later, as the single element of
            // ResourceGroupsToLoadOnBoot.
            var groupRequests = new ResourceGroup(new Request(GetBaseResourcesRequestList()),
                                 GameManager.Instance.OnRequiredResourcesLoaded);

            SaveManager.Instance.StartExecutionLog();
            // Must finish before the EngineConfig below is built. Resolution and IsFullScreen are
            // read from SavedSettings inside its initializer, and a saved width of 0 there
            // switches UseNativeResolution on. The same saved resolution also feeds
            // CalculateRenderResolution and CreateContainer, which run during that initializer.
            SaveManager.Instance.Load();

            // The try block wraps only the engine run. An exception that propagates out of RunGame
            // lands in the catch below, and exceptions raised earlier in Main do not.
            try
            {
                // C# applies object-initializer assignments in the order written.
                // CalculateRenderResolution therefore runs and stores RenderResolution before
                // CreateContainer reads it; swapping those two lines would make CreateContainer
                // compare against (0, 0). The saved resolution is used for the virtual, screen and
                // window sizes alike, and a saved width of 0 sets UseNativeResolution.
                // TargetAspectRatio 16/9 is the same ratio that CalculateRenderResolution applies
                // with its 9 and 16 factors. Example: a saved 1280x1024 gives
                // ExtendedViewportDimensions (1280, 720) and a container whose design area starts
                // 152 pixels down.
                UnleashedEngine.Instance.RunGame(new EngineConfig
                {
                    IsMouseVisible = true,
                    ExtendedViewportDimensions = CalculateRenderResolution(),
                    VirtualScreenResolution = SaveManager.Instance.SavedSettings.Resolution,
                    ScreenResolution = SaveManager.Instance.SavedSettings.Resolution,
                    WindowResolution = SaveManager.Instance.SavedSettings.Resolution,

                    Container = CreateContainer(),

                    SplashScreens = new UeSplashScreen[] { new TextureSplashScreen("ftLogo") },
                    ScreensConfiguration = new ScreensConfig
                    {
                        MainMenuScreen = new MainMenuScreen(),
                        BackgroundScreen = new UeBackgroundScreen("Sprites\\GUI\\Menu\\LevelFinished\\black_endl"),
                    },

                    ScreenManagerFont = "Fonts/defaultfont",
                    GameName = "Flipper",

                    ResourceGroupsToLoadOnBoot = new[] { groupRequests },
                    NumberOfLayers = 16,
                    ClearColor = Color.Black,
                    IsFullScreen = SaveManager.Instance.SavedSettings.IsFullScreen,
                    VSync = true,
                    IsFixedTimeStep = true,
                    UseNativeResolution = SaveManager.Instance.SavedSettings.Resolution.X == 0,
                    TargetAspectRatio = 16f / 9f,
                });
            }
            catch (Exception exception)
            {
                // exception.ToString() puts the exception type, message, any inner exceptions and
                // the stack trace into one string. That string is stored on the execution log
                // before the log is saved.
                SaveManager.Instance.ExecutionLog.ExceptionStack = exception.ToString();
                // Saving happens after the assignment so that the written log contains the
                // exception text. The exception is not rethrown, so Main returns normally once the
                // log is saved.
                SaveManager.Instance.SaveExecutionLog();
            }
        }

        /// <summary>
        /// Derives the 16:9 render size from the saved width alone. It stores the result in
        /// RenderResolution as a side effect and returns it for ExtendedViewportDimensions. The
        /// saved height plays no part here. As a result, the derived size can only differ from the
        /// saved resolution in height, which is the difference CreateContainer reacts to.
        /// </summary>
        private static Point CalculateRenderResolution()
        {
            // 9 * width is integer multiplication; dividing by 16f makes it a float, and the cast
            // truncates it. Examples: width 1920 gives 17280 / 16 = 1080; width 1280 gives 11520 /
            // 16 = 720; width 1366 gives 12294 / 16 = 768.375, truncated to 768. A saved width of
            // 0, the native-resolution case, gives (0, 0).
            RenderResolution = new Point(SaveManager.Instance.SavedSettings.Resolution.X, (int) (9 * SaveManager.Instance.SavedSettings.Resolution.X / 16f));

            // Returns the value just stored, so ExtendedViewportDimensions and RenderResolution
            // always hold the same Point.
            return RenderResolution;
        }

        /// <summary>
        /// Builds a container only when the saved resolution differs from the derived 16:9 size,
        /// and returns null otherwise. It reads RenderResolution, so CalculateRenderResolution has
        /// to run first; the EngineConfig initializer order in Main ensures this.
        /// </summary>
        private static UeContainer CreateContainer()
        {
            // Point equality compares both X and Y. X is the saved width on both sides, so this
            // test is true exactly when the saved height differs from the truncated 9 * width /
            // 16. For 1920x1080 and 1366x768 the two heights match and the method returns null.
            // For 1280x1024 or 1920x1200 they differ and a container is built.
            if (RenderResolution != SaveManager.Instance.SavedSettings.Resolution)
            {
                // The design area keeps the render width and height and starts at x = 0, with y
                // set to half the height difference, which centres the 16:9 band vertically.
                // Example: a saved 1280x1024 gives render 1280x720 and y = (1024 - 720) * 0.5 =
                // 152, so the area is Rectangle(0, 152, 1280, 720). For 1920x1200, y = (1200 -
                // 1080) * 0.5 = 60. When the saved height is smaller than the render height, as
                // with 2560x1080 (render 2560x1440), y becomes (1080 - 1440) * 0.5 = -180.
                return new UeContainer
                {
                    DesignArea = new Rectangle(0, (int) ((SaveManager.Instance.SavedSettings.Resolution.Y - RenderResolution.Y) * 0.5f), RenderResolution.X, RenderResolution.Y),
                };
            }

            // Null is passed as Container whenever the saved height already equals the derived
            // 16:9 height. This includes a saved resolution of (0, 0), since the derived size is
            // then (0, 0) as well.
            return null;
        }

		/// <summary>
		/// Fixed boot list of assets. Each RequestPair gives a short name, a content path relative
		/// to the content root with no file extension, and the type the asset is requested as:
		/// Texture2D, SpriteSheet, SpriteFont, SoundEffect, Song, Effect, Video or TiledLib.Map.
		/// The list is public, static and mutable, and GetBaseResourcesRequestList appends to this
		/// same instance. Different names may share one path, as the two explosion-plant bullet
		/// entries do; each name is still a separate entry.
		/// </summary>
		public static List<RequestPair> ReqAlwaysList = new List<RequestPair>
		                                                	{
		                                                		new RequestPair("BigFont", "Sprites/GUI/Fonts/walkFont-48", typeof(SpriteFont)),
		                                                		new RequestPair("SmallFont", "Sprites/GUI/Menu/LevelSelection/WalkFont_28_simple", typeof(SpriteFont)),
		                                                		new RequestPair("TiledMap", "Sprites/GUI/Menu/LevelSelection/tiledMap", typeof(TiledLib.Map)),

		                                                		new RequestPair("LevelSel-Clear", "Sprites/GUI/Menu/LevelSelection/Clear", typeof(Texture2D)),
		                                                		new RequestPair("LevelSel-Cursor", "Sprites/GUI/Menu/LevelSelection/Cursor", typeof(Texture2D)),
		                                                		new RequestPair("LevelSel-Shiny", "Sprites/GUI/Menu/LevelSelection/Shiny", typeof(Texture2D)),
		                                                		new RequestPair("LevelSel-Locked", "Sprites/GUI/Menu/LevelSelection/Locked", typeof(Texture2D)),
		                                                		new RequestPair("LevelSel-Unlocked", "Sprites/GUI/Menu/LevelSelection/Unlocked", typeof(Texture2D)),
		                                                		new RequestPair("statsBar", "Sprites/GUI/Menu/LevelSelection/Bar", typeof(Texture2D)),

		                                                		new RequestPair("firstRunOn", "Sprites/GUI/Menu/LevelSelection/Medals/1sRun-On", typeof(Texture2D)),
		                                                		new RequestPair("firstRunOff", "Sprites/GUI/Menu/LevelSelection/Medals/1sRun-Off", typeof(Texture2D)),
		                                                		new RequestPair("shinyOn", "Sprites/GUI/Menu/LevelSelection/Medals/Shiny-On", typeof(Texture2D)),
		                                                		new RequestPair("shinyOff", "Sprites/GUI/Menu/LevelSelection/Medals/Shiny-Off", typeof(Texture2D)),
		                                                		new RequestPair("speedOn", "Sprites/GUI/Menu/LevelSelection/Medals/Speed-On", typeof(Texture2D)),
		                                                		new RequestPair("speedOff", "Sprites/GUI/Menu/LevelSelection/Medals/Speed-Off", typeof(Texture2D)),

		                                                		new RequestPair("catDead", "Sounds/Cat/dead", typeof(SoundEffect)),
		                                                		new RequestPair("catFlip", "Sounds/Cat/flip", typeof(SoundEffect)),
		                                                		new RequestPair("catJump", "Sounds/Cat/jump", typeof(SoundEffect)),
		                                                		new RequestPair("catRespawn", "Sounds/Cat/respawn", typeof(SoundEffect)),
		                                                		new RequestPair("catHitGround", "Sounds/Cat/hitGround", typeof(SoundEffect)),
		                                                		new RequestPair("catHitWall", "Sounds/Cat/hitWall", typeof(SoundEffect)),

		                                                		new RequestPair("girlDead", "Sounds/Girl/dead", typeof(SoundEffect)),
		                                                		new RequestPair("girlFlip", "Sounds/Girl/flip", typeof(SoundEffect)),
		                                                		new RequestPair("girlJump", "Sounds/Girl/jump", typeof(SoundEffect)),
		                                                		new RequestPair("girlRespawn", "Sounds/Girl/respawn", typeof(SoundEffect)),

                                                                new RequestPair("endlevelSfx", "Sounds/FX/endlevel", typeof(SoundEffect)),
                                                                new RequestPair("shinySfx", "Sounds/FX/shiny", typeof(SoundEffect)),

		                                                		new RequestPair("DirectionFieldLeft", "Sprites/Objects/DirectionFieldLeft/DirectionFieldLeft", typeof(SpriteSheet)),
		                                                		new RequestPair("DirectionFieldRight", "Sprites/Objects/DirectionFieldRight/DirectionFieldRight", typeof(SpriteSheet)),
		                                                		new RequestPair("DirectionFieldUp", "Sprites/Objects/DirectionFieldUp/DirectionFieldUp", typeof(SpriteSheet)),
		                                                		new RequestPair("DirectionFieldDown", "Sprites/Objects/DirectionFieldDown/DirectionFieldDown", typeof(SpriteSheet)),
		                                                		new RequestPair("endLevel", "Sprites/Objects/EndLevel/EndLevel", typeof(SpriteSheet)),
		                                                		new RequestPair("inverter", "Sprites/Objects/Inverter/Inverter", typeof(SpriteSheet)),
		                                                		new RequestPair("inverterActivate", "Sprites/Objects/Inverter/InverterActivate", typeof(SpriteSheet)),

		                                                		new RequestPair("BigInverter", "Sprites/Objects/Inverter/BigInverter/BigInverter", typeof(SpriteSheet)),
		                                                		new RequestPair("BigInverterActivate", "Sprites/Objects/Inverter/BigInverter/BigInverterActivate", typeof(SpriteSheet)),

		                                                		new RequestPair("waypointMarker", "Sprites/waypointMarker", typeof(Texture2D)),
		                                                		new RequestPair("camPathMarkerTile", "Sprites/camPathMarkerTile", typeof(Texture2D)),
		                                                		new RequestPair("waterTopTile", "Sprites/waterTopTile", typeof(Texture2D)),
		                                                		new RequestPair("zoomCheckpointMarker", "Sprites/zoomCheckpointMarker", typeof(Texture2D)),

		                                                		new RequestPair("BBG1", "Background/BBG1", typeof(Texture2D)),
		                                                		new RequestPair("BBG2", "Background/BBG2", typeof(Texture2D)),
		                                                		new RequestPair("BBG3", "Background/BBG3", typeof(Texture2D)),
		                                                		new RequestPair("BBG4", "Background/BBG4", typeof(Texture2D)),

		                                                		new RequestPair("Wall-Block", "Sprites/Walls/Block", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Block2", "Sprites/Walls/Block2", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Block4", "Sprites/Walls/Block4", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Block16", "Sprites/Walls/Block16", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Block8-8", "Sprites/Walls/Block8-8", typeof(Texture2D)),

		                                                		new RequestPair("Wall-Down15", "Sprites/Walls/Down15", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Down30", "Sprites/Walls/Down30", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Down45", "Sprites/Walls/Down45", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Down60", "Sprites/Walls/Down60", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Down75", "Sprites/Walls/Down75", typeof(Texture2D)),

		                                                		new RequestPair("Wall-Line", "Sprites/Walls/Line", typeof(Texture2D)),

		                                                		new RequestPair("Wall-Up15", "Sprites/Walls/Up15", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Up30", "Sprites/Walls/Up30", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Up45", "Sprites/Walls/Up45", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Up60", "Sprites/Walls/Up60", typeof(Texture2D)),
		                                                		new RequestPair("Wall-Up75", "Sprites/Walls/Up75", typeof(Texture2D)),

		                                                		new RequestPair("Spike-Small1", "Sprites/Spikes/spikeSmall1", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Small2", "Sprites/Spikes/spikeSmall2", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Small3", "Sprites/Spikes/spikeSmall3", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Small4", "Sprites/Spikes/spikeSmall4", typeof(Texture2D)),

		                                                		new RequestPair("Spike-Tall1", "Sprites/Spikes/spikeTall1", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Tall2", "Sprites/Spikes/spikeTall2", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Tall3", "Sprites/Spikes/spikeTall1", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Tall4", "Sprites/Spikes/spikeTall2", typeof(Texture2D)),

		                                                		new RequestPair("Spike-Many1", "Sprites/Spikes/spikeMany1", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Many2", "Sprites/Spikes/spikeMany2", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Many3", "Sprites/Spikes/spikeMany3", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Many4", "Sprites/Spikes/spikeMany3", typeof(Texture2D)),

		                                                		new RequestPair("Spike-Big1", "Sprites/Spikes/spikeBig1", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Big2", "Sprites/Spikes/spikeBig2", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Big3", "Sprites/Spikes/spikeBig3", typeof(Texture2D)),
		                                                		new RequestPair("Spike-Big4", "Sprites/Spikes/spikeBig4", typeof(Texture2D)),

		                                                		new RequestPair("spike", "Sprites/Walls/SpikeyWall/pico", typeof(Texture2D)),
		                                                		new RequestPair("Wall-UpSpikey", "Sprites/Walls/SpikeyWall/Base", typeof(Texture2D)),

		                                                		new RequestPair("Chain1", "Sprites/Objects/Chain/chain01", typeof(Texture2D)),
		                                                		new RequestPair("Chain2", "Sprites/Objects/Chain/chain02", typeof(Texture2D)),
		                                                		new RequestPair("Rope", "Sprites/Objects/Chain/Rope1", typeof(Texture2D)),
		                                                		new RequestPair("Lever", "Sprites/Objects/MovingWalls/Lever", typeof(Texture2D)),
		                                                		new RequestPair("SwitchableWallSmall", "Sprites/Objects/MovingWalls/SwitchableWallSmall", typeof(Texture2D)),
		                                                		new RequestPair("SwitchableWallBig", "Sprites/Objects/MovingWalls/SwitchableWallBig", typeof(Texture2D)),
		                                                		new RequestPair("MovingWallSmall", "Sprites/Objects/MovingWalls/MovingWallSmall", typeof(Texture2D)),
		                                                		new RequestPair("MovingWallMedium", "Sprites/Objects/MovingWalls/MovingWallMedium", typeof(Texture2D)),
		                                                		new RequestPair("MovingWallBig", "Sprites/Objects/MovingWalls/MovingWallBig", typeof(Texture2D)),

                                                                new RequestPair("Door", "Sprites/Objects/Doors/door", typeof(Texture2D)),
                                                                new RequestPair("Key", "Sprites/Objects/Doors/Key/Key", typeof(SpriteSheet)),

		                                                		new RequestPair("Bat-Idle", "Sprites/Objects/Bat/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("Bat-Awake", "Sprites/Objects/Bat/Awake", typeof(SpriteSheet)),
		                                                		new RequestPair("Bat-Attack", "Sprites/Objects/Bat/Attack", typeof(SpriteSheet)),
		                                                		new RequestPair("Bat-Stop", "Sprites/Objects/Bat/Stop", typeof(SpriteSheet)),
		                                                		new RequestPair("Bat-Fly", "Sprites/Objects/Bat/Fly", typeof(SpriteSheet)),
		                                                		new RequestPair("Bat-ToRest", "Sprites/Objects/Bat/ToRest", typeof(SpriteSheet)),

		                                                		new RequestPair("ShooterBoy-Body", "Sprites/Objects/ShooterBoy/enemy_shooter_body", typeof(Texture2D)),
		                                                		new RequestPair("ShooterBoy-HeadNeutral", "Sprites/Objects/ShooterBoy/enemy_shooter_head_front", typeof(Texture2D)),
		                                                		new RequestPair("ShooterBoy-HeadLeft", "Sprites/Objects/ShooterBoy/enemy_shooter_head_left", typeof(Texture2D)),
		                                                		new RequestPair("ShooterBoy-HeadRight", "Sprites/Objects/ShooterBoy/enemy_shooter_head_right", typeof(Texture2D)),
		                                                		new RequestPair("ShooterBoy-Bullet", "Sprites/Objects/ShooterBoy/Bullet", typeof(SpriteSheet)),

                                                                new RequestPair("FloatingDanger-Idle", "Sprites/Objects/FloatingDanger/Idle", typeof(SpriteSheet)),

		                                                		new RequestPair("Frog-Idle", "Sprites/Objects/Frog/Idle/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("Frog-Fall", "Sprites/Objects/Frog/Fall/Fall", typeof(SpriteSheet)),
		                                                		new RequestPair("Frog-Land", "Sprites/Objects/Frog/Land/Land", typeof(SpriteSheet)),
		                                                		new RequestPair("Frog-Lift", "Sprites/Objects/Frog/Lift/Lift", typeof(SpriteSheet)),

		                                                		new RequestPair("SpiderSawStick128", "Sprites/Objects/Spider/spiderSawStick128", typeof(Texture2D)),
		                                                		new RequestPair("SpiderLeft-CenterLeft", "Sprites/Objects/Spider/SpiderLeft-CenterLeft", typeof(SpriteSheet)),
		                                                		new RequestPair("SpiderLeft-RightCenter", "Sprites/Objects/Spider/SpiderLeft-RightCenter", typeof(SpriteSheet)),

		                                                		new RequestPair("SpiderRight-CenterRight", "Sprites/Objects/Spider/SpiderRight-CenterRight", typeof(SpriteSheet)),
		                                                		new RequestPair("SpiderRight-LeftCenter", "Sprites/Objects/Spider/SpiderRight-LeftCenter", typeof(SpriteSheet)),

		                                                		new RequestPair("Spikey-Idle", "Sprites/Objects/Spikey/Spikey-Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("Spikey-ActivatedStart", "Sprites/Objects/Spikey/Spikey-ActivatedStart", typeof(SpriteSheet)),
		                                                		new RequestPair("Spikey-ActivatedLoop", "Sprites/Objects/Spikey/Spikey-ActivatedLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Spikey-AttackStart", "Sprites/Objects/Spikey/Spikey-AttackStart", typeof(SpriteSheet)),
		                                                		new RequestPair("Spikey-AttackLoop", "Sprites/Objects/Spikey/Spikey-AttackLoop", typeof(SpriteSheet)),

		                                                		new RequestPair("RotatingSawStick128", "Sprites/Objects/Saws/rotatingSawStick128", typeof(Texture2D)),
		                                                		new RequestPair("RotatingSawStick256", "Sprites/Objects/Saws/rotatingSawStick256", typeof(Texture2D)),
		                                                		new RequestPair("RotatingSawStick384", "Sprites/Objects/Saws/rotatingSawStick384", typeof(Texture2D)),

		                                                		new RequestPair("HydraulicSpikeBase", "Sprites/Objects/HydraulicSpike/Base", typeof(Texture2D)),
		                                                		new RequestPair("HydraulicSpike", "Sprites/Objects/HydraulicSpike/Spike", typeof(Texture2D)),

		                                                		new RequestPair("Leaf1", "Sprites/Particles/leaf1", typeof(Texture2D)),
		                                                		new RequestPair("Leaf2", "Sprites/Particles/leaf2", typeof(Texture2D)),
		                                                		new RequestPair("Firefly", "Sprites/Particles/pirilampo", typeof(Texture2D)),

		                                                		new RequestPair("Butterfly1", "Sprites/Objects/Butterflies/1/Butterfly1", typeof(SpriteSheet)),
		                                                		new RequestPair("Butterfly2", "Sprites/Objects/Butterflies/2/Butterfly2", typeof(SpriteSheet)),

		                                                		new RequestPair("Dust", "Sprites/Particles/Dust", typeof(Texture2D)),
		                                                		new RequestPair("FloatingDust", "Sprites/Particles/floatingDust", typeof(Texture2D)),

		                                                		new RequestPair("DandelionSeed", "Sprites/Objects/Dandelion/DandelionSeed", typeof(Texture2D)),
		                                                		new RequestPair("Dandelion", "Sprites/Objects/Dandelion/Dandelion", typeof(Texture2D)),
		                                                		new RequestPair("DandelionStick", "Sprites/Objects/Dandelion/Dandelion_stick", typeof(Texture2D)),

		                                                		new RequestPair("AnimatedLeaf1", "Sprites/Particles/AnimatedLeaf/AnimatedLeaf1", typeof(SpriteSheet)),
		                                                		new RequestPair("Smoke", "Sprites/Particles/Smoke/Smoke", typeof(SpriteSheet)),

		                                                		new RequestPair("RainDrop", "Sprites/Particles/RainDrop/RainDrop", typeof(SpriteSheet)),
		                                                		new RequestPair("RainDropHit", "Sprites/Particles/RainDrop/RainDropHit", typeof(SpriteSheet)),

		                                                		new RequestPair("Grass-BendLeft1", "Sprites/Grass/BendLeft/BendLeft1", typeof(SpriteSheet)),
		                                                		new RequestPair("Grass-BendRight1", "Sprites/Grass/BendRight/BendRight1", typeof(SpriteSheet)),
		                                                		new RequestPair("Grass-Loop1", "Sprites/Grass/Loop/Loop1", typeof(SpriteSheet)),

		                                                		new RequestPair("Grass-BendLeft2", "Sprites/Grass/BendLeft/BendLeft2", typeof(SpriteSheet)),
		                                                		new RequestPair("Grass-BendRight2", "Sprites/Grass/BendRight/BendRight2", typeof(SpriteSheet)),
		                                                		new RequestPair("Grass-Loop2", "Sprites/Grass/Loop/Loop2", typeof(SpriteSheet)),

		                                                		new RequestPair("Grass-BendLeft3", "Sprites/Grass/BendLeft/BendLeft3", typeof(SpriteSheet)),
		                                                		new RequestPair("Grass-BendRight3", "Sprites/Grass/BendRight/BendRight3", typeof(SpriteSheet)),
		                                                		new RequestPair("Grass-Loop3", "Sprites/Grass/Loop/Loop3", typeof(SpriteSheet)),

		                                                		new RequestPair("Grass-BendLeft4", "Sprites/Grass/BendLeft/BendLeft4", typeof(SpriteSheet)),
		                                                		new RequestPair("Grass-BendRight4", "Sprites/Grass/BendRight/BendRight4", typeof(SpriteSheet)),
		                                                		new RequestPair("Grass-Loop4", "Sprites/Grass/Loop/Loop4", typeof(SpriteSheet)),
                                                                
		                                                		new RequestPair("Bush1-BendLeft", "Sprites/Vegetation/Bush1/BendLeft/BendLeft", typeof(SpriteSheet)),
		                                                		new RequestPair("Bush1-BendRight", "Sprites/Vegetation/Bush1/BendRight/BendRight", typeof(SpriteSheet)),
		                                                		new RequestPair("Bush1-Loop", "Sprites/Vegetation/Bush1/Loop/Loop", typeof(SpriteSheet)),

		                                                		new RequestPair("Cat-Collider", "Player/Cat/CatDebugCollider", typeof(Texture2D)),
		                                                		new RequestPair("Cat-Idle", "Player/Cat/Idle/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-Run", "Player/Cat/Run/Run", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-RunStop", "Player/Cat/RunStop/RunStop", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-Run2Fall", "Player/Cat/Run2Fall/Run2Fall", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-Jump", "Player/Cat/Jump/Jump", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-Landing", "Player/Cat/Landing/Landing", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-Falling", "Player/Cat/Falling/Falling", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-FlipLift", "Player/Cat/FlipLift/FlipLift", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-FlipLoop", "Player/Cat/FlipLoop/FlipLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-FlipLand", "Player/Cat/FlipLand/FlipLand", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-SlideStart", "Player/Cat/SlideStart/SlideStart", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-SlideLoop", "Player/Cat/SlideLoop/SlideLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-SlideEnd", "Player/Cat/SlideEnd/SlideEnd", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-WallJumpStart", "Player/Cat/WallJumpStart/WallJumpStart", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-WallJumpLoop", "Player/Cat/WallJumpLoop/WallJumpLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-WallJumpEnd", "Player/Cat/WallJumpEnd/WallJumpEnd", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-WallSlideUp", "Player/Cat/WallSlideUp/WallSlideUp", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-WallGoUp", "Player/Cat/WallGoUp/WallGoUp", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-WallLean", "Player/Cat/WallLean/WallLean", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-CrouchStart", "Player/Cat/CrouchStart/CrouchStart", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-CrouchLoop", "Player/Cat/CrouchLoop/CrouchLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-CrouchEnd", "Player/Cat/CrouchEnd/CrouchEnd", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-CrouchWalk", "Player/Cat/CrouchWalk/CrouchWalk", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-Dead", "Player/Cat/dead/Dead", typeof(SpriteSheet)),
		                                                		new RequestPair("Cat-Respawn", "Player/Cat/respawn/Respawn", typeof(SpriteSheet)),

		                                                		new RequestPair("Girl-Dead", "Player/Girl/Dead/Dead", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-FlipLand", "Player/Girl/FlipLand/FlipLand", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-FlipLift", "Player/Girl/FlipLift/FlipLift", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-FlipLoop", "Player/Girl/FlipLoop/FlipLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-Idle", "Player/Girl/Idle/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-Respawn", "Player/Girl/Respawn/Respawn", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-Run", "Player/Girl/Run/Run", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-RunStop", "Player/Girl/RunStop/RunStop", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-Walk2Run", "Player/Girl/Walk2Run/Walk2Run", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-WalkLoop", "Player/Girl/WalkLoop/WalkLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-PushStart", "Player/Girl/pushStart/PushStart", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-PushLoop", "Player/Girl/PushLoop/PushLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-PullLoop", "Player/Girl/PullLoop/PullLoop", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-Pull2Idle", "Player/Girl/Pull2Idle/Pull2Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-Push2Idle", "Player/Girl/Push2Idle/Push2Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-Push2Pull", "Player/Girl/Push2Pull/Push2Pull", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-Pull2Push", "Player/Girl/Push2Pull/Pull2Push", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-UseFail", "Player/Girl/UseFail/UseFail", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-PullLeverEnd", "Player/Girl/PullLever/PullLeverEnd/PullLeverEnd", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-PullLeverGrab", "Player/Girl/PullLever/PullLeverGrab/PullLeverGrab", typeof(SpriteSheet)),
		                                                		new RequestPair("Girl-PullLeverPull", "Player/Girl/PullLever/PullLeverPull/PullLeverPull", typeof(SpriteSheet)),

                                                                new RequestPair("SmokeCube-Dissolve", "Sprites/Objects/SmokeCube/SmokeCube_Dissolve", typeof(SpriteSheet)),
		                                                		new RequestPair("SmokeCube-Idle", "Sprites/Objects/SmokeCube/SmokeCube_Idle", typeof(SpriteSheet)),

		                                                		new RequestPair("TimedBlock-Idle", "Sprites/Objects/TimedBlock/TimedBlock_Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("TimedBlock-ToActive", "Sprites/Objects/TimedBlock/TimedBlock_ToActive", typeof(SpriteSheet)),
		                                                		new RequestPair("TimedBlock-ToInactive", "Sprites/Objects/TimedBlock/TimedBlock_ToInactive", typeof(SpriteSheet)),
		
		                                                		new RequestPair("BloomExtract", "Shaders/BloomExtract", typeof(Effect)),
		                                                		new RequestPair("BloomCombine", "Shaders/BloomCombine", typeof(Effect)),
		                                                		new RequestPair("GaussianBlur", "Shaders/GaussianBlur", typeof(Effect)),
		                                                		new RequestPair("ColorCorrection", "Shaders/ColorCorrection", typeof(Effect)),

		                                                		new RequestPair("BlueOrangeRamp", "Shaders/Ramps/BlueOrange", typeof(Texture2D)),
		                                                		new RequestPair("BlueYellowRamp", "Shaders/Ramps/BlueYellow", typeof(Texture2D)),
		                                                		new RequestPair("BluEmRamp", "Shaders/Ramps/BluEm", typeof(Texture2D)),
		                                                		new RequestPair("BluiRamp", "Shaders/Ramps/Blui", typeof(Texture2D)),
		                                                		new RequestPair("ColorfulGreyRamp", "Shaders/Ramps/ColorfulGrey", typeof(Texture2D)),
		                                                		new RequestPair("DefaultRamp", "Shaders/Ramps/Default", typeof(Texture2D)),
		                                                		new RequestPair("EarthGreenRamp", "Shaders/Ramps/EarthGreen", typeof(Texture2D)),
		                                                		new RequestPair("GreenSatRamp", "Shaders/Ramps/GreenSat", typeof(Texture2D)),
		                                                		new RequestPair("GreenYellowRamp", "Shaders/Ramps/GreenYellow", typeof(Texture2D)),
		                                                		new RequestPair("GreyBluRamp", "Shaders/Ramps/GreyBlu", typeof(Texture2D)),
		                                                		new RequestPair("GreyYellowRamp", "Shaders/Ramps/GreyYellow", typeof(Texture2D)),
		                                                		new RequestPair("LowOrangeRamp", "Shaders/Ramps/LowOrange", typeof(Texture2D)),
		                                                		new RequestPair("LushGreenRamp", "Shaders/Ramps/LushGreen", typeof(Texture2D)),
		                                                		new RequestPair("NightGreenRamp", "Shaders/Ramps/NightGreen", typeof(Texture2D)),
		                                                		new RequestPair("NightyRamp", "Shaders/Ramps/Nighty", typeof(Texture2D)),
		                                                		new RequestPair("OrangeRamp", "Shaders/Ramps/Orange", typeof(Texture2D)),
		                                                		new RequestPair("OrViRamp", "Shaders/Ramps/OrVi", typeof(Texture2D)),
		                                                		new RequestPair("PaleOrangeRamp", "Shaders/Ramps/PaleOrange", typeof(Texture2D)),
		                                                		new RequestPair("SepiaRamp", "Shaders/Ramps/Sepia", typeof(Texture2D)),
		                                                		new RequestPair("SPBluRamp", "Shaders/Ramps/SPBlu", typeof(Texture2D)),

		                                                		new RequestPair("gravity-changer", "Sprites/Objects/GravityChanger/Feixe_Inv", typeof(Texture2D)),
		                                                		new RequestPair("FloatingGravityInverter", "Sprites/Objects/FloatingGravityInverter/Idle", typeof(SpriteSheet)),

		                                                		new RequestPair("CannonIdle", "Sprites/Objects/Cannon/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("CannonFire", "Sprites/Objects/Cannon/Fire", typeof(SpriteSheet)),
		                                                		new RequestPair("CannonFireEnd", "Sprites/Objects/Cannon/FireEnd", typeof(SpriteSheet)),
		                                                		new RequestPair("CannonBullet", "Sprites/Objects/Cannon/Bullet", typeof(SpriteSheet)),

		                                                		new RequestPair("ExplosionPlant1Idle", "Sprites/Objects/ExplosionPlant/var1/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("ExplosionPlant1Fire", "Sprites/Objects/ExplosionPlant/var1/Fire", typeof(SpriteSheet)),
		                                                		new RequestPair("ExplosionPlant1FireEnd", "Sprites/Objects/ExplosionPlant/var1/FireEnd", typeof(SpriteSheet)),
		                                                		new RequestPair("ExplosionPlant1Bullet", "Sprites/Objects/ExplosionPlant/Bullet", typeof(SpriteSheet)),

		                                                		new RequestPair("ExplosionPlant2Idle", "Sprites/Objects/ExplosionPlant/var2/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("ExplosionPlant2Fire", "Sprites/Objects/ExplosionPlant/var2/Fire", typeof(SpriteSheet)),
		                                                		new RequestPair("ExplosionPlant2FireEnd", "Sprites/Objects/ExplosionPlant/var2/FireEnd", typeof(SpriteSheet)),
		                                                		new RequestPair("ExplosionPlant2Bullet", "Sprites/Objects/ExplosionPlant/Bullet", typeof(SpriteSheet)),

		                                                		new RequestPair("FireballHit", "Sprites/Objects/Cannon/FB_hit", typeof(SpriteSheet)),

		                                                		new RequestPair("FireBallCannonIdle", "Sprites/Objects/FireBallCannon/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("FireBallCannonFire", "Sprites/Objects/FireBallCannon/Fire", typeof(SpriteSheet)),
		                                                		new RequestPair("FireBallCannonBullet", "Sprites/Objects/FireBallCannon/Bullet", typeof(SpriteSheet)),

		                                                		new RequestPair("JumpingMineIdle", "Sprites/Objects/JumpingMine/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("JumpingMineFire", "Sprites/Objects/JumpingMine/Fire", typeof(SpriteSheet)),
		                                                		new RequestPair("JumpingMineFireEnd", "Sprites/Objects/JumpingMine/FireEnd", typeof(SpriteSheet)),
		                                                		new RequestPair("JumpingMineBullet", "Sprites/Objects/JumpingMine/Bullet", typeof(SpriteSheet)),
		
		                                                		new RequestPair("PushableObject", "Sprites/Objects/PushableObjects/MegaBlock", typeof(Texture2D)),

		                                                		new RequestPair("MushroomGroundIdle", "Sprites/Objects/Mushroom/Ground/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("MushroomGroundPress", "Sprites/Objects/Mushroom/Ground/Press", typeof(SpriteSheet)),
		                                                		new RequestPair("MushroomGroundRelease", "Sprites/Objects/Mushroom/Ground/Release", typeof(SpriteSheet)),

		                                                		new RequestPair("MushroomWallIdle", "Sprites/Objects/Mushroom/Wall/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("MushroomWallPress", "Sprites/Objects/Mushroom/Wall/Press", typeof(SpriteSheet)),
		                                                		new RequestPair("MushroomWallRelease", "Sprites/Objects/Mushroom/Wall/Release", typeof(SpriteSheet)),

		                                                		new RequestPair("Shiny", "Sprites/Objects/Shiny/Shiny", typeof(SpriteSheet)),
		                                                		new RequestPair("ShinyCatch", "Sprites/Objects/ShinyCatch/ShinyCatch", typeof(SpriteSheet)),

		                                                		new RequestPair("BalloonIdle", "Sprites/Objects/Balloon/Idle/Idle", typeof(SpriteSheet)),
		                                                		new RequestPair("BalloonIdleActivated", "Sprites/Objects/Balloon/IdleActivated/IdleActivated", typeof(SpriteSheet)),
		                                                		new RequestPair("BalloonHitActivated", "Sprites/Objects/Balloon/HitActivated/HitActivated", typeof(SpriteSheet)),
		                                                		new RequestPair("BalloonActivating", "Sprites/Objects/Balloon/Activating/Activating", typeof(SpriteSheet)),

		                                                		new RequestPair("MenuFont", "Sprites/GUI/Fonts/walkFont-38", typeof(SpriteFont)),
		                                                		new RequestPair("MenuLvlFinishedMenuBg", "Sprites/GUI/Menu/LevelFinished/menuBg", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedOptions", "Sprites/GUI/Menu/LevelFinished/options", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedOptionsLast", "Sprites/GUI/Menu/LevelFinished/optionsLast", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedBlackBg", "Sprites/GUI/Menu/LevelFinished/black_endl", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedBlackBgBottom", "Sprites/GUI/Menu/LevelFinished/black_end-bot", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedComplete", "Sprites/GUI/Menu/LevelFinished/LevelComplete", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedShinyBadge", "Sprites/GUI/Menu/LevelFinished/medal Shiny", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedShinyGreyBadge", "Sprites/GUI/Menu/LevelFinished/medal Shiny-Grey", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedSpeedBadge", "Sprites/GUI/Menu/LevelFinished/medalSpeed", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedSpeedGreyBadge", "Sprites/GUI/Menu/LevelFinished/medalSpeed-Grey", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedFirstRunBadge", "Sprites/GUI/Menu/LevelFinished/medal1Run", typeof(Texture2D)),
		                                                		new RequestPair("MenuLvlFinishedFirstRunGreyBadge", "Sprites/GUI/Menu/LevelFinished/medal1Run-Grey", typeof(Texture2D)),

		                                                		new RequestPair("ClockBackground", "Sprites/GUI/Menu/clock", typeof(Texture2D)),

		                                                		new RequestPair("soundtrackSong1", "Sounds/Music/Main_Title", typeof(Song)),
		                                                		new RequestPair("soundtrackSong2", "Sounds/Music/The_Ballad", typeof(Song)),
		                                                		new RequestPair("soundtrackSong3", "Sounds/Music/Bast_is_Alone", typeof(Song)),
		                                                		new RequestPair("soundtrackSong4", "Sounds/Music/Curiouser_and_Curiouser", typeof(Song)),
		                                                		new RequestPair("soundtrackSong5", "Sounds/Music/Arielle_finds_her_way", typeof(Song)),
		                                                		new RequestPair("soundtrackSong6", "Sounds/Music/The_Weary", typeof(Song)),
		                                                		new RequestPair("soundtrackSong7", "Sounds/Music/Caverns_We_Go", typeof(Song)),
		                                                		new RequestPair("soundtrackSong8", "Sounds/Music/Tick_Tock", typeof(Song)),
		                                                		new RequestPair("soundtrackSong9", "Sounds/Music/Being_Lost", typeof(Song)),
		                                                		new RequestPair("soundtrackSong10", "Sounds/Music/Almost_Through", typeof(Song)),
		                                                		new RequestPair("soundtrackSong11", "Sounds/Music/It_All_Comes_to_an_End", typeof(Song)),

		                                                		new RequestPair("ambientSfx1", "Sounds/Ambient/1 - forest day loop", typeof(SoundEffect)),
		                                                		new RequestPair("ambientSfx2", "Sounds/Ambient/2 - forest night loop", typeof(SoundEffect)),
		                                                		new RequestPair("ambientSfx3", "Sounds/Ambient/3 - Cave Loop", typeof(SoundEffect)),
		                                                		new RequestPair("ambientSfx4", "Sounds/Ambient/4 - House Loop", typeof(SoundEffect)),
		                                                		new RequestPair("ambientSfx5", "Sounds/Ambient/5 - Girl", typeof(SoundEffect)),
		                                                		new RequestPair("ambientSfx6", "Sounds/Ambient/6 - Spirit", typeof(SoundEffect)),

                                                                new RequestPair("video1", "Videos/VIDEO1", typeof(Video)),
                                                                new RequestPair("video2", "Videos/VIDEO2", typeof(Video)),
                                                                new RequestPair("video3", "Videos/VIDEO3", typeof(Video)),
                                                                new RequestPair("video4", "Videos/VIDEO4", typeof(Video)),
                                                                new RequestPair("video5", "Videos/VIDEO5", typeof(Video)),
                                                                
		                                                	};

        /// <summary>
        /// Returns the boot request list. This is ReqAlwaysList extended in place with Decor
        /// textures and sprite sheets found on disk, then twelve cog textures, six saw textures and
        /// three one-side-block textures. Because it appends to the static list and returns that
        /// same instance, each further call adds every generated entry again as a duplicate.
        /// DecorDir is relative, so the scan resolves against the process's current working
        /// directory, which must contain Content/Sprites/Decor.
        /// </summary>
        public static List<RequestPair> GetBaseResourcesRequestList()
        {
            // This local refers to the same list object as ReqAlwaysList. The loops below use both
            // names, and every Add lands in the one static list.
            var reqAlwaysList = ReqAlwaysList;
            // Only subdirectories of Decor are scanned; files lying directly in the Decor folder
            // are not added. With a relative DecorDir, Directory.GetDirectories returns paths that
            // begin with DecorDir, for example Content\Sprites\Decor\Rocks on Windows. The prefix
            // Replace calls below rely on this. Entries are added in whatever order the file
            // system returns the directories and files.
            foreach (var directory in Directory.GetDirectories(DecorDir))
            {
				// Directories whose path ends in .svn are skipped at this first level only. The
				// nested folders handled in the inner loop are not tested this way.
				if (!directory.EndsWith(".svn"))
				{
					// Each file directly inside the subdirectory becomes one Texture2D request.
					// Files in deeper folders are not listed individually here; those folders are
					// handled as sprite sheets by the next loop.
					foreach (var file in Directory.GetFiles(directory))
					{
						// Turns a disk path into a request name. Example on Windows:
						// Content\Sprites\Decor\Rocks\rock1.xnb becomes Decor\Rocks\rock1.xnb,
						// then Decor/Rocks/rock1.xnb, then Decor/Rocks/rock1. Replace(".xnb", "")
						// removes every occurrence in the string, and a file with any other
						// extension keeps that extension in its name. Where the system separator
						// is already a forward slash, the backslash replace changes nothing.
						var name = file.Replace(DecorDir, "Decor").Replace("\\", "/").Replace(".xnb", "");
						
						// The content path is Sprites/ plus the name, for example
						// Sprites/Decor/Rocks/rock1, which matches the folder under Content that
						// the file came from. The entry goes through the static field name, which
						// is the same list that reqAlwaysList refers to.
						ReqAlwaysList.Add(new RequestPair(name, "Sprites/" + name, typeof(Texture2D)));
					}
					// Each folder one level down is treated as a sprite sheet whose asset sits
					// inside it under the folder's own name. This is the same Folder/Folder
					// pattern used by table entries such as Player/Cat/Idle/Idle. The folder's own
					// contents are not scanned.
					foreach (var directory2 in Directory.GetDirectories(directory))
					{
						// Same prefix and separator rewrite as for files, but with no .xnb
						// removal, since this is a folder path rather than a file.
						var name = directory2.Replace(DecorDir, "Decor").Replace("\\", "/");
						// Example: Content\Sprites\Decor\Rocks\Moss first becomes
						// Decor/Rocks/Moss. Path.GetFileNameWithoutExtension returns the last
						// segment, Moss, so the name becomes Decor/Rocks/Moss/Moss. A folder name
						// containing a dot loses everything from its last dot in this appended
						// segment; Moss.v2 would append Moss.
						name += "/" + Path.GetFileNameWithoutExtension(directory2);
						// Requested as a SpriteSheet at Sprites/ plus the name, which is
						// Sprites/Decor/Rocks/Moss/Moss in the example above.
						ReqAlwaysList.Add(new RequestPair(name, "Sprites/" + name, typeof(SpriteSheet)));
					}
				}
            }

			//AWalkInTheDark cog textures
			for (var i = 1; i <= 12; i++)
			{
				// PadLeft(2, '0') gives two-digit ids: 1 becomes 01, and 12 stays 12. The saw and
				// block loops below use the same padding, so the requested file names always carry
				// two-digit numbers.
				var id = i.ToString().PadLeft(2, '0');
				// Adds Cog01 through Cog12 at Sprites/Cogs/cog_01 through Sprites/Cogs/cog_12.
				// This loop and the two after it do not depend on the Decor scan and add their
				// entries even when the scan found nothing.
				reqAlwaysList.Add(new RequestPair("Cog" + id, "Sprites/Cogs/cog_" + id, typeof(Texture2D)));
			}

			//Saw rotatory textures
			for (var i = 1; i <= 6; i++)
			{
				var id = i.ToString().PadLeft(2, '0');
				// Adds Saw01 at Sprites/Objects/Saws/saw01 up to Saw06 at saw06. Unlike the cog
				// paths, these file names have no underscore before the number.
				reqAlwaysList.Add(new RequestPair("Saw" + id, "Sprites/Objects/Saws/saw" + id, typeof(Texture2D)));
			}

			//OneSideObject
			for (var i = 1; i <= 3; i++)
			{
				var id = i.ToString().PadLeft(2, '0');
                // Adds OneSideBlock01 to OneSideBlock03. Here the request name and the file name
                // are identical, for example Sprites/Objects/OneSideBlock/OneSideBlock02.
                reqAlwaysList.Add(new RequestPair("OneSideBlock" + id, "Sprites/Objects/OneSideBlock/OneSideBlock" + id, typeof(Texture2D)));
			}

			// Returns the static list instance itself. It now holds the table entries followed by
			// the generated ones in the order added: Decor files and folders, then cogs, saws and
			// one-side blocks.
			return reqAlwaysList;
		}
	}
}
