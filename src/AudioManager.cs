/*
 * Plays sound through AudioSources added to one object that survives scene loads. There is one
 * source for background music, one shared source for one-shot effects, and one more per resource
 * path for voice or looping sounds. Instance creates that object on first use when none exists,
 * and Awake records whichever instance woke last. Clips are loaded from Resources by path, and a
 * path that loads nothing is ignored. A per-path sound can fade in over half a second;
 * StopMusicByPath kills that fade before stopping the source.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

//名称	AudioManager
//描述	背景音乐、配音（按路径）和音效的播放，跨场景保留
public class AudioManager : MonoBehaviour
{
    private static AudioManager m_Instance;

    public static AudioManager Instance
    {
        get
        {
            if (m_Instance == null)
            {
                GameObject go = new GameObject("AudioManager");
                DontDestroyOnLoad(go);
                m_Instance = go.AddComponent<AudioManager>();
            }
            return m_Instance;
        }
    }

    private AudioSource m_bgSource;
    private AudioSource m_effectSource;
    /// <summary>
    /// One source per path, created on the first PlayMusic of that path and reused afterwards; this
    /// class never removes entries.
    /// </summary>
    private Dictionary<string, AudioSource> m_musicSources = new Dictionary<string, AudioSource>();
    /// <summary>
    /// The running fade-in tween for each path. It is kept so that a restart or a stop can kill it
    /// before it keeps raising the volume.
    /// </summary>
    private Dictionary<string, Tween> m_musicFades = new Dictionary<string, Tween>();
    private float m_bgMusicVolume = 1f;

    public float bgMusicVolume
    {
        get
        {
            return m_bgMusicVolume;
        }
        set
        {
            m_bgMusicVolume = value;
            // Applies at once to the playing background music, and PlayBgMusic applies the stored
            // value to each new clip.
            m_bgSource.volume = value;
        }
    }

    void Awake()
    {
        m_Instance = this;
        m_bgSource = gameObject.AddComponent<AudioSource>();
        m_effectSource = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// 播放配音或循环音，每个路径一个音源，可由 StopMusicByPath 停止
    /// </summary>
    public void PlayMusic(string path, float volume = 1f, bool loop = false, bool fadeIn = true)
    {
        AudioClip clip = Resources.Load<AudioClip>(path);
        if (clip == null)
        {
            return;
        }
        AudioSource source;
        if (!m_musicSources.TryGetValue(path, out source))
        {
            source = gameObject.AddComponent<AudioSource>();
            m_musicSources[path] = source;
        }
        // Stops whatever this path was playing and kills its fade first, so replaying the same
        // path restarts it and an old fade can't fight the new volume.
        StopMusicByPath(path);
        source.clip = clip;
        source.loop = loop;
        // With fadeIn the source starts silent and the tween raises it over 0.5 s; for example,
        // volume 0.8 goes from 0 to 0.8.
        source.volume = fadeIn ? 0f : volume;
        source.Play();
        if (fadeIn)
        {
            m_musicFades[path] = DOTween.To(() => source.volume, (v) => source.volume = v, volume, 0.5f);
        }
    }

    public void StopMusicByPath(string path)
    {
        AudioSource source;
        Tween fade;
        if (m_musicFades.TryGetValue(path, out fade))
        {
            fade.Kill();
            m_musicFades.Remove(path);
        }
        if (m_musicSources.TryGetValue(path, out source))
        {
            source.Stop();
        }
    }

    public void PlaySoundEffect(string path, float volume = 1f, float delay = 0f)
    {
        PlaySoundEffect(Resources.Load<AudioClip>(path), volume, delay);
    }

    public void PlaySoundEffect(AudioClip clip, float volume = 1f, float delay = 0f)
    {
        if (clip == null)
        {
            return;
        }
        // A positive delay waits in a coroutine on this object; zero or a negative delay plays at
        // once.
        if (delay > 0)
        {
            StartCoroutine(PlayEffectDelayed(clip, volume, delay));
        }
        else
        {
            // PlayOneShot on the shared source lets several effects overlap without cutting each
            // other off.
            m_effectSource.PlayOneShot(clip, volume);
        }
    }

    IEnumerator PlayEffectDelayed(AudioClip clip, float volume, float delay)
    {
        yield return new WaitForSeconds(delay);
        m_effectSource.PlayOneShot(clip, volume);
    }

    public void PlayBgMusic(AudioClip clip, bool loop = true)
    {
        // The same clip that is already playing is left alone rather than restarted from the
        // beginning.
        if (m_bgSource.clip == clip && m_bgSource.isPlaying)
        {
            return;
        }
        m_bgSource.clip = clip;
        m_bgSource.loop = loop;
        m_bgSource.volume = m_bgMusicVolume;
        m_bgSource.Play();
    }

    public void StopBgMusic()
    {
        m_bgSource.Stop();
    }
}
