using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs a player does from the start program: new game, moving and fog, waiting, melee,
/// skills, picking up, brewing and drinking.
/// </summary>
public class PlayTests
{
    static readonly (string key, Vector3Int dir)[] Keys =
    {
        ("UpArrow", Vector3Int.up), ("DownArrow", -Vector3Int.up), ("LeftArrow", -Vector3Int.right),
        ("RightArrow", Vector3Int.right), ("Numpad7", new Vector3Int(-1, 1, 0)), ("Numpad9", new Vector3Int(1, 1, 0)),
        ("Numpad1", new Vector3Int(-1, -1, 0)), ("Numpad3", new Vector3Int(1, -1, 0)),
    };

    static Player P => Scene.Player;
    static Vector3Int At => P.GridLocation;
    static MapTile.Kind Terrain(Vector3Int v) => MapController.GetTileAt(v, MapController.Layer.Terrain).kind;
    static MapTile.Kind Hider(Vector3Int v) => MapController.GetTileAt(v, MapController.Layer.Hider).kind;
    static string Text(string name) => GameObject.Find(name).GetComponent<TMPro.TextMeshProUGUI>().text;
    static string Log => Text("Log");

    /// <summary>The first move key whose neighbouring cell passes the test.</summary>
    static (string key, Vector3Int dir) KeyTo(System.Func<Vector3Int, bool> test) => Keys.First(k => test(At + k.dir));

    /// <summary>Grass in a square around the player, so a skill's line is open (set-up only).</summary>
    static void Clear(int r)
    {
        foreach (Vector2Int v in new RectInt(At.x - r, At.y - r, 2 * r + 1, 2 * r + 1).allPositionsWithin)
            MapController.MakeTile(MapController.GetTile(MapTile.Kind.Grass), new Vector3Int(v.x, v.y, 0));
        P.RefreshVisibleTiles();
    }

    static Enemy Spawn(Vector3Int at, Enemy.Kind kind = Enemy.Kind.Timberwolf)
    {
        Assert.True(MobManager.SpawnEnemy(at, kind, out Enemy e));
        Scene.Do("wait 1");
        return e;
    }

    static void New(string pony) => Scene.NewGame(pony, 1);

    static void Effect(StatusEffect.Kind kind, int turns = -1) => SOCollector.GetStatusEffect(kind).ApplyEffect(P, turns);

    // 1. New game for each pony: its own six skills, and play only after the intro's Enters.
    [Theory]
    [InlineData("Autumn", "Inferno,Fireball,Burn,Thorn,Entangle,Hedge")]
    [InlineData("Brownie", "Fireball,Burn,Spark,Thorn,Ivy,Ent")]
    [InlineData("ForestFall", "Inferno,Forest Fire,Burn,Grasp,Shove,Bounce")]
    public void NewGameGivesEachPonyItsSkillsThenPlayAfterIntro(string pony, string skills)
    {
        Scene.Fresh(1);
        string screen = Scene.Do("click " + pony);
        string[] names = skills.Split(',');
        for (int i = 0; i < 6; i++) Assert.Contains($"[Skill{i + 1}] {i + 1} {names[i]}", screen);
        Assert.Equal(names, Player.kirinAbilities.Select(s => s.skillName));
        Assert.Equal(pony, Player.pony.ToString());

        Scene.Do("Enter", "Enter", "Space");
        Assert.False(GameController.gameStarted);
        Assert.Equal(0f, TurnController.GameTime);
        Assert.Contains("You begin your quest", Scene.Do("Enter"));
        Assert.True(GameController.gameStarted);
        Scene.Do("Space");
        Assert.True(TurnController.GameTime > 0);
    }

