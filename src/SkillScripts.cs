/*
 * KirinSkill adds a Kirinity cost, a fail chance that depends on Kirinity and a threshold, and
 * line targeting to Skill. Kirin skills fail more as Kirinity rises above their threshold and have
 * negative costs that raise it. Fire skills fail more as Kirinity falls below their threshold and
 * lower it. Each subclass sets its numbers in its constructor. Each PerformSkill override calls
 * CheckSuccess first (Hedge runs its once-per-turn check before that) and base.PerformSkill last,
 * so a failed or aborted cast never applies the cost.
 */
using System.Collections.Generic;
using UnityEngine;

public class KirinSkill : Skill
{
    /// <summary>
    /// Percentage points of failure added per unit of Kirinity past the threshold.
    /// </summary>
    public float failRate = 1f;

    public bool kirin;
    public float threshold {
        // Kirin skills read baseThreshold plus 10 for the ForestFall pony, or plus 1 otherwise.
        // Fire skills lose 2 per flame stack. Example: Entangle stores 35 and reads back 36, or 45
        // for ForestFall.
        get
        {
            if (kirin) return baseThreshold + (Player.pony == Player.Pony.ForestFall ? 10 : 1);
            else return baseThreshold - Player.player.FlameStacks*2;
        }

        // The setter writes baseThreshold only, so a constructor assigning threshold sets the base
        // value.
        set => baseThreshold = value;
    }
    public float cost;
    float baseThreshold;
    public StatusEffect starburn;

    public string tooltipDescription = "I forgor to write this description oco";

    public float FailChance()
    {
        // Example: Thorn without ForestFall has threshold 46 and failRate 3, so Kirinity 56 gives
        // 3 × 10 = 30. At or on the safe side of the threshold the chance is 0.
        if (kirin)
        {
            if (Player.player.Kirinity <= threshold)
                return 0;
            else return failRate * (Player.player.Kirinity - threshold);
        }
        if (Player.player.Kirinity >= threshold)
            return 0;
        return failRate * (threshold - Player.player.Kirinity);
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        // A negative cost raises Kirinity.
        Player.player.Kirinity -= cost;
    }

    public bool CheckSuccess()
    {
        // Random.Range with int bounds returns 0 to 99, so a chance of 30 fails 30 rolls in 100,
        // and 100 or more always fails.
        if (Random.Range(0, 100) < FailChance())
        {
            InfoUI.Message(kirin ? "Skill failed.  YOU'RE TOO ANGRY TO FOCUS!!" : "Skill failed. Perhaps you are too calm for that.", false);
            Player.skillSucceeded = false;
            return false;
        }
        Player.skillSucceeded = true;
        return true;
    }

    public Vector3Int AnimationTarget(Vector3Int targetInput)
    {
        return TargetFromInput(targetInput);
    }

    protected Vector3Int TargetFromInput(Vector3Int targetInput)
    {
        // The default stop is vision-blocking terrain or any NPC; it stops on that tile and does
        // nothing along the way.
        return TargetFromInput(targetInput, v => { return MapController.GetTileAt(v, MapController.Layer.Terrain).blocksVision || MobManager.NPCAtLocation<NPC>(v, out _); }, false, v => { });
    }

    protected Vector3Int TargetFromInput(Vector3Int targetInput, System.Predicate<Vector3Int> EndAt, bool endBefore, System.Action<Vector3Int> DoAlong)
    {
        // With direction input, targetInput is the player's cell plus one step, so the far end is
        // scaled to attackRange. Example: player at (3,3), input (4,3) and range 7 give (10,3).
        // Index 0 of the line is skipped.
        Vector3Int output = targetInput;
        List<Vector3Int> targetLine = new();
        if (Player.player.inputIsDirection)
            targetLine = MapController.TileLine(Player.player.GridLocation + (targetInput - Player.player.GridLocation) * attackRange, Player.player.GridLocation);
        else
        {
            targetLine = MapController.TileLine(targetInput, Player.player.GridLocation);
        }
        for (int i = 1; i < targetLine.Count; i++)
        {
            // DoAlong runs before the stop test, so the stopping tile gets the effect too. EndAt
            // applies only to direction input, and endBefore picks the tile before the blocker.
            DoAlong(targetLine[i]);
            if (EndAt(targetLine[i]) && Player.player.inputIsDirection)
            {
                output = targetLine[endBefore ? i - 1 : i];
                break;
            }
            // Otherwise the walk ends at the line's last tile or at the first tile exactly
            // attackRange away by Linf. A line shorter than two tiles returns targetInput
            // unchanged.
            if (i == targetLine.Count - 1 || Auxiliary.Linf(Player.player.GridLocation, targetLine[i]) == attackRange)
            {
                output = targetLine[i];
                break;
            }
        }
        return output;
    }
}

