/*
 * Holds the life, status effects, facing and turn timing shared by every creature on the tile map.
 * Setting Life clamps it to maxLife, refreshes the player's or NPC's life bar and calls Die once
 * when it drops to zero. MoveTo first asks HandleEntangle whether the mob may act, then interacts
 * with or steps onto the target tile and applies what the new terrain causes. The per-turn hooks
 * burn mobs that stand in fire and lower tangle resistance, and CheckEffects then nets
 * damage-over-time against healing.
 */
using System.Collections.Generic;
using UnityEngine;

public class Mob : GridObject
{
    public string mobName;

    /// <summary>
    /// The game time at which this mob next acts; Start places it one unit after the current game
    /// time.
    /// </summary>
    public float localGameTime;

    [SerializeField]
    protected  float baseTimePerTurn = 1;
    public List<StatusEffect> effects = new List<StatusEffect>();
    public List<StatusEffect.Kind> immuneTo = new List<StatusEffect.Kind>();

    private SpriteRenderer _spriteRenderer;

    /// <summary>
    /// Compares the Unity object name, so renaming the Player GameObject changes this check.
    /// </summary>
    public bool IsPlayer { get { return name == "Player"; } }

    /// <summary>
    /// Water is tested first, so a mob on water that is also in ivy pays only 1.2. With base 1 a
    /// non-Merpony costs 1.2 on water, and a mob other than Ally, JungleSpirit or Player costs 1.5
    /// in ivy on dry land.
    /// </summary>
    protected float TimePerTurn
    {
        get 
        { 
            if (!(this is Merpony) && MapController.GetTileAt(GridLocation, MapController.Layer.Terrain).IsWater)
            {
                return 1.2f * baseTimePerTurn;
            }
            else if (!(this is Ally) && !(this is JungleSpirit) 
                && !(this is Player) && MapController.GetTileAt(GridLocation, MapController.Layer.Features).kind == MapTile.Kind.Ivy)
            {
                return 1.5f * baseTimePerTurn;
            } 
            return baseTimePerTurn;
        }
    }

