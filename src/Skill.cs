using UnityEngine;

/// <summary>
/// Base of every skill, the player's and the creatures'. A plain Skill does nothing.
/// </summary>
public class Skill
{
    public string skillName;
    public int attackRange;
    /// <summary>
    /// Turns the skill takes, as a multiple of the player's turn time.
    /// </summary>
    public int useTime = 1;
    public bool requireDirectionInput;

    public virtual void PerformSkill(Vector3Int target, Mob source) { }

    /// <summary>
    /// Returns the player or the NPC standing on the tile, or null.
    /// </summary>
    protected static Mob MobAt(Vector3Int position)
    {
        if (Player.player.GridLocation == position) return Player.player;
        MobManager.NPCAtLocation(position, out NPC npc);
        return npc;
    }

    protected static bool GetPlayerOrAlly(Vector3Int position, out Ally ally, out bool playerHit)
    {
        playerHit = Player.player.GridLocation == position;
        MobManager.NPCAtLocation(position, out ally);
        return playerHit || ally != null;
    }
}
