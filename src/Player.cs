/*
 * Drives the player-controlled mob, reached through a lazily found singleton. Static fields hold
 * the equipment map, inventory, chosen pony, kirin skill list and the tiles and mobs currently in
 * view. Turn length, melee damage and max life are derived from equipment, status effects and
 * pony. Kirinity (0–100) rises with damage taken and with Enraging effects, falls each turn, picks
 * the sprite tier and above 80 can set the player burning. Skills run at once or, when they need a
 * direction, through a coroutine that waits for other code to clear waitingForInput. A successful
 * skill goes through Animate, which advances the player turn only after the animation ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : Mob {
    public enum Pony {
        Autumn,
        Brownie,
        ForestFall
    }
    /// <summary>
    /// Filled on first access by finding the scene object named Player. The == null test uses
    /// Unity's overloaded comparison, so a destroyed object is looked up again.
    /// </summary>
    private static Player _player;
    public static Player player {
        get {
            if (_player == null) {
                _player = GameObject.Find("Player").GetComponent<Player>();
            }
            return _player;
        }
    }
    public static Inventory inventory;
    /// <summary>
    /// Maps each slot to the kind worn there, so each slot holds at most one item. The boolean
    /// properties below test with ContainsValue, whatever the slot.
    /// </summary>
    public static Dictionary<Equipment.Slot, Equipment.Kind> equipment =
        new Dictionary<Equipment.Slot, Equipment.Kind>();
    /// <summary>
    /// RefreshVisibleTiles swaps in a fresh empty list before calling MapController.Reveal.
    /// RefreshVisibleMobs and CanSee only test membership in it.
    /// </summary>
    public static List<Vector3Int> visibleTiles = new List<Vector3Int>();
    public static List<Mob> visibleMobs = new List<Mob>();

    private int vitalityStacks;
    private int flameStacks;
    /// <summary>
    /// Backing value for Kirinity. Writes through the property keep it within 0–100 and update the
    /// kirin bar and the sprite.
    /// </summary>
    [SerializeField] private float kirinity;
    public static List<KirinSkill> kirinAbilities;
    public static Pony pony;
    /// <summary>
    /// Read right after base.UseSkill returns: an abort is reset and spends no time, a success
    /// plays Animate, and anything else just advances the turn.
    /// </summary>
    public static bool skillSucceeded;
    public static bool skillUseAborted;
    /// <summary>
    /// Handshake for WaitForInput: the coroutine sets this flag and blocks until other code clears
    /// it. If input is still null at that point, the skill is dropped without spending a turn.
    /// </summary>
    public bool waitingForInput;
    public Vector3? input;
    public bool inputIsDirection;
    /// <summary>
    /// True for the whole run of Animate, and cleared before the turn advances.
    /// </summary>
    public static bool inAnimation;
    SpriteCollection sprites;
    [SerializeField, Tooltip("0 = Autumn, 1 = Brownie, 2 = Forest Fall")] List<SpriteCollection> spriteCollections; 


    /// <summary>
    /// Standing in water costs 1.2 time units per turn, unless BootsOfTravel is worn in any slot.
    /// </summary>
    protected float TimePerTurn {
        get {
            if (MapController.GetTileAt(GridLocation, MapController.Layer.Terrain).IsWater
                && !equipment.ContainsValue(Equipment.Kind.BootsOfTravel)) {
                return 1.2f;
            } else {
                return 1f;
            }
        }
    }
    /// <summary>
    /// Multiplies independent factors: 0.8 for BootsOfSpeed, the water factor, 0.5 under Speed, 0.8
    /// for Brownie and 1.1 for Forest Fall. For example, Brownie in water wearing speed boots gets
    /// 0.8 × 1.2 × 0.8 = 0.768.
    /// </summary>
    public static float PlayerTurnTime {
        get {
            return (equipment.ContainsValue(Equipment.Kind.BootsOfSpeed) ? 0.8f : 1f)
                * player.TimePerTurn
                * (player.effects.Exists(eff => eff.kind == StatusEffect.Kind.Speed) ? 0.5f : 1f)
                * (pony == Pony.Brownie ? 0.8f : 1f)
                * (pony == Pony.ForestFall ? 1.1f : 1f);
        }
    }
    public static bool FireBoosted {
        get {
            return equipment.ContainsValue(Equipment.Kind.FireMareCharm);
        }
    }
    public static bool KirinBoosted {
        get {
            // Silence cancels the GrowthCharm bonus, which MeleeDamage adds as three extra sides.
            return equipment.ContainsValue(Equipment.Kind.GrowthCharm) && !Silenced;
        }
    }
    public static bool FireImmune {
        get {
            return equipment.ContainsValue(Equipment.Kind.FireImmuneCharm);
        }
    }
    public int VitalityStacks {
        get {
            return vitalityStacks;
        }
        set {
            vitalityStacks = value;
            // Grows quadratically before the pony factor: 2 stacks give 50 + 20 + 4 = 74, then
            // 59.2 for Brownie or 88.8 for Forest Fall. Only maxLife changes, not current Life.
            maxLife = 50 + 10 * value + value * value;
            maxLife *= pony == Pony.Brownie ? 0.8f : 1f;
            maxLife *= pony == Pony.ForestFall ? 1.2f : 1f;
            InfoUI.UpdateVitalityText();
        }
    }
    public int FlameStacks {
        get {
            return flameStacks;
        }
        set {
            flameStacks = value;
            InfoUI.UpdateFlameStacks();
        }
    }
    public float Kirinity {
        get {
            return kirinity;
        }
        set {
            // Every change is clamped and refreshes the kirin bar and the sprite tier. This keeps
            // the many += and -= in this class within range.
            kirinity = Mathf.Clamp(value, 0f, 100f);
            InfoUI.SetKirinBar();
            SetSprite();
        }
    }
    public static bool Silenced {
        get {
            return player.effects.Exists(eff => eff.kind == StatusEffect.Kind.Silenced);
        }
    }

    protected override void Start() {
        base.Start();
        persistOnLevelEnd = true;
        // A new Inventory replaces the static one each time Start runs.
        inventory = new Inventory();
        inventory.isPlayer = true;
    }
    /// <summary>
    /// Bumping into an NPC is a melee attack instead of a move when CanMelee holds. Under Strength,
    /// walking into a tree first replaces it with grass and then moves.
    /// </summary>
    public override void MoveTo(Vector3Int direction, bool useTurn = true) {
        Enemy enemy;
        if (CanMelee && MobManager.NPCAtLocation(GridLocation + direction, out enemy)) {
            MeleeAttack(GridLocation + direction, false);
            return;
        }
        if (effects.Exists(eff => eff.kind == StatusEffect.Kind.Strength)
            && MapController.GetTileAt(GridLocation + direction, MapController.Layer.Terrain).kind == MapTile.Kind.Tree) {
            MapController.MakeTile(MapController.GetTile(MapTile.Kind.Grass), GridLocation + direction,
                MapController.Layer.Terrain);
        }
        base.MoveTo(direction, useTurn);
    }
    /// <summary>
    /// Kirinity grows by the raw damage, before any reduction. Non-DOT hits with BootsOfProtection
    /// lose a DiceRoll(2, 3) result but never drop below 1, and Sturdy then halves them: 7 damage
    /// with a roll of 4 becomes 3, then 1.5. The message shows the reduced value, and the base call
    /// gets "none" so it is not printed twice.
    /// </summary>
    public override void TakeDamage(float damage, bool DOT = false, string msg = "none", Vector3Int? source = null) {
        Kirinity += damage;
        if (!DOT && equipment.ContainsValue(Equipment.Kind.BootsOfProtection)) {
            int roll = Auxiliary.DiceRoll(2, 3);
            damage = Mathf.Max(damage - roll, 1f);
        }
        if (effects.Exists(eff => eff.kind == StatusEffect.Kind.Sturdy)) {
            damage = damage / 2f;
        }
        if (msg != "none") {
            InfoUI.Message(msg + string.Format(" ({0})", damage), false);
        }
        base.TakeDamage(damage, DOT, "none");
    }
    protected override void Die() {
        // With permadeath on, the saves for both true and false are deleted; otherwise only the
        // false one is, before GameController.GameOver.
        if (EscapeMenu.permadeathActive) {
            SaveHandler.DeleteSave(true);
            SaveHandler.DeleteSave(false);
        } else {
            SaveHandler.DeleteSave(false);
        }
        GameController.GameOver();
    }
    /// <summary>
    /// Standing on the stream of silence applies Silenced, unless Chatter is active or the player
    /// is already silenced. CheckKirinity runs last, so it sees the effect list as updated here.
    /// </summary>
    protected override void CheckEffects() {
        base.CheckEffects();
        if (MapController.GetTileAt(GridLocation, MapController.Layer.Terrain).kind == MapTile.Kind.StreamOfSilence) {
            if (!effects.Exists(eff => eff.kind == StatusEffect.Kind.Chatter) && !Silenced) {
                SOCollector.GetStatusEffect(StatusEffect.Kind.Silenced).ApplyEffect(this, -1);
                InfoUI.Message("Oops, that was part of the stream of silence!  You feel distant from your magic...", false);
            }
        }
        InfoUI.UpdateEffectList();
        CheckKirinity();
    }
    protected override void CheckDOTAndHealing() {
        // The chance grows linearly above 80 Kirinity: at 100 it is 20/200 = 10%, and at 80 or
        // below it is zero or negative, so it never fires. FireImmune blocks it and also strips
        // every effect flagged Fiery before the base DOT step.
        if (Random.Range(0f, 1f) < (Kirinity - 80) / 200 && !FireImmune) {
            SOCollector.GetStatusEffect(StatusEffect.Kind.Burning).ApplyEffect(this, -1);
            InfoUI.Message("Your anger begins to consume you! You are burning!", false);
        }
        if (FireImmune) {
            foreach (StatusEffect effect in effects.FindAll(ef => ef.Fiery)) {
                effect.RemoveEffect(this);
            }
        }
        base.CheckDOTAndHealing();
    }
    /// <summary>
    /// Silence pins Kirinity to 5 and skips drift. Otherwise Calming subtracts its intensity and
    /// Enraging adds it, then 1 is lost per call. The setter's clamp bounds each step.
    /// </summary>
    void CheckKirinity() {
        if (Silenced) {
            Kirinity = 5;
            return;
        }
        foreach (StatusEffect effect in effects) {
            if (effect.kind == StatusEffect.Kind.Calming) {
                Kirinity -= effect.intensity;
            }
            if (effect.kind == StatusEffect.Kind.Enraging) {
                Kirinity += effect.intensity;
            }
        }
        Kirinity -= 1;
    }
    /// <summary>
    /// Forest Fall can always melee; the other ponies need Strength.
    /// </summary>
    bool CanMelee {
        get {
            return pony == Pony.ForestFall || effects.Exists(e => e.kind == StatusEffect.Kind.Strength);
        }
    }
    /// <summary>
    /// Entangled blocks the attack. A hit needs an NPC exactly one tile away, and it lands even
    /// when MeleeDamage returns 0. With bounce set there is no Bleeding roll and no turn advance;
    /// otherwise there is a 60% Bleeding chance and one full player turn is spent.
    /// </summary>
    public void MeleeAttack(Vector3Int target, bool bounce) {
        if (effects.Exists(effect => effect.kind == StatusEffect.Kind.Entangled)) {
            InfoUI.Message("You are tangled and cannot attack right now.", true);
            return;
        }
        Enemy enemy;
        if (MobManager.NPCAtLocation(target, out enemy) && Auxiliary.IsExactlyOneTileAway(target, GridLocation)) {
            int damage = MeleeDamage();
            enemy.TakeDamage(damage, false, "You stab the " + enemy.mobName + " with your horn.");
            if (Random.Range(0f, 1f) < 0.6f && !bounce) {
                SOCollector.GetStatusEffect(StatusEffect.Kind.Bleeding).ApplyEffect(enemy, -1);
            }
            if (!bounce) {
                TurnController.AdvancePlayerTurn(PlayerTurnTime);
            }
        }
    }
    /// <summary>
    /// The base pool is chosen by Strength and Forest Fall, and with neither the result is 0
    /// without rolling. Forest Fall adds (Kirinity − 50)/10 dice above 50, plus √(2 × FlameStacks)
    /// sides and 3 more with KirinBoosted. Under Strength with Kirinity 70 and 8 flame stacks this
    /// gives 18 + 2 = 20 dice and 2 + 4 = 6 sides.
    /// </summary>
    public int MeleeDamage(int extraDice = 0, int extraSides = 0) {
        bool strength = effects.Exists(e => e.kind == StatusEffect.Kind.Strength);
        bool forestFall = pony == Pony.ForestFall;
        float baseDice = 0; float baseSides = 0;
        if (strength && forestFall) {
            baseDice = 18; baseSides = 2;
        } else if (strength) {
            baseDice = 15; baseSides = 2;
        } else if (forestFall) {
            baseDice = 6; baseSides = 2;
        } else {
            return 0;
        }
        if (forestFall) {
            baseDice += Mathf.Max((Kirinity - 50) / 10, 0f);
            baseSides += Mathf.Sqrt(2 * FlameStacks) + (KirinBoosted ? 3 : 0);
        }
        return Auxiliary.DiceRoll(baseDice + extraDice, baseSides + extraSides);
    }

    public override void UseSkill(Skill skill, Vector3Int target) {
        // A KirinSkill whose kirin flag is false is refused while Silenced, and no turn is spent.
        if (skill is KirinSkill kirinSkill && !kirinSkill.kirin && Silenced) {
            InfoUI.Message("You are unable to muster the anger to do this.", true); 
            return;
        }
        // Direction-needing skills hand off to WaitForInput and return at once; the rest of the
        // turn logic then runs inside the coroutine.
        if (skill.requireDirectionInput) {
            StartCoroutine(WaitForInput(skill as KirinSkill));
            return;
        }
        base.UseSkill(skill, target);
        if (skillUseAborted) 
        {
            skillUseAborted = false;
            return;
        }
        if (skillSucceeded) 
        {
            StartCoroutine(Animate(skill, target));
        } else {
            // A failed skill advances by useTime × PlayerTurnTime directly, the same amount
            // Animate spends after a success.
            TurnController.AdvancePlayerTurn(skill.useTime * PlayerTurnTime);
        }
    }
    /// <summary>
    /// Prompts the player to choose a direction for the skill to go.
    /// </summary>
    IEnumerator WaitForInput(KirinSkill kirinSkill) {
        // Yields every frame until waitingForInput is cleared. A failure here advances one
        // PlayerTurnTime whatever the useTime, and the animation target comes from the skill's
        // AnimationTarget.
        InfoUI.Message("--Target tile or direction needed--", true);
        waitingForInput = true;
        yield return new WaitUntil(() => !waitingForInput);
        if (input != null) {
            base.UseSkill(kirinSkill, Auxiliary.V3(input.Value));
            if (skillUseAborted) {
                skillUseAborted = false;
                yield break;
            }
            if (skillSucceeded) {
                StartCoroutine(Animate(kirinSkill, kirinSkill.AnimationTarget(Auxiliary.V3(input.Value))));
            } else {
                TurnController.AdvancePlayerTurn(PlayerTurnTime);
            }
        }
    }
    public override void OnMobTurnFinished() {
        base.OnMobTurnFinished();
        RefreshVisibleTiles();
        RefreshVisibleMobs();
    }
    /// <summary>
    /// Both turn callbacks refresh visibility, but only the end of the player's own turn also runs
    /// CheckEffects.
    /// </summary>
    public override void OnPlayerTurnFinished() {
        base.OnPlayerTurnFinished();
        RefreshVisibleTiles();
        RefreshVisibleMobs();
        CheckEffects();
    }
    public void RefreshVisibleTiles() {
        // Assigning a new list instead of clearing leaves any earlier reference to the old list
        // unchanged.
        visibleTiles = new List<Vector3Int>();
        MapController.Reveal();
    }
    /// <summary>
    /// Shows each NPC on a visible tile, collects it and updates its life bar, and hides the rest.
    /// It reads visibleTiles, so it must follow RefreshVisibleTiles.
    /// </summary>
    public void RefreshVisibleMobs() {
        visibleMobs.Clear();
        foreach (NPC mob in MobManager.NPCGrid.Values) {
            if (!IsNull(mob)) {
                if (visibleTiles.Contains(mob.GridLocation)) {
                    visibleMobs.Add(mob);
                    mob.spriteRenderer.enabled = true;
                    mob.lifeBar.UpdateBar();
                } else {
                    mob.spriteRenderer.enabled = false;
                }
            }
        }
    }
    public static bool CanSee(Mob mob) {
        return visibleTiles.Contains(mob.GridLocation);
    }
    public void DrinkPotion(Potion potion) {
        // Acts only if one potion could be removed. TeapotWithCrumpets then adds 5% of maxLife,
        // e.g. 3 life at maxLife 60, after the potion's own effects, and the drink costs one
        // player turn.
        if (inventory.TryRemoveItem(potion, 1)) {
            InfoUI.Message("You drink the " + potion.itemName + ".", false);
            potion.InstantEffects();
            foreach (StatusEffect effect in potion.effects) {
                effect.ApplyEffect(this, -1);
            }
            InfoUI.drank ++;
            if (equipment.ContainsValue(Equipment.Kind.TeapotWithCrumpets)) {
                Life += .05f * maxLife;
            }
            TurnController.AdvancePlayerTurn(PlayerTurnTime);
        }
    }
    public static void PickupEquipment(Equipment equip) {
        Equipment.Kind equippedKind;
        // A slot holds one kind, so the previous item there is dropped at the player's tile and
        // removed before the new one is added. This means Add never meets a duplicate key.
        if (equipment.TryGetValue(equip.slot, out equippedKind)) {
            ObjectManager.SpawnItem(equippedKind, player.GridLocation);
            equipment.Remove(equip.slot);
        }
        equipment.Add(equip.slot, equip.kind);
        InventoryUI.UpdateUI();
    }
    /// <summary>
    /// Given a position and a skill, will play an animation of an object moving to that position and resting
    /// there for a little bit.
    /// </summary>
    public static IEnumerator Animate(Skill skill, Vector3Int target) {
        // If no animation exists for the skill name, the flag drops and the turn advances at once.
        inAnimation = true;
        GridAnimation anim = SOCollector.GetAnimation(skill.skillName);
        if (anim != null) {
            yield return anim.Animate(target, player.GridLocation, skill);
        }
        inAnimation = false;
        TurnController.AdvancePlayerTurn(PlayerTurnTime * skill.useTime);
    }
    /// <summary>
    /// At each level start, sight is refreshed, life is refilled and the game autosaves.
    /// </summary>
    public static void LevelStart() {
        player.RefreshVisibleTiles();
        player.RefreshVisibleMobs();
        player.Life = player.maxLife;
        SaveHandler.Save(EscapeMenu.autosave, false);
    }
    public void SetSprite() {
        // Tiers: below 50 is base, 50 up to below 90 is angry, and 90 or more is nirik. For
        // example, Kirinity 89.5 is tier 1.
        int tier = Kirinity < 50 ? 0 : Kirinity < 90 ? 1 : 2;
        spriteRenderer.sprite = tier switch {
            0 => sprites.baseSprite,
            1 => sprites.angry,
            2 => sprites.nirik,
            _ => sprites.baseSprite,
        };
    }
    /// <summary>
    /// Each pony picks sprite set index 0–2 and a six-skill list, so the inspector list must follow
    /// that order. pony is set first because several skill constructors read it. The final resets
    /// go through the setters, refreshing the UI, sprite and maxLife.
    /// </summary>
    public void SetPony(Pony newPony) {
        pony = newPony;
        switch (newPony) {
            case Pony.Autumn:
                sprites = spriteCollections[0];
                kirinAbilities = new List<KirinSkill> {
                    new Inferno(),
                    new Fireball(pony),
                    new Burn(pony),
                    new Thorn(),
                    new Entangle(),
                    new Hedge(),
                };
                break;
            case Pony.Brownie:
                sprites = spriteCollections[1];
                kirinAbilities = new List<KirinSkill> {
                    new Fireball(pony),
                    new Burn(pony),
                    new SummonSpark(),
                    new Thorn(),
                    new Ivy(),
                    new SummonEnt(),
                };
                break;
            case Pony.ForestFall:
                sprites = spriteCollections[2];
                kirinAbilities = new List<KirinSkill> {
                    new Inferno(),
                    new ForestFire(),
                    new Burn(pony),
                    new Grasp(),
                    new Shove(),
                    new Bounce(),
                };
                break;
        }
        InfoUI.InitKirinBar();
        Kirinity = 0;
        VitalityStacks = 0;
        FlameStacks = 0;
    }
    
}
