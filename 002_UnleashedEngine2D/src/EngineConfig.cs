/*
 * Plain settings the game fills in and hands to the engine; only ClearColor (black) and
 * TargetFrameRate (60) have defaults. Alongside sit event arguments carrying a width and height,
 * and a handler delegate for resolution changes.
 */
using System;
using AsyncResourceManager;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.GameScene.MultiplePlaneSystem;
using UnleashedEngine2D.ScreenManager;

namespace UnleashedEngine2D
{
    /// <summary>
    /// Everything the game hands the engine when it runs it.
    /// </summary>
    public class EngineConfig
    {
        public string GameName;
        public Color ClearColor = Color.Black;
        public UeContainer Container;
        public bool EnableFrameRateCounter;
        public bool IsMouseVisible;
        public UeSplashScreen[] SplashScreens;
        public ScreensConfig ScreensConfiguration;
        public bool VSync;
        public bool IsFixedTimeStep;
        public double TargetFrameRate = 60;
        public bool UseNativeResolution;
        public float? TargetAspectRatio;
        public bool IsFullScreen;
        public Point WindowResolution;
        public Point? ExtendedViewportDimensions;
        public Point VirtualScreenResolution;
        public Point ScreenResolution;
        public string ScreenManagerFont;
        public int NumberOfLayers;
        public bool EnablePhysicsDiagnostics;
        public bool CCDEnabled;
        public Action OnGameDeactivated;
        public ResourceGroup[] ResourceGroupsToLoadOnBoot;
        public ResourceGroup[] ResourceGroupsToPutOnQueue;
    }

    public class ScreenResolutionEventArgs : EventArgs
    {
        /// <summary>
        /// Width and Height are set once here and are read-only from outside.
        /// </summary>
        public ScreenResolutionEventArgs(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    /// <summary>
    /// The handler takes plain EventArgs, so to read Width and Height it has to cast e to
    /// ScreenResolutionEventArgs.
    /// </summary>
    public delegate void ResolutionChangedHandler(object sender, EventArgs e);
}
