using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using TK = MapTile.Kind;
using SK = StatusEffect.Kind;
using EK = Equipment.Kind;

/// <summary>
/// The rules the jobs rest on: turn time, entangling, damage netting, fire, sight, spawn weights,
/// random equipment and recipe matching.
/// </summary>
public class RuleTests
{
    static Vector3Int At(int dx, int dy) => Scene.Player.GridLocation + new Vector3Int(dx, dy, 0);
    static void Put(TK kind, Vector3Int cell) => MapController.MakeTile(MapController.GetTile(kind), cell);
    static StatusEffect Effect(SK kind) => SOCollector.GetStatusEffect(kind);

    /// <summary>An enemy on grass, walled in so it stays on its cell; started by one frame.</summary>
    static Enemy Penned(Enemy.Kind kind, Vector3Int cell)
    {
        foreach (Vector3Int a in Auxiliary.AdjacentTiles(cell, false))
            if (a != Scene.Player.GridLocation) Put(TK.OuterWall, a);
        Put(TK.Grass, cell);
        Assert.True(MobManager.SpawnEnemy(cell, kind, out Enemy enemy));
        Scene.Do("wait 1");
        return enemy;
    }

    /// <summary>Seeds the random numbers so that the next draw passes the test.</summary>
    static void SeedSo(Func<bool> draw)
    {
        int seed = 0;
        do UnityEngine.Random.InitState(++seed); while (!draw());
        UnityEngine.Random.InitState(seed);
    }

    [Theory]
    [InlineData("Autumn", false, false, null, 1f)]
    [InlineData("ForestFall", true, false, null, 1.32f)]
    [InlineData("Autumn", true, false, EK.BootsOfTravel, 1f)]
    [InlineData("Brownie", true, true, EK.BootsOfSpeed, 0.384f)]
    public void PlayerTurnTimeStacksPonyWaterHasteAndBoots(string pony, bool water, bool hasted, EK? boots, float turn)
    {
        Scene.NewGame(pony);
        if (water) Put(TK.Water, Scene.Player.GridLocation);
        if (hasted) Effect(SK.Speed).ApplyEffect(Scene.Player);
        if (boots.HasValue) Player.PickupEquipment(SOCollector.GetEquipment(boots.Value));
        float before = TurnController.GameTime;
        Scene.Do("Space");
        Assert.Equal(turn, TurnController.GameTime - before, 4);
    }

