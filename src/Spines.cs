using UnityEngine;

/// <summary>
/// The manticore's ranged attack: a volley of spines at whoever stands on the target tile.
/// </summary>
public class Spines : CooldownSkill
{
    int damageDice = 3;
    int damageSides = 3;

    public Spines()
    {
        skillName = "Spines";
        attackRange = 4;
        cooldown = 4;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        lastUsed = TurnController.GameTime;
        Mob hit = MobAt(target);
        if (hit != null)
        {
            string msg = hit.IsPlayer ? $"The {source.mobName} shoots its spines into you."
                : $"The {source.mobName} shoots its spines into the {hit.mobName}.";
            hit.TakeDamage(Auxiliary.DiceRoll(damageDice, damageSides), false, msg, source.GridLocation);
        }
    }
}