public class Entangle : KirinSkill
{
    StatusEffect entangle;
    public Entangle()
    {
        skillName = "Entangle";
        tooltipDescription = "Grow plants to grab nearby enemies, which may stop them from acting.";
        kirin = true;
        cost = -10;
        threshold = 35;
        failRate = 2;
        attackRange = 2;
        entangle = SOCollector.GetStatusEffect(StatusEffect.Kind.Entangled);
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        // Range is recomputed on each use: 2, or 3 when KirinBoosted, covering the square around
        // the caster. Boosted casts also add Bleeding and 2 damage to each enemy.
        attackRange = 2 + (Player.KirinBoosted ? 1 : 0);
        if (!CheckSuccess()) return;
        foreach (Vector3Int position in MapController.GetSquareAOE(source.GridLocation, attackRange).allPositionsWithin)
        {
            if(MobManager.NPCAtLocation<Enemy>(position, out var m))
            {
                entangle.ApplyEffect(m, -1);
                if (Player.KirinBoosted)
                {
                    SOCollector.GetStatusEffect(StatusEffect.Kind.Bleeding).ApplyEffect(m, -1);
                    m.TakeDamage(2, false);
                }
            }
        }
        InfoUI.Message("You summon plants to entangle your enemies.", false);
        base.PerformSkill(target, source);
    }
}

public class Hedge : KirinSkill
{
    MapTile hedgeTile;
    float timeUsed = -1;
    /// <summary>
    /// Compares game time with the last successful cast; the initial -1 lets the first use pass.
    /// </summary>
    bool usedThisTurn { get { return TurnController.GameTime == timeUsed; } }

    public Hedge()
    {
        skillName = "Hedge";
        tooltipDescription = "Grow a thick thorny hedge, blocking sight and movement.";
        kirin = true;
        cost = -10;
        threshold = 15;
        failRate = 2;
        attackRange = 1;
        requireDirectionInput = true;
        hedgeTile = MapController.GetTile(MapTile.Kind.Hedge);
        // With useTime 0, usedThisTurn is what limits Hedge to one cast per game-time value.
        useTime = 0;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        attackRange = 1 + (Player.KirinBoosted ? 2 : 0);
        if (usedThisTurn)
        {
            InfoUI.Message("You may not use this twice in a turn.", true);
            Player.skillUseAborted = true;
            return;
        }
        if (!CheckSuccess()) return;
        // timeUsed is set only after CheckSuccess passes, so a failed attempt can be retried at
        // the same time. Edge tiles get no hedge, but the boosted damage and the message still
        // happen.
        timeUsed = TurnController.GameTime;
        if (!MapController.IsOnEdge(target))
        SpawnHedge(target);
        if (Player.KirinBoosted && MobManager.NPCAtLocation<Enemy>(target, out var e))
        {
            e.TakeDamage(5, false, $"Your hedge rends the {e.mobName}.");
            SOCollector.GetStatusEffect(StatusEffect.Kind.Bleeding).ApplyEffect(e, -1);
        }
        InfoUI.Message("You summon a thick hedge, blocking passage.", false);
        base.PerformSkill(target, source);
    }

