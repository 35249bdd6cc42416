/*
 * Runs the engine as a single shared instance that a game host drives. StartEngine stores the game
 * and device manager, sizes the window, screen and viewports from an EngineConfig, loads the
 * engine's common fonts, textures and shader before going on, creates the screen manager, optional
 * frame counter and console components, and builds the scene and render-target managers. The host
 * then calls Update and Draw each frame. Update advances the scene and container unless paused,
 * then every enabled component; Draw renders the scene into the render target manager's buffers,
 * runs post processors and drawable components, and gives the result to the container on the back
 * buffer. ChangeResolution rebuilds the size-dependent parts, and a static helper reads saved
 * screen names from isolated storage.
 */
using System;
using System.Collections.Generic;
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.IO.IsolatedStorage;
using System.IO;
using System.Threading;
using AsyncResourceManager;
using UnleashedEngine2D.ViewportManager;
using UnleashedEngine2D.GameScene;
using UnleashedEngine2D.Physics;
using UnleashedEngine2D.ScreenManager;
using UnleashedEngine2D.Components;
using UnleashedEngine2D.HUD;
using UnleashedEngine2D.Helpers;
using UnleashedEngine2D.PostProcessing;
using UnleashedEngine2D.Logging;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
namespace UnleashedEngine2D
{
    /// <summary>
    /// Engine singleton that drives the scene, the components and the resources.
    /// </summary>
    public sealed class UnleashedEngine : IDisposable
    {
        /// <summary>
        /// Built once when the type is first used; the private constructor keeps this the only
        /// instance, and every field below stays unset until StartEngine runs.
        /// </summary>
        private static readonly UnleashedEngine instance = new UnleashedEngine();

        private Game game;
        /// <summary>
        /// Components are updated and drawn by the engine itself, in insertion order, rather than
        /// through the Game's own component collection.
        /// </summary>
        private List<GameComponent> Components;
        private ContentManager mGameContent;
        private ResourceManager mResourceManager;
        Logger logger;
        private AlignedSpriteBatch spriteBatch;
        private SafeAreaOverlay safeAreaOverlay;
        private UeScreenManager mScreenManager;
        private PhysicsManager mPhysicsManager;
        private UeGameScreen gamePlayScreen;
        private HeadUpDisplay hud;
        private bool mUsingAvatars;
        private UeSceneManager mSceneManager;
        public bool IsDeserializing;
        private GraphicsDeviceManager mGraphicsDeviceManager;
        /// <summary>
        /// Size given to SetScreenResolution; it sets the container's DesignArea and is compared
        /// with the back buffer size in OnGraphicsParametersChanged.
        /// </summary>
        private Point mScreenResolution;
        /// <summary>
        /// Size handed to each UeSceneManager; with a TargetAspectRatio its height comes from the
        /// width, otherwise it is the native size or the configured extended or virtual size.
        /// </summary>
        private Point mExtendedViewport;
        /// <summary>
        /// Next value handed out by NewId; starts at 0.
        /// </summary>
        private long mActualId;
        private bool isInputEnabled = true;
        private ResourceGroup mEngineResources;
        public string GameName;
        private FrameRateCounter mFrameRateCounter;

        /// <summary>
        /// Created unsignaled; LoadCommonResources blocks on it until the engine resource group
        /// signals completion.
        /// </summary>
        private ManualResetEvent mSignalEvent = new ManualResetEvent(false);
        public bool IsTrial;
        private Color mBackgroundColor = Color.Black;
        /// <summary>
        /// Size of the render targets that UeRenderTargetManager is built with, in StartEngine and
        /// in ChangeResolution.
        /// </summary>
        private Point mVirtualResolution;
        public bool SaveNonTransientState = false;
        private Action mOnDeactivateAction;
        private bool mPaused = false;
        /// <summary>
        /// Ids returned by the resource manager for the boot groups, index-matched with
        /// EngineConfig.ResourceGroupsToLoadOnBoot; null when no such groups are configured.
        /// </summary>
        public string[] ResourceGroupToLoadIds;
        public string[] ResourceGroupOnQueueIds;
        public bool IsResuming;
        public UeViewportManager ViewportManager;
        private List<PostProcessor> mPostProcessors;
        /// <summary>
        /// Set only at the end of StartEngine; Draw does nothing until then, while Update has no
        /// such check and needs StartEngine to have run.
        /// </summary>
        private bool mEngineStarted;
        /// <summary>
        /// Holds the size last applied by SetWindowResolution; SetScreenResolution centres the
        /// screen area inside it.
        /// </summary>
        private Point mWindowResolution;
        private UeContainer mContainer;
        private UeRenderTargetManager mRenderTargetManager;
        #region Properties
        public Point WindowResolution
        {
            get { return mWindowResolution; }
            set { mWindowResolution = value; }
        }
        /// <summary>
        /// Framebuffer for the engine.
        /// </summary>
        internal UeRenderTargetManager RenderTargetManager
        {
            get { return mRenderTargetManager; }
            set { mRenderTargetManager = value; }
        }
        public Color ClearColor;
        private EngineConfig mEngineConfig;
        /// <summary>
        /// Amount of frames between packets sent. Valid value only for DistributedGameScreen Instances
        /// </summary>
        public int FramesBetweenPackets { get; private set; }
        #endregion

