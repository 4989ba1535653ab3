// Stand-in for Unity's audio: AudioClip (named placeholders: audio output is a device), AudioSource (records what plays), AudioListener.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        /// <summary>Seconds; placeholder clips last one second.</summary>
        public float length { get; private set; }

        internal static AudioClip Placeholder(string path)
        {
            return new AudioClip { name = System.IO.Path.GetFileName(path), length = 1f };
        }
    }

    public partial class AudioSource : Behaviour
    {
        /// <summary>Host hook: names of the clips started by any source (Play and PlayOneShot), in order; cleared by Host.Reset.</summary>
        public static readonly List<string> played = new List<string>();

        static AudioSource() { Host.Resetting += played.Clear; }

        bool m_playing;
        float m_startTime;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;

        float m_oneShotEnd = -1f;

        /// <summary>True from Play until Stop or deactivation, or until the clip's length has passed (unscaled time) when not looping;
        /// also while a one-shot's length has not passed since PlayOneShot (Stop ends one-shots too).</summary>
        public bool isPlaying
        {
            get { return isActiveAndEnabled && ((m_playing && clip != null && (loop || Time.unscaledTime - m_startTime < clip.length)) || Time.unscaledTime < m_oneShotEnd); }
        }

        public void Play()
        {
            if (clip == null) return;
            m_playing = true;
            m_startTime = Time.unscaledTime;
            played.Add(clip.name);
        }

        public void Stop() { m_playing = false; m_oneShotEnd = -1f; }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            played.Add(clip.name);
            m_oneShotEnd = Mathf.Max(m_oneShotEnd, Time.unscaledTime + clip.length);
        }
    }

    public static partial class AudioListener
    {
        public static float volume = 1f;

        static AudioListener() { Host.Resetting += delegate { volume = 1f; }; }
    }
}
