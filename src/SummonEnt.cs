/*
 * SummonEnt summons an ent ally at or near the targeted tile and sets its life, lifetime and
 * damage dice from the player's state. PerformSkill first counts existing ents against a cap of
 * one, or two when kirin-boosted. It then rolls success, tries the exact tile, falls back to a
 * tile within 3, and finally overwrites the ent's stats.
 */
using UnityEngine;

public class SummonEnt : KirinSkill
{
    private int MaxAllowed
    {
        get
        {
            if (!Player.KirinBoosted) return 1;
            return 2;
        }
    }

    public SummonEnt()
    {
        skillName = "Ent";
        tooltipDescription = "Call for help from a slow but powerful ent.";
        kirin = true;
        cost = -50f;
        threshold = 10f;
        failRate = 4f;
        attackRange = 4;
        requireDirectionInput = true;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        int cnt = 0;

        // This counts ents across the whole NPC grid, not just near the player.
        foreach(NPC npc in MobManager.NPCGrid.Values)
            cnt += npc is Ent ? 1 : 0;

        if (cnt >= MaxAllowed)
        {
            InfoUI.Message("You already have an Ent aiding you.", true);
            Player.skillUseAborted = true;
            return;
        }

        if (!CheckSuccess()) return;

        var tar = TargetFromInput(target);

        // if out of range and no valid tile behind target in direction, set to a random one nearby
        if (!MobManager.SpawnNPC(tar, "Ent", out Ent ent)
                && !MobManager.SpawnNPCInRange(tar, "Ent", 3, true, out ent))
        {
            InfoUI.Message("Can't summon an Ent there!", true);
            Player.skillUseAborted = true;
            return;
        }

        // Life is half the player's max plus 10, times 1.2 when boosted. Silence replaces it with
        // max/2.5. For example, a max of 60 gives 40, or 48 boosted, or 24 silenced.
        ent.maxLife = Player.player.maxLife / 2 + 10;
        ent.maxLife *= Player.KirinBoosted ? 1.2f : 1f;
        ent.maxLife = Player.Silenced ? Player.player.maxLife / 2.5f : ent.maxLife;
        ent.Life = ent.maxLife;
        ent.timeSpawned = TurnController.GameTime;
        ent.duration = Player.KirinBoosted ? 20 : 10;
        ent.duration = Player.Silenced ? 4 : ent.duration;
        // Extra dice grow by one per 5 Kirinity below 10, rounded, with a floor of -1. For
        // example, Kirinity 0 gives 2, and Kirinity 20 gives raw -2, clamped to -1.
        int extraDice = Mathf.Max(Mathf.RoundToInt((threshold - Player.player.Kirinity) / 5), -1);
        int extraSides = Player.KirinBoosted ? 3 : 0;
        // Silence forces both values to -1, overriding the boost.
        if(Player.Silenced)
        {
            extraDice = -1;
            extraSides = -1;
        }
        
        ent.extraDice = extraDice;
        ent.extraSides = extraSides;

        base.PerformSkill(target, source);
    }
}