        /// <summary>
        /// Screens configuration Object
        /// </summary>
        /// <value>The screens configuration.</value>
        internal ScreensConfig ScreensConfiguration
        {
            get;
            private set;
        }

        /// <summary>
        /// Private so that Instance is the only way to reach the engine.
        /// </summary>
        private UnleashedEngine()
        {
        }

        public static UnleashedEngine Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Creates a UnleashedGame instance and starts the game.
        /// </summary>
        /// <param name="engineConfiguration">EngineConfiguration parameter.</param>
        public void RunGame(EngineConfig engineConfiguration)
        {
            // Disposes the game once Run returns, that is when the game loop ends.
            using (UnleashedGame game = new UnleashedGame(engineConfiguration))
            {
                game.Run();
            }
        }

        /// <summary>
        /// Must run once, before Update, Draw, AddPostProcessor or Dispose, since those use the
        /// managers and lists created here. Throws InvalidOperationException when the configuration
        /// has no GameName; by then the game, component list, viewport manager and logger are
        /// already set.
        /// </summary>
        public void StartEngine(Game game, GraphicsDeviceManager deviceManager,EngineConfig engineConfig)
        {
            mEngineConfig = engineConfig;
            this.game = game;
            GameName = engineConfig.GameName;
            this.Components = new List<GameComponent>();
            mBackgroundColor = engineConfig.ClearColor;
            IsTrial = Guide.IsTrialMode;
            ViewportManager = new UeViewportManager();
            logger = new Logger();
            if (GameName == null)
            {
                throw new InvalidOperationException("EngineConfig.GameName mustn't be null");
            }
            mContainer = engineConfig.Container;
            mGraphicsDeviceManager = deviceManager;
            mGameContent = game.Content;
            mResourceManager = new ResourceManager(game.Services);
            mPhysicsManager = new PhysicsManager();
            mEnableFrameCounter = engineConfig.EnableFrameRateCounter;
            spriteBatch = new AlignedSpriteBatch(game.GraphicsDevice);
            ScreensConfiguration = engineConfig.ScreensConfiguration;

            //Configure Engine
            // VSync and timeStep
            SetFrameRateFixed(engineConfig.VSync, engineConfig.IsFixedTimeStep,engineConfig.TargetFrameRate);

            // The adapter's current display mode gives the native size, used when
            // UseNativeResolution is set.
            int nativeScreenWidth = mGraphicsDeviceManager.GraphicsDevice.Adapter.CurrentDisplayMode.Width;
            int nativeScreenHeight = mGraphicsDeviceManager.GraphicsDevice.Adapter.CurrentDisplayMode.Height;
            if (engineConfig.UseNativeResolution)
            {
                // Worked example: native 1920x1200 and TargetAspectRatio 16/9 give a height of
                // (int)(1920 / 1.778) = 1080; as 1080 differs from 1200, a new container gets
                // DesignArea (0, 60, 1920, 1080), centring 1080 rows with (1200 - 1080) * 0.5 = 60
                // rows above.
                Point extendedViewport = new Point(nativeScreenWidth, nativeScreenHeight);
                if(engineConfig.TargetAspectRatio!=null)
                {
                    //If need to resize container rectangle we must set an aspect ratio and a new container rect
                    extendedViewport = new Point(extendedViewport.X, (int)(extendedViewport.X / engineConfig.TargetAspectRatio.Value));
                    if(extendedViewport.Y != nativeScreenHeight)
                    {
                        mContainer = new UeContainer()
                        {
                            DesignArea = new Rectangle(0, (int)((nativeScreenHeight - extendedViewport.Y) * 0.5f), extendedViewport.X, extendedViewport.Y)
                        };
                    }
                }
                mExtendedViewport = extendedViewport;
                mVirtualResolution = new Point(nativeScreenWidth, nativeScreenHeight);
                // Window, virtual resolution and screen all take the native size here;
                // SetScreenResolution then sets the container's DesignArea again, centred in the
                // window.
                SetWindowResolution(nativeScreenWidth, nativeScreenHeight, engineConfig.IsFullScreen);
                SetScreenResolution(nativeScreenWidth, nativeScreenHeight);
            }
            else
            {
                // The window size is applied first because SetScreenResolution centres the screen
                // area using WindowResolution.
                SetWindowResolution(engineConfig.WindowResolution.X, engineConfig.WindowResolution.Y, engineConfig.IsFullScreen);
                if (engineConfig.ExtendedViewportDimensions != null)
                {
                    // A configured extended viewport wins; otherwise the scene works at the
                    // virtual resolution.
                    mExtendedViewport = engineConfig.ExtendedViewportDimensions.Value;
                }
                else
                {
                    mExtendedViewport = engineConfig.VirtualScreenResolution;
                }
                mVirtualResolution = engineConfig.VirtualScreenResolution;
                mContainer = engineConfig.Container;
                SetScreenResolution(engineConfig.ScreenResolution.X, engineConfig.ScreenResolution.Y);
            }

            //Common Resources need to be loaded after setting window resolution correctly
            LoadCommonResources();
            //Start other components
            StartComponents(engineConfig.ScreenManagerFont);
            mPhysicsManager.Initialize(game);

            // Scene to draw and update objects
            mSceneManager = new UeSceneManager(mExtendedViewport,engineConfig.NumberOfLayers>0?engineConfig.NumberOfLayers:1);
            mSceneManager.PhysicsDiagnostics = engineConfig.EnablePhysicsDiagnostics;
            mSceneManager.CCDEnabled = engineConfig.CCDEnabled;

            mOnDeactivateAction = engineConfig.OnGameDeactivated;

            // Boot groups get ids from 1000 + index and are requested at once; queued groups get
            // ids from 2000 + index and are only registered, left for later loading. The engine's
            // own group uses id 1.
            if (engineConfig.ResourceGroupsToLoadOnBoot != null)
            {
                ResourceGroupToLoadIds = new string[engineConfig.ResourceGroupsToLoadOnBoot.Length];
                for (int i = 0; i < engineConfig.ResourceGroupsToLoadOnBoot.Length; i++)
                {
                    ResourceGroupToLoadIds[i] = mResourceManager.AddGroupToRoot(1000 + i, engineConfig.ResourceGroupsToLoadOnBoot[i]);
                    mResourceManager.LoadRequest(ResourceGroupToLoadIds[i]);
                }
            }
            if (engineConfig.ResourceGroupsToPutOnQueue != null)
            {
                ResourceGroupOnQueueIds = new string[engineConfig.ResourceGroupsToPutOnQueue.Length];
                for (int i = 0; i < engineConfig.ResourceGroupsToPutOnQueue.Length; i++)
                {
                    ResourceGroupOnQueueIds[i] = mResourceManager.AddGroupToRoot(2000 + i, engineConfig.ResourceGroupsToPutOnQueue[i]);
                }
            }
            // Created here, so AddPostProcessor works only after StartEngine.
            mPostProcessors = new List<PostProcessor>();
            if(mContainer != null)
            {
                mContainer.Initialize();
            }
            // Render targets match the virtual resolution, not the window; the container later
            // draws them into the window.
            mRenderTargetManager = new UeRenderTargetManager(mVirtualResolution.X, mVirtualResolution.Y);

            mEngineStarted = true;
        }

