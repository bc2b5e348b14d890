using UnityEngine;

/// <summary>
/// The merpony's ranged attack, used every turn the target is in range.
/// </summary>
public class WaterBolt : Skill
{
    int damageDice = 2;
    int damageSides = 3;

    public WaterBolt()
    {
        skillName = "Water Bolt";
        attackRange = 4;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        Mob hit = MobAt(target);
        if (hit != null)
        {
            string msg = hit.IsPlayer ? $"The {source.mobName}'s water bolt hits you."
                : $"The {source.mobName}'s water bolt hits the {hit.mobName}.";
            hit.TakeDamage(Auxiliary.DiceRoll(damageDice, damageSides), false, msg, source.GridLocation);
        }
    }
}
