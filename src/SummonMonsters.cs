using UnityEngine;

/// <summary>
/// The jungle spirit calls two or three timberwolves to its side.
/// </summary>
public class SummonMonsters : CooldownSkill
{
    int range = 3;

    public SummonMonsters()
    {
        skillName = "Summon Monsters";
        cooldown = 20;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        lastUsed = TurnController.GameTime;
        int count = Random.Range(2, 4);
        for (int i = 0; i < count; i++)
        {
            MobManager.SpawnNPCInRange(source.GridLocation, Enemy.Kind.Timberwolf, range, true, out Enemy _);
        }
        InfoUI.Message($"The {source.mobName} calls the beasts of the forest!", false);
    }
}