        /// <summary>
        /// Pausing only stops scene and container updates in Update; components still update and
        /// Draw still renders.
        /// </summary>
        public void Pause()
        {
            mPaused = true;
        }

        public void Resume()
        {
            mPaused = false;

        }

        /// <summary>
        /// Console handler for CRASHTEST; it ignores its arguments, disposes the resource manager
        /// and then throws.
        /// </summary>
        private void CrashTest(string cmd, string[] param, Components.Console console)
        {
            mResourceManager.Dispose();
            throw new Exception("Crash Test");

        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        public void LoadContent()
        {

        }

        /// <summary>
        /// Console hide and show events switch game input back on and off; SetInputEnabled writes
        /// the same flag, so the last writer wins.
        /// </summary>
        void ConsoleDeactivated(object sender, EventArgs e)
        {
            isInputEnabled = true;
        }

        void ConsoleActivated(object sender, EventArgs e)
        {
            isInputEnabled = false;
        }
        /// <summary>
        /// Start components list.
        /// </summary>
        /// <param name="screenManagerFont">Font used by the ScreenManager.</param>
        private void StartComponents(string screenManagerFont)
        {
            // UpdateOrder and DrawOrder are set on each component, but the engine's own Update and
            // Draw loops walk Components in insertion order.
            mScreenManager = new UeScreenManager(game, screenManagerFont)
            {
                UpdateOrder = 1,
                DrawOrder = 1
            };
            Components.Add(mScreenManager);
            // The frame counter exists only when enabled in the configuration; otherwise
            // GetFrameRateCounter returns null.
            if(mEnableFrameCounter)
            {
                mFrameRateCounter = new FrameRateCounter(game)
                {
                    UpdateOrder = 1002,
                    DrawOrder = 1002
                };
                Components.Add(mFrameRateCounter);
            }
            // F1 opens the console; game input is off while it is shown. The console is also a
            // game service, so each plane's physics system can register its own command.
            var console = new XboxWinConsole(game);
            console.onShow += ConsoleActivated;
            console.onHide += ConsoleDeactivated;
            console.AddCommand("CRASHTEST", "Disposes the resource manager and throws", CrashTest);
            game.Services.AddService(typeof(Components.Console), console);
            Components.Add(console);
            // Every component is initialized once here, after all of them have been added;
            // components added later through AddComponent are not initialized by this loop.
            foreach (GameComponent gameComponent in this.Components)
            {
                gameComponent.Initialize();
            }
        }

        /// <summary>
        /// The post processor is enabled and loads its content at once, and from then on Draw runs
        /// it each frame in the order added.
        /// </summary>
        public void AddPostProcessor(PostProcessor postProcessor)
        {
            mPostProcessors.Add(postProcessor);
            postProcessor.Enabled = true;
            postProcessor.LoadContent();
        }

        public void UseAvatars()
        {
            mUsingAvatars = true;
        }

        private void DelayedStart()
        {
        }

        private void OnPause()
        {
        }
        #region Accessors

        public Viewport GetGraphicsViewPort()
        {
            return game.GraphicsDevice.Viewport;
        }

        public GraphicsDevice GetGraphicsDevice()
        {
            return game.GraphicsDevice;
        }

        public GraphicsDeviceManager GetGraphicsDeviceManager()
        {
            return mGraphicsDeviceManager;
        }

        public GameWindow GetGameWindow()
        {
            return game.Window;
        }

        public ResourceManager GetResourceManager()
        {
            return mResourceManager;
        }

        public AlignedSpriteBatch GetSpriteBatch()
        {
            return spriteBatch;
        }

        public ContentManager GetDebugContentManager()
        {
            return mGameContent;
        }

        public UeContainer Container
        {
            get { return mContainer; }
        }


        public Logger GetLogger()
        {
            return logger;
        }
        public void SetViewPort(Viewport viewport)
        {
            game.GraphicsDevice.Viewport = viewport;
        }

        public PhysicsManager GetPhysicsManager()
        {
            return mPhysicsManager;
        }

        public UeScreenManager GetScreenManager()
        {
            return mScreenManager;
        }

        public UeGameScreen GetGamePlayScreen()
        {
            return gamePlayScreen;
        }

        /// <summary>
        /// Stored for other engine code to read through GetGamePlayScreen; the engine itself does
        /// not update or draw it.
        /// </summary>
        public void SetGamePlayScreen(UeGameScreen screen)
        {
            gamePlayScreen = screen;
        }

        public bool GetInputEnabled()
        {
            return isInputEnabled;
        }

        public void SetInputEnabled(bool enabled)
        {
            isInputEnabled = enabled;
        }

        public Game GetGame()
        {
            return game;
        }

        public HeadUpDisplay GetHud()
        {
            return hud;
        }

        public UeSceneManager GetSceneManager()
        {
            return mSceneManager;
        }

        public FrameRateCounter GetFrameRateCounter()
        {
            return mFrameRateCounter;
        }
        #endregion

        /// <summary>
        /// Need to load the fonts, textures and shaders at this time, creates a resource group and waits until is done
        /// Fonts
        /// Textures
        /// Shaders
        /// </summary>
        private void LoadCommonResources()
        {
            // Each id string is a key and a content path joined by '|', and resourceTypes is
            // matched to it by index, so both lists must keep the same length and order.
            List<string> resourceIds = new List<string>()
                                        {
                                            "consoleFont|UeFonts/Console",
                                            "consoleXboxFont|UeFonts/ConsoleXbox",
                                            "gameFont|UeFonts/gamefont",
                                            "menuFont|UeFonts\\menufont",
                                            "blankTexture|UeTextures\\blank",
                                            "menuBackgroundTexture|UeTextures\\background",
                                            "menuGradient|UeTextures\\gradient",
                                            "diagnosticFont|UeFonts\\diagnosticFont",
                                            "planeRendererEffect|UeShaders\\PlaneRendererEffect"
                                        };
            List<Type> resourceTypes = new List<Type>()
                                        {
                                            typeof (SpriteFont),
                                            typeof (SpriteFont),
                                            typeof (SpriteFont),
                                            typeof (SpriteFont),
                                            typeof (Texture2D),
                                            typeof (Texture2D),
                                            typeof (Texture2D),
                                            typeof (SpriteFont),
                                            typeof (Effect)
                                        };
            Request engineRequest = new Request(resourceIds, resourceTypes);
            //Create Resource groups
            mEngineResources = new ResourceGroup(engineRequest, OnEngineResourcesLoaded, mSignalEvent);
            // Group id 1 is kept for these engine resources.
            String idGroup = mResourceManager.AddGroupToRoot(1, mEngineResources);
            // Loaded on this (the UI) thread: MonoGame creates textures on the UI thread only, so
            // a worker load would wait for this thread while it waits below.
            mEngineResources.LoadGroup(idGroup);
            // Blocks until the group signals mSignalEvent, so StartEngine continues only after the
            // common resources are ready.
            mSignalEvent.WaitOne(); //We wait here for the group to finish to continue
            GetLogger().LogInfo("LoadCommonResources Event passed");
        }

        private void OnEngineResourcesLoaded(ResourceGroup group)
        {
            GetLogger().LogInfo("Engine Resources Loaded");
            mResourceManager.DumpResourceTree();
        }
        /// <summary>
        /// Does nothing before StartEngine finishes.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if(mEngineStarted)
            {
                // The scene renders into the buffer output target; each enabled post processor
                // then reads the buffer input target and writes the output one, in list order, and
                // which texture each call returns is up to UeRenderTargetManager.
                mSceneManager.Draw(gameTime,mRenderTargetManager.GetBufferOutputRenderTarget());
                for(int i =0; i<mPostProcessors.Count;i++)
                {
                    if(mPostProcessors[i].Enabled)
                    {
                        mPostProcessors[i].Draw(gameTime, mRenderTargetManager.GetBufferInputRenderTarget(),mRenderTargetManager.GetBufferOutputRenderTarget());
                    }
                }
                // Only enabled DrawableGameComponents that are also Visible are drawn, still into
                // whatever render target is active.
                foreach (GameComponent component in Components)
                {
                    if (component.Enabled && component is DrawableGameComponent)
                    {
                        DrawableGameComponent drawable = component as DrawableGameComponent;
                        if (drawable.Visible)
                        {
                            drawable.Draw(gameTime);
                        }
                    }
                }
                // Switching back to the back buffer before the container draws lets the container
                // show the buffer input target on screen.
                mGraphicsDeviceManager.GraphicsDevice.SetRenderTarget(null);
                if (Container!=null)
                {
                    Container.Draw(spriteBatch,new RenderTarget2D[]{ mRenderTargetManager.GetBufferInputRenderTarget() },gameTime);
                }
            }

        }
        public void Update(GameTime gameTime)
        {
            // While paused the scene and container freeze, but components such as the console keep
            // updating.
            if (!mPaused)
            {
                mSceneManager.Update(gameTime);
                if (Container != null)
                {
                    Container.Update(gameTime);
                }
            }

            foreach(GameComponent gameComponent in Components)
            {
                if (gameComponent.Enabled) 
                    gameComponent.Update(gameTime);
            }

        }

