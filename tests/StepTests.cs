/*
 * Plays whole steps of Levels 1 and 2 by pressing Space and waiting, then checks moves, mask use,
 * hazards, winning, losing and moving between scenes. Masks stay on the stack from step to step
 * until a hazard or an edge takes the top one off. Cells come from GridPos, stacks from Views,
 * whose last entry is used next, and loose masks from Board as sorted "mask cell" strings.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Jobs 3, 4 and 5: playing steps, ending a level and moving between levels.</summary>
public class StepTests : GameTest
{
    [Fact]
    public void SpaceMovesThePlayerOneCellByItsTopMask()
    {
        Play("Level 1");
        var hint = Find<spacehint>("SpaceHint");
        bool popped = false;
        // The probe records whether the hint ever grows past 1.05, a brief pop that must settle
        // back to scale one with its space sprite.
        hint.gameObject.AddComponent<Probe>().onUpdate = () => popped |= hint.transform.localScale.x > 1.05f;
        Run("key Space");
        Assert.Equal(new Vector2Int(1, 0), Cell("Player"));
        Assert.Equal(-5, Find<Player>("Player").sortingGroup.sortingOrder);
        Assert.True(popped);
        Assert.Same(hint.spaceHintSprite, hint.spriteRenderer.sprite);
        Near(Vector3.one, hint.transform.localScale);
        // One step logs its seven phases in this order: the player phases, then the other phases,
        // then FinalStep.
        Assert.Equal(new[] { "BeforePlayerStep", "PlayerStep", "AfterPlayerStep", "BeforeOtherStep", "OtherStep", "AfterOtherStep", "FinalStep" },
            log.Where(line => line.EndsWith("Step")).ToArray());
    }

    [Fact]
    public void ASpikeHurtKeepsTheMaskAndASlideRunsToTheEdgeAndLeavesItsMaskReversed()
    {
        // Trace: right moves the player from (0, 0) to (1, 0) and then to (2, 0). The spike there
        // takes right off the top and leaves it on that cell. Next, right_end slides from (2, 0)
        // to (4, 0), where the edge drops it reversed as left_end, leaving only pause.
        Play("Level 1", "drag 1.5 -1 0.5 0.5", "drag 3.5 -1 0.5 0.5", "key Space", "wait 1", "key Space", "wait 1");
        Assert.Equal(new Vector2Int(2, 0), Cell("Player"));
        Assert.Equal(new[] { "right (2, 0)" }, Board());
        Assert.Equal(new[] { Mask.pause, Mask.right_end }, Views("Player"));

        Run("key Space", "wait 1");
        Assert.Equal(new Vector2Int(4, 0), Cell("Player"));
        Assert.Equal(new[] { "left_end (4, 0)", "right (2, 0)" }, Board());
        Assert.Equal(new[] { Mask.pause }, Views("Player"));
    }

    [Fact]
    public void HittingTheEdgeDropsTheTopMaskReversedAndPauseStaysPut()
    {
        Play("Level 1", "drag 4.5 -1 0.5 0.5", "drag 3.5 -1 0.5 0.5");
        // Trace: two right steps reach the spike at (2, 0), which takes right. Two up steps reach
        // (2, 2), and the fifth step hits the edge and drops up reversed as down. After that,
        // pause keeps the player in place.
        for (int i = 0; i < 5; i++) Run("key Space", "wait 1");
        Assert.Equal(new Vector2Int(2, 2), Cell("Player"));
        Assert.Contains("down (2, 2)", Board());
        Assert.Equal(new[] { Mask.pause }, Views("Player"));

        Run("key Space", "wait 1");
        Assert.Equal(new Vector2Int(2, 2), Cell("Player"));
        Assert.Equal(new[] { Mask.pause }, Views("Player"));
    }

    [Fact]
    public void AMaskLyingOnTheBoardIsPickedUpAndUsedNext()
    {
        // Space and the Step button each run one step. By then the right_end lying at (2, 0) has
        // joined the stack as the mask used next and left the board, and it then slides the player
        // to (4, 0).
        Play("Level 2", "drag 0.5 -1 0.5 0.5", "key Space", "wait 1", "button Step", "wait 1");
        Assert.Equal(new[] { Mask.right, Mask.right_end }, Views("Player"));
        Assert.DoesNotContain("right_end (2, 0)", Board());

        Run("key Space", "wait 1");
        Assert.Equal(new Vector2Int(4, 0), Cell("Player"));
    }

    [Fact]
    public void EnvironmentMoversStepInTheirOwnPhaseAndTheLaterOfTwoAimingAtOneCellStaysAndDies()
    {
        Play("Level 2", "drag 3.5 -1 0.5 0.5", "key Space", "wait 1");
        // The log order puts the environment movers in the OtherStep phase, after all player
        // phases. After the first step, Mover 2 is at (3, 2).
        Assert.True(log.IndexOf("OtherStep") < log.IndexOf("MoveGridItem Mover 1 from (0, 2) to (1, 2)"));
        Assert.True(log.IndexOf("AfterPlayerStep") < log.IndexOf("OtherStep"));
        Assert.Equal(new Vector2Int(3, 2), Cell("Mover 2"));

        // In the second step, Mover 1 reaches (2, 2), while Mover 2 stays at (3, 2) and is
        // deactivated. Its right mask is left on that cell, and a particle is shown at the cell
        // centre (3.5, 2.5). The player never leaves (0, 0).
        Run("key Space", "wait 2");
        Assert.Equal(new Vector2Int(2, 2), Cell("Mover 1"));
        Assert.False(Find<Player>("Mover 2").gameObject.activeSelf);
        Assert.Contains("right (3, 2)", Board());
        var particle = Find<Transform>("Particle(Clone)");
        Assert.True(particle.gameObject.activeSelf);
        Near(new Vector3(3.5f, 2.5f, 0f), particle.position);
        Assert.Equal(new Vector2Int(0, 0), Cell("Player"));
    }

    [Fact]
    public void AMoverHurtAndEmptiedInItsOwnStepLetsTheStepEnd()
    {
        Play("Level 2", "drag 3.5 -1 0.5 0.5");
        // SetMask gives each mover a single mask before the step. Even though Mover 2 dies during
        // its own step, the step must still log its end.
        Find<Player>("Mover 1").SetMask(new[] { Mask.right_end });
        Find<Player>("Mover 2").SetMask(new[] { Mask.right });
        Run("key Space", "wait 2");
        Assert.Contains("StepCoroutine End", log);
        Assert.False(Find<Player>("Mover 2").gameObject.activeSelf);
        Assert.Equal(new Vector2Int(3, 2), Cell("Mover 1"));
    }

    [Fact]
    public void ThePlayerOnTheDoorWithAMaskLeftWins()
    {
        Play("Level 1", "drag 1.5 -1 0.5 0.5", "drag 2.5 -1 0.5 0.5", "drag 3.5 -1 0.5 0.5");
        // Four steps with right, right_end and up_end stacked bring the player onto the door at
        // (4, 2). This logs GameWin and shows only the Win group, and a further Space starts no
        // fifth step.
        for (int i = 0; i < 4; i++) Run("key Space", "wait 1");
        Assert.Contains("GameWin", log);
        Assert.Equal(new Vector2Int(4, 2), Cell("Player"));
        Assert.True(Find<CanvasGroup>("Win").alpha >= 1f);
        Assert.Equal(0f, Find<CanvasGroup>("Lose").alpha);

        Run("key Space", "wait 1");
        Assert.Equal(4, log.Count(line => line == "StepCoroutine Start"));
    }

    [Fact]
    public void ThePlayerWithNoMasksLosesAndTheMusicSlowsToAStop()
    {
        // With only the preset right, the second step reaches the spike at (2, 0) and loses the
        // last mask. This logs GameOver, shows Lose, and has the music slowed to pitch 0 and
        // stopped within the three-second wait.
        Play("Level 1", "key Space", "wait 1", "key Space", "wait 3");
        Assert.Contains("GameOver", log);
        Assert.DoesNotContain("GameWin", log);
        Assert.True(Find<CanvasGroup>("Lose").alpha >= 1f);
        Assert.Equal(0f, BGM.instance.audioSource.pitch);
        Assert.False(BGM.instance.audioSource.isPlaying);
    }

    [Fact]
    public void NextUnlocksAndLoadsTheNextLevel()
    {
        Play("Level 1", "key N");
        Assert.Equal("Level 2", SceneManager.GetActiveScene().name);
        Assert.True(LoadScene.IsLevelUnlocked("Level 2"));
    }

    [Fact]
    public void NextPastTheLastLevelFallsBackToTheMenu()
    {
        // From Level 2, Next loads the menu, yet Level 3 is still marked unlocked.
        Play("Level 2", "button Next");
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Assert.True(LoadScene.IsLevelUnlocked("Level 3"));
    }

    [Fact]
    public void ReloadingTheLevelKeepsTheMaskStackAndLeavingItDropsIt()
    {
        // R reloads the level, destroying the GameManager, but the planned stack right, right_end
        // survives with its icon hidden. Going to the menu with M and back in through the Level 1
        // button restores only the preset right.
        Play("Level 1", "drag 1.5 -1 0.5 0.5", "key R");
        Assert.Contains("GameManager OnDestroy", log);
        Assert.Equal(new[] { Mask.right, Mask.right_end }, Find<MaskAccepter>("MaskAccepter").masks);
        Assert.False(Find<DragableMask>("Icon 2 right_end").gameObject.activeSelf);

        Run("key M", "button Level 1");
        Assert.Equal(new[] { Mask.right }, Find<MaskAccepter>("MaskAccepter").masks);
    }

    [Fact]
    public void ProgressSurvivesARestartUntilResetAllLevels()
    {
        // Unlocks persist in the test's prefs file, which Engine.Reset leaves in place, so the
        // Level 2 button is visible after a restart. ResetAllLevels hides it again and keeps Level
        // 1 visible.
        Host.Start();
        Assert.False(Find<Transform>("Level 2").gameObject.activeSelf);
        Run("button Level 1", "key N");

        Engine.Reset();
        Host.Start();
        Assert.True(Find<Transform>("Level 2").gameObject.activeSelf);

        LoadScene.ResetAllLevels();
        Engine.Reset();
        Host.Start();
        Assert.False(Find<Transform>("Level 2").gameObject.activeSelf);
        Assert.True(Find<Transform>("Level 1").gameObject.activeSelf);
    }
}