    // 2. Moving, bumping, and the fog following the player.
    [Fact]
    public void MovingBumpingAndFogFollowThePlayer()
    {
        New("Autumn");
        var seen = new HashSet<Vector3Int>(Player.visibleTiles);
        var (key, dir) = KeyTo(v => MapController.IsWalkableAndEmpty(v) && !MapController.GetTileAt(v).IsWater);
        Vector3Int from = At;
        var hidden = new RectInt(from.x - 8, from.y - 8, 17, 17).allPositionsWithin
            .Select(v => new Vector3Int(v.x, v.y, 0)).Where(v => Hider(v) == MapTile.Kind.Hider).ToList();

        Scene.Do(key);
        Assert.Equal(from + dir, At);
        Assert.Equal(1f, TurnController.GameTime);
        // Cells seen before and out of sight now are remembered fog; new cells are uncovered.
        var left = seen.Where(v => !Player.visibleTiles.Contains(v)).ToList();
        Assert.NotEmpty(left);
        Assert.All(left, v => Assert.Equal(MapTile.Kind.FogOfWar, Hider(v)));
        Assert.All(Player.visibleTiles, v => Assert.Equal(MapTile.Kind.Blank, Hider(v)));
        Assert.Contains(hidden, v => Player.visibleTiles.Contains(v));

        // Bumping into a tree: a message, no move, no turn.
        Clear(2);
        MapController.MakeTile(MapController.GetTile(MapTile.Kind.Tree), At + Vector3Int.up);
        Vector3Int here = At;
        Assert.Contains("You bump into something.", Scene.Do("UpArrow"));
        Assert.Equal(here, At);
        Assert.Equal(1f, TurnController.GameTime);
    }

    // 3. Waiting a turn: time passes, enemies act, effects wear off.
    [Fact]
    public void WaitingATurnLetsEnemiesActAndEffectsWearOff()
    {
        New("Autumn");
        Clear(2);
        Spawn(At + Vector3Int.right, Enemy.Kind.AngryRabbit);
        Effect(StatusEffect.Kind.Slow, 1);
        Assert.Contains(P.effects, e => e.kind == StatusEffect.Kind.Slow);

        Scene.Do("Space");
        Assert.Equal(1f, TurnController.GameTime);
        Assert.True(P.Life < P.maxLife, "the rabbit beside the player should attack");
        Assert.Contains("The angry rabbit hits you.", Log);

        Scene.Do("Space");
        Assert.Equal(2f, TurnController.GameTime);
        Assert.DoesNotContain(P.effects, e => e.kind == StatusEffect.Kind.Slow);
    }

    // 4. Melee: Forest Fall, or any pony with Strength, bumping an enemy damages it.
    [Theory]
    [InlineData("ForestFall", false, true)]
    [InlineData("Brownie", true, true)]
    [InlineData("Autumn", false, false)]
    public void BumpingAnEnemyMeleesOnlyForForestFallOrStrength(string pony, bool strength, bool hits)
    {
        New(pony);
        Clear(2);
        if (strength) Effect(StatusEffect.Kind.Strength);
        Enemy wolf = Spawn(At + Vector3Int.right);
        Vector3Int here = At;
        float t = TurnController.GameTime;

        Scene.Do("RightArrow");
        Assert.Equal(here, At);
        Assert.Equal(hits, wolf.Life < wolf.maxLife);
        Assert.Equal(hits, Log.Contains("You stab the timberwolf with your horn."));
        Assert.Equal(hits, TurnController.GameTime > t);
    }

    // 5. Each pony's six skills, the direction prompt answered with a move key or cancelled.
    [Theory]
    [InlineData("Autumn")]
    [InlineData("Brownie")]
    [InlineData("ForestFall")]
    public void EachPonysSixSkillsWork(string pony)
    {
        for (int i = 0; i < 6; i++)
        {
            New(pony);
            Clear(5);
            Spawn(At + 3 * Vector3Int.right);
            KirinSkill skill = Player.kirinAbilities[i];
            // A level of anger at which the skill cannot fail.
            P.Kirinity = skill.kirin ? 0 : 100;
            float t = TurnController.GameTime;
            string key = "Digit" + (i + 1);
            Player.skillSucceeded = false;

            if (skill.requireDirectionInput)
            {
                Assert.Contains("--Target tile or direction needed--", Scene.Do(key));
                Assert.True(P.waitingForInput);
                Scene.Do("Escape");
                Assert.False(P.waitingForInput);
                Assert.Equal(t, TurnController.GameTime);
                Assert.Equal(skill.kirin ? 0 : 100, P.Kirinity);
                Scene.Do(key, "RightArrow");
            }
            else Scene.Do(key);

            Assert.False(P.waitingForInput, skill.skillName);
            Assert.True(Player.skillSucceeded, skill.skillName);
            Assert.True(skill.kirin ? P.Kirinity > 0 : P.Kirinity < 100, skill.skillName + " costs its anger");
            Assert.True(TurnController.GameTime > t || skill.useTime == 0, skill.skillName + " takes its turn");
            Assert.True(InputController.CanInput, skill.skillName + " gives the turn back");
        }
    }

