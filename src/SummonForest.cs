using UnityEngine;

/// <summary>
/// The jungle spirit grows trees on about half the free tiles around its target, hemming it in.
/// </summary>
public class SummonForest : CooldownSkill
{
    float growChance = 0.5f;

    public SummonForest()
    {
        skillName = "Summon Forest";
        cooldown = 15;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        lastUsed = TurnController.GameTime;
        foreach (Vector3Int v in Auxiliary.AdjacentTiles(target))
        {
            if (MapController.IsWalkableAndEmpty(v) && Random.Range(0f, 1f) < growChance)
            {
                MapController.MakeTile(MapController.GetTile(MapTile.Kind.Tree), v, MapController.Layer.Terrain);
            }
        }
        InfoUI.Message($"The {source.mobName} summons a forest!", false);
    }
}
