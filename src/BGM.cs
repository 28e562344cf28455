/*
 * Keeps one background-music player alive across scene loads and offers static calls to wind it
 * down and bring it back. Awake keeps the first instance and destroys later copies. Start loops
 * the clip. SlowStopBGM runs FadeOut, which lowers pitch to zero and then pauses. SlowStartBGM
 * resumes and runs FadeIn, which raises volume from zero to the stored target. Both call StopFade
 * first, so only one fade coroutine runs at a time.
 */
using UnityEngine;
using System.Collections;

public class BGM : MonoBehaviour
{
    // 单例实例
    public static BGM instance;
    
    [Header("BGM设置")]
    public AudioSource audioSource;
    public AudioClip bgmClip;
    
    [Header("渐变设置")]
    [Tooltip("音量渐变持续时间（秒）")]
    public float fadeDuration = 1f;
    [Tooltip("目标音量（0-1）")]
    [Range(0f, 1f)]
    public float targetVolume = 1f;
    
    private Coroutine fadeCoroutine;
    /// <summary>
    /// Volume that FadeIn ends at. It starts as targetVolume in Awake and afterwards changes only
    /// through SetTargetVolume, clamped to 0..1.
    /// </summary>
    private float originalVolume;
    
    void Awake()
    {
        // 实现单例模式
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            
            originalVolume = targetVolume;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        if (audioSource != null && bgmClip != null)
        {
            audioSource.clip = bgmClip;
            audioSource.loop = true;
        }
        
        // Play runs even when the clip was not assigned.
        if (audioSource != null)
            audioSource.Play();
    }
    
    /// <summary>
    /// 慢慢停止BGM播放（降低音调）
    /// </summary>
    public static void SlowStopBGM()
    {
        if (instance != null && instance.audioSource != null)
        {
            // Only a playing source is faded out. Once FadeOut has paused it, this returns early
            // until SlowStartBGM resumes it.
            if (!instance.audioSource.isPlaying)
                return;
                
            instance.StopFade();
            instance.fadeCoroutine = instance.StartCoroutine(instance.FadeOut());
        }
    }
    
    /// <summary>
    /// 慢慢开始BGM播放（提高音量到原始大小）
    /// </summary>
    public static void SlowStartBGM()
    {
        if (instance != null && instance.audioSource != null)
        {
            // This returns while the source is still playing, and that includes the whole of a
            // running FadeOut, because the pause only comes at its end.
            if (instance.audioSource.isPlaying)
                return;
                
            instance.StopFade();
            if (!instance.audioSource.isPlaying)
                instance.audioSource.Play();
            instance.fadeCoroutine = instance.StartCoroutine(instance.FadeIn());
        }
    }
    
    private void StopFade()
    {
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }
    }
    
    private IEnumerator FadeOut()
    {
        float startPitch = audioSource.pitch;
        float elapsedTime = 0f;
        
        // A fadeDuration of zero skips the loop and goes straight to the final pitch. Mathf.Lerp
        // clamps t, so an overshoot on the last frame (elapsed 1.02 of 1 s) still gives pitch 0.
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.unscaledDeltaTime; // 使用unscaledDeltaTime确保停止时仍能工作
            float t = elapsedTime / fadeDuration;
            audioSource.pitch = Mathf.Lerp(startPitch, 0, t);
            yield return null;
        }
        
        audioSource.pitch = 0;
        audioSource.Pause();
        fadeCoroutine = null;
    }
    
    private IEnumerator FadeIn()
    {
        // FadeIn resets pitch to 1 because FadeOut left it at 0, and it starts from silence
        // whatever the current volume is.
        float startVolume = 0f;
        audioSource.volume = startVolume;
        audioSource.pitch = 1;
        
        float elapsedTime = 0f;
        
        if (!audioSource.isPlaying)
            audioSource.Play();
        
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.unscaledDeltaTime;
            float t = elapsedTime / fadeDuration;
            // Read each frame, so SetTargetVolume during the fade changes where it ends.
            audioSource.volume = Mathf.Lerp(startVolume, originalVolume, t);
            yield return null;
        }
        
        audioSource.volume = originalVolume;
        fadeCoroutine = null;
    }
    
    /// <summary>
    /// 设置BGM的目标音量（原始音量）
    /// </summary>
    public static void SetTargetVolume(float volume)
    {
        if (instance != null)
        {
            instance.originalVolume = Mathf.Clamp01(volume);
            // While a fade runs on a playing source, the fade controls the volume. Otherwise the
            // new value applies at once.
            if (instance.audioSource != null && (!instance.audioSource.isPlaying || instance.fadeCoroutine == null))
            {
                instance.audioSource.volume = instance.originalVolume;
            }
        }
    }
    
    /// <summary>
    /// 设置渐变持续时间
    /// </summary>
    public static void SetFadeDuration(float duration)
    {
        if (instance != null)
        {
            // Floors the duration at 0.1 s, so 0 or -2 becomes 0.1.
            instance.fadeDuration = Mathf.Max(0.1f, duration);
        }
    }
}