    public static void SpawnHedge(Vector3Int location)
    {
        // An existing hedge is kept, and its startTime is pushed to the next game time. Outer
        // walls are never replaced.
        MapTile tile = MapController.GetTileAt(location, MapController.Layer.Terrain);
        if (tile.kind == MapTile.Kind.Hedge)
        {
            MapController.Instance.map.GetInstantiatedObject(location).GetComponent<HedgeObject>().startTime = TurnController.GameTime + 1;
            return;
        }
        if (tile.kind != MapTile.Kind.OuterWall)
        {
            // The old tile and colour are read before MakeTile overwrites them. They go to the new
            // HedgeObject with the location and a flag that is set only when the old tile was
            // grass.
            MapTile overwritten = MapController.Instance.map.GetTile<MapTile>(location);
            Color previousColor = MapController.Instance.map.GetColor(location);
            MapController.MakeTile(MapController.GetTile(MapTile.Kind.Hedge), location, MapController.Layer.Terrain);
            MapController.Instance.map.GetInstantiatedObject(location).GetComponent<HedgeObject>().overwritten = overwritten;
            MapController.Instance.map.GetInstantiatedObject(location).GetComponent<HedgeObject>().location = location;
            MapController.Instance.map.GetInstantiatedObject(location).GetComponent<HedgeObject>().colorOverwritten = overwritten.kind == MapTile.Kind.Grass;
            MapController.Instance.map.GetInstantiatedObject(location).GetComponent<HedgeObject>().color = previousColor;
        }
    }
}

public class Thorn : KirinSkill
{
    public Thorn()
    {
        skillName = "Thorn";
        tooltipDescription = "Shoot a sharp thorn at your foes.  May cut them to deal damage over time.";
        kirin = true;
        cost = -10;
        threshold = 45;
        failRate = 3;
        attackRange = 7;
        requireDirectionInput = true;
        bleed = SOCollector.GetStatusEffect(StatusEffect.Kind.Bleeding);
    }

    int damageDice = 5;
    int damageSides = 2;

    StatusEffect bleed;

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        // For the Brownie pony the thorn passes through NPCs, stops only at vision-blocking
        // terrain and hits every enemy on its line.
        bool EndAt(Vector3Int v)
        {
            if (Player.pony == Player.Pony.Brownie)
                return MapController.GetTileAt(v, MapController.Layer.Terrain).blocksVision;
            return MapController.GetTileAt(v, MapController.Layer.Terrain).blocksVision || MobManager.NPCAtLocation<NPC>(v, out _);
        }

        if (!CheckSuccess()) return;
        // Extra dice grow by one per 9 Kirinity below threshold, never below -1. Example:
        // threshold 46 and Kirinity 10 give 4, so 9 dice; Kirinity 60 gives -1.56, which rounds to
        // -2 and is clamped to -1. Silenced forces -1.
        int extraDice = Mathf.Max(Mathf.RoundToInt((threshold - Player.player.Kirinity) / 9), -1);
        int extraSides = Player.KirinBoosted ? 2 : 0;
        if (Player.Silenced)
            extraDice = -1;
        TargetFromInput(target, EndAt, false, position =>
        {
            // Spider webs on the path become grass. Allies are hit for DiceRoll(2, 2) unless
            // KirinBoosted.
            if (MapController.GetTileAt(position, MapController.Layer.Terrain).kind == MapTile.Kind.SpiderWeb)
            {
                MapController.MakeTile(MapController.GetTile(MapTile.Kind.Grass), position, MapController.Layer.Terrain);
            }
            if (MobManager.NPCAtLocation<Enemy>(position, out var e))
            {
                int dam = Auxiliary.DiceRoll(damageDice + extraDice, damageSides + extraSides);
                e.TakeDamage(dam, false, $"The thorn hits the {e.mobName}.");
                bleed.ApplyEffect(e, -1);
            }
            else if(MobManager.NPCAtLocation<Ally>(position, out var a))
                if (!Player.KirinBoosted)
                    a.TakeDamage(Auxiliary.DiceRoll(2, 2), false, $"The thorn hits your {a.mobName}.");
        });
        base.PerformSkill(target, source);
    }
}

