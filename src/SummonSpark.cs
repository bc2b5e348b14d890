/*
 * SummonSpark summons several temporary fire sparks around a target tile. It attempts two, plus
 * one per three flame stacks. The first spark tries the exact tile and falls back to a range-2
 * search. The rest use the range-2 search directly.
 */
using UnityEngine;

public class SummonSpark : KirinSkill
{
    private int numSummoned = 2;
    public SummonSpark()
    {
        skillName = "Spark";
        tooltipDescription = "Summon several small fire spirits to aid you.";
        kirin = false;
        cost = 20f;
        threshold = 55f;
        failRate = 1.5f;
        attackRange = 6;
        requireDirectionInput = true;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        // The success roll comes before targeting, as in the summon-Ent skill.
        if (!CheckSuccess()) return;

        target = TargetFromInput(target);

        // For example, 7 flame stacks give 2 extra, so four sparks are attempted.
        int extraSpawned = Mathf.FloorToInt(Player.player.FlameStacks / 3f);

        // A failed spawn is not retried, so fewer sparks may appear.
        for (int i = 0; i < numSummoned + extraSpawned; i++)
        {
            if (i == 0 && MobManager.SpawnNPC(target, "spark", out Spark spark1))
            {
                SetStats(spark1);
            }
            else if (MobManager.SpawnNPCInRange(target, "spark", 2, false, out Spark spark2))
            {
                SetStats(spark2);
            }
        }

        base.PerformSkill(target, source);

        // Each spark gets duration 4 from the current time. Extra sides change by one per 15
        // Kirinity from 55, so Kirinity 40 gives -1. Extra dice equal the flame stacks, plus 2
        // when fire-boosted.
        void SetStats(Spark spark)
        {
            spark.timeSpawned = TurnController.GameTime;
            spark.duration = 4;
            spark.extraSides = Mathf.RoundToInt((Player.player.Kirinity - threshold) / 15);
            spark.extraDice = Player.player.FlameStacks;

            spark.extraDice += Player.FireBoosted ? 2 : 0;
        }
    }
}
