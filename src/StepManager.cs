/*
 * Runs the turn loop: a Space press or Step() requests a turn, and OnUpdate starts one only when
 * none is running and the game is neither won nor lost. Each turn broadcasts a fixed sequence of
 * phases through BroadcastManager, waiting on each one, and clears CanDrag when it starts. Win or
 * loss is checked after the player phases and again after the remaining phases, and ends the loop
 * by leaving isStepping set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StepManager : ManagerBase
{
    private BroadcastManager broadcastManager;
    
    private bool isStepping;
    public bool GameOver;
    public bool GameWin;
    
    public bool ClickStep;

    public bool CanDrag = true;
    
    public override void Init()
    {
        base.Init();
        broadcastManager = GameManager.Instance.GetManager<BroadcastManager>();
    }
    private void Start()
    {
        BGM.SlowStartBGM();
    }

    public void Step()
    {
        ClickStep = true;
    }

    public override void OnUpdate()
    {
        // A press during a turn stays recorded in ClickStep and starts the next turn once this one
        // finishes.
        if (Input.GetKeyDown(KeyCode.Space)) ClickStep = true;
        
        if(isStepping) return;
        // Once the game is won or lost, base.OnUpdate is no longer reached either.
        if(GameOver || GameWin) return;
        
        if (ClickStep)
        {
            CanDrag = false;
            // These flags are set before the coroutine starts, so a second request in the same
            // frame cannot start another turn.
            isStepping = true;
            ClickStep = false;
            StartCoroutine(StepCoroutine());
        }
        
        base.OnUpdate();
    }

    IEnumerator StepCoroutine()
    {
        var timestamp = Time.time;
        
        Debug.Log("StepCoroutine Start");
        
        Debug.Log("BeforePlayerStep");
        yield return broadcastManager.BroadcastCoroutine("BeforePlayerStep");
        Debug.Log("PlayerStep");
        yield return broadcastManager.BroadcastCoroutine("PlayerStep");
        Debug.Log("AfterPlayerStep");
        yield return broadcastManager.BroadcastCoroutine("AfterPlayerStep");

        // A loss or win during the player phases ends the turn before the other phases run.
        if (GameOver)
        {
            Debug.Log("GameOver");
            BGM.SlowStopBGM();
            broadcastManager.Broadcast("GameOver");
            // isStepping stays true, so OnUpdate starts no further turn.
            yield break;
        }
        if (GameWin)
        {
            Debug.Log("GameWin");
            broadcastManager.Broadcast("GameWin");
            yield break;
        }

        Debug.Log("BeforeOtherStep");
        yield return broadcastManager.BroadcastCoroutine("BeforeOtherStep");
        Debug.Log("OtherStep");
        yield return broadcastManager.BroadcastCoroutine("OtherStep");
        Debug.Log("AfterOtherStep");
        yield return broadcastManager.BroadcastCoroutine("AfterOtherStep");

        Debug.Log("FinalStep");
        yield return broadcastManager.BroadcastCoroutine("FinalStep");

        Debug.Log("StepCoroutine End");
        
        if (GameOver)
        {
            Debug.Log("GameOver");
            broadcastManager.Broadcast("GameOver");
            BGM.SlowStopBGM();
            yield break;
        }
        if (GameWin)
        {
            Debug.Log("GameWin");
            broadcastManager.Broadcast("GameWin");
            yield break;
        }
        
        var duration = Time.time - timestamp;
        // Turns last at least 0.75 s; a turn that took 0.3 s waits another 0.45 s before accepting
        // input.
        if (duration < 0.75f)
            yield return new WaitForSeconds(0.75f - duration);
        isStepping = false;
    }
}