    [Fact]
    public void NpcsCatchUpByTheirOwnTimePerTurn()
    {
        Scene.NewGame();
        Enemy fast = Penned(Enemy.Kind.AngryRabbit, At(1, 0));
        typeof(Mob).GetField("baseTimePerTurn", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(fast, 0.5f);
        Enemy slow = Penned(Enemy.Kind.Timberwolf, At(-1, 0));
        Ivy.SpawnIvy(slow.GridLocation);
        // Both first act a turn after appearing; then the rabbit twice a turn, the wolf in ivy every
        // 1.5 turns. Each act is a hit on the player next to them.
        foreach ((int rabbit, int wolf) in new[] { (1, 1), (2, 0), (2, 1) })
        {
            InfoUI.ClearMessageLog();
            Scene.Do("Space");
            string log = GameObject.Find("Canvas/Log").GetComponent<TMPro.TextMeshProUGUI>().text;
            Assert.Equal(rabbit, Regex.Matches(log, "angry rabbit hits you").Count);
            Assert.Equal(wolf, Regex.Matches(log, "timberwolf hits you").Count);
        }
    }

    [Fact]
    public void MobTurnWaitsForEnemyAnimations()
    {
        Scene.NewGame();
        Enemy rabbit = Penned(Enemy.Kind.AngryRabbit, At(3, 3));
        rabbit.InAnimation = true;
        float before = TurnController.GameTime;
        TurnController.AdvancePlayerTurn(Player.PlayerTurnTime);
        Scene.Do("wait 20");
        Assert.False(TurnController.isPlayerTurn);
        // A key pressed while the enemy animates is ignored; the stalled animation lets go after 3 s.
        Scene.Do("Space");
        Assert.True(TurnController.isPlayerTurn);
        Assert.Equal(before + 1, TurnController.GameTime, 4);
    }

    [Fact]
    public void EntangleBuildsResistanceAndIsBlocked()
    {
        Scene.NewGame();
        StatusEffect tangle = Effect(SK.Entangled);
        Enemy rabbit = Penned(Enemy.Kind.AngryRabbit, At(3, 3));
        tangle.ApplyEffect(rabbit);
        Assert.Contains(tangle, rabbit.effects);
        Assert.Equal(0.5f, rabbit.TangleResistance, 4);
        SeedSo(() => UnityEngine.Random.Range(0f, 1f) < 0.5f);
        tangle.ApplyEffect(rabbit);
        Assert.Equal(0.4f, rabbit.TangleResistance, 4);
        Assert.Contains("The angry rabbit resists repeated entanglement", Scene.Do("wait 1"));
        SeedSo(() => UnityEngine.Random.Range(0f, 1f) >= 0.4f);
        tangle.ApplyEffect(rabbit);
        Assert.Equal(0.75f, rabbit.TangleResistance, 4);

        Enemy immune = Penned(Enemy.Kind.AngryRabbit, At(-3, 3));
        immune.immuneTo.Add(SK.Entangled);
        tangle.ApplyEffect(immune);
        Assert.DoesNotContain(tangle, immune.effects);

        // The player: stuck (the turn passes in place), then breaking free and moving.
        Player player = Scene.Player;
        Put(TK.Grass, At(1, 0));
        Vector3Int start = player.GridLocation;
        tangle.ApplyEffect(player);
        float before = TurnController.GameTime;
        SeedSo(() => UnityEngine.Random.Range(0, 100) >= 30);
        Assert.Contains("You are stuck", Scene.Do("RightArrow"));
        Assert.Equal(start, player.GridLocation);
        Assert.True(TurnController.GameTime > before);
        SeedSo(() => UnityEngine.Random.Range(0, 100) < 30);
        Scene.Do("RightArrow");
        Assert.Equal(start + Vector3Int.right, player.GridLocation);
        Assert.DoesNotContain(tangle, player.effects);

        // Strength and the Boots of Travel keep it off.
        float resistance = player.TangleResistance;
        Effect(SK.Strength).ApplyEffect(player);
        tangle.ApplyEffect(player);
        Assert.DoesNotContain(tangle, player.effects);
        Effect(SK.Strength).RemoveEffect(player);
        Player.PickupEquipment(SOCollector.GetEquipment(EK.BootsOfTravel));
        tangle.ApplyEffect(player);
        Assert.DoesNotContain(tangle, player.effects);
        Assert.Equal(resistance, player.TangleResistance);
    }

    // Forest Fall is evasive to a creature it does not retreat straight from.
    [Fact]
    public void OnlyAStraightRetreatIsNotEvasive()
    {
        Scene.NewGame("ForestFall", 1);
        Put(TK.Grass, At(-1, 0));
        Put(TK.Grass, At(-1, 1));
        Enemy wolf = Penned(Enemy.Kind.Timberwolf, At(5, 0));
        Scene.Do("LeftArrow");
        Assert.False(wolf.PlayerEvasive);
        Scene.Do("UpArrow");
        Assert.True(wolf.PlayerEvasive);
    }

    // An NPC moving onto a cell still keyed to a removed NPC takes the cell in the grid.
    [Fact]
    public void AMoveOntoAStaleGridCellKeepsTheMover()
    {
        Scene.NewGame("Autumn", 1);
        Put(TK.Grass, At(3, 0));
        Put(TK.Grass, At(4, 0));
        Assert.True(MobManager.SpawnEnemy(At(3, 0), Enemy.Kind.Timberwolf, out Enemy gone));
        Assert.True(MobManager.SpawnEnemy(At(4, 0), Enemy.Kind.Timberwolf, out Enemy mover));
        gone.Destroy();
        mover.MoveTo(-Vector3Int.right);
        Assert.True(MobManager.NPCAtLocation(At(3, 0), out NPC found));
        Assert.Same(mover, found);
    }

    [Fact]
    public void DamageAndHealingAreNetted()
    {
        Scene.NewGame();
        Enemy netted = Penned(Enemy.Kind.AngryRabbit, At(3, 3));
        Effect(SK.Burning).ApplyEffect(netted);
        Effect(SK.Healing).ApplyEffect(netted);
        netted.Life = 5;
        Enemy starburnt = Penned(Enemy.Kind.AngryRabbit, At(-3, 3));
        Effect(SK.Starburnt).ApplyEffect(starburnt);
        Scene.Do("Space");
        Assert.Equal(4f, netted.Life);          // burning 3 - healing 2
        Assert.Equal(6f, starburnt.Life);       // the 2 a tick, no 1d6 on damage over time
        starburnt.TakeDamage(1);
        Assert.InRange(starburnt.Life, -1f, 4f); // a direct hit takes 1 + 1d6

        Player player = Scene.Player;
        Player.PickupEquipment(SOCollector.GetEquipment(EK.BootsOfProtection));
        float life = player.Life;
        player.TakeDamage(2);                   // 2 - 2d3, but never below 1
        Assert.Equal(life - 1, player.Life);
        player.TakeDamage(2, true);             // boots skip damage over time
        Assert.Equal(life - 3, player.Life);
        Effect(SK.Sturdy).ApplyEffect(player);
        player.TakeDamage(2);                   // the 1 left is halved
        Assert.Equal(life - 3.5f, player.Life);
    }

    [Fact]
    public void FireSpreadsBurnsOutAndSparesWaterAndAsh()
    {
        Scene.NewGame();
        List<Vector3Int> trees = new[] { -6, -2, 2, 6 }.Select(y => new Vector3Int(-6, y, 0)).ToList();
        Vector3Int spent = new Vector3Int(6, 0, 0), water = new Vector3Int(0, -6, 0);
        foreach (Vector3Int c in trees.Append(spent))
            foreach (Vector3Int a in Auxiliary.AdjacentTiles(c, false)) Put(TK.Grass, a);
        Put(TK.Grass, spent);
        Put(TK.Water, water);
        foreach (Vector3Int tree in trees) { Put(TK.Tree, tree); MapController.BurnTile(tree); }
        MapController.BurnTile(spent, 8);        // the ninth generation spreads no further
        MapController.BurnTile(spent);           // already burning: unchanged
        MapController.BurnTile(water);
        Scene.Do("wait 1");
        TK FireAt(Vector3Int c) => MapController.TryGetTileAt(c, out MapTile t, MapController.Layer.Fire) ? t.kind : TK.Blank;
        int Generation(Vector3Int c) => MapController.GetLayer(MapController.Layer.Fire).GetInstantiatedObject(c).GetComponent<FireObject>().generation;
        Assert.Equal(1, Generation(trees[0]));
        Assert.Equal(9, Generation(spent));
        Assert.Equal(TK.Blank, FireAt(water));

        Scene.Do("Space", "Space");
        Assert.All(trees, t => Assert.Equal(TK.Fiery, FireAt(t)));
        Scene.Do("Space");
        // Out after three turns, the trees leave grass and ash, having spread to some neighbour.
        Assert.All(trees, t => Assert.Equal(TK.Burnt, FireAt(t)));
        Assert.All(trees, t => Assert.Equal(TK.Grass, MapController.GetTileAt(t).kind));
        Assert.Contains(trees.SelectMany(t => Auxiliary.AdjacentTiles(t, false)), a => FireAt(a) == TK.Fiery && Generation(a) > 1);
        Assert.All(Auxiliary.AdjacentTiles(spent, false), a => Assert.Equal(TK.Blank, FireAt(a)));
        MapController.BurnTile(trees[0]);
        Assert.Equal(TK.Burnt, FireAt(trees[0]));
    }

    [Fact]
    public void SightIsBlockedOnlyBetweenAndNeverNextToTheViewer()
    {
        Scene.NewGame();
        Vector3Int p = Scene.Player.GridLocation;
        for (int x = 1; x <= 4; x++) Put(TK.Grass, At(x, 0));
        Assert.True(MapController.IsVisible(At(4, 0), p));
        Put(TK.Tree, At(2, 0));
        Assert.False(MapController.IsVisible(At(4, 0), p));
        Assert.True(MapController.IsVisible(At(2, 0), p));       // the blocker itself is seen
        Put(TK.OuterWall, At(2, 0));
        Assert.False(MapController.IsVisible(At(3, 0), p));
        Assert.False(MapController.IsVisible(At(100, 0), p));     // off the map
        // From inside a blocking cell (a jungle spirit in a tree, Forest Fall in a hedge): a neighbour
        // is always seen, and as only the tiles between block, so is the grass beyond.
        Vector3Int inTree = At(0, -3);
        Put(TK.Tree, inTree);
        Put(TK.Grass, At(1, -2));
        Put(TK.Grass, At(2, -1));
        Assert.True(MapController.IsVisible(At(1, -2), inTree));
        Assert.True(MapController.IsVisible(At(2, -1), inTree));
    }

    [Fact]
    public void EnemyWeightsFollowTheFloor()
    {
        for (int floor = 0; floor <= 10; floor++)
        {
            Dictionary<Enemy.Kind, float> w = MobManager.WeightedProportions(floor);
            Assert.Equal(1f, w.Values.Sum(), 4);
            Assert.False(w.ContainsKey(Enemy.Kind.Dragon));
            foreach (var min in MobManager.minFloor)
                Assert.True(floor < min.Value ? w[min.Key] == 0 : w[min.Key] > 0, $"{min.Key} on floor {floor}");
        }
        // Floor 4 weights: rabbit 32, parasprite 18, twittermites 20, merpony 41.
        Assert.Equal(41f / 111, MobManager.WeightedProportions(4)[Enemy.Kind.Merpony], 5);
        // Floor 10: 26 + 12 + 14 + 41 + 32 + 18 + 16 + 8.
        Assert.Equal(26f / 167, MobManager.WeightedProportions(10)[Enemy.Kind.AngryRabbit], 5);
        Assert.Equal(1f, MobManager.WeightedProportions(0)[Enemy.Kind.AngryRabbit]);
    }

    [Fact]
    public void RandomEquipmentFollowsFloorAndVault()
    {
        Scene.Fresh();
        Dictionary<EK, int> minFloor = new Dictionary<EK, int> {
            {EK.FireImmuneCharm, 4}, {EK.BootsOfProtection, 2}, {EK.BootsOfSpeed, 3}, {EK.FireMareCharm, 3},
            {EK.BootsOfTravel, 2}, {EK.UrsaCharm, 6}, {EK.ShadowCharm, 3}, {EK.TeapotOfPlenty, 2},
            {EK.HeatedTeapot, 3}, {EK.TeapotWithCrumpets, 4}, {EK.GrowthCharm, 5} };
        try
        {
            GameController.floor = 1;
            Assert.Equal(EK.BootsOfProtection, Equipment.RandomKind());
            foreach ((int floor, bool vault) in new[] { (0, true), (4, false) })
            {
                GameController.floor = floor;
                List<EK> kinds = Enumerable.Range(0, 100).Select(_ => Equipment.RandomKind(vault)).ToList();
                Assert.All(kinds, k => Assert.True(minFloor[k] <= floor + (vault ? 2 : 0), k + " on floor " + floor));
                Assert.True(kinds.Distinct().Count() > 1);
            }
        }
        finally { GameController.floor = 0; }
    }

    [Fact]
    public void PotMatchesARecipeOnlyWithTheSameContentsBothWays()
    {
        Scene.Fresh();
        Potion frothy = SOCollector.Potions.Find(p => p.kind == Potion.Kind.Frothy);
        ItemScriptableObject foals = frothy.recipe[0], kiregano = frothy.recipe[2];
        Inventory pot = new Inventory();
        pot.AddItem(foals, 2);
        Assert.False(Inventory.SameContents(pot, frothy.Recipe));   // the pot lacks kiregano
        Assert.False(Inventory.SameContents(frothy.Recipe, pot));
        pot.AddItem(kiregano);
        Assert.True(Inventory.SameContents(pot, frothy.Recipe));
        pot.AddItem(frothy.recipe[0]);
        Assert.False(Inventory.SameContents(pot, frothy.Recipe));   // one foal's breath too many
        Inventory more = new Inventory(frothy.recipe);
        more.AddItem(SOCollector.Ingredients[4]);
        Assert.False(Inventory.SameContents(more, frothy.Recipe));  // an extra herb
        Assert.False(Inventory.SameContents(frothy.Recipe, more));
    }
}
