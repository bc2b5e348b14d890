using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The world around the player: the creatures' skills and the allies, death, winning, the vaults,
/// the music and debug mode. Creatures are placed with MobManager; everything else is played.
/// </summary>
public class WorldTests
{
    static string Log => GameObject.Find("Log").GetComponent<TMPro.TextMeshProUGUI>().text;
    static Vector3Int P => Scene.Player.GridLocation;
    static Vector3Int V(int x, int y) => new Vector3Int(x, y, 0);
    static MapTile.Kind Terrain(Vector3Int cell) => MapController.GetTileAt(cell).kind;

    /// <summary>Waits n turns and returns every screen seen on the way.</summary>
    static string Wait(int n)
    {
        string seen = "";
        for (int i = 0; i < n; i++) seen += Scene.Do("Space");
        return seen;
    }

    /// <summary>The character drawn for a cell on a screen centred on the player (15 x 15).</summary>
    static char At(string screen, Vector3Int cell)
    {
        return screen.Split('\n')[MapController.sightRange - (cell.y - P.y)][MapController.sightRange + cell.x - P.x];
    }

    /// <summary>A debug run taken to the given area with the N key.</summary>
    static string DebugRunTo(int floor, string pony = "Autumn")
    {
        Scene.NewGame(pony, 1, true);
        GameController.floor = floor - 1;
        return Scene.Do("N");
    }

    /// <summary>
    /// On floor 10, stands on the cinnamare (the grove is pasted at the origin: cinnamare at (5,6),
    /// exit just below it), picks it up and bumps the exit.
    /// </summary>
    static string TakeCinnamareAndLeave()
    {
        Scene.Player.SetLocationTo(V(5, 6));
        Scene.Do("G");
        return Scene.Do("DownArrow");
    }

    // 14. The creatures' skills.
    [Theory]
    [InlineData(Enemy.Kind.Manticore, "The manticore shoots its spines into you.", "[Life]")]
    [InlineData(Enemy.Kind.Merpony, "The merpony's water bolt hits you.", "[Life]")]
    [InlineData(Enemy.Kind.Ursa, "The ursa calls down the stars!", "Starburnt 5")]
    public void ACreatureNearThePlayerUsesItsSkill(Enemy.Kind kind, string message, string effect)
    {
        Scene.NewGame("Autumn", 3, true);
        Assert.True(MobManager.SpawnEnemy(P + V(-3, 0), kind, out _));
        string seen = Wait(2);
        Assert.Contains(message, seen);
        Assert.Contains(effect, seen);
        if (kind == Enemy.Kind.Ursa) Assert.Equal('*', At(Scene.Do("wait 1"), P + V(1, -1)));   // star fire
    }

    [Fact]
    public void AJungleSpiritGrowsAForestCallsWolvesAndSilences()
    {
        Scene.NewGame("Autumn", 3, true);
        Assert.True(MobManager.SpawnEnemy(P + V(-3, 0), Enemy.Kind.JungleSpirit, out _));
        string seen = "";
        for (int i = 0; i < 10 && !Player.Silenced; i++) seen += Wait(1);
        Assert.Contains("The jungle spirit summons a forest!", seen);
        Assert.Contains("The jungle spirit calls the beasts of the forest!", seen);
        Assert.Contains(MobManager.NPCGrid.Values, n => n is Enemy e && e.kind == Enemy.Kind.Timberwolf);
        Assert.Contains(Auxiliary.AdjacentTiles(P), c => Terrain(c) == MapTile.Kind.Tree);
        Assert.Contains("The spirit silences you!", seen);
        Assert.True(Player.Silenced);
    }

    [Fact]
    public void TwittermitesStrikeThePlayerBetweenThemWithLightning()
    {
        Scene.NewGame("Autumn", 1);
        Assert.NotNull(Twittermite.SpawnPair(P + V(2, 0)));
        float life = Scene.Player.Life;
        Assert.Contains("The lightning strikes you!", Wait(6));
        Assert.True(Scene.Player.Life < life);
    }

    // A mite that would stray more than 8 tiles from its partner steps back towards it.
    [Fact]
    public void AMiteKeepsNearItsPartner()
    {
        Scene.NewGame("Autumn", 1);
        for (int x = 1; x <= 10; x++) MapController.MakeTile(MapController.GetTile(MapTile.Kind.Grass), P + V(x, 0));
        for (int y = -1; y <= 1; y++) MapController.MakeTile(MapController.GetTile(MapTile.Kind.Tree), V(-1, y));   // trees left of the origin
        Assert.True(MobManager.SpawnEnemy(P + V(1, 0), Enemy.Kind.Twittermites, out Enemy near));
        Assert.True(MobManager.SpawnEnemy(P + V(9, 0), Enemy.Kind.Twittermites, out Enemy far));
        new Twittermite.Pair((Twittermite)near, (Twittermite)far);
        far.MoveTo(V(1, 0));
        Assert.Equal(P + V(8, 0), far.GridLocation);
    }