    /// <summary>
    /// Looks up the SpriteRenderer on first access and caches it after that.
    /// </summary>
    public SpriteRenderer spriteRenderer
    {
        get
        {
            if (_spriteRenderer == null)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
            }
            return _spriteRenderer;
        }
    }

    private float tangleResistance;
    /// <summary>
    /// Clamped to 0 to 0.75. OnPlayerTurnFinished subtracts 0.05 per turn, so 0.1 becomes 0.05,
    /// then 0, and stays at 0.
    /// </summary>
    public float TangleResistance
    {
        get { return tangleResistance; }
        set { tangleResistance = Mathf.Clamp(value, 0, 0.75f); }
    }

    public float maxLife;
    [SerializeField]
    private float life;
    /// <summary>
    /// Only the upper bound is clamped, so life can go negative. Die runs only while dead is false,
    /// so further damage to a dying mob does not call it again. The life bars still refresh after
    /// death.
    /// </summary>
    public float Life 
    {
        get { return life; }
        set 
        { 
            life = value;
            if (life > maxLife)
            {
                life = maxLife;
            }
            if (IsPlayer)
            {
                InfoUI.SetLifeBar();
            }
            if (life <= 0 && !dead)
            {
                Die();
            }
            var npc = this as NPC;
            if (npc != null && npc.lifeBar != null)
            {
                npc.lifeBar.UpdateBar();
            }
        }
    }
    /// <summary>
    /// Reads Life only, independent of the dead flag.
    /// </summary>
    public bool Alive { get { return Life > 0; } }

    public bool dead = false;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        // A loaded game keeps its saved life; only a fresh mob with zero life starts at maxLife.
        if (!GameController.loaded && Life == 0)
        {
            Life = maxLife;
        }
        localGameTime = TurnController.GameTime + 1;
    }

    [SerializeField]
    private bool normallyFacingRight;
    private bool facingRight;
    /// <summary>
    /// flipX is the XOR of the wanted facing and the art's native facing. Art that faces right,
    /// turned left, gives true ^ false and so flips.
    /// </summary>
    private bool FacingRight 
    {
        get
        {
            return facingRight;
        } 
        set 
        { 
            facingRight = value;
            spriteRenderer.flipX = facingRight ^ normallyFacingRight;
        } 
    }

    private EvasionMark mark;

    /// <summary>
    /// The evasion marker is created through WorldUI on first use.
    /// </summary>
    private EvasionMark Mark
    {
        get
        {
            if (mark == null)
            {
                mark = WorldUI.MakeEvasionMark(this);
            }
            return mark;
        }
    }

    /// <summary>
    /// Looks for the Evaded effect that SOCollector returns inside this mob's own effects list.
    /// Setting false removes nothing and only refreshes the mark.
    /// </summary>
    public bool PlayerEvasive
    {
        get
        {
            return effects.Contains(SOCollector.GetStatusEffect(StatusEffect.Kind.Evaded));
        }
        set
        {
            if (value)
            {
                SOCollector.GetStatusEffect(StatusEffect.Kind.Evaded).ApplyEffect(this);
            }
            Mark.UpdateMark();
        }
    }

    /// <summary>
    /// Facing changes before the entanglement check, so a stuck mob still turns. The mob interacts
    /// with the target tile first and then tests whether it can walk there. A player turn is spent
    /// here only after a successful step.
    /// </summary>
    public virtual void MoveTo(Vector3Int direction, bool useTurn=true)
    {
        if (direction.x > 0)  FacingRight = true;
        else if (direction.x < 0) FacingRight = false;
        if (HandleEntangle())
        {
            if (MapController.IsInteractable(GridLocation + direction))
            {
                MapController.TryInteract(GridLocation + direction, this);
            }
            bool canMove = MapController.IsWalkableAndEmpty(GridLocation + direction);
            if (!canMove && IsPlayer)
            {
                if (!MapController.IsInteractable(GridLocation + direction))
                {
                    InfoUI.Message("You bump into something.", true);
                }
                // The ForestFall pony can walk into hedge terrain that would otherwise block it.
                if (Player.pony == Player.Pony.ForestFall && MapController.GetTileAt(GridLocation + direction, MapController.Layer.Terrain).kind == MapTile.Kind.Hedge)
                {
                    canMove = true;
                }
            }
            if (canMove)
            {
                SetLocationTo(GridLocation + direction);
                // SetLocationTo has already updated GridLocation, so this reads the terrain of the
                // destination.
                MapTile terrain = MapController.GetTileAt(GridLocation, MapController.Layer.Terrain);
                if (IsPlayer)
                {
                    if (terrain.kind == MapTile.Kind.SokobanEntrance)
                    {
                        var area = terrain.gameObject.GetComponent<SokobanArea>();
                        if (area != null)
                        {
                            area.Reveal();
                            // Replacing the entrance with grass makes the reveal happen only once.
                            MapController.MakeTile(MapController.GetTile(MapTile.Kind.Grass), GridLocation, MapController.Layer.Terrain);
                        }
                    }
                    if (Player.pony == Player.Pony.ForestFall)
                    {
                        // GridLocation minus direction is the tile just left.
                        CheckEvasion(GridLocation - direction);
                    }
                    if (useTurn) TurnController.AdvancePlayerTurn(Player.PlayerTurnTime);
                }
                if (terrain.kind == MapTile.Kind.SpiderWeb)
                {
                   // Any mob that steps onto a web is entangled. BootsOfTravel only suppress the
                   // player's message here.
                   SOCollector.GetStatusEffect(StatusEffect.Kind.Entangled).ApplyEffect(this);
                    if (IsPlayer && !Player.equipment.ContainsValue(Equipment.Kind.BootsOfTravel))
                    {
                        InfoUI.Message("You are tangled in the spider web!");
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each NPC within Linf 8 of the new spot, traces a line from the NPC through the previous
    /// spot and past it. If the new spot is off that line, the NPC gets Evaded. For example, an NPC
    /// at (5,0) with the player leaving (2,0) gives a line to (-4,0), so stepping to (2,1) evades.
    /// </summary>
    private void CheckEvasion(Vector3Int previousLoc)
    {
        foreach (var npc in MobManager.NPCGrid.Values)
        {
            if (Linf(npc.GridLocation, GridLocation) < 9)
            {
                Vector3Int direction = npc.GridLocation - previousLoc;
                // At distance 3 this gives CeilToInt(8/3) = 3, so the line runs three steps of the
                // offset.
                int newDistance = Mathf.CeilToInt(8f / Linf(npc.GridLocation, previousLoc));
                if (!MapController.TileLine(npc.GridLocation, npc.GridLocation - newDistance * direction)
                    .Contains(GridLocation)) npc.PlayerEvasive = true;
            }
        }
    }

    /// <summary>
    /// Returns true when the mob may act. Random.Range over the integers 0 to 99 means an intensity
    /// of 30 frees the mob 30% of the time. The freed effect is taken out of the list directly, and
    /// a failed try still spends the player's turn.
    /// </summary>
    protected bool HandleEntangle()
    {
        StatusEffect entangled = effects.Find(
            delegate (StatusEffect effect)
            {
                return effect.kind == StatusEffect.Kind.Entangled;
            }
            );
        if (entangled != null)
        {
            if (Random.Range(0, 100) < entangled.intensity)
            {
                effects.Remove(entangled);
                if (IsPlayer)
                {
                    InfoUI.Message("You break free of the entanglement.");
                }
                return true;
            }
            else
            {
                if (IsPlayer)
                {
                    InfoUI.Message("You are stuck and unable to move.");
                    TurnController.AdvancePlayerTurn(Player.PlayerTurnTime);
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The Starburnt bonus of 1d6 applies only to direct hits, because DOT skips it. The base shows
    /// a message only for non-players and only when one is given, including the bonus in the
    /// number. The source is not used here.
    /// </summary>
    public virtual void TakeDamage(float damage, bool DOT=false, string msg = "none", Vector3Int? source = null)
    {
        if (!DOT)
        {
            if (effects.Exists(eff => eff.kind == StatusEffect.Kind.Starburnt)) damage += Auxiliary.DiceRoll(1, 6);
        }
        if (!IsPlayer && msg != "none")
        {
            InfoUI.Message(msg + string.Format(" ({0})", damage));
        }
        Life -= damage;
    }

    /// <summary>
    /// Standing on water strips every Fiery effect, with each removal scheduled through
    /// Auxiliary.Invoke instead of done inline. Strength removes Entangled before damage and
    /// healing are settled.
    /// </summary>
    protected virtual void CheckEffects()
    {
        if (MapController.GetTileAt(GridLocation, MapController.Layer.Terrain).IsWater)
        {
            if (effects.Exists(effect => effect.Fiery))
            {
                foreach (StatusEffect effect in effects.FindAll(eff => eff.Fiery))
                {
                    Auxiliary.Invoke(() => effect.RemoveEffect(this));
                }
            }
        }
        if (effects.Exists(eff => eff.kind == StatusEffect.Kind.Strength))
        {
            StatusEffect entangled = effects.Find(eff => eff.kind == StatusEffect.Kind.Entangled);
            if (entangled != null)
            {
                entangled.RemoveEffect(this);
            }
        }

        CheckDOTAndHealing();
    }

    /// <summary>
    /// Only the net value is applied. For example, Burning 3 against Healing 2 on a player with 4
    /// Vitality stacks gives 3 - 2*1.2 = 0.6 damage. A negative sum raises Life, which the setter
    /// caps at maxLife. DOT is set to true so Starburnt does not add its bonus a second time.
    /// </summary>
    protected virtual void CheckDOTAndHealing()
    {
        float sum = 0;
        foreach (StatusEffect effect in effects)
        {
            if (effect.kind == StatusEffect.Kind.Burning || effect.kind == StatusEffect.Kind.Blazing ||
                effect.kind == StatusEffect.Kind.Bleeding || effect.kind == StatusEffect.Kind.Starburnt)
            {
                sum += effect.intensity;
            }
            else if (effect.kind == StatusEffect.Kind.Healing || effect.kind == StatusEffect.Kind.GreaterHealing ||
                effect.kind == StatusEffect.Kind.Restoring)
            {
                float coefficient = IsPlayer ? 1 + 0.05f * Player.player.VitalityStacks : 1f;
                sum -= effect.intensity * coefficient;
            }
        }
        if (sum > 0)
        {
            TakeDamage(sum, true);
        }
        else if (sum < 0)
        {
            Life -= sum;
        }
    }

    protected virtual void Die()
    {
        dead = true;
    }

    public virtual void UseSkill(Skill skill, Vector3Int target)
    {
        skill.PerformSkill(target, this);
    }

    public override void OnGameTurnAdvanced()
    {
        base.OnGameTurnAdvanced();
    }

    public override void OnPlayerTurnFinished()
    {
        base.OnPlayerTurnFinished();
        MapTile tileObject;
        // Flames deal 1 to a player who is not fire-immune and 3 to any other mob. Star fire hurts
        // only the player.
        if (MapController.TryGetTileAt(GridLocation, out tileObject, MapController.Layer.Fire) 
            && tileObject.kind == MapTile.Kind.Fiery)
        {
            if (IsPlayer && !Player.FireImmune)
            {
                TakeDamage(1, false, "You are standing in flames!");
            }
            else if (!IsPlayer)
            {
                TakeDamage(3);
            }
        }
        if (MapController.TryGetTileAt(GridLocation, out tileObject, MapController.Layer.Fire) 
            && tileObject.kind == MapTile.Kind.StarburnFire && IsPlayer)
        {
            TakeDamage(4, false, "The star fire burns you!");
        }
        // Decays once per player turn; the setter keeps it from going below 0.
        TangleResistance -= 0.05f;
    }

    public override void OnMobTurnFinished()
    {
        base.OnMobTurnFinished();
        // Hides the sprite whenever the player cannot see this mob.
        spriteRenderer.enabled = Player.CanSee(this);
    }
}