        /// <summary>
        /// <see cref="IDisposable"/>
        /// Releases all resource used by this object.
        /// </summary>
        public void Dispose()
        {
            // Uses fields set by StartEngine. The resource manager and logger are closed first,
            // then post processors unload their content and components are disposed.
            mResourceManager.Dispose();
            logger.FinishLogger();
            foreach (PostProcessor postProcessor in mPostProcessors)
            {
                postProcessor.UnloadContent();
            }
            foreach (GameComponent gameComponent in Components)
            {
                gameComponent.Dispose();
            }
        }

        public void AddComponent(GameComponent component)
        {
            Components.Add(component);
        }
        /// <summary>
        /// Raises OnScreenResolutionChanged only when the new back buffer size differs from the
        /// stored screen resolution.
        /// </summary>
        private void OnGraphicsParametersChanged(Object sender, PreparingDeviceSettingsEventArgs e)
        {
            if (mScreenResolution.X != e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth || mScreenResolution.Y != e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight)
            {
                OnScreenResolutionChanged(this, new ScreenResolutionEventArgs(e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth, e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight));
            }
        }
        /// <summary>
        /// Target frame time is 1 / targetFps seconds: 60 gives about 16.67 ms. A targetFps of zero
        /// gives infinity, for which TimeSpan.FromSeconds throws OverflowException.
        /// </summary>
        public void SetFrameRateFixed(bool vSync, bool isFixedTimeStep, double targetFps)
        {
            mGraphicsDeviceManager.SynchronizeWithVerticalRetrace = vSync;
            game.IsFixedTimeStep = isFixedTimeStep;
            game.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / targetFps);
        }
        /// <summary>
        /// Sets the screen resolution.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        public void SetScreenResolution(int width, int height)
        {
            // Example: a 1280x720 window and a 1024x576 screen give posX = (1280 - 1024) / 2 = 128
            // and posY = (720 - 576) / 2 = 72; integer division drops an odd pixel.
            mScreenResolution = new Point(width, height);
            int posX = (WindowResolution.X - width)/2;
            int posY = (WindowResolution.Y - height) / 2;
            // A container is created if none exists, so after this call mContainer is never null.
            if (mContainer == null)
            {
                mContainer = new UeContainer();
            }
            mContainer.DesignArea = new Rectangle(posX,posY,width,height);
            // The scene manager is checked, but the screen manager is used: during StartEngine the
            // scene manager does not exist yet, so the screen manager's graphics setup is skipped
            // there, while ChangeResolution reaches it.
            if (mSceneManager != null)
            {
                mScreenManager.GraphicsInitialization();
            }
            if(OnScreenResolutionChanged!=null)
            {
                OnScreenResolutionChanged(this, new ScreenResolutionEventArgs(width, height));
            }
        }

