using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The interface jobs: tooltips, mouse clicks, the map view, the escape menu, the exit dialog, and
/// saving and loading, driven by the start program's typed commands.
/// </summary>
public class InterfaceTests
{
    // The main camera shows 2*7 cells over the 900 pixel screen height, centred on the player.
    const float Ppu = 900f / 14;
    static string Cell(int dx, int dy) => FormattableString.Invariant($"mouse {800 + dx * Ppu} {450 + dy * Ppu}");
    static Player P => Scene.Player;
    // A UI object under the canvas, null while it is hidden.
    static GameObject Ui(string path) => GameObject.Find("Canvas/" + path);
    static string TooltipText => Ui("Tooltip/Tooltip")?.GetComponent<TMPro.TextMeshProUGUI>().text;
    static Ingredient Herb(Ingredient.Kind kind) => SOCollector.Ingredients.Find(h => h.kind == kind);

    static Vector3Int FindExit()
    {
        foreach (Vector2Int c in MapController.boundary.allPositionsWithin)
            if (MapController.GetTileAt(new Vector3(c.x, c.y, 0)).kind == MapTile.Kind.LevelExit) return new Vector3Int(c.x, c.y, 0);
        throw new Xunit.Sdk.XunitException("no exit on the map");
    }

    /// <summary>Puts the player next to an exit and returns the arrow key that bumps into it.</summary>
    static string NextToExit()
    {
        Vector3Int exit = FindExit();
        foreach (var (dir, key) in new[] { (Vector3Int.right, "RightArrow"), (new Vector3Int(-1, 0, 0), "LeftArrow"), (Vector3Int.up, "UpArrow"), (new Vector3Int(0, -1, 0), "DownArrow") })
            if (MapController.IsWalkableAndEmpty(exit - dir)) { P.SetLocationTo(exit - dir); return key; }
        throw new Xunit.Sdk.XunitException("exit walled in");
    }

    // 8. Tooltips on hover.
    [Fact]
    public void HoverShowsTooltipsOfHerbsTeasBarsAndSkills()
    {
        Scene.NewGame("Autumn");
        Scene.Do("mouse 100 125");
        Assert.Equal("Life 50/50\nRefilled at the start of each area.", TooltipText);
        Scene.Do("mouse 100 85");
        Assert.StartsWith("Kirinity 10/100", TooltipText);
        Scene.Do("mouse 880 50");
        Assert.Equal(Player.kirinAbilities[2].tooltipDescription, TooltipText);
        Scene.Do("mouse 800 450");
        Assert.Null(Ui("Tooltip"));
        Ingredient mint = Herb(Ingredient.Kind.DragonMint);
        Player.inventory.AddItem(mint);
        Scene.Do("mouse 1450 670");
        Assert.Equal(mint.GetTooltipText(out _), TooltipText);
        Player.PickupEquipment(SOCollector.GetEquipment(Equipment.Kind.HeatedTeapot));
        Scene.Do("T", "mouse 800 822");
        Potion tea = SOCollector.Potions[0];
        Assert.Equal(tea.GetTooltipText(out _) + "\nRecipe: " + InventoryUI.Contents(tea.Recipe.inventory), TooltipText);
        Scene.Do("mouse 500 805");
        Assert.Equal(mint.GetTooltipText(out _), TooltipText);
    }

    // 9. Mouse clicks: a step toward the cell, pick up and wait on the own cell, a skill's target.
    [Fact]
    public void MouseClickStepsPicksUpAndAnswersTargetPrompt()
    {
        Scene.NewGame("Autumn");
        Vector3Int start = P.GridLocation;
        Scene.Do(Cell(3, 0), "mouseclick");
        Assert.Equal(start + Vector3Int.right, P.GridLocation);

        Vector3Int here = P.GridLocation;
        ObjectManager.SpawnItem(Ingredient.Kind.Chamomare, here);
        float time = TurnController.GameTime;
        Scene.Do(Cell(0, 0), "mouseclick");
        Assert.Equal(1, Player.inventory.GetQuantity(Herb(Ingredient.Kind.Chamomare)));
        Assert.True(TurnController.GameTime > time);
        Assert.Equal(here, P.GridLocation);

        Scene.Do("Digit2");
        Assert.True(P.waitingForInput);
        Scene.Do(Cell(2, 0), "mouseclick");
        Assert.False(P.waitingForInput);
        Assert.Equal((Vector3)(here + new Vector3Int(2, 0, 0)), P.input);
        Assert.False(P.inputIsDirection);
        Assert.Equal(here, P.GridLocation);
    }

