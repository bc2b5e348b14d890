/*
 * Grasp pulls a targeted enemy toward the player along a tile line, then deals melee damage and
 * entangles it when the pull lands. It allows one cast per game time value by remembering when it
 * was last attempted. TryPull walks the line outward from the player and rolls a pull chance at
 * each free tile, so tiles nearer the player are tried first. If every roll fails, it uses the
 * last free tile found.
 */
using UnityEngine;

public class Grasp : KirinSkill
{
    private float timeUsed = -1;
    /// <summary>
    /// timeUsed starts at -1, so the skill counts as not yet used this turn until the first cast.
    /// </summary>
    private bool usedThisTurn => TurnController.GameTime == timeUsed;

    public Grasp()
    {
        skillName = "Grasp";
        tooltipDescription = "Grow vines to pull enemies closer.";
        kirin = true;
        cost = -15f;
        threshold = 10f;
        failRate = 1f;
        attackRange = 7;
        requireDirectionInput = true;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        //remove action if boosted
        useTime = Player.KirinBoosted ? 0 : 1;

        // timeUsed is recorded before targeting and the success roll, so an attempt that finds no
        // enemy or fails still uses up this time step.
        if (usedThisTurn)
        {
            InfoUI.Message("You may not use this twice in a turn.", true);
            Player.skillUseAborted = true;
            return;
        }

        timeUsed = TurnController.GameTime;

        target = TargetFromInput(target);

        // If no enemy stands at the resolved tile, the skill aborts without a success roll.
        if (!MobManager.NPCAtLocation<Enemy>(target, out var enemy))
        {
            Player.skillUseAborted = true;
            return;
        }

        if (!CheckSuccess()) return;

        if(TryPull(enemy))
        {
            string msg = $"Your vines grab the {enemy.mobName} and pull it closer.";

            enemy.TakeDamage(Player.player.MeleeDamage(0, 0), false, msg);

            SOCollector.GetStatusEffect(StatusEffect.Kind.Entangled).ApplyEffect(enemy);
        }

        base.PerformSkill(target, source);
    }

    /// <summary>
    /// The base chance is 15%. It rises by 1% per 4 Kirinity above the threshold and falls likewise
    /// below it, clamped to 5%–50%. For example, Kirinity 30 gives 0.15+20/400=0.20.
    /// </summary>
    private float PullChance => Mathf.Clamp(0.15f - (threshold - Player.player.Kirinity) / 400f, 0.05f, 0.5f);
    
    private bool TryPull(Enemy e)
    {
        // There is no pull for a null enemy, one already entangled, or one whose Linf distance to
        // the player is 1 or less.
        if (GridObject.IsNull(e) || e.effects.Exists(eff => eff.kind == StatusEffect.Kind.Entangled)
            || Auxiliary.Linf(e, Player.player) <= 1)
            return false;

        var line = MapController.TileLine(Player.player.GridLocation, e.GridLocation);
        Vector3Int target = e.GridLocation;

        // The loop starts at 1 to skip the line's first entry. Each free tile becomes the fallback
        // target and gets its own roll, so more free tiles make an early stop likelier.
        for(int i = 1; i < line.Count; i++)
        {
            if(MapController.IsWalkableAndEmpty(line[i]))
            {
                target = line[i];

                if (Random.Range(0f, 1f) < PullChance)
                {
                    e.MoveTo(line[i] - e.GridLocation, true);
                    return true;
                }
            }
        }
        // If every roll failed, the enemy still moves to the last free tile seen. Only a line with
        // no free tiles leaves it in place.
        if(target != e.GridLocation)
        {
            e.MoveTo(target - e.GridLocation, true);
            return true;
        }
        return false;
    }
}
