using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The twittermites' lightning: runs along the line between the pair and forks into single tiles
/// beside it, striking whatever stands there except the twittermites.
/// </summary>
public class Lightning : Skill
{
    int damageDice = 2;
    int damageSides = 5;
    float forkChance = 0.3f;
    /// <summary>
    /// The fork tiles of the last strike, drawn by the animation after the main bolt.
    /// </summary>
    public List<Vector3Int> offshootElec = new List<Vector3Int>();

    public Lightning()
    {
        skillName = "Lightning";
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        List<Vector3Int> line = MapController.TileLine(target, source.GridLocation);
        offshootElec = new List<Vector3Int>();
        foreach (Vector3Int v in line)
        {
            if (Random.Range(0f, 1f) < forkChance)
            {
                offshootElec.Add(Auxiliary.RandomAdjacentInMap(v));
            }
        }
        foreach (Vector3Int v in offshootElec)
        {
            if (!line.Contains(v)) line.Add(v);
        }
        foreach (Vector3Int v in line)
        {
            Mob hit = MobAt(v);
            if (hit != null && !(hit is Twittermite))
            {
                string msg = hit.IsPlayer ? "The lightning strikes you!" : $"The lightning strikes the {hit.mobName}.";
                hit.TakeDamage(Auxiliary.DiceRoll(damageDice, damageSides), false, msg, source.GridLocation);
            }
        }
    }
}
