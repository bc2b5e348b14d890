/*
 * Builds every tile, status effect, herb, tea, equipment piece, animation, NPC prefab and vault
 * layout in code the first time any public accessor runs, because each accessor calls Build first.
 * Build fills the tables in a fixed order: tiles, effects, herbs, teas, equipment, animations,
 * NPCs, vaults. Teas look up herbs and effects by kind, so those tables must already be filled.
 * Each sprite is a 1x1 sprite whose name holds a single character. Prefab GameObjects hang under
 * an inactive root, so their components neither wake nor update while they sit there.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using TK = MapTile.Kind;
using SK = StatusEffect.Kind;
using IK = Ingredient.Kind;
using PK = Potion.Kind;
using EK = Equipment.Kind;
using NF = NPC.BehaviorFlags;

/// <summary>
/// Holds every asset the game reads, built in code on first use. Sprites are blank placeholders
/// named by the one character the text screen draws; prefabs sit under one inactive root.
/// </summary>
public static class SOCollector
{
    /// <summary>
    /// Besides parenting the prefabs, a non-null root marks the tables as built.
    /// </summary>
    static GameObject root;
    /// <summary>
    /// One 1x1 texture is shared by every sprite S creates.
    /// </summary>
    static Texture2D texture;
    static List<MapTile> tiles;
    static List<Ingredient> ingredients;
    static List<Potion> potions;
    static List<Equipment> equipment;
    static List<ItemScriptableObject> items;
    static List<StatusEffect> effects;
    static List<GridAnimation> animations;
    static List<NPC> npcs;
    static List<VaultLayout> vaults;

    /// <summary>
    /// Every accessor builds first, so callers never see null lists.
    /// </summary>
    public static List<MapTile> Tiles { get { Build(); return tiles; } }
    public static List<Ingredient> Ingredients { get { Build(); return ingredients; } }
    public static List<Potion> Potions { get { Build(); return potions; } }

    /// <summary>
    /// Each lookup returns the first match, or null when nothing matches.
    /// </summary>
    public static StatusEffect GetStatusEffect(SK kind) { Build(); return effects.Find(e => e.kind == kind); }
    public static Equipment GetEquipment(EK kind) { Build(); return equipment.Find(e => e.kind == kind); }
    public static GridAnimation GetAnimation(string skillName) { Build(); return animations.Find(a => a.skillName == skillName); }
    public static VaultLayout GetVault(string name) { Build(); return vaults.Find(v => v.name == name); }

    public static bool GetItemByName(string name, out ItemScriptableObject item)
    {
        Build();
        // Herbs and teas are named after their enum kind, for example "FoalsBreath", and equipment
        // by its display name. The match is case-sensitive, unlike GetNPC by name.
        item = items.Find(i => i.itemName == name);
        return item != null;
    }

    /// <summary>
    /// Null for kinds without a prefab (the Dragon).
    /// </summary>
    public static GameObject GetNPC(Enemy.Kind kind) { Build(); return Go(npcs.Find(n => n is Enemy e && e.kind == kind)); }
    /// <summary>
    /// Matches mobName ignoring case, so "ent" and "Ent" both find the Ent prefab.
    /// </summary>
    public static GameObject GetNPC(string name) { Build(); return Go(npcs.Find(n => string.Equals(n.mobName, name, StringComparison.OrdinalIgnoreCase))); }
    /// <summary>
    /// Lets a failed Find come back as null instead of throwing.
    /// </summary>
    static GameObject Go(NPC npc) { return npc == null ? null : npc.gameObject; }

    static void Build()
    {
        // Only the first call builds; every later call returns here.
        if (root != null) return;
        root = new GameObject("Prefabs");
        // The root is made inactive before any prefab is added, so no prefab component's Awake
        // runs under it.
        root.SetActive(false);
        texture = new Texture2D(1, 1);
        tiles = new List<MapTile>();
        ingredients = new List<Ingredient>();
        potions = new List<Potion>();
        equipment = new List<Equipment>();
        items = new List<ItemScriptableObject>();
        effects = new List<StatusEffect>();
        animations = new List<GridAnimation>();
        npcs = new List<NPC>();
        vaults = new List<VaultLayout>();

        // Terrain tiles other than grass carry a base color; grass is tinted by noise.
        Tile(TK.Grass, ".", walkable: true, flammable: true);
        Tile(TK.Tree, "T", blocksVision: true, flammable: true, color: new Color(0.1f, 0.45f, 0.15f));
        Tile(TK.OuterWall, "#", blocksVision: true, color: new Color(0.45f, 0.45f, 0.45f));
        // The Hider tile's sprite character is a space.
        Tile(TK.Hider, " ");
        // A null character leaves the tile without a sprite; NewTile skips S.
        Tile(TK.FogOfWar, null);
        Tile(TK.Blank, null);
        Tile(TK.Item, "?");
        Tile(TK.Campfire, "&", interactable: true, color: new Color(1f, 0.6f, 0.2f));
        // Tile returns the MapTile it registered, so a prefab can be attached to it in the same
        // statement.
        Tile(TK.Hedge, "H", blocksVision: true, flammable: true, color: new Color(0.2f, 0.5f, 0.2f)).gameObject = Prefab<HedgeObject>("Hedge").gameObject;
        Tile(TK.Water, "~", walkable: true, color: new Color(0.2f, 0.4f, 1f));
        Tile(TK.StreamOfSilence, "=", walkable: true, color: new Color(0.6f, 0.5f, 0.9f));
        Tile(TK.Burnt, ",");
        Tile(TK.Fiery, "^").gameObject = Prefab<FireObject>("Fire").gameObject;
        Tile(TK.LevelExit, ">", interactable: true, color: new Color(1f, 1f, 1f));
        Tile(TK.AnimTile, "o");
        Tile(TK.SpiderWeb, ":", walkable: true, flammable: true, color: new Color(0.85f, 0.85f, 0.85f));
        Tile(TK.Boulder, "0", interactable: true, color: new Color(0.6f, 0.55f, 0.5f));
        // The star fire is a FireObject with starburn set; it needs its own prefab because the
        // plain "Fire" prefab keeps starburn unset.
        FireObject starFire = Prefab<FireObject>("Star Fire");
        starFire.starburn = true;
        Tile(TK.StarburnFire, "*").gameObject = starFire.gameObject;
        Tile(TK.StarburnAsh, ";");
        // The entrance hides the puzzle behind it until the player steps on it.
        Tile(TK.SokobanEntrance, "+", walkable: true, blocksVision: true, color: new Color(0.5f, 0.4f, 0.3f)).gameObject = Prefab<SokobanArea>("Sokoban Entrance").gameObject;
        // Ivy gets neither walkability nor colour, only its prefab.
        Tile(TK.Ivy, "%").gameObject = Prefab<IvyObject>("Ivy").gameObject;

        // Arguments after the colour are duration, then intensity (0 when omitted). Chatter lasts
        // 30 with no intensity.
        Effect(SK.Chatter, "Chatter", new Color(1f, 0.85f, 0.3f), 30);
        Effect(SK.Speed, "Speed", new Color(0.3f, 0.9f, 1f), 10);
        // Burning has duration 3 and intensity 3.
        Effect(SK.Burning, "Burning", new Color(1f, 0.45f, 0f), 3, 3);
        // Lasts until Chatter or a fiery tea ends it; the long duration keeps it through a save.
        Effect(SK.Silenced, "Silenced", new Color(0.55f, 0.55f, 0.7f), 999, 0, true);
        // Intensity is the percent chance to break free.
        Effect(SK.Entangled, "Entangled", new Color(0.2f, 0.6f, 0.2f), 4, 30);
        // Healing and Greater Healing share a duration of 5; intensity 2 against 4 is what tells
        // them apart.
        Effect(SK.Healing, "Healing", new Color(0.4f, 1f, 0.4f), 5, 2);
        Effect(SK.Calming, "Calm", new Color(0.6f, 0.8f, 1f), 10, 5);
        Effect(SK.Enraging, "Enraged", new Color(0.9f, 0.2f, 0.2f), 10, 5);
        Effect(SK.Slow, "Slow", new Color(0.5f, 0.5f, 0.5f), 5);
        Effect(SK.Blazing, "Blazing", new Color(1f, 0.2f, 0f), 3, 5);
        Effect(SK.Bleeding, "Bleeding", new Color(0.7f, 0f, 0f), 3, 1);
        Effect(SK.Starburnt, "Starburnt", new Color(0.8f, 0.5f, 1f), 5, 2);
        Effect(SK.GreaterHealing, "Greater Healing", new Color(0.2f, 1f, 0.6f), 5, 4);
        Effect(SK.Strength, "Strength", new Color(0.8f, 0.5f, 0.2f), 10);
        Effect(SK.Sturdy, "Sturdy", new Color(0.6f, 0.6f, 0.4f), 10);
        // Restoring has the longest finite duration here, 20, at intensity 1.
        Effect(SK.Restoring, "Restoring", new Color(0.5f, 1f, 0.8f), 20, 1);
        // Marks an NPC that lost track of the evading player.
        Effect(SK.Evaded, "Evaded", new Color(0.3f, 0.3f, 0.3f), 3);

        // Each herb is also added to the items list, so GetItemByName finds it under its enum
        // name.
        Herb(IK.FoalsBreath, "f", "A common, airy herb.");
        Herb(IK.DragonMint, "d", "A rare and fiery mint.");
        Herb(IK.Kiregano, "k", "A pungent herb.");
        Herb(IK.Hoofsemary, "h", "A hardy herb.");
        Herb(IK.Chamomare, "c", "A common, soothing flower.");
        Herb(IK.Bergapon, "b", "A fragrant citrus.");
        Herb(IK.Haysuckle, "y", "A rare, sweet flower.");
        Herb(IK.Cinnamare, "$", "The rare spice you came for.");

        // Herbs after the tooltip form the recipe. A repeated herb counts twice, so Frothy needs
        // two FoalsBreath and one Kiregano.
        Brew(PK.ChatterTea, SK.Chatter, "Keeps your magic from being silenced.", IK.FoalsBreath, IK.Chamomare);
        Brew(PK.Fiery, SK.Enraging, "Stokes your anger and breaks silence.", IK.DragonMint, IK.Kiregano);
        Brew(PK.EarlGrey, SK.Healing, "Heals a little, then a little more.", IK.Bergapon, IK.FoalsBreath);
        Brew(PK.Frothy, SK.Speed, "You act twice as fast for a while.", IK.FoalsBreath, IK.FoalsBreath, IK.Kiregano);
        // A null effect adds no status effect to the tea; Vitality and Flames get none.
        Brew(PK.Vitality, null, "Heals and lastingly raises your life.", IK.Haysuckle, IK.DragonMint);
        Brew(PK.CalmingTea, SK.Calming, "Soothes your anger.", IK.Chamomare, IK.Chamomare);
        Brew(PK.EarlRed, SK.GreaterHealing, "Heals well and ends burns and bleeding.", IK.Bergapon, IK.Bergapon, IK.Hoofsemary);
        Brew(PK.StronkTea, SK.Strength, "Great strength: break free, fell trees, fight with hooves.", IK.Hoofsemary, IK.Kiregano, IK.Kiregano);
        Brew(PK.Flames, null, "Adds a flame stack and breaks silence.", IK.DragonMint, IK.DragonMint);
        Brew(PK.ThickTea, SK.Sturdy, "Halves the damage you take.", IK.Hoofsemary, IK.Chamomare);
        Brew(PK.TastyTea, SK.Restoring, "Slowly restores life.", IK.Haysuckle, IK.Chamomare, IK.Bergapon);

        // The two numbers go into the private fields spawnWeight and minFloor. The Fire Immunity
        // Charm gets 10 and 4.
        Equip(EK.FireImmuneCharm, Equipment.Slot.Charm, "Fire Immunity Charm", 10, 4, "Fire cannot harm you.");
        Equip(EK.BootsOfProtection, Equipment.Slot.Boots, "Boots of Protection", 15, 2, "Direct hits deal 2d3 less damage.");
        Equip(EK.BootsOfSpeed, Equipment.Slot.Boots, "Boots of Speed", 10, 3, "You move and act faster.");
        Equip(EK.FireMareCharm, Equipment.Slot.Charm, "Fire Mare Charm", 10, 3, "Your fire magic grows stronger.");
        Equip(EK.BootsOfTravel, Equipment.Slot.Boots, "Boots of Travel", 10, 2, "Webs and vines cannot hold you.");
        Equip(EK.UrsaCharm, Equipment.Slot.Charm, "Ursa Charm", 5, 6, "Your flames leave star burns.");
        Equip(EK.ShadowCharm, Equipment.Slot.Charm, "Shadow Charm", 10, 3, "Unwary creatures notice you only up close.");
        Equip(EK.TeapotOfPlenty, Equipment.Slot.Teapot, "Teapot of Plenty", 10, 2, "Each brew makes more tea.");
        Equip(EK.HeatedTeapot, Equipment.Slot.Teapot, "Heated Teapot", 10, 3, "Brew anywhere (T).");
        Equip(EK.TeapotWithCrumpets, Equipment.Slot.Teapot, "Teapot with Crumpets", 10, 4, "Each tea you drink heals you a little.");
        Equip(EK.GrowthCharm, Equipment.Slot.Charm, "Growth Charm", 10, 5, "Your plant magic grows stronger.");

        // Animation tiles: first explosion ring, fading ring, projectile.
        Anim(GridAnimation.Clip.Entangle, "Entangle", "%%%");
        // The three characters are taken in order as the first ring, the fading ring and the
        // projectile, so each string needs at least three.
        Anim(GridAnimation.Clip.Fireball, "Fireball", "Oo*");
        Anim(GridAnimation.Clip.Inferno, "Inferno", "Oo*");
        Anim(GridAnimation.Clip.Burn, "Burn", "Oo*");
        Anim(GridAnimation.Clip.Thorn, "Thorn", "///");
        Anim(GridAnimation.Clip.Lightning, "Lightning", "zzz");
        Anim(GridAnimation.Clip.WaterBolt, "Water Bolt", "~~~");
        Anim(GridAnimation.Clip.Spines, "Spines", "'''");
        Anim(GridAnimation.Clip.StarBurn, "Star Burn", "*+*");

        // The numbers set maxLife, damageDice and damageSides. The angry rabbit gets 8, 1 and 3.
        Foe<Enemy>(Enemy.Kind.AngryRabbit, "angry rabbit", "r", 8, 1, 3, NF.Aggressive, NF.MillsAbout);
        Foe<Enemy>(Enemy.Kind.Parasprite, "parasprite", "p", 4, 1, 2, NF.Aggressive, NF.MillsAbout, NF.Multiplies);
        // Built as Twittermite, so the Lightning skill can tell these apart and spare them.
        Foe<Twittermite>(Enemy.Kind.Twittermites, "Twittermites", "t", 15, 1, 3, NF.Aggressive);
        Foe<Merpony>(Enemy.Kind.Merpony, "merpony", "m", 15, 1, 4, NF.Aggressive, NF.AttacksFromRange);
        Foe<Enemy>(Enemy.Kind.Timberwolf, "timberwolf", "w", 20, 2, 4, NF.Aggressive, NF.MillsAbout);
        Foe<Manticore>(Enemy.Kind.Manticore, "manticore", "M", 30, 2, 5, NF.Aggressive, NF.AttacksFromRange);
        Foe<JungleSpirit>(Enemy.Kind.JungleSpirit, "jungle spirit", "J", 35, 2, 4, NF.Aggressive, NF.PassesThroughTrees);
        Foe<Ursa>(Enemy.Kind.Ursa, "ursa", "U", 80, 3, 6, NF.Aggressive);
        // The skills set the allies' life, bonuses and time to stay; the Ent is slow.
        Ent ent = Npc<Ent>("Ent", "E", 30, 2, 4, NF.Aggressive);
        // The Ent is an NPC, not a Foe, so it keeps no Enemy kind and GetNPC by kind cannot find
        // it.
        ent.timed = true;
        // baseTimePerTurn is private, so it is set through reflection by its exact field name.
        Set(ent, "baseTimePerTurn", 1.5f);
        // Set after creation because Npc returns the built prefab.
        Npc<Spark>("spark", "s", 1, 1, 6, NF.Aggressive).timed = true;

        // All rows of a layout have the same length here; Vault takes the width from the first
        // row.
        Vault("sokoban1",
            "#########",
            "#e.....h#",
            "#.......#",
            "####.####",
            "####0####",
            "#...0...#",
            "#.0...0.#",
            "#.......#",
            "####+####");
        // A second Sokoban layout; each of these two has one '+' entrance in its bottom row.
        Vault("sokoban2",
            "###########",
            "#h...#...e#",
            "#....#....#",
            "###0###0###",
            "#..0...0..#",
            "#.........#",
            "#.0..0..0.#",
            "#.........#",
            "#####+#####");
        // These two layouts have one 'E' entrance each in the bottom row.
        Vault("rand vault 1",
            "#######",
            "#h.e.h#",
            "#.....#",
            "#..:..#",
            "#.....#",
            "##...##",
            "###E###");
        // Water rings the inside of this layout, and the gap in its fifth row leads to the 'E'
        // entrance.
        Vault("rand vault 2",
            "#########",
            "#~~~~~~~#",
            "#~h.e.h~#",
            "#~.....~#",
            "#~~~.~~~#",
            "#.......#",
            "####E####");
        // Trees surround the walled shrine, and its level exit '>' sits inside the walls.
        Vault("Forest Shrine",
            "TTTTTTTTT",
            "TT#####TT",
            "T##~~~##T",
            "T#~.h.~#T",
            "T#..>..#T",
            "T#~...~#T",
            "T##...##T",
            "TT##.##TT",
            "TTTTETTTT");
        // The largest layout, 11 by 11, with its single 'E' entrance in the bottom row.
        Vault("Cinnamare Grove",
            "TTTTTTTTTTT",
            "TTT~~~~~TTT",
            "TT~~...~~TT",
            "T~~..h..~~T",
            "T~..TCT..~T",
            "T~...>...~T",
            "T~~.....~~T",
            "TT~~...~~TT",
            "TTT~~.~~TTT",
            "TTTT...TTTT",
            "TTTTTETTTTT");
    }

    /// <summary>
    /// The sprite covers the whole 1x1 texture with its pivot at the centre; only the name differs
    /// between sprites.
    /// </summary>
    static Sprite S(string c)
    {
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = c;
        return sprite;
    }

    /// <summary>
    /// Sets a private serialized field, as the inspector would.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        // GetField returns null for a misspelled name, and SetValue then throws a
        // NullReferenceException, so field names must match exactly.
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    static T Prefab<T>(string name) where T : Component
    {
        // Parenting under the inactive root keeps the new object out of play.
        GameObject go = new GameObject(name);
        go.transform.SetParent(root.transform);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// All flags default to false, and a tile given no colour keeps needsBaseColor unset.
    /// </summary>
    static MapTile Tile(TK kind, string c, bool walkable = false, bool blocksVision = false, bool interactable = false, bool flammable = false, Color? color = null)
    {
        MapTile tile = NewTile(kind, c);
        tile.walkable = walkable;
        tile.blocksVision = blocksVision;
        tile.interactable = interactable;
        tile.flammable = flammable;
        // Only tiles given a colour are marked for a base colour.
        if (color.HasValue)
        {
            tile.needsBaseColor = true;
            tile.color = color.Value;
        }
        tiles.Add(tile);
        return tile;
    }

    static MapTile NewTile(TK kind, string c)
    {
        // Each call makes a new MapTile; the Anim tiles come from here without being added to the
        // tiles list.
        MapTile tile = ScriptableObject.CreateInstance<MapTile>();
        tile.name = kind.ToString();
        tile.kind = kind;
        if (c != null) tile.sprite = S(c);
        return tile;
    }

    /// <summary>
    /// The created effect is stored only in the effects list, where GetStatusEffect and Brew find
    /// it by kind.
    /// </summary>
    static void Effect(SK kind, string name, Color color, int duration, float intensity = 0, bool indefinite = false)
    {
        StatusEffect effect = ScriptableObject.CreateInstance<StatusEffect>();
        effect.kind = kind;
        effect.statusName = name;
        effect.statusColor = color;
        effect.duration = duration;
        effect.intensity = intensity;
        effect.indefiniteDuration = indefinite;
        effects.Add(effect);
    }

    /// <summary>
    /// Every item made here, whether herb, tea or equipment, is added to items for GetItemByName.
    /// </summary>
    static T Item<T>(string name, string c, string tooltip) where T : ItemScriptableObject
    {
        T item = ScriptableObject.CreateInstance<T>();
        item.itemName = name;
        item.sprite = S(c);
        item.tooltipText = tooltip;
        items.Add(item);
        return item;
    }

    static void Herb(IK kind, string c, string tooltip)
    {
        Ingredient herb = Item<Ingredient>(kind.ToString(), c, tooltip);
        herb.kind = kind;
        ingredients.Add(herb);
    }

    static void Brew(PK kind, SK? effect, string tooltip, params IK[] recipe)
    {
        // Every tea is drawn with the same character.
        Potion potion = Item<Potion>(kind.ToString(), "!", tooltip);
        potion.kind = kind;
        potion.recipe = new List<Ingredient>();
        // Find returns null for a herb kind not yet built, so every Herb call must come before the
        // Brew calls.
        foreach (IK herb in recipe) potion.recipe.Add(ingredients.Find(i => i.kind == herb));
        // Only the first effect of that kind is attached.
        if (effect.HasValue) potion.effects.Add(effects.Find(e => e.kind == effect.Value));
        potions.Add(potion);
    }

    static void Equip(EK kind, Equipment.Slot slot, string name, int spawnWeight, int minFloor, string tooltip)
    {
        // The sprite character depends on the slot: boots, charm, or anything else, meaning a
        // teapot.
        Equipment equip = Item<Equipment>(name, slot == Equipment.Slot.Boots ? "[" : slot == Equipment.Slot.Charm ? "\"" : "{", tooltip);
        equip.kind = kind;
        equip.slot = slot;
        equip.uiName = name;
        // Marks the item as equipment for any code that sorts items by category.
        equip.category = ItemScriptableObject.Category.Equip;
        Set(equip, "spawnWeight", spawnWeight);
        Set(equip, "minFloor", minFloor);
        equipment.Add(equip);
    }

    static void Anim(GridAnimation.Clip clip, string skillName, string chars)
    {
        GridAnimation anim = ScriptableObject.CreateInstance<GridAnimation>();
        anim.clip = clip;
        anim.skillName = skillName;
        // Each animation gets three new tiles, one per character of chars.
        Set(anim, "explosionTile1", NewTile(TK.AnimTile, chars.Substring(0, 1)));
        Set(anim, "explosionTile2", NewTile(TK.AnimTile, chars.Substring(1, 1)));
        Set(anim, "projecTile", NewTile(TK.AnimTile, chars.Substring(2, 1)));
        animations.Add(anim);
    }

    static T Npc<T>(string name, string c, float maxLife, int dice, int sides, params NF[] flags) where T : NPC
    {
        T npc = Prefab<T>(name);
        // Each NPC prefab draws its character through its own SpriteRenderer.
        SpriteRenderer renderer = npc.gameObject.AddComponent<SpriteRenderer>();
        renderer.sprite = S(c);
        renderer.sortingOrder = 4;
        npc.mobName = name;
        npc.maxLife = maxLife;
        // Life starts at maxLife, so the prefab begins at full life.
        npc.Life = maxLife;
        npc.damageDice = dice;
        npc.damageSides = sides;
        // The flags are copied into a new list, so the params array is not kept.
        npc.flags = new List<NF>(flags);
        npcs.Add(npc);
        return npc;
    }

    static void Foe<T>(Enemy.Kind kind, string name, string c, float maxLife, int dice, int sides, params NF[] flags) where T : Enemy
    {
        // Sets the Enemy kind after building, which is how GetNPC by kind finds the prefab.
        Npc<T>(name, c, maxLife, dice, sides, flags).kind = kind;
    }

    /// <summary>
    /// Rows run top to bottom; 'E' and '+' mark entrances.
    /// </summary>
    static void Vault(string name, params string[] rows)
    {
        VaultLayout vault = ScriptableObject.CreateInstance<VaultLayout>();
        vault.name = name;
        // The size comes from the rows: sokoban1 has 9 rows of 9 characters, so its box is 9 by 9.
        vault.boundingBox = new RectInt(0, 0, rows[0].Length, rows.Length);
        for (int y = 0; y < rows.Length; y++)
        {
            for (int x = 0; x < rows[y].Length; x++)
            {
                // Rows are flipped so the top row gets the highest y. In sokoban1, row 0 maps to y
                // 8 and the '+' in the bottom row lands at (4, 0).
                Vector3Int offset = new Vector3Int(x, rows.Length - 1 - y, 0);
                vault.Map[offset] = rows[y][x];
                // A layout may have no entrance, in which case the list stays empty.
                if (rows[y][x] == 'E' || rows[y][x] == '+') vault.entrances.Add(offset);
            }
        }
        vaults.Add(vault);
    }
}
