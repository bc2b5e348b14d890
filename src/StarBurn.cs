using UnityEngine;

/// <summary>
/// The ursa lays star fire on the target and its neighbours and starburns whoever stands there,
/// enemies included, but not the ursa itself.
/// </summary>
public class StarBurn : CooldownSkill
{
    StatusEffect starburnt;

    public StarBurn()
    {
        skillName = "Star Burn";
        attackRange = 5;
        cooldown = 8;
        starburnt = SOCollector.GetStatusEffect(StatusEffect.Kind.Starburnt);
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        lastUsed = TurnController.GameTime;
        InfoUI.Message($"The {source.mobName} calls down the stars!", false);
        foreach (Vector3Int v in MapController.GetSquareAOE(target, 1).allPositionsWithin)
        {
            MapController.BurnTile(v, 0, true);
            Mob hit = MobAt(v);
            if (hit != null && hit != source)
            {
                starburnt.ApplyEffect(hit, -1);
            }
        }
    }
}
