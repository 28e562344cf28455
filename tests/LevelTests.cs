/*
 * Plays the first two levels through Host commands and checks level start-up, planning the mask
 * stack with the pointer, and pausing. Drag, click and hover take world coordinates: mask icons
 * sit on the row at y = -1, and the player's start cell (0, 0) is centred at (0.5, 0.5). Results
 * come from the MaskAccepter's masks list, the player's views and the order of lines in the log.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Jobs 1, 2 and 6: starting a level, planning the stack with the pointer, pausing.</summary>
public class LevelTests : GameTest
{
    [Fact]
    public void LoadingALevelWakesGameManagerFirstAndSpawnsTheGridFromTheTilemap()
    {
        Play("Level 1");
        // The log order shows that GameManager's Awake runs before any grid item's Init, here the
        // item spawned at (2, 0).
        Assert.True(log.IndexOf("GameManager Awake") < log.IndexOf("Init Spike(Clone) at (2, 0)"));
        var grid = Manager<GridManager>();
        // Level 1 spawns 15 grid items from the tilemap. The door at (4, 2) and the CiItem at (2,
        // 0) each stand alone in their cell, and the tilemap is hidden once its items are spawned.
        Assert.Equal(15, grid.grids.Count);
        Assert.IsType<Door>(grid.GetGridItems(new Vector2Int(4, 2)).Single());
        Assert.IsType<CiItem>(grid.GetGridItems(new Vector2Int(2, 0)).Single());
        Assert.False(Find<Tilemap>("Tilemap").gameObject.activeSelf);
        Assert.Equal(new Vector2Int(0, 0), Cell("Player"));
    }

    [Fact]
    public void AReplacementGameManagerStaysTheInstanceWhenTheOldOneIsDestroyed()
    {
        Play("Level 1");
        var old = GameManager.Instance;
        // The copy is made while the old object is still Instance. Once the old one is destroyed
        // and a frame has run, the copy must be Instance and must still hand out its managers.
        var replacement = Object.Instantiate(old.gameObject).GetComponent<GameManager>();
        Object.Destroy(old.gameObject);
        Engine.RunFrame();
        Assert.Same(replacement, GameManager.Instance);
        Assert.NotNull(Manager<StepManager>());
    }

    [Fact]
    public void AnItemPlacedFreelySnapsToTheNearestCellOnStart()
    {
        Play("Level 2");
        Assert.Equal(new Vector2Int(2, 0), Find<MaskItem>("Board right_end").GridPos);
        // Worked numbers: (3.3, 1.8) falls in cell (3, 1), and that cell's centre is (3.5, 1.5).
        // This is the same half-cell offset that puts cell (0, 0) at (0.5, 0.5).
        var item = Object.Instantiate(Find<MaskItem>("MaskItem"), new Vector3(3.3f, 1.8f, 0f), Quaternion.identity);
        Run("wait 0.1");
        Assert.Equal(new Vector2Int(3, 1), item.GridPos);
        Near(new Vector3(3.5f, 1.5f, 0f), item.transform.position);
    }

    [Fact]
    public void DraggingAMaskOntoThePlayerHandsItOverAndShowsTheStack()
    {
        // The drag adds right_end after the preset right. Views lists the stack in reverse order,
        // so the view used next, the last one, is right, which is the first entry of masks.
        Play("Level 1", "drag 1.5 -1 0.5 0.5");
        Assert.False(Find<DragableMask>("Icon 2 right_end").gameObject.activeSelf);
        Assert.Equal(new[] { Mask.right, Mask.right_end }, Find<MaskAccepter>("MaskAccepter").masks);
        Assert.Equal(new[] { Mask.right_end, Mask.right }, Views("Player"));
    }

    [Fact]
    public void TheTopMaskGoesHomeWhenDraggedOffOrClickedAndAShortDragIsAClick()
    {
        // The first two drags add right_end and then up_end. The third drag moves from the player
        // to an empty spot, which takes off the mask added last, up_end, and sends its icon back
        // to (2.5, -1).
        Play("Level 1", "drag 1.5 -1 0.5 0.5", "drag 2.5 -1 0.5 0.5", "drag 0.5 0.5 3 2");
        var accepter = Find<MaskAccepter>("MaskAccepter");
        var upEnd = Find<DragableMask>("Icon 3 up_end");
        Assert.Equal(new[] { Mask.right, Mask.right_end }, accepter.masks);
        Assert.True(upEnd.gameObject.activeSelf);
        Near(new Vector3(2.5f, -1f, 0f), upEnd.transform.position);

        // A move of 0.02 counts as a click. The click takes off the new top mask, right_end, and
        // leaves only the preset right with one view.
        Run("drag 0.5 0.5 0.52 0.5");
        Assert.Equal(new[] { Mask.right }, accepter.masks);
        Near(new Vector3(1.5f, -1f, 0f), Find<DragableMask>("Icon 2 right_end").transform.position);
        Assert.Single(Views("Player"));
    }

    [Fact]
    public void AMaskDroppedAwayFromThePlayerReturnsToItsPlace()
    {
        // The drop point (3, 2) is not the player, so the icon goes back to (1.5, -1) and the
        // stack keeps only right.
        Play("Level 1", "drag 1.5 -1 3 2");
        Assert.Equal(new[] { Mask.right }, Find<MaskAccepter>("MaskAccepter").masks);
        Near(new Vector3(1.5f, -1f, 0f), Find<DragableMask>("Icon 2 right_end").transform.position);
    }

    [Fact]
    public void APreorderedMaskCannotBeTakenOffAndShakesInstead()
    {
        Play("Level 1");
        var view = Find<Player>("Player").GetComponentsInChildren<PlayerMask>().Single();
        bool shook = false;
        // The probe marks any frame in which the single preset view is rotated about z, which is
        // the shake. Neither the click nor the drag off may remove right or show its icon.
        view.gameObject.AddComponent<Probe>().onUpdate = () => shook |= view.transform.localRotation.z != 0f;
        Run("click 0.5 0.5", "drag 0.5 0.5 3 2");
        Assert.True(shook);
        Assert.Equal(new[] { Mask.right }, Find<MaskAccepter>("MaskAccepter").masks);
        Assert.False(Find<DragableMask>("Icon 1 right").gameObject.activeSelf);
    }

    [Fact]
    public void OnceSteppingBeginsTheIconsVanishTheStackIsFixedAndHoverSpreadsIt()
    {
        // After Space and a second, the unused icon is gone, so Find returns null. Clicking the
        // player at its new cell (1.5, 0.5) then leaves the stack right, up unchanged.
        Play("Level 1", "drag 4.5 -1 0.5 0.5", "key Space", "wait 1");
        Assert.Null(Find<DragableMask>("Icon 2 right_end"));
        Run("click 1.5 0.5");
        Assert.Equal(new[] { Mask.right, Mask.up }, Find<MaskAccepter>("MaskAccepter").masks);

        var views = Find<Player>("Player").GetComponentsInChildren<PlayerMask>();
        // With the pointer away, the second view rests at (0, 0.6). Hovering over the player
        // shifts it by 0.3 on x.
        Run("hover 3 3");
        Near(new Vector3(0f, 0.6f, 0f), views[1].transform.localPosition);
        Run("hover 1.5 0.5");
        Near(new Vector3(0.3f, 0.6f, 0f), views[1].transform.localPosition);
    }

    [Fact]
    public void PauseStopsTimeAndTheManagersAndResumeUndoesIt()
    {
        // While paused, timeScale is 0 and the pressed Space starts no step. After Resume, Space
        // and a second move the player to (1, 0).
        Play("Level 1", "button Pause", "key Space");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Find<Transform>("PauseUI").gameObject.activeSelf);
        Assert.DoesNotContain("StepCoroutine Start", log);

        Run("button Resume", "key Space", "wait 1");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Find<Transform>("PauseUI").gameObject.activeSelf);
        Assert.Equal(new Vector2Int(1, 0), Cell("Player"));
    }
}
