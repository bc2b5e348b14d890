/*
 * Extends Mob with target selection and a three-state pursuit machine for non-player creatures.
 * After each player turn, OnPlayerTurnFinished keeps calling NextMove and running the Decision it
 * returns until the NPC's clock passes game time. NextMove picks between Approach and Idle from
 * FindTarget, visibility, the last seen target spot and a remembered damage source that expires
 * after attentionSpan. Approach then flees, multiplies, attacks or walks, depending on
 * BehaviorFlags. Taking damage marks the NPC disturbed, turns on MillsAbout and records the
 * source.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NPC : Mob
{
    /// <summary>
    /// Read by Idle and Approach; TakeDamage adds MillsAbout to it.
    /// </summary>
    public List<BehaviorFlags> flags;
    public LifeBar lifeBar;
    /// <summary>
    /// Set by any damage. Once it is set, ShadowCharm no longer shortens this NPC's sight of the
    /// player.
    /// </summary>
    public bool disturbed = false;

    public List<Skill> skills = new List<Skill>();

    /// <summary>
    /// With ShadowCharm on an undisturbed NPC, a visible player must also be within Linf sightRange
    /// - 2. With a sight range of 8 that means 6 tiles.
    /// </summary>
    public bool CanSeePlayer
    {
        get
        {
            if (Player.equipment.ContainsValue(Equipment.Kind.ShadowCharm) && !disturbed
                && Player.CanSee(this))
            {
                return Linf(Player.player, this) <= MapController.sightRange - 2;
            }
            return Player.CanSee(this);
        }
    }
    /// <summary>
    /// Other targets need only line of sight, with no range limit applied here.
    /// </summary>
    public bool CanSeeTarget 
    {
        get
        {
            if (IsNull(TargetMob)) return false;
            if (TargetMob == Player.player)
            {
                return CanSeePlayer;
            }
            return MapController.IsVisible(TargetMob.GridLocation, GridLocation);
        }
    }

    /// <summary>
    /// Gathers the player and every valid, visible NPC within sight range, then takes the nearest
    /// by Linf. On failure TargetMob keeps its old value.
    /// </summary>
    protected virtual bool FindTarget()
    {
        List<Mob> candidates = new List<Mob>();
        if (CanSeePlayer && IsValidTarget(Player.player))
        {
            candidates.Add(Player.player);
        }
        foreach (NPC npc in MobManager.NPCGrid.Values)
        {
            if (IsValidTarget(npc) && Linf(npc, this) < MapController.sightRange 
                && MapController.IsVisible(npc.GridLocation, GridLocation))
            {
                candidates.Add(npc);
            }
        }
        if (candidates.Count == 0)
        {
            return false;
        }
        if (candidates.Count > 1)
        {
            candidates.Sort(delegate (Mob a, Mob b) { return Linf(a, this) - Linf(b, this); });
        }
        TargetMob = candidates[0];
        return true;
    }

    /// <summary>
    /// Starts far in the past so no damage source counts before the first hit.
    /// </summary>
    private float lastDamageTime = -100;
    [SerializeField]
    protected float attentionSpan = 5;
    private Vector3Int? lastDamageSource = null;
    /// <summary>
    /// Expires once GameTime passes lastDamageTime + attentionSpan. A hit at 10 with a span of 5 is
    /// remembered through 15 and cleared after that. Setting null is ignored, so a hit without a
    /// source neither erases nor refreshes an earlier one.
    /// </summary>
    private Vector3Int? LastDamageSource
    {
        get 
        {
            if (TurnController.GameTime > lastDamageTime + attentionSpan)
            {
                lastDamageSource = null;
                return null;
            }
            return lastDamageSource;
        }
        set
        {
            if (value.HasValue)
            {
                lastDamageTime = TurnController.GameTime;
                lastDamageSource = value;
            }
        }
    }

    public override void TakeDamage(float damage, bool DOT = false, string msg = "none", Vector3Int? source = null)
    {
        // The source is not forwarded, so base ignores it and only this override records it.
        base.TakeDamage(damage, DOT, msg);
        disturbed = true;
        if (!flags.Contains(BehaviorFlags.MillsAbout))
        {
            flags.Add(BehaviorFlags.MillsAbout);
        }
        LastDamageSource = source;
    }

    /// <summary>
    /// Unregisters the NPC from MobManager and destroys its object. base.Die sets dead, which ends
    /// the move loop in OnPlayerTurnFinished.
    /// </summary>
    protected override void Die()
    {
        MobManager.RemoveEnemyAt(GridLocation, true);
        inAnimation = false;
        Destroy(gameObject);
        slatedForRemoval = true;
        WorldUI.UpdateLifeBars();
        base.Die();
    }

    /// <summary>
    /// Catches the NPC up to game time. At localGameTime 10 and GameTime 12 with a cost of 1, it
    /// acts at 10, 11 and 12; at a cost of 1.5 it acts at 10 and 11.5 only.
    /// </summary>
    public override void OnPlayerTurnFinished()
    {
        base.OnPlayerTurnFinished();
        while (localGameTime <= TurnController.GameTime && !dead)
        {
            NextMove()();
            localGameTime += TimePerTurn;
            if (this is Twittermite)
            {
                // twittermites move in pairs
                (this as Twittermite).otherInPair.localGameTime += TimePerTurn;
            }
        }
    }

    public override void OnMobTurnFinished()
    {
        base.OnMobTurnFinished();
        // Status effects are settled after every mob has moved.
        CheckEffects();
    }

    /// <summary>
    /// NPCs never step onto a Sokoban entrance. The grid is refreshed with the old and new cells
    /// even when the move did not happen.
    /// </summary>
    public override void MoveTo(Vector3Int direction, bool useTurn = true)
    {
        Vector3Int previous = GridLocation;
        if (MapController.GetTileAt(GridLocation + direction, MapController.Layer.Terrain).kind == MapTile.Kind.SokobanEntrance)
        {
            Debug.Log(mobName + " prevented from entering Sokoban");
            return;
        }
        base.MoveTo(direction);
        MobManager.RefreshGrid(previous, GridLocation, this);
        lifeBar.UpdateBar();
        
    }

    /// <summary>
    /// If no walkable, empty step leads toward the target, AvailableTowards yields zero and a
    /// random adjacent tile inside the map is used instead.
    /// </summary>
    public void MoveTowards(Vector3Int target)
    {
        Vector3Int direction = Auxiliary.AvailableTowards(target - GridLocation, d => MapController.IsWalkableAndEmpty(d + GridLocation));
        if (direction == Vector3Int.zero)
        {
            direction = Auxiliary.RandomAdjacentInMap(GridLocation) - GridLocation;
        }
        MoveTo(direction);
    }

    private bool inAnimation;
    /// <summary>
    /// Setting true schedules a reset to false through Auxiliary.Invoke with delay 3, so the flag
    /// clears even if Animate never finishes.
    /// </summary>
    public bool InAnimation
    {
        get { return inAnimation; } 
        set { inAnimation = value; if (value) Auxiliary.Invoke(() => inAnimation = false, 3);  }
    }

    /// <summary>
    /// Plays the animation named after the skill, if SOCollector has one, while InAnimation is held
    /// true.
    /// </summary>
    public IEnumerator Animate(Skill skill, Vector3Int target)
    {
        InAnimation = true;
        GridAnimation anim = SOCollector.GetAnimation(skill.skillName);
        if (anim != null)
        {
            yield return anim.Animate(target, GridLocation, skill);
        }
        InAnimation = false;
    }
    private Mob targetMob;

    public delegate void Decision();

    /// <summary>
    /// IsValidTarget in this class returns false, so FindTarget never succeeds here and only
    /// subclasses that override it can hold a target.
    /// </summary>
    protected Mob TargetMob 
    {
        get { return targetMob; }
        set        
        { 
            // Null clears the target; invalid values are rejected and the old target kept. The base
            // class accepts no target.
            if (value != null && !IsValidTarget(value))
            {
                Debug.Log("invalid target assignment for " + mobName);
                Debug.Log("target is null: " + (value == null));
                return;
            }
            targetMob = value; 
        } 
    }

    public virtual bool IsValidTarget(Mob mob)
    {
        return false;
    }

    /// <summary>
    /// Setting it stamps lastSeenTargetTime, which LostSight uses to decide how long to keep
    /// chasing.
    /// </summary>
    protected Vector3Int LastSeenTargetLoc 
    {
        get { return lastSeenTargetLoc; }
        set { lastSeenTargetLoc = value; lastSeenTargetTime = TurnController.GameTime; }
    }
    private Vector3Int lastSeenTargetLoc;
    protected float lastSeenTargetTime = 0;

    protected enum SeekingState
    {
        None,
        CanSee,
        LostSight
    }

    protected SeekingState seekingState = SeekingState.None;

    /// <summary>
    /// In None, a found target switches to CanSee, while a damage source is approached without
    /// changing state. In CanSee, sight is lost only when FindTarget fails and the current target
    /// is also out of view. FindTarget may switch to a nearer target. In LostSight, the NPC keeps
    /// going to the last seen spot for attentionSpan: lost at 20 with a span of 5, it chases until
    /// 25. After that it follows any damage source, and otherwise resets and idles.
    /// </summary>
    public virtual Decision NextMove()
    {
        switch (seekingState)
        {
            case SeekingState.None:
                if (FindTarget())
                {
                    seekingState = SeekingState.CanSee;
                    LastSeenTargetLoc = TargetMob.GridLocation;
                    return delegate () { Approach(LastSeenTargetLoc); };
                }
                else if (LastDamageSource.HasValue)
                {
                    LastSeenTargetLoc = LastDamageSource.Value;
                    return delegate () { Approach(LastSeenTargetLoc); };
                }
                else
                {
                    return Idle;
                }

            case SeekingState.CanSee:
                if (!FindTarget() && !CanSeeTarget)
                {
                    seekingState = SeekingState.LostSight;
                    return delegate () { Approach(LastSeenTargetLoc); };
                }
                else
                {
                    LastSeenTargetLoc = TargetMob.GridLocation;
                    return delegate () { Approach(LastSeenTargetLoc); };
                }

            case SeekingState.LostSight:
                if (CanSeeTarget || FindTarget())
                {
                    seekingState = SeekingState.CanSee;
                    LastSeenTargetLoc = TargetMob.GridLocation;
                    return delegate () { Approach(LastSeenTargetLoc); };
                }
                if (TurnController.GameTime <= lastSeenTargetTime + attentionSpan)
                {
                    return delegate () { Approach(LastSeenTargetLoc); };
                }
                else if (LastDamageSource.HasValue)
                {
                    return delegate () { Approach(LastDamageSource.Value); };
                }
                seekingState = SeekingState.None;
                TargetMob = null;
                return Idle;

            default:
                return Idle;
        }
    }

    /// <summary>
    /// The last heading toward a goal, used to keep moving once the NPC stands on the goal itself.
    /// </summary>
    protected Vector3Int goalDirection;

    protected virtual void Idle()
    {
        if (flags.Contains(BehaviorFlags.MillsAbout))
        {
            // Only MillsAbout NPCs wander; others stay put.
            Vector3Int destination = Auxiliary.RandomAdjacentTile(GridLocation);
            MoveTo(destination - GridLocation);
        }
    }

    /// <summary>
    /// Standing on the goal, the NPC continues along goalDirection. Fleeing needs Flees, life under
    /// half, an L1 distance of 3 or less and sight of the target, and it checks only walkability,
    /// not emptiness. Multiplying uses the action on a 10% roll whether or not the spawn succeeds.
    /// Without Aggressive the NPC does nothing more.
    /// </summary>
    protected virtual void Approach(Vector3Int goal)
    {
        if (GridLocation == goal)
        {
            MoveTowards(goalDirection + GridLocation);
            return;
        }

        goalDirection = Auxiliary.Normalize(goal - GridLocation);

        if (flags.Contains(BehaviorFlags.Flees) && Life < maxLife / 2 && L1(GridLocation, goal) <= 3 && CanSeeTarget)
        {
            Vector3Int moveDir = Auxiliary.AvailableTowards(GridLocation - goal, d => MapController.IsWalkable(d + GridLocation));
            MoveTo(moveDir);
            return;
        }
        else if (flags.Contains(BehaviorFlags.Multiplies))
        {
            var enemy = this as Enemy;
            if (enemy != null && Random.Range(0f, 1f) < 0.1f)
            {
                Enemy spawn;
                if (MobManager.SpawnNPCInRange(GridLocation, enemy.kind, 3, false, out spawn))
                {
                    InfoUI.Message("The parasprite multiplies!");
                }
                return;
            }
        }
        if (flags.Contains(BehaviorFlags.Aggressive))
        {
            // The NPC attacks only when the target really stands on the adjacent goal and the NPC
            // is not on a Boulder; otherwise it walks toward the goal.
            if (Auxiliary.IsExactlyOneTileAway(goal, GridLocation) && TargetMob != null
                && TargetMob.GridLocation == goal
                && MapController.GetTileAt(GridLocation, MapController.Layer.Terrain).kind != MapTile.Kind.Boulder)
            {
                MeleeAttack(TargetMob);
            }
            else
            {
                MoveTowards(goal);
            }
        }
    }

    /// <summary>
    /// An entangled attacker skips its attack. PlayerEvasive is read from this attacker, which
    /// holds the Evaded effect that CheckEvasion applies. An evaded attack misses half the time and
    /// otherwise deals 75%, so a roll of 4 becomes 3.
    /// </summary>
    protected virtual void MeleeAttack(Mob target)
    {
        if (effects.Exists(effect => effect.kind == StatusEffect.Kind.Entangled))
        {
            return;
        }
        if (Auxiliary.IsExactlyOneTileAway(target.GridLocation, GridLocation))
        {
            float damage = MeleeDamage();
            if (target.IsPlayer && PlayerEvasive)
            {
                if (Random.Range(0, 1.0f) < 0.5f)
                {
                    InfoUI.Message(string.Format("You evade the {0}'s attack.", mobName));
                    return;
                }
                else 
                {
                    damage *= 0.75f;
                }
            }
            string msg = (target is Player) ? string.Format("The {0} hits you.", mobName) 
                : string.Format("The {0} hits the {1}.", mobName, target.mobName);
            target.TakeDamage(damage, false, msg);
        }
    }

    /// <summary>
    /// Number of dice and sides per die passed to DiceRoll for each melee hit.
    /// </summary>
    public int damageDice = 1;
    public int damageSides = 1;
    protected virtual int MeleeDamage()
    {
        return Auxiliary.DiceRoll(damageDice, damageSides);
    }
    public override void UseSkill(Skill skill, Vector3Int target)
    {
        base.UseSkill(skill, target);
        // The skill takes effect at once; the animation coroutine only follows it visually.
        StartCoroutine(Animate(skill, target));
    }
    public enum BehaviorFlags
    {
        Aggressive,
        MillsAbout,
        Multiplies,
        Flees,
        AttacksFromRange,
        PassesThroughTrees
    }

    /// <summary>
    /// Skips null skills. Stores the skill name in sN, and for a CooldownSkill also stores lastUsed
    /// in lU.
    /// </summary>
    public virtual List<SaveHandler.SaveState.SkillState> SkillsInStasis()
    {
        List<SaveHandler.SaveState.SkillState> states = new List<SaveHandler.SaveState.SkillState>();
        foreach (Skill skill in skills)
        {
            SaveHandler.SaveState.SkillState state = new SaveHandler.SaveState.SkillState();
            if (skill != null)
            {
                state.sN = skill.skillName;
                if (skill is CooldownSkill)
                {
                    state.lU = (skill as CooldownSkill).lastUsed;
                }
                states.Add(state);
            }
        }
        return states;
    }
}
