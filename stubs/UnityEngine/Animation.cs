// Stand-in for Unity's animation types: Animator (records the states played), AnimationEvent, ParticleSystem.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        /// <summary>Host hook: the states passed to Play, in order.</summary>
        public readonly List<string> playedStates = new List<string>();

        /// <summary>Host hook: the last state passed to Play (null before any).</summary>
        public string currentState { get { return playedStates.Count == 0 ? null : playedStates[playedStates.Count - 1]; } }

        public void Play(string stateName) { playedStates.Add(stateName); }
    }

    public partial class AnimationEvent
    {
        public string stringParameter = "";
        public int intParameter;
        public float floatParameter;
    }

    public partial class ParticleSystem : Component
    {
        bool m_playing;

        /// <summary>True from Play until Stop (no particles are simulated).</summary>
        public bool isPlaying { get { return m_playing && gameObject.activeInHierarchy; } }
        public void Play() { m_playing = true; }
        public void Stop() { m_playing = false; }
    }
}
