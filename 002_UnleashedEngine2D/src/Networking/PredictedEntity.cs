/*
 * Keeps a networked entity's simulated state, a smoothed display state and the state the display
 * is blending from. Local entities copy the simulation straight to the display. For remote
 * entities, a packet resets the simulation and reruns the input across the latency. UpdateRemote
 * then blends the display from the old state toward the new one over the following frames.
 */
using System;
using Microsoft.Xna.Framework.Net;
using UnleashedProjectEngine.Gameplay;

namespace UnleashedEngine2D.Networking
{
    public class PredictedEntity<TState, TInput> where TState : struct, IPredictedState<TState, TInput> where TInput : class
    {
        protected TState SimulationState;
        protected TState DisplayState;
        protected TState PreviousState;
        protected TInput PredictionInput;
        private float currentSmoothing;

        public void UpdateLocal(TInput input, ILevel level)
        {
            PredictionInput = input;
            SimulationState.Update(input,level);
            DisplayState = SimulationState;
            PreviousState = SimulationState;
            currentSmoothing = 0;
            
        }

        /// <summary>
        /// Smoothing drops by 1/FramesBetweenPackets on each call. With 4 frames between packets it
        /// goes from the packet's 1 to 0.75, 0.5, 0.25 and then 0, after which the display equals
        /// the simulation.
        /// </summary>
        public void UpdateRemote(ILevel level)
        {
            float smoothingWindow = 1.0f / UnleashedEngine.Instance.FramesBetweenPackets;

            currentSmoothing -= smoothingWindow;

            if (currentSmoothing < 0)
                currentSmoothing = 0;

            SimulationState.Update(PredictionInput,level);

            if (currentSmoothing > 0)
            {
                PreviousState.Update(PredictionInput,level);
                DisplayState.Lerp(ref SimulationState, ref PreviousState, currentSmoothing);
            }
            else
            {
                DisplayState = SimulationState;
            }

        }

        public virtual void WriteNetworkPacket(PacketWriter packet)
        {
            SimulationState.WriteNetworkPacket(packet);
        }

        public virtual void ReadNetworkPacket(PacketReader packet, TInput input, TimeSpan latency, ILevel level)
        {
            PredictionInput = input;

            PreviousState = DisplayState;
            currentSmoothing = 1.0f;

            SimulationState.ReadNetworkPacket(packet);

            // Replays the input in steps of one sixtieth of a second until the remaining latency
            // is shorter than a step. A 40 ms latency gives two updates, and the leftover few
            // milliseconds are dropped.
            for (TimeSpan i = TimeSpan.FromSeconds(1 / 60.0); latency >= i; latency -= i)
            {
                SimulationState.Update(input,level);
            }
        }
    }
}