        /// <summary>
        /// Sets the size of the window.
        /// </summary>
        /// <param name="width">Width.</param>
        /// <param name="height">Height.</param>
        /// <param name="isFullScreen">If set to <c>true</c> is full screen.</param>
        public void SetWindowResolution(int width, int height, bool isFullScreen)
        {
            // ApplyChanges makes the device take the new back buffer size and fullscreen flag at
            // once; the stored window size is updated afterwards.
            mGraphicsDeviceManager.PreferredBackBufferWidth = width;
            mGraphicsDeviceManager.PreferredBackBufferHeight = height;
            mGraphicsDeviceManager.IsFullScreen = isFullScreen;
            mGraphicsDeviceManager.ApplyChanges();
            mWindowResolution = new Point(width, height);
        }
        public void SetWindowResolution(Point resolution, bool isFullScreen)
        {
            SetWindowResolution(resolution.X, resolution.Y, isFullScreen);
        }

        /// <summary>
        /// Gets the screen resolution.
        /// </summary>
        /// <returns>The screen resolution.</returns>
        public Point GetScreenResolution()
        {
            return mScreenResolution;
        }

        public Point GetExtendedViewportResolution()
        {
            return mExtendedViewport;
        }
        /// <summary>
        /// Generates a unique ID
        /// </summary>
        /// <returns>The unique ID.</returns>
        public long NewId()
        {
            // Returns the current value and then increments it: the first call gives 0, the next
            // 1.
            return mActualId++;
        }

