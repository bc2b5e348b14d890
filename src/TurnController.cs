using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The turn loop. The player's action adds its time to GameTime; every NPC then catches up in its
/// own OnPlayerTurnFinished, and the mobs' turn ends once no enemy is animating.
/// </summary>
public static class TurnController
{
    public static float GameTime = 0;
    public static bool isPlayerTurn = true;

    public static UnityEvent gameTurnAdvanced = new UnityEvent();
    public static UnityEvent playerTurnFinished = new UnityEvent();
    public static UnityEvent mobTurnFinished = new UnityEvent();

    public static void AdvancePlayerTurn(float time)
    {
        GameTime += time;
        isPlayerTurn = false;
        gameTurnAdvanced.Invoke();
        playerTurnFinished.Invoke();
        Auxiliary.Instance.StartCoroutine(MobTurn());
    }

    /// <summary>
    /// Input stays blocked until every enemy animation started this turn has finished.
    /// </summary>
    static IEnumerator MobTurn()
    {
        yield return new WaitUntil(() => !MobManager.AnyEnemyAnimated());
        mobTurnFinished.Invoke();
        isPlayerTurn = true;
    }
}