    // 6. Picking up herbs and equipment; a worn piece in the same slot drops at the feet.
    [Fact]
    public void PickingUpTakesHerbsAndSwapsEquipment()
    {
        New("Autumn");
        ObjectManager.SpawnItem(Equipment.Kind.BootsOfSpeed, At);
        Scene.Do("wait 1", "G");
        Assert.Equal(Equipment.Kind.BootsOfSpeed, Player.equipment[Equipment.Slot.Boots]);

        ObjectManager.SpawnItem(Equipment.Kind.BootsOfProtection, At);
        ObjectManager.SpawnItem(Ingredient.Kind.Chamomare, At);
        string screen = Scene.Do("wait 1", "G");
        Assert.Equal(Equipment.Kind.BootsOfProtection, Player.equipment[Equipment.Slot.Boots]);
        Assert.Contains("Worn: Boots of Protection", screen);
        Assert.Equal(1, Player.inventory.GetQuantity(ObjectManager.GetItemObj(Ingredient.Kind.Chamomare)));
        List<Item> floor = ObjectManager.ItemsAtLocation(At);
        Assert.Single(floor);
        Assert.Equal(Equipment.Kind.BootsOfSpeed, ((Equipment)floor[0].item).kind);

        // The dropped boots can be picked up again.
        Scene.Do("wait 1", "G");
        Assert.Equal(Equipment.Kind.BootsOfSpeed, Player.equipment[Equipment.Slot.Boots]);
    }

    // 7. Brewing a tea at a campfire from its recipe, then drinking it.
    [Fact]
    public void BrewingATeaAtTheCampfireAndDrinkingIt()
    {
        New("Autumn");
        ItemScriptableObject chamomare = ObjectManager.GetItemObj(Ingredient.Kind.Chamomare);
        ItemScriptableObject calming = ObjectManager.GetItemObj(Potion.Kind.CalmingTea);
        Player.inventory.AddItem(chamomare, 3);
        var (key, _) = KeyTo(v => Terrain(v) == MapTile.Kind.Campfire);

        string screen = Scene.Do(key);
        Assert.True(PotionUI.Active);
        Assert.Contains("Brew", screen);
        screen = Scene.Do("click Chamomare", "click Chamomare", "click Brew");
        Assert.Contains("You brew 3 CalmingTea.", screen);
        Assert.Equal(3, Player.inventory.GetQuantity(calming));
        Assert.Equal(1, Player.inventory.GetQuantity(chamomare));

        float t = TurnController.GameTime, k = P.Kirinity;
        screen = Scene.Do("click CalmingTea");
        Assert.Contains("You drink the CalmingTea.", screen);
        Assert.Equal(2, Player.inventory.GetQuantity(calming));
        Assert.Contains(P.effects, e => e.kind == StatusEffect.Kind.Calming);
        Assert.True(P.Kirinity < k - 1);
        Assert.True(TurnController.GameTime > t);
    }

    // Rules the jobs rest on.

    // The fail chance each skill button shows: kirin skills fail above their threshold (+10 for
    // Forest Fall, +1 for the others), fire skills below it (-2 a flame stack).
    [Theory]
    [InlineData("Autumn", 3, 56, 0, 30)]
    [InlineData("Autumn", 3, 40, 0, 0)]
    [InlineData("ForestFall", 3, 25, 0, 5)]
    [InlineData("Autumn", 2, 45, 0, 20)]
    [InlineData("Autumn", 2, 45, 2, 12)]
    [InlineData("Brownie", 0, 50, 0, 45)]
    [InlineData("Autumn", 0, 10, 0, 100)]
    public void SkillFailChanceFollowsKirinity(string pony, int i, float kirinity, int flames, int percent)
    {
        New(pony);
        P.FlameStacks = flames;
        P.Kirinity = kirinity;
        string label = InfoUI.instance.kirinBarButtons[i].GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
        string name = $"{i + 1} {Player.kirinAbilities[i].skillName}";
        Assert.Equal(percent > 0 ? $"{name} ({percent}% fail)" : name, label);
    }

