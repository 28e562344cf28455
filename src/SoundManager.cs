/*
 * Plays sound effects by Resources path from a pool of AudioSources on its own GameObject. Awake
 * sets the instance and creates initialPoolSize sources. Each Play loads or reuses the clip and
 * takes the first idle source, adding a new one when all are busy, then starts it.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : ManagerBase
{
    public static SoundManager Instance { get; private set; }

    [SerializeField] private int initialPoolSize = 8;
    [SerializeField] private float defaultPitchMin = 0.95f;
    [SerializeField] private float defaultPitchMax = 1.05f;

    private readonly Dictionary<string, AudioClip> clipCache = new Dictionary<string, AudioClip>();
    private readonly List<AudioSource> sources = new List<AudioSource>();

    private void Awake()
    {
        Instance = this;

        for (int i = 0; i < initialPoolSize; i++)
        {
            CreateNewSource();
        }
    }

    public void Play(string clipName)
    {
        Play(clipName, 1f);
    }

    public void Play(string clipName, float volume)
    {
        // By default pitch is picked between 0.95 and 1.05, so each play varies a little.
        Play(clipName, volume, Random.Range(defaultPitchMin, defaultPitchMax));
    }

    public void Play(string clipName, float volume, float pitch)
    {
        AudioClip clip = GetClip(clipName);
        if (clip == null)
            return;

        AudioSource source = GetFreeSource();
        source.clip = clip;
        source.volume = Mathf.Clamp01(volume);
        source.pitch = pitch;
        source.Play();
    }

    AudioClip GetClip(string clipName)
    {
        if (clipCache.TryGetValue(clipName, out AudioClip cached))
        {
            return cached;
        }

        AudioClip loaded = Resources.Load<AudioClip>(clipName);
        // Misses are not cached, so a missing clip is looked up and warned about again on each
        // call.
        if (loaded == null)
        {
            Debug.LogWarning($"[SoundManager] 未找到音频：{clipName}");
            return null;
        }

        clipCache.Add(clipName, loaded);
        return loaded;
    }

    AudioSource GetFreeSource()
    {
        foreach (var source in sources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }

        // The pool only grows: with 8 sources all playing, a ninth sound adds a ninth source that
        // stays.
        return CreateNewSource();
    }

    AudioSource CreateNewSource()
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false;
        sources.Add(source);
        return source;
    }
}
