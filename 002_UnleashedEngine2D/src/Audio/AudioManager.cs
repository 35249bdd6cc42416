using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using UnleashedEngine2D.Cameras;

namespace UnleashedEngine2D.Audio
{
    /// <summary>
    /// Audio Components to manage 3D Cues
    /// </summary>
    public class AudioManager : GameComponent
    {
        /// <summary>
        /// Encapsulates all the elements for a 3D cue
        /// </summary>
        public class Cue3D
        {
            public Cue Cue;
            public IAudioEmitter Emitter;
        }

        /// <summary>
        /// Cues whose 3D position is refreshed every Update; a cue leaves this list when it stops
        /// or when StopCue is called.
        /// </summary>
        readonly List<Cue3D> activeCues = new List<Cue3D>();               // Cues to be updated regarding 3d Positions
        /// <summary>
        /// Cue3D wrappers are reused from here so playing a cue does not allocate a new wrapper
        /// each time; the Cue inside is always replaced.
        /// </summary>
        readonly Stack<Cue3D> cuePool = new Stack<Cue3D>();                 //Stack of Cues also for 3d Audio
        /// <summary>
        /// One shared emitter is refilled from each cue's IAudioEmitter before Apply3D, so it holds
        /// only the last cue's values.
        /// </summary>
        readonly AudioEmitter emitter = new AudioEmitter();                 //Reference Audio Emmiter
        readonly AudioListener listener = new AudioListener();              //Reference Audio Listener
        AudioEngine audioEngine;                                            //Current Audio Engine
        UeCamera camera;                                                    //Current Camera
        SoundBank soundBank;                                                //Current Sound Bank
        WaveBank waveBank;                                                  //Current Wave Bank

        /// <summary>
        /// Gets the audio listener.
        /// </summary>
        /// <value>The listener.</value>
        public AudioListener Listener
        {
            get { return listener; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="T:UnleashedEngine2D.Audio.AudioManager"/> class.
        /// </summary>
        /// <param name="game">Game.</param>
        public AudioManager(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public override void Initialize()
        {
            audioEngine = new AudioEngine("Content\\\\Audio\\\\audio.xgs");
            waveBank = new WaveBank(audioEngine, "Content\\\\Audio\\\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\\\Audio\\\\Sound Bank.xsb");
            // Initialize always throws after the banks load, so this component cannot be
            // initialized as it stands.
            throw new NotImplementedException("We need to look to this again");
        }
        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="T:Microsoft.Xna.Framework.GameComponent"/> is reclaimed by garbage collection.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs even if a bank's Dispose throws; the banks are null here if
            // Initialize never ran.
            try
            {
                if (disposing)
                {
                    soundBank.Dispose();
                    waveBank.Dispose();
                    audioEngine.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// Update this instance.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            int index = 0;
            // The listener follows the camera, so camera must be set before the first Update or
            // this throws.
            listener.Position = camera.Position;
            listener.Forward = camera.Forward;
            listener.Up = camera.Up;
            listener.Velocity = camera.Velocity;

            // Index moves forward only when the cue is kept, because RemoveAt shifts the next cue
            // into the current slot.
            while (index < activeCues.Count)
            {
                Cue3D cue = activeCues[index];

                // A stopped cue is disposed and its wrapper pooled; the wrapper still holds the
                // disposed Cue and its emitter until it is reused.
                if (cue.Cue.IsStopped)
                {
                    cue.Cue.Dispose();                                  // Releases the memory
                    cuePool.Push(cue);                                  // Send to the pool
                    activeCues.RemoveAt(index);                         // Remove from the active Queue
                }
                else
                {
                    Apply3D(cue);
                    index++;
                }
            }

            // The audio engine is updated after the 3D values are applied, so new positions take
            // effect this frame.
            audioEngine.Update();
            base.Update(gameTime);
        }
        /// <summary>
        /// Plays a 3d cue.
        /// </summary>
        /// <returns>The Cue3d Object.</returns>
        /// <param name="cueName">Name of the 3d cue. (defined on the xact project)   </param>
        /// <param name="emitter">Emitter some object that emits a sound from a position</param>
        public Cue3D Play3DCue(string cueName, IAudioEmitter emitter)
        {
            Cue3D cue;
            if (cuePool.Count > 0)
            {
                cue = cuePool.Pop();
            }
            else
            {
                cue = new Cue3D();
            }
            // GetCue returns a new Cue each call, so a pooled wrapper never replays an old cue.
            cue.Cue = soundBank.GetCue(cueName);
            cue.Emitter = emitter;

            // 3D settings are applied before Play so the cue starts at the emitter position
            // instead of jumping there after one frame.
            Apply3D(cue);

            cue.Cue.Play();

            activeCues.Add(cue);
            return cue;
        }
        /// <summary>
        /// Play a 3D cue with an specific volume 
        /// </summary>
        /// <returns>The Cue3d Object.</returns>
        /// <param name="cueName">Name of the 3d cue. (defined on the xact project) </param>
        /// <param name="emitter">Emitter some object that emits a sound from a position</param>
        /// <param name="volume">Volume as a XACT variable of the cure.</param>
        public Cue3D Play3DCue(string cueName, IAudioEmitter emitter,int volume)
        {
            Cue3D cue;
            if (cuePool.Count > 0)
            {
                cue = cuePool.Pop();
            }
            else
            {
                cue = new Cue3D();
            }
            cue.Cue = soundBank.GetCue(cueName);
            // Volume is set as the XACT cue variable "Volume", so the cue must declare that
            // variable in the XACT project.
            cue.Cue.SetVariable("Volume",volume);
            cue.Emitter = emitter;

            Apply3D(cue);

            cue.Cue.Play();

            activeCues.Add(cue);
            return cue;
        }
        /// <summary>
        /// Stops a cue as authored
        /// </summary>
        /// <param name="cue">Cue.</param>
        public void StopCue(Cue3D cue)
        {
            // Stopping as authored lets the cue fade or release as designed; the Cue is not
            // disposed here and the wrapper is not returned to the pool.
            if (cue.Cue.IsPlaying)
                cue.Cue.Stop(AudioStopOptions.AsAuthored);
            // The cue leaves the active list here, so Update will not dispose or pool it later.
            if (activeCues.Contains(cue))
                activeCues.Remove(cue);
        }
        /// <summary>
        /// Applies the settings and apply 3D sound positioning.
        /// </summary>
        /// <param name="cue3D">Cue3d.</param>
        void Apply3D(Cue3D cue3D)
        {
            emitter.Position = cue3D.Emitter.Position;
            emitter.Forward = cue3D.Emitter.Forward;
            emitter.Up = cue3D.Emitter.Up;
            emitter.Velocity = cue3D.Emitter.Velocity;

            cue3D.Cue.Apply3D(listener, emitter);
        }

        /// <summary>
        /// Stops all cues.
        /// </summary>
        public void StopAllCue()
        {
            // Walks backwards because StopCue removes each entry from activeCues while looping.
            for (int i = activeCues.Count - 1; i >= 0; i--)
            {
                StopCue(activeCues[i]);
            }
        }
    }
}
