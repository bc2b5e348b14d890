/*
 * UI mark that follows a mob at a fixed offset and shows whether that mob is evasive to the
 * player. It refreshes after player and mob turns and when a level loads or starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class EvasionMark : MonoBehaviour
{
    private static Vector3 offset = new Vector3(.35f, .35f, 2);

    public Mob linkedMob;
    public Image mark;

    void Start()
    {
        TurnController.playerTurnFinished.AddListener(UpdateMark);
        TurnController.mobTurnFinished.AddListener(UpdateMark);
        GameController.levelLoaded.AddListener(UpdateMark);
        GameController.levelStarted.AddListener(UpdateMark);
    }

    public void UpdateMark()
    {
        // The mark destroys itself once its mob is gone or dead.
        if (GridObject.IsNull(linkedMob) || linkedMob.dead)
        {
            Destroy(gameObject);
            return;
        }
        if (!Player.CanSee(linkedMob))
            mark.enabled = false;
        else
            mark.enabled = linkedMob.PlayerEvasive;
        transform.position = linkedMob.transform.position + offset;
    }
}
