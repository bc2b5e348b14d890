using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An NPC's life bar, shown only while the player sees the NPC.
/// </summary>
public class LifeBar : MonoBehaviour
{
    public NPC npc;
    [SerializeField] Image bar;

    void Start()
    {
        // After the mobs' turn the player's view is fresh, so mobs that went out of sight lose
        // their bars too.
        TurnController.mobTurnFinished.AddListener(UpdateBar);
    }

    public void UpdateBar()
    {
        bar.enabled = Player.CanSee(npc);
        bar.fillAmount = npc.Life / npc.maxLife;
    }
}