public class Burn : KirinSkill
{
    StatusEffect burning;

    public Burn(Player.Pony pony = Player.Pony.Autumn)
    {
        skillName = "Burn";
        tooltipDescription = "Set adjacent tiles on fire.";
        kirin = false;
        cost = 8;
        threshold = 55;
        failRate = 2;
        attackRange = 1;
        burning = SOCollector.GetStatusEffect(StatusEffect.Kind.Burning);
        starburn = SOCollector.GetStatusEffect(StatusEffect.Kind.Starburnt);
    }

    int damageDice = 2;
    int damageSides = 7;

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        if (!CheckSuccess()) return;
        InfoUI.Message("You conjure weak flames.", false);
        // Float division truncated by the cast, floored at -1. Example: Kirinity 85, threshold 55
        // and no flame stacks give 30 / 15 = 2, so 7 + 2 sides, plus 3 more when FireBoosted.
        int extraDam = (int)Mathf.Max(-1, (Player.player.Kirinity - threshold) / 15);
        extraDam += Player.player.FlameStacks;
        int extraSides = Player.FireBoosted ? 3 : 0;
        foreach (Vector3Int v in Auxiliary.AdjacentTiles(source.GridLocation))
        {
            // Any NPC on an adjacent tile except Spark is hit, allies included. Flammable terrain
            // on each adjacent tile burns.
            if(MobManager.NPCAtLocation<NPC>(v, out var m) && !(m is Spark))
            {
                int dam = Auxiliary.DiceRoll(damageDice, damageSides + extraDam + extraSides);
                m.TakeDamage(dam, false, $"You burn the {m.mobName}.");
                burning.ApplyEffect(m, -1);
                if (Player.equipment.ContainsValue(Equipment.Kind.UrsaCharm))
                    starburn.ApplyEffect(m, -1);
            }
            if (MapController.GetTileAt(v, MapController.Layer.Terrain).flammable)
                MapController.BurnTile(v);
        }
        base.PerformSkill(target, source);
    }
}

public class Fireball : KirinSkill
{
    StatusEffect burning;

    public Fireball(Player.Pony pony = Player.Pony.Autumn)
    {
        skillName = "Fireball";
        tooltipDescription = "Hurl a fireball which will explode on impact.";
        kirin = false;
        cost = 25;
        threshold = 70; // defaults for Autumn
        failRate = 1.5f;
        attackRange = 7;
        burning = SOCollector.GetStatusEffect(StatusEffect.Kind.Burning);
        starburn = SOCollector.GetStatusEffect(StatusEffect.Kind.Starburnt);
        requireDirectionInput = true;

        if (pony == Player.Pony.Brownie) // nerfs for Brownie
        {
            threshold = 80;
            attackRange = 6;
        }
    }

    int damageDice = 4;
    int damageSides = 3;
    int explosionRadius = 2;

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        if (!CheckSuccess()) return;
        InfoUI.Message("You toss a great fireball.", true);
        ExplodeAt(TargetFromInput(target));
        base.PerformSkill(target, source);
    }

    private void ExplodeAt(Vector3Int position)
    {
        // One bonus side per 5 Kirinity over threshold, floored at 0, plus 2 if FireBoosted, plus
        // flame stacks. Example: Kirinity 90 over threshold 70 gives 4, so 4 dice of 7 sides, or 6
        // dice on the impact tile.
        int extraDam = (int)Mathf.Max(0, (Player.player.Kirinity - threshold) / 5);
        extraDam += Player.FireBoosted ? 2 : 0;
        extraDam += Player.player.FlameStacks;
        foreach (Vector3Int v in MapController.GetSquareAOE(position, explosionRadius).allPositionsWithin)
        {
            // Only tiles visible from the impact point are affected within the radius-2 square.
            if (!MapController.IsVisible(v, position)) continue;
            if (MapController.GetTileAt(v, MapController.Layer.Terrain).flammable)
                MapController.BurnTile(v);
            if (MobManager.NPCAtLocation<Enemy>(v, out var m))
            {
                int damage = (v == position) ? Auxiliary.DiceRoll(damageDice + 2, damageSides + extraDam) : Auxiliary.DiceRoll(damageDice, damageSides + extraDam);
                m.TakeDamage(damage, false, $"The {m.mobName} is hit by the explosion!", position);
                burning.ApplyEffect(m, -1);
                if (Player.equipment.ContainsValue(Equipment.Kind.UrsaCharm))
                    starburn.ApplyEffect(m, -1);
            }
            else if (GetPlayerOrAlly(v, out var ally, out var playerHit))
                if (playerHit)
                {
                    // The player takes DiceRoll(2, 2) and Burning unless FireImmune. Allies are
                    // hurt only if they are Ent and the player is not KirinBoosted.
                    if (Player.FireImmune) continue;
                    int damage = Auxiliary.DiceRoll(2, 2);
                    Player.player.TakeDamage(damage, false, "The explosion engulfs you!");
                    burning.ApplyEffect(Player.player, -1);
                } else if (!Player.KirinBoosted && ally is Ent)
                {
                    ally.TakeDamage(Auxiliary.DiceRoll(2,3), false, $"The explosion hits your {ally.mobName}");
                    burning.ApplyEffect(ally,-1);
                }
        }
    }
}