        /// <summary>
        /// Virtual res to scale graphics
        /// </summary>
        /// <returns></returns>
        public Point GetVirtualResolution()
        {
            return mVirtualResolution;
        }
        /// <summary>
        /// Gets a value indicating whether this instance is paused.
        /// </summary>
        /// <value><c>true</c> if this instance is paused; otherwise, <c>false</c>.</value>
        public bool IsPaused()
        {
            return mPaused;
        }
        /// <summary>
        /// Uses the EngineConfig stored by StartEngine and repeats its aspect-ratio step with the
        /// new size: 1280x1024 at 16/9 gives height (int)(1280 / 1.778) = 720 and a container
        /// DesignArea of (0, 152, 1280, 720).
        /// </summary>
        public void ChangeResolution(int width, int height)
        {
            Point extendedViewport = new Point(width, height);
            if (mEngineConfig.TargetAspectRatio != null)
            {
                //If need to resize container rectangle we must set an aspect ratio and a new container rect
                extendedViewport = new Point(extendedViewport.X, (int)(extendedViewport.X / mEngineConfig.TargetAspectRatio.Value));
                if (extendedViewport.Y != height)
                {
                    mContainer = new UeContainer()
                    {
                        DesignArea = new Rectangle(0, (int)((height - extendedViewport.Y) * 0.5f), extendedViewport.X, extendedViewport.Y)
                    };
                }
            }
            mExtendedViewport = extendedViewport;
            mVirtualResolution = new Point(width, height);
            // The current fullscreen setting is kept; only the size changes.
            SetWindowResolution(width, height, mGraphicsDeviceManager.IsFullScreen);
            SetScreenResolution(width, height);
            //We're passing as the viewport the new Extended resolution
            mSceneManager = new UeSceneManager(mExtendedViewport, mEngineConfig.NumberOfLayers > 0 ? mEngineConfig.NumberOfLayers : 1);
            mSceneManager.PhysicsDiagnostics = mEngineConfig.EnablePhysicsDiagnostics;
            mSceneManager.CCDEnabled = mEngineConfig.CCDEnabled;
            if (mContainer != null)
            {
                mContainer.Initialize();
            }
            // Render targets are rebuilt at the new virtual resolution; listeners of
            // OnResolutionChanged receive null event arguments.
            mRenderTargetManager = new UeRenderTargetManager(mVirtualResolution.X, mVirtualResolution.Y);
            if (OnResolutionChanged != null)
            {
                OnResolutionChanged(this, null);
            }
        }

