/*
 * Hostile NPCs that target any mob that is not an enemy, plus three kinds with their own approach
 * behaviour. In Start, each subclass fills an empty skills list with defaults and caches entries
 * by list position. In Approach it uses a skill when the target is visible and the skill's own
 * checks pass, and otherwise moves. Merpony moves only onto water. The jungle spirit casts at most
 * one skill per approach and then still attacks or moves in the same call.
 */
using UnityEngine;

public class Enemy : NPC
{
    public enum Kind { Manticore, Twittermites, AngryRabbit, Parasprite, Dragon, Merpony, JungleSpirit, Timberwolf, Ursa }

    public Kind kind;

    public override bool IsValidTarget(Mob mob)
    {
        return mob is not Enemy;
    }

    protected override void Approach(Vector3Int goal)
    {
        base.Approach(goal);
    }

    public override void UseSkill(Skill skill, Vector3Int target)
    {
        base.UseSkill(skill, target);
        // Enemies that cast through UseSkill get their animation here, while Manticore and Merpony
        // call PerformSkill directly and start Animate themselves.
        StartCoroutine(Animate(skill, target));
    }

    public override Decision NextMove()
    {
        return base.NextMove();
    }

    protected override void Die()
    {
        // The kill is counted in InfoUI.defeated before base Die runs.
        InfoUI.Message($"You defeat the {mobName}.", false);
        InfoUI.defeated++;
        base.Die();
    }

    public override void OnMobTurnFinished()
    {
        base.OnMobTurnFinished();
    }
}



public class Manticore : Enemy
{
    Spines spineSkill;
    protected override void Start()
    {
        base.Start();
        // A skills list that is already filled keeps its contents, and index 0 is read as the
        // spine skill.
        if(skills.Count == 0)
        {
            skills = new System.Collections.Generic.List<Skill>()
            { new Spines() };
        }
        spineSkill = skills[0] as Spines;
        //get spine skill
    }

    protected override void Approach(Vector3Int goal)
    {
        // Fires only when the target is visible, within Chebyshev range, and the cooldown has
        // strictly elapsed. For example, if last used at 10 with cooldown 5, it is ready only
        // after time 15.
        if (CanSeeTarget && Auxiliary.Linf(TargetMob, this) <= spineSkill.attackRange && TurnController.GameTime > spineSkill.lastUsed + spineSkill.cooldown)
        {
            spineSkill.PerformSkill(goal, this);
            StartCoroutine(Animate(spineSkill, goal));
        }
        else
            base.Approach(goal);
    }
}

public class Merpony : Enemy
{
    WaterBolt bolt;
    protected override void Start()
    {
        base.Start();
        if (skills.Count == 0)
        {
            skills = new System.Collections.Generic.List<Skill>()
            { new WaterBolt() };
        }
        bolt = skills[0] as WaterBolt;
    }

    protected override void Approach(Vector3Int goal)
    {
        // There is no cooldown check here, only sight and range.
        if (CanSeeTarget && Auxiliary.Linf(this, TargetMob) <= bolt.attackRange)
        {
            bolt.PerformSkill(goal, this);
            StartCoroutine(Animate(bolt, goal));
            return;
        }

        // Prefers the straight or flanking step toward the goal that lands on water, then any
        // in-map water neighbour. If neither exists, the offset is zero.
        Vector3Int randomWalkableAdjacent = Auxiliary.AvailableTowards(goal - GridLocation, d => MapController.GetTileAt(d + GridLocation, MapController.Layer.Terrain).IsWater);
        if (randomWalkableAdjacent == Vector3Int.zero)
        {
            randomWalkableAdjacent = Auxiliary.RandomAdjacentInMap(GridLocation, loc => MapController.GetTileAt(loc, MapController.Layer.Terrain).IsWater) - GridLocation;
        }
        MoveTo(randomWalkableAdjacent);
    }

    public override void MoveTo(Vector3Int direction, bool useTurn = true)
    {
        // Any step onto non-water terrain is refused, so this path keeps the merpony in water.
        if (!MapController.GetTileAt((direction + GridLocation), MapController.Layer.Terrain).IsWater)
            return;

        base.MoveTo(direction);
    }
}

public class JungleSpirit : Enemy
{
    SummonForest forest;
    SummonMonsters monsters;
    Silence silence;
    protected override void Start()
    {
        base.Start();
        if (skills.Count == 0)
        {
            skills = new System.Collections.Generic.List<Skill>()
            { new SummonForest(), new SummonMonsters(), new Silence()};
        }
        forest = skills[0] as SummonForest;
        monsters = skills[1] as SummonMonsters;
        silence = skills[2] as Silence;
    }

    protected override void Approach(Vector3Int goal)
    {
        // Priority is forest, then monsters, then silence only against a player who is not yet
        // silenced. At most one is cast per call, and movement or melee still follows.
        if(CanSeeTarget && forest.OffCooldown())
        {
            forest.PerformSkill(goal, this);
        }
        else if (CanSeeTarget && monsters.OffCooldown())
        {
            monsters.PerformSkill(goal, this);
        }
        else if (CanSeeTarget && TargetMob.IsPlayer && !Player.Silenced && silence.OffCooldown())
        {
            silence.PerformSkill(goal, this);
        }

        // Melee happens only when the player stands on the adjacent goal and the spirit's own tile
        // is not a boulder.
        if (Auxiliary.IsExactlyOneTileAway(goal, GridLocation) && Player.player.GridLocation == goal
            && !MapController.GetTileAt(GridLocation, MapController.Layer.Terrain).kind.Equals(MapTile.Kind.Boulder))
        {
            MeleeAttack(Player.player);
            return;
        }

        // Edge cells pass this filter, but MoveTo still requires the target cell to be walkable
        // and empty.
        Vector3Int randomWalkableAdjacent = Auxiliary.AvailableTowards(goal - GridLocation, d => MapController.IsWalkable(d + GridLocation) || MapController.IsOnEdge(d + GridLocation));
        if (randomWalkableAdjacent == Vector3Int.zero)
        {
            randomWalkableAdjacent = Auxiliary.RandomAdjacentInMap(GridLocation) - GridLocation;
        }
        MoveTo(randomWalkableAdjacent);
    }

    public override void MoveTo(Vector3Int direction, bool useTurn = true)
    {
        if (!HandleEntangle()) return;

        // An interactable cell is interacted with before the walkability check, so this happens
        // even when the move then fails.
        if (MapController.IsInteractable(GridLocation + direction))
            MapController.TryInteract(GridLocation + direction, this);

        if (!MapController.IsWalkableAndEmpty(GridLocation + direction))
            return;

        // The old cell is kept so MobManager.RefreshGrid receives both the old and the new cell.
        Vector3Int oldLoc = GridLocation;
        SetLocationTo(GridLocation + direction);

        MobManager.RefreshGrid(oldLoc, GridLocation, this);
    }

    public class Silence : CooldownSkill
    {
        StatusEffect silence;
        public Silence()
        {
            cooldown = 10;
            skillName = "Silence";
            attackRange = 4;
            silence = SOCollector.GetStatusEffect(StatusEffect.Kind.Silenced);
        }
        public override void PerformSkill(Vector3Int target, Mob source)
        {
            // Stamping lastUsed with game time lets the 10-turn cooldown be measured.
            lastUsed = TurnController.GameTime;
            silence.ApplyEffect(Player.player, -1);
            InfoUI.Message("The spirit silences you!", false);
        }
    }
}