    // 10. The map view.
    [Fact]
    public void MKeyOpensAndClosesWholeMapView()
    {
        Scene.NewGame("Autumn");
        int side = 2 * (MapController.boundary.width / 2 + 1) + 1;
        string map = Scene.Do("M");
        Assert.True(UIManager.Instance.mapCamera.gameObject.activeSelf);
        Assert.Equal(side, map.Split('\n').Count(l => l.Length == side));
        string view = Scene.Do("M");
        Assert.False(UIManager.Instance.mapCamera.gameObject.activeSelf);
        Assert.Equal(15, view.Split('\n').Count(l => l.Length == 15));
    }

    // 11. The escape menu and its settings.
    [Fact]
    public void EscapeMenuSwitchesAutosaveAndPermadeath()
    {
        Scene.NewGame("Autumn");
        Assert.Contains("Autosave", Scene.Do("Escape"));
        Assert.True(EscapeMenu.AnyMenuActive());
        Scene.Do("click Autosave", "click Permadeath");
        Assert.False(EscapeMenu.autosave);
        Assert.True(EscapeMenu.permadeathActive);
        Assert.DoesNotContain("Autosave", Scene.Do("Escape"));
        Assert.False(EscapeMenu.AnyMenuActive());

        Player.LevelStart();
        Assert.False(SaveHandler.CanLoad());
        SaveHandler.Save(true, true);
        SaveHandler.Save(true, false);
        P.TakeDamage(1000);
        Assert.False(SaveHandler.CanLoad());
    }

    // 12. Leaving an area through the exit dialog.
    [Fact]
    public void ExitDialogYesGoesToNextFloorWithItsStyleNoStays()
    {
        Scene.NewGame("Autumn");
        GameController.floor = 2; // floor 3 is the first of the Clearings
        string key = NextToExit();
        Scene.Do(key);
        Assert.NotNull(Ui("ExitDialog"));
        Scene.Do("click No");
        Assert.Null(Ui("ExitDialog"));
        Assert.Equal(2, GameController.floor);

        Scene.Do(key);
        string screen = Scene.Do("click Yes");
        Assert.Null(Ui("ExitDialog"));
        Assert.Equal(3, GameController.floor);
        Assert.Equal(MapController.MapStyle.Clearings, MapController.curStyle);
        Assert.Contains("[Floor] Area 3", screen);
    }

    // 13. A full save, loaded in a new run with the Load button.
    [Fact]
    public void FullSaveLoadsSamePositionFloorAndInventory()
    {
        Scene.NewGame("Brownie");
        Scene.Do("RightArrow");
        GameController.floor = 4;
        Player.inventory.AddItem(Herb(Ingredient.Kind.Bergapon), 3);
        SaveHandler.Save(true, false);
        Vector3Int at = P.GridLocation;
        string row = Scene.Do("wait 1").Split('\n')[7];

        Assert.Contains("Load", Scene.Reopen());
        Scene.Do("click Load");
        Assert.Equal(at, P.GridLocation);
        Assert.Equal(4, GameController.floor);
        Assert.Equal(Player.Pony.Brownie, Player.pony);
        Assert.Equal(3, Player.inventory.GetQuantity(Herb(Ingredient.Kind.Bergapon)));
        Assert.Equal(row, Scene.Do("wait 1").Split('\n')[7]);
        Assert.True(GameController.gameStarted);
    }

    // 13. The level save written on leaving an area: a fresh map of the same floor.
    [Fact]
    public void LevelSaveLoadsFreshMapOfSameFloor()
    {
        Scene.NewGame("Autumn", 1, true);
        Player.inventory.AddItem(Herb(Ingredient.Kind.Kiregano), 2);
        Scene.Do("Escape", "click Autosave", "Escape", "N");
        Assert.Equal(1, GameController.floor);
        Assert.True(SaveHandler.SaveExists(out bool level) && level);

        Scene.Reopen();
        Scene.Do("click Load");
        Assert.Equal(1, GameController.floor);
        Assert.Equal(MapController.MapStyle.RandomWalk, MapController.curStyle);
        Assert.Equal(2, Player.inventory.GetQuantity(Herb(Ingredient.Kind.Kiregano)));
        Assert.Equal(MapTile.Kind.Grass, MapController.GetTileAt(P.GridLocation).kind);
        Assert.Equal(P.maxLife, P.Life);
        Assert.True(GameController.gameStarted);
    }