    [Fact]
    public void BrowniesSparksAndEntAppearFightAndFade()
    {
        Scene.NewGame("Brownie", 1, true);
        Scene.Player.SetLocationTo(V(-25, -25));   // open grass, away from the debug floor's mites
        Scene.Player.Kirinity = 99;   // the Ent fails for sure, and brings no Ent
        Assert.Contains("Skill failed.", Scene.Do("Digit6", "LeftArrow"));
        Assert.Empty(MobManager.NPCGrid.Values.OfType<Ent>());
        Scene.Player.Kirinity = 0;
        Scene.Do("Digit6", "LeftArrow");   // the Ent; its cost raises kirinity enough for Spark
        Assert.Single(MobManager.NPCGrid.Values.OfType<Ent>());
        Scene.Do("Digit3", "DownArrow");
        Assert.True(MobManager.NPCGrid.Values.OfType<Spark>().Count() >= 2);
        // Nothing to fight: the sparks fade after 4 turns.
        Assert.Contains("Your spark fades away.", Wait(5));
        Assert.Empty(MobManager.NPCGrid.Values.OfType<Spark>());
        // The Ent fights a rabbit, then goes back to the forest 10 turns after it came.
        Assert.True(MobManager.SpawnEnemy(P + V(2, 2), Enemy.Kind.AngryRabbit, out _));
        string seen = Wait(8);
        Assert.Contains("The Ent hits the angry rabbit.", seen);
        Assert.Contains("Your Ent returns to the forest.", seen);
        Assert.Empty(MobManager.NPCGrid.Values.OfType<Ally>());
    }

    // 15. Death.
    [Fact]
    public void DeathShowsGameOverThenEnterGoesBackToTheStartMenuWithoutTheSave()
    {
        Assert.DoesNotContain("Load", Scene.Fresh());
        DebugRunTo(1);   // leaving an area saves the game
        Assert.True(SaveHandler.SaveExists(out bool levelOnly) && !levelOnly);
        Scene.Player.Life = 1;
        Assert.True(MobManager.SpawnEnemy(P + V(1, 0), Enemy.Kind.Timberwolf, out _));
        string seen = Wait(3);
        Assert.Contains("Game over!  [Enter] to return to menu.", seen);
        string menu = Scene.Do("Enter");
        Assert.Contains("buttons: Autumn, Brownie, ForestFall", menu);
        // The full save is gone; only the save from the start of the area is left to retry it.
        Assert.True(SaveHandler.SaveExists(out levelOnly) && levelOnly);
        Assert.Contains("Load", menu);
        Scene.Do("click Load");
        Assert.Equal(1, GameController.floor);
        Assert.True(Scene.Player.Alive);
    }

    // 16. Winning.
    [Fact]
    public void TheCinnamareAndTheExitOnFloorTenEndTheRunThenContinueGoesToTheStartMenu()
    {
        DebugRunTo(10);
        Assert.Equal(MapController.MapStyle.CinnamareGrove, MapController.curStyle);
        Scene.Player.SetLocationTo(V(5, 6));
        Assert.Contains("You sense that the cinnamare is nearby", Scene.Do("DownArrow"));
        string end = TakeCinnamareAndLeave();
        Assert.True(GameController.haveCinnamare);
        Assert.Contains("You made it home with the cinnamare!", end);
        foreach (string figure in new[] { "Time: ", "Defeated: ", "Brewed: ", "Drank: " }) Assert.Contains(figure, end);
        Assert.EndsWith(", Continue", end);
        Assert.Contains("buttons: Autumn, Brownie, ForestFall", Scene.Do("click Continue"));
        Assert.Equal(0, GameController.floor);
    }

    // 17. The vaults.
    [Fact]
    public void SteppingOnTheSokobanEntranceRevealsTheWholeArea()
    {
        Scene.NewGame("Autumn", 1, true);   // sokoban1 at (5,0): entrance (9,0), top row y=8
        Assert.Equal(MapTile.Kind.SokobanEntrance, Terrain(V(9, 0)));
        Scene.Player.SetLocationTo(V(9, -1));
        string inside = Scene.Do("UpArrow");
        Assert.Equal(V(9, 0), P);
        Assert.Equal('.', At(inside, V(7, 7)));   // behind the vault's inner wall, out of sight
        Assert.Equal('#', At(inside, V(5, 7)));
        Assert.Equal(MapTile.Kind.Grass, Terrain(V(9, 0)));
    }

