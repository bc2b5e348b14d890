using UnityEngine;

/// <summary>
/// Makes the overlays that follow mobs in the world: NPC life bars and evasion marks.
/// </summary>
public class WorldUI : MonoBehaviour
{
    private static WorldUI instance;
    static WorldUI Instance
    {
        get
        {
            if (instance == null) { instance = GameObject.Find("WorldUI").GetComponent<WorldUI>(); }
            return instance;
        }
    }

    [SerializeField] LifeBar lifeBarPrefab;
    [SerializeField] EvasionMark evasionMarkPrefab;

    /// <summary>
    /// The bar is made a child of the NPC, so it follows it and goes when it is destroyed.
    /// </summary>
    public static void MakeLifeBar(NPC npc)
    {
        npc.lifeBar = Instantiate(Instance.lifeBarPrefab, npc.transform);
        npc.lifeBar.npc = npc;
        npc.lifeBar.UpdateBar();
    }

    public static EvasionMark MakeEvasionMark(Mob mob)
    {
        EvasionMark mark = Instantiate(Instance.evasionMarkPrefab, Instance.transform);
        mark.linkedMob = mob;
        return mark;
    }

    public static void UpdateLifeBars()
    {
        foreach (NPC npc in MobManager.NPCGrid.Values)
            if (!GridObject.IsNull(npc)) npc.lifeBar.UpdateBar();
    }
}