    // Rules: the level-start autosave is made in the frame the area is built, before its creatures
    // and items have started; a load must still bring them back alive and in place.
    [Fact]
    public void LevelStartSaveRestoresCreaturesAliveAndItemsInPlace()
    {
        Scene.NewGame("Autumn", 1, true);
        Scene.Do("N");
        var mobs = MobManager.NPCGrid.Where(p => !GridObject.IsNull(p.Value)).Select(p => p.Key).OrderBy(c => c.ToString()).ToList();
        var items = ObjectManager.itemGrid.Where(p => p.Value?.Count > 0).Select(p => p.Key).OrderBy(c => c.ToString()).ToList();

        Scene.Reopen();
        Scene.Do("click Load");
        Assert.Equal(0, InfoUI.defeated);
        Assert.Equal(mobs, MobManager.NPCGrid.Where(p => !GridObject.IsNull(p.Value)).Select(p => p.Key).OrderBy(c => c.ToString()));
        Assert.Equal(items, ObjectManager.itemGrid.Where(p => p.Value?.Count > 0).Select(p => p.Key).OrderBy(c => c.ToString()));
    }

    // Rules: a save naming an unknown item fails the load, and one new area at floor 0 is built
    // instead, with the intro and none of the save's items: the map view shows only cells around
    // the player.
    [Fact]
    public void LoadOfSaveWithUnknownItemStartsNewGameOnce()
    {
        Scene.NewGame("Autumn", 1, true);
        Scene.Do("N");
        Player.inventory.AddItem(Herb(Ingredient.Kind.DragonMint));
        Player.inventory.AddItem(Herb(Ingredient.Kind.Hoofsemary));
        SaveHandler.Save(true, false);
        using (ZipArchive zip = ZipFile.Open(Application.persistentDataPath + "/save.dat", ZipArchiveMode.Update))
        {
            ZipArchiveEntry entry = zip.GetEntry("save.json");
            string json;
            using (StreamReader r = new StreamReader(entry.Open())) json = r.ReadToEnd();
            entry.Delete();
            using StreamWriter w = new StreamWriter(zip.CreateEntry("save.json").Open());
            w.Write(json.Replace(Herb(Ingredient.Kind.Hoofsemary).itemName, "Moonbeam"));
        }
        Assert.False(SaveHandler.Load(out bool mapLoaded));
        Assert.False(mapLoaded);

        Scene.Reopen();
        string screen = Scene.Do("click Load");
        Assert.Contains("You seek cinnamare", screen);
        Assert.DoesNotContain("You resume your quest.", screen);
        Assert.Equal(0, GameController.floor);
        Assert.Empty(Player.inventory.inventory);
        string[] rows = Scene.Do("M").Split('\n');
        int h = MapController.boundary.width / 2 + 1;
        Vector3Int at = P.GridLocation;
        for (int r = 0; r <= 2 * h; r++)
            for (int c = 0; c <= 2 * h; c++)
                if (rows[r][c] != ' ') Assert.True(Math.Abs(c - h - at.x) <= 7 && Math.Abs(h - r - at.y) <= 7, $"seen cell {c - h},{h - r}");
    }

    // Rules: Escape closes what is open first (a target prompt, a dialog) and does nothing on the
    // start menu; an open dialog blocks moves; the map view does not open over a menu.
    [Fact]
    public void EscapeClosesPromptAndDialogBeforeMenu()
    {
        Scene.Fresh();
        Scene.Do("Escape");
        Assert.False(EscapeMenu.AnyMenuActive());
        Scene.NewGame("Autumn");
        Scene.Do("Digit2", "Escape");
        Assert.False(P.waitingForInput);
        Assert.False(EscapeMenu.AnyMenuActive());

        string key = NextToExit();
        Vector3Int at = P.GridLocation;
        Scene.Do(key, "LeftArrow", "DownArrow");
        Assert.Equal(at, P.GridLocation);
        Scene.Do("Escape");
        Assert.Null(Ui("ExitDialog"));
        Assert.False(EscapeMenu.AnyMenuActive());

        Scene.Do("Escape", "M");
        Assert.False(UIManager.Instance.mapCamera.gameObject.activeSelf);
    }
}