        public event ResolutionChangedHandler OnResolutionChanged;
        public event EventHandler<ScreenResolutionEventArgs> OnScreenResolutionChanged;
        private bool mEnableFrameCounter;

        /// <summary>
        /// Determines if there's some saved state with the specificed screen types
        /// </summary>
        /// <param name="screenType">Screen type.</param>
        /// <returns>true if there's a screen that was registered.</returns>
        public static bool QueryForSavedScreenType(string gameName, Type[] screenType)
        {
            //Load the file
            using (IsolatedStorageFile storageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (storageFile.DirectoryExists(gameName))
                {
                    try
                    {
                        if (storageFile.FileExists(String.Format("{0}\\ScreenList.dat", gameName)))
                        {
                            using (IsolatedStorageFileStream isoStreamm = storageFile.OpenFile(String.Format("{0}\\ScreenList.dat", gameName), FileMode.Open, FileAccess.Read))
                            {
                                using (BinaryReader reader = new BinaryReader(isoStreamm))
                                {
                                    // The stored count is read only to move past it; the loop
                                    // reads names until the stream ends.
                                    int i = reader.ReadInt32();//screenList.Count
                                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                                    {
                                        String name = reader.ReadString();
                                        if (!String.IsNullOrEmpty(name))
                                        {
                                            //Check if the type matches any specified screen type
                                            foreach (Type matchingScreen in screenType)
                                            {
                                                // Type.GetType returns null for a name it cannot
                                                // resolve, and calling Equals on that throws; the
                                                // catch below logs any such exception and returns
                                                // false.
                                                if (Type.GetType(name).Equals(matchingScreen))
                                                {
                                                    return true;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Instance.GetLogger().LogError("QueryForSavedScreenType Exception:  " + e.ToString());
                        return false;
                    }
                }
            }
            //If no saved screen matches, return false
            return false;
        }

    }
}