public class Inferno : KirinSkill
{
    StatusEffect blazing;

    public Inferno()
    {
        skillName = "Inferno";
        tooltipDescription = "Set a large area ablaze.  Also catches you on fire!";
        kirin = false;
        cost = 40;
        threshold = 88;
        failRate = 4;
        attackRange = 3;
        blazing = SOCollector.GetStatusEffect(StatusEffect.Kind.Blazing);
        starburn = SOCollector.GetStatusEffect(StatusEffect.Kind.Starburnt);
    }

    int damageDice = 8;
    int damageSides = 4;


    public override void PerformSkill(Vector3Int target, Mob source)
    {
        if (!CheckSuccess()) return;
        InfoUI.Message("Your rage fuels a blazing fire storm around you!", false);
        // One bonus side per 2 Kirinity over threshold. Example: Kirinity 98 over threshold 88
        // gives 5.
        int extraDam = (int)Mathf.Max(0, (Player.player.Kirinity - threshold) / 2);
        extraDam += Player.FireBoosted ? 3 : 0;
        extraDam += Player.player.FlameStacks;
        foreach (Vector3Int v in MapController.GetSquareAOE(source.GridLocation, attackRange).allPositionsWithin)
        {
            if (!MapController.IsVisible(v)) continue;
            if (MapController.GetTileAt(v, MapController.Layer.Terrain).flammable)
                MapController.BurnTile(v);
            if (MobManager.NPCAtLocation<Enemy>(v, out var m))
            {
                // Extra dice fall off with distance: 2 next to the caster, 1 at distance 2 and 0
                // at 3.
                int extraDice = 3 - GridObject.Linf(source.GridLocation, v);
                int damage = Auxiliary.DiceRoll(damageDice + extraDice, damageSides + extraDam);
                m.TakeDamage(damage, false, $"The {m.mobName} is caught in the inferno!!");
                blazing.ApplyEffect(m, -1);
                if (Player.equipment.ContainsValue(Equipment.Kind.UrsaCharm))
                    starburn.ApplyEffect(m, -1);
            }
            // This check is separate from the enemy hit. Allies other than Spark take DiceRoll(3,
            // 3) and Burning unless KirinBoosted.
            if (MobManager.NPCAtLocation<Ally>(v, out var a) && !(a is Spark) && !Player.KirinBoosted)
            {
                a.TakeDamage(Auxiliary.DiceRoll(3,3), false, $"Your {a.mobName} is caught in the inferno!");
                SOCollector.GetStatusEffect(StatusEffect.Kind.Burning).ApplyEffect(a, -1);
            }
        }
        // The caster always catches fire after a successful cast.
        SOCollector.GetStatusEffect(StatusEffect.Kind.Burning).ApplyEffect(source, -1);
        base.PerformSkill(target, source);
    }
}
