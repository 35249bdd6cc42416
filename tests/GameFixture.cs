using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Flipper;
using Flipper.Screens;
using UnleashedEngine2D;
using UnleashedEngine2D.ScreenManager;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>
    /// Starts the program as its users do, through Program.Main, on a thread of its own, once per
    /// test run; test code then runs on the game's thread between frames.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        public static readonly string StorageRoot = Path.Combine(Path.GetTempPath(), "flipper-tests-" + Environment.ProcessId);

        private static readonly MethodInfo sBlockOnUIThread = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("BlockOnUIThread", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Action) }, null);

        private readonly Thread mThread;

        /// <summary>
        /// The screens on top of the screen manager, in the order they came during boot.
        /// </summary>
        public readonly List<Type> BootScreens = new List<Type>();

        [ModuleInitializer]
        internal static void SetStorageRoot()
        {
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", StorageRoot);
        }

        public GameFixture()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            mThread = new Thread(() => main.Invoke(null, new object[] { new string[0] })) { Name = "Game" };
            mThread.Start();
            // Polled from here: MonoGame's thread helper may only be touched once the game's own
            // thread has made the graphics device.
            for (int i = 0; UnleashedEngine.Instance.GetScreenManager() == null; i++)
            {
                if (i > 6000 || !mThread.IsAlive)
                    throw new InvalidOperationException("the engine did not start");
                Thread.Sleep(10);
            }
            WaitUntil(() =>
            {
                UeGameScreen[] screens = UnleashedEngine.Instance.GetScreenManager().GetScreens();
                Type top = screens.Length > 0 ? screens[screens.Length - 1].GetType() : null;
                if (top != null && (BootScreens.Count == 0 || BootScreens[BootScreens.Count - 1] != top))
                    BootScreens.Add(top);
                return top == typeof(MainMenuScreen) && GameManager.Instance.RequiredResourcesAlreadyLoaded;
            }, 120);
        }

        /// <summary>
        /// Runs the action on the game's thread between two frames; an exception comes back here.
        /// </summary>
        public void Do(Action action)
        {
            if (!mThread.IsAlive)
                throw new InvalidOperationException("the game has stopped");
            Exception error = null;
            Task call = Task.Run(() => sBlockOnUIThread.Invoke(null, new object[] { (Action)(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            }) }));
            while (!call.Wait(100))
            {
                if (!mThread.IsAlive)
                    throw new InvalidOperationException("the game has stopped");
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public T Get<T>(Func<T> function)
        {
            T result = default(T);
            Do(() => result = function());
            return result;
        }

        /// <summary>
        /// Checks the condition once a frame until it holds or the time is up.
        /// </summary>
        public bool WaitUntil(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                if (Get(condition))
                    return true;
                Thread.Sleep(5);
            }
            return false;
        }

        /// <summary>
        /// Lets the game run for the given time.
        /// </summary>
        public void Run(double seconds)
        {
            WaitUntil(() => false, seconds);
        }

        public UeGameScreen[] Screens
        {
            get { return Get(() => UnleashedEngine.Instance.GetScreenManager().GetScreens()); }
        }

        public void Dispose()
        {
            if (mThread.IsAlive)
                Do(() => UnleashedEngine.Instance.GetGame().Exit());
            mThread.Join(30000);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