    [Fact]
    public void TheForestShrineOnFloorFiveHoldsTheOnlyExit()
    {
        DebugRunTo(5);
        Assert.Equal(MapController.MapStyle.ForestShrine, MapController.curStyle);
        var exits = MapController.boundary.allPositionsWithin.Select(c => V(c.x, c.y))
            .Where(c => Terrain(c) == MapTile.Kind.LevelExit).ToList();
        Vector3Int exit = Assert.Single(exits);
        // The shrine: walls three to each side, water at the upper corners of the room.
        Assert.Equal(MapTile.Kind.OuterWall, Terrain(exit + V(-3, 0)));
        Assert.Equal(MapTile.Kind.OuterWall, Terrain(exit + V(3, 0)));
        Assert.Equal(MapTile.Kind.Water, Terrain(exit + V(-2, 1)));
        Scene.Player.SetLocationTo(exit + V(0, -1));
        Assert.EndsWith(", Yes, No", Scene.Do("UpArrow"));
    }

    [Theory]
    [InlineData(6, "sokoban1", "sokoban2")]
    [InlineData(7, "rand vault 1", "rand vault 2")]
    public void FloorsSixToNineHoldARandomVault(int floor, string one, string other)
    {
        DebugRunTo(floor);
        Assert.Equal(MapController.MapStyle.VaultClearings, MapController.curStyle);
        bool Pasted(string name) => SOCollector.GetVault(name).Map
            .All(kv => kv.Value != '#' || Terrain(V(-5, -5) + kv.Key) == MapTile.Kind.OuterWall);
        Assert.True(Pasted(one) || Pasted(other));
    }

    // 18. The music.
    [Fact]
    public void MusicStartsAfterFiveSecondsAndRepeatsThreeMinutesAfterTheClipEnds()
    {
        Scene.Fresh();
        AudioSource music = GameObject.Find("Music").GetComponent<AudioSource>();
        Scene.Do("wait 94");           // 4.8 s
        Assert.False(music.isPlaying);
        Scene.Do("wait 6");            // 5.1 s
        Assert.True(music.isPlaying);
        Scene.Do("wait 2500");         // 130 s: the 120 s clip has ended
        Assert.False(music.isPlaying);
        Scene.Do("wait 3400");         // 300 s: still inside the 180 s pause
        Assert.False(music.isPlaying);
        Scene.Do("wait 120");          // 306 s
        Assert.True(music.isPlaying);
    }

    // 19. Debug mode.
    [Fact]
    public void DebugModeStartsOnTheDebugFloorAndNGoesToTheNextArea()
    {
        Scene.NewGame("Autumn", 1, true);
        Assert.Equal(MapController.MapStyle.Debug, MapController.curStyle);
        Assert.Equal(V(3, 2), P);
        Assert.True(ObjectManager.ItemsAtLocation(V(0, 0)).Count > 100);   // every item at the spawn
        string next = Scene.Do("N");
        Assert.Contains("[Floor] Area 1", next);
        Assert.Contains("You continue to the next area.", next);
        Assert.Equal(MapController.MapStyle.RandomWalk, MapController.curStyle);
    }

    // Faults in the rules these rest on.
    [Fact]
    public void OutsideDebugModeNDoesNothing()
    {
        Scene.NewGame("Autumn", 1);
        Scene.Do("N");
        Assert.Equal(0, GameController.floor);
        Assert.NotEqual(MapController.MapStyle.Debug, MapController.curStyle);
    }

    [Fact]
    public void ASecondRunCountsOnlyItsOwnFigures()
    {
        // Run one: Forest Fall gores a rabbit, then wins.
        DebugRunTo(1, "ForestFall");
        Assert.True(MobManager.SpawnEnemy(P + V(1, 0), Enemy.Kind.AngryRabbit, out Enemy rabbit));
        for (int i = 0; i < 8 && !rabbit.dead; i++)
        {
            Vector3Int d = Auxiliary.Normalize(rabbit.GridLocation - P);
            Scene.Do("Numpad" + (5 + d.x + 3 * d.y));
        }
        Assert.True(rabbit.dead);
        GameController.floor = 9;
        Scene.Do("N");
        Assert.Contains("Defeated: ", TakeCinnamareAndLeave());
        Scene.Do("click Continue");
        // Run two, in the same session: nothing defeated yet.
        Scene.Do("click Autumn", "Enter", "Enter", "Enter");
        GameController.floor = 9;
        Scene.Do("N");
        string second = TakeCinnamareAndLeave();
        Assert.True(second.Contains("Defeated: 0\n"), second);
    }
}
