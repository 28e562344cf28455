/*
 * Checks the single looping background music object and the SoundManager's pooled sources once
 * Level 1 has started. BGM is driven through its static methods and read through BGM.instance.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Job 7: the looping music that outlives scene loads, and the pooled one-shot sounds.</summary>
public class SoundTests : GameTest
{
    [Fact]
    public void OneBgmLoopsAcrossScenesSlowsToAStopAndFadesBackIn()
    {
        Play("Level 1");
        var bgm = Object.FindObjectsOfType<BGM>().Single();
        Assert.Same(BGM.instance, bgm);
        Assert.True(bgm.audioSource.isPlaying && bgm.audioSource.loop);

        // Slow stop lowers the pitch over time: 30 frames in, it is partway down, and after a
        // further second it is 0 and the source has stopped. Slow start resumes play at pitch 1
        // and raises the volume, which is full after a further second.
        BGM.SlowStopBGM();
        Engine.RunFrames(30);
        Assert.InRange(bgm.audioSource.pitch, 0.01f, 0.99f);
        Run("wait 1");
        Assert.Equal(0f, bgm.audioSource.pitch);
        Assert.False(bgm.audioSource.isPlaying);

        BGM.SlowStartBGM();
        Engine.RunFrames(30);
        Assert.True(bgm.audioSource.isPlaying);
        Assert.Equal(1f, bgm.audioSource.pitch);
        Assert.InRange(bgm.audioSource.volume, 0.01f, 0.99f);
        Run("wait 1");
        Assert.Equal(1f, bgm.audioSource.volume);
    }

    [Fact]
    public void TargetVolumeAndFadeDurationAreKeptWithinBounds()
    {
        Play("Level 1");
        // The target volume is capped at 1, and the fade duration is floored at 0.1.
        BGM.SetTargetVolume(1.5f);
        Assert.Equal(1f, BGM.instance.audioSource.volume);
        BGM.SetTargetVolume(0.4f);
        Assert.Equal(0.4f, BGM.instance.audioSource.volume);
        BGM.SetFadeDuration(0f);
        Assert.Equal(0.1f, BGM.instance.fadeDuration);
    }

    [Fact]
    public void SoundManagerPlaysNamedClipsThroughAGrowingPool()
    {
        Play("Level 1");
        var sound = Manager<SoundManager>();
        // Nine overlapping plays of Step need nine sources, one each. Half a second later, Drop
        // plays while the count stays at nine, so it takes a source already in the pool. An
        // unknown name only logs a warning.
        for (int i = 0; i < 9; i++) sound.Play("Step");
        var sources = sound.GetComponentsInChildren<AudioSource>();
        Assert.Equal(9, sources.Length);
        Assert.All(sources, s => Assert.True(s.isPlaying && s.clip.name == "Step"));

        Run("wait 0.5");
        sound.Play("Drop");
        Assert.Equal(9, sound.GetComponentsInChildren<AudioSource>().Length);
        sound.Play("Missing");
        Assert.Contains("Warning: [SoundManager] 未找到音频：Missing", log);
    }
}