    // Silence pins anger at 5 and blocks the fire skills, but the kirin skills still work.
    [Fact]
    public void SilenceBlocksFireSkillsButNotKirinSkills()
    {
        New("Autumn");
        Clear(5);
        Effect(StatusEffect.Kind.Silenced);
        Scene.Do("Space");
        Assert.Equal(5f, P.Kirinity);
        float t = TurnController.GameTime;
        Assert.Contains("You are unable to muster the anger to do this.", Scene.Do("Digit3"));
        Assert.Equal(t, TurnController.GameTime);
        Assert.False(P.waitingForInput);

        Player.skillSucceeded = false;
        Scene.Do("Digit4", "RightArrow");
        Assert.True(Player.skillSucceeded);
        Assert.True(TurnController.GameTime > t);
    }

    // Bounce refuses a landing tile held by a creature, and a jump takes one turn.
    [Theory]
    [InlineData("free")]
    [InlineData("enemy")]
    public void BounceLandsOnlyOnAFreeTileInOneTurn(string landing)
    {
        New("ForestFall");
        Clear(5);
        P.Kirinity = 0;
        Vector3Int from = At;
        if (landing == "enemy") Spawn(from + 4 * Vector3Int.right);
        Scene.Do("Digit6", "RightArrow");

        if (landing == "free")
        {
            Assert.Equal(from + 4 * Vector3Int.right, At);
            Assert.Equal(Player.PlayerTurnTime, TurnController.GameTime, 3);
        }
        else
        {
            Assert.Equal(from, At);
            Assert.Contains("You can't jump there.", Log);
            Assert.Equal(0f, TurnController.GameTime);
            Assert.Equal(0f, P.Kirinity);
        }
    }

    // The teapot's error paths: an empty pot, herbs that make no tea (kept), no more herbs
    // than held, and a tea not held cannot be drunk (no turn).
    [Fact]
    public void TeapotRefusesEmptyOrUnknownBrewsAndTeasNotHeld()
    {
        New("Autumn");
        ItemScriptableObject chamomare = ObjectManager.GetItemObj(Ingredient.Kind.Chamomare);
        Player.inventory.AddItem(chamomare, 1);
        Scene.Do(KeyTo(v => Terrain(v) == MapTile.Kind.Campfire).key);
        Assert.Contains("The pot is empty.", Scene.Do("click Brew"));
        Scene.Do("click Chamomare", "click Chamomare");
        Assert.Equal("Pot: Chamomare x1", Text("Pot"));
        Assert.Contains("Those herbs make no tea you know.", Scene.Do("click Brew"));
        Assert.Equal(1, Player.inventory.GetQuantity(chamomare));
        Assert.DoesNotContain(Player.inventory.inventory, kv => kv.Key is Potion && kv.Value > 0);

        Scene.Do("click ChatterTea");
        Assert.Equal(0f, TurnController.GameTime);
        Assert.Empty(P.effects);
    }

    // Melee rules: an entangled Forest Fall cannot stab (no turn); Strength fells a tree walked into.
    [Fact]
    public void EntangledCannotStabAndStrengthFellsTrees()
    {
        New("ForestFall");
        Clear(2);
        Enemy wolf = Spawn(At + Vector3Int.right);
        Effect(StatusEffect.Kind.Entangled);
        Assert.Contains("You are tangled and cannot attack right now.", Scene.Do("RightArrow"));
        Assert.Equal(wolf.maxLife, wolf.Life);
        Assert.Equal(0f, TurnController.GameTime);

        New("Autumn");
        Clear(2);
        Effect(StatusEffect.Kind.Strength);
        Vector3Int tree = At + Vector3Int.up;
        MapController.MakeTile(MapController.GetTile(MapTile.Kind.Tree), tree);
        Scene.Do("UpArrow");
        Assert.Equal(MapTile.Kind.Grass, Terrain(tree));
        Assert.Equal(tree, At);
    }
}
