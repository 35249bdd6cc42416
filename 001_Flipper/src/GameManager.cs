using System;
using System.Collections.Generic;
using AsyncResourceManager;
using Flipper.GameObjects.Characters;
using Flipper.HelperTypes;
using Flipper.LevelLoading;
using Flipper.Localization;
using Flipper.PostProcessing.Bloom;
using Flipper.PostProcessing.ColorCorrection;
using Flipper.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using UnleashedEngine2D;

namespace Flipper
{
    /// <summary>
    /// Game-wide state: the level being played, its player, music and ambient sound, gravity and
    /// post-processing. Created eagerly, since Main uses it before the engine exists.
    /// </summary>
    public sealed class GameManager
    {
        private static readonly GameManager instance = new GameManager();

        /// <summary>
        /// The menus play this list: soundtrackSong1 is the main title.
        /// </summary>
        private static readonly List<int> MenuPlayList = new List<int> { 1 };

        private volatile bool mRequiredResourcesAlreadyLoaded;
        private List<int> mPlayList;
        private int mPlayListIndex;
        private bool mPlayListChanged;
        private int mAmbientSfx = -1;
        private SoundEffectInstance mAmbientInstance;
        private ColorCorrection mColorCorrection;

        public static GameManager Instance
        {
            get { return instance; }
        }

        private GameManager()
        {
        }

        public bool RequiredResourcesAlreadyLoaded
        {
            get { return mRequiredResourcesAlreadyLoaded; }
        }

        public LevelSettings LevelSettings { get; private set; }
        public FlipperGameScreen CurrentGamePlayScreen { get; set; }
        public ControllableChar PlayerChar { get; set; }
        public bool InEditor { get; set; }

        /// <summary>
        /// This program has no level editor.
        /// </summary>
        public bool RunningEditor
        {
            get { return false; }
        }

        public bool IsGameOver { get; set; }

        /// <summary>
        /// Set by the last GameOver call; a game over that ends the level is not counted as a death.
        /// </summary>
        public bool IsLevelEnded { get; private set; }

        public string LastKillerName { get; private set; }
        public bool PlayingMusic { get; set; }
        public bool ErrorPlayingMusic { get; private set; }
        public BloomComponent BloomEffect { get; private set; }

        public event EventHandler<GravityEventArgs> OnGravityChanged;

        /// <summary>
        /// Callback of the boot resource group, run on the resource thread.
        /// </summary>
        public void OnRequiredResourcesLoaded(ResourceGroup group)
        {
            LevelSettings = new LevelSettings();
            LocalizationManager.Instance.Initialize();
            mRequiredResourcesAlreadyLoaded = true;
        }

        public void EnteredMenu()
        {
            CurrentSoundtrackPlayList = MenuPlayList;
            CurrentAmbientSoundEffect = -1;
        }

        /// <summary>
        /// Soundtrack numbers N of the songs soundtrackSongN, played in turn; null means silence.
        /// </summary>
        public List<int> CurrentSoundtrackPlayList
        {
            get { return mPlayList; }
            set
            {
                if (value == mPlayList)
                {
                    return;
                }
                mPlayList = value;
                mPlayListIndex = 0;
                mPlayListChanged = true;
                if (value == null)
                {
                    RunMediaPlayer(MediaPlayer.Stop);
                }
            }
        }

        /// <summary>
        /// Number N of the looped ambient sound ambientSfxN; -1 means none.
        /// </summary>
        public int CurrentAmbientSoundEffect
        {
            get { return mAmbientSfx; }
            set
            {
                if (value == mAmbientSfx)
                {
                    return;
                }
                mAmbientSfx = value;
                if (mAmbientInstance != null)
                {
                    mAmbientInstance.Dispose();
                    mAmbientInstance = null;
                }
                if (value > 0)
                {
                    mAmbientInstance = UnleashedEngine.Instance.GetResourceManager().GetResource<SoundEffect>("ambientSfx" + value).CreateInstance();
                    mAmbientInstance.IsLooped = true;
                    mAmbientInstance.Volume = SaveManager.Instance.SavedSettings.SfxVolume;
                    mAmbientInstance.Play();
                }
            }
        }

        /// <summary>
        /// Starts the next song of the playlist when the list changed or the last song ended.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!PlayingMusic || ErrorPlayingMusic || !mRequiredResourcesAlreadyLoaded ||
                !mPlayListChanged && MediaPlayer.State != MediaState.Stopped)
            {
                return;
            }
            mPlayListChanged = false;
            RunMediaPlayer(() =>
            {
                if (mPlayList == null || mPlayList.Count == 0)
                {
                    MediaPlayer.Stop();
                    return;
                }
                MediaPlayer.Volume = SaveManager.Instance.SavedSettings.MusicVolume;
                MediaPlayer.Play(UnleashedEngine.Instance.GetResourceManager().GetResource<Song>("soundtrackSong" + mPlayList[mPlayListIndex++ % mPlayList.Count]));
            });
        }

        private void RunMediaPlayer(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                ErrorPlayingMusic = true;
            }
        }

        public void PlaySfx(SoundEffect soundEffect)
        {
            soundEffect.Play(SaveManager.Instance.SavedSettings.SfxVolume, 0f, 0f);
        }

        /// <summary>
        /// Gameplay draw hook; the effects draw themselves as engine post-processors.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Adds colour correction and bloom once (the engine enables them), then sets the level's
        /// ramp (SPBluRamp when none).
        /// </summary>
        public void EnableEffects(string colorRamp)
        {
            if (mColorCorrection == null)
            {
                mColorCorrection = new ColorCorrection(UnleashedEngine.Instance.GetGame());
                UnleashedEngine.Instance.AddPostProcessor(mColorCorrection);
                BloomEffect = new BloomComponent(UnleashedEngine.Instance.GetGame());
                UnleashedEngine.Instance.AddPostProcessor(BloomEffect);
            }
            mColorCorrection.ColorRamp = UnleashedEngine.Instance.GetResourceManager().GetResource<Texture2D>(colorRamp ?? "SPBluRamp");
        }

        /// <summary>
        /// Kills the player. A game over that ends the level is not counted as a death nor
        /// restarted by the game screen: the game-over screen offers a restart or the main menu.
        /// </summary>
        public void GameOver(string killerName, bool levelEnded)
        {
            LastKillerName = killerName;
            IsLevelEnded = levelEnded;
            PlayerChar.Die();
            if (levelEnded)
            {
                CurrentGamePlayScreen.ScreenManager.AddScreen(new GameOverScreen(), null);
            }
        }

        public void LevelFinished()
        {
            CurrentGamePlayScreen.LevelFinished();
        }

        public Vector2 CurrentGravity
        {
            get { return UnleashedEngine.Instance.GetSceneManager().Gravity; }
        }

        public void ChangeGravity(Vector2 newGravity)
        {
            var args = new GravityEventArgs { OldGravity = CurrentGravity, NewGravity = newGravity };
            UnleashedEngine.Instance.GetSceneManager().Gravity = newGravity;
            if (OnGravityChanged != null)
            {
                OnGravityChanged(this, args);
            }
        }

        public void InvertGravity()
        {
            ChangeGravity(CurrentGravity * new Vector2(1, -1));
        }

        /// <summary>
        /// Back to the scene's default gravity.
        /// </summary>
        public void ResetGravity()
        {
            ChangeGravity(new Vector2(0, 9.8f));
        }
    }
}
