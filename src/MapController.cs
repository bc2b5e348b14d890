/*
 * Generates each level procedurally on a stack of tilemap layers, then answers tile queries such
 * as walkability, flammability and line of sight for the rest of the game. OnLevelStart picks a
 * MapStyle from the floor number and calls GenerateMap, which runs these steps in order: set the
 * boundary, place the spawn point, fill terrain, carve exits, add rivers and outer walls, place
 * obstacles, spawn mobs and items, then clean up and reveal fog. Most state is static and shared
 * by these steps: boundary, spawnPoint, exits, exclusionZones and the noise offsets. MakeTile
 * refuses any cell inside an exclusion zone, so the spawn, campfire, exits and vaults survive
 * later writes until CleanUp empties the zones. OnLevelEnded clears every layer and destroys the
 * hider map, so the next level starts from blank tilemaps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class MapController : MonoBehaviour
{
    /// <summary>
    /// Half-width of the square that Reveal scans around the player; 7 gives a 15x15 window.
    /// </summary>
    public static int sightRange = 7;
    /// <summary>
    /// RectInt is half-open, so this default covers cells -40..39 on each axis (80x80).
    /// SetMapBoundary replaces it for each style.
    /// </summary>
    public static RectInt boundary = new RectInt(new Vector2Int(-40, -40), new Vector2Int(80, 80)); // update on floor change
    private static MapController instance;
    public static MapController Instance
    {
        get
        {
            // The scene is searched by hierarchy path only while the cached reference is null, so
            // the lookup happens once per lifetime of the component.
            if (instance == null) { instance = GameObject.Find("/World/Grid/Map").GetComponent<MapController>(); }
            return instance;
        }
    }

    /// <summary>
    /// GetLayer maps each value to a tilemap, and OnLevelEnded clears every value in turn. A new
    /// layer needs an arm in GetLayer, or it falls through to the terrain map.
    /// </summary>
    public enum Layer
    {
        Terrain,
        Hider,
        Objects,
        Fire,
        Animation,
        Features
    }

    public enum MapStyle
    {
        Forest,
        RandomWalk,
        Clearings,
        ForestShrine,
        Debug,
        CinnamareGrove,
        VaultClearings
    }

    public Tilemap map;
    /// <summary>
    /// The hider and object maps are created on demand from prefabs by the properties below, rather
    /// than assigned in the inspector.
    /// </summary>
    static Tilemap hiderMap;
    static Tilemap objectMap;
    public Tilemap fireMap;
    public Tilemap animationMap;
    public Tilemap featureMap;

    [SerializeField] Transform parent;
    [SerializeField] Tilemap hiderPrefab;
    [SerializeField] Tilemap blankMapPrefab;
    [SerializeField] Transform objectContainer;
    [SerializeField] Transform mobContainer;
    static Tilemap HiderMap
    {
        get
        {
            // Created the first time it is asked for after start-up or after OnLevelEnded nulls
            // it. It is placed under the shared parent and offset half a cell in x and y.
            if (hiderMap == null) {
                hiderMap = Instantiate(Instance.hiderPrefab, Vector3.zero, Quaternion.identity, Instance.parent);
                hiderMap.transform.position += new Vector3(-0.5f, -0.5f, 0);
                hiderMap.name = "Hider";
            }
            return hiderMap;
        }
    }
    static Tilemap ObjectMap
    {
        get
        {
            // Lazily instantiated like HiderMap. OnLevelEnded only clears its tiles and never
            // destroys it, so it is created once.
            if (objectMap == null) {
                objectMap = Instantiate(Instance.blankMapPrefab, Vector3.zero, Quaternion.identity, Instance.parent);
                objectMap.transform.position += new Vector3(-0.5f, -0.5f, 0);
                objectMap.name = "Objects";
            }
            return objectMap;
        }
    }

    /// <summary>
    /// Backing field for SpawnPoint. Write through the property so the player, campfire and
    /// exclusion zones follow the change.
    /// </summary>
    static Vector3Int spawnPoint;
    public static MapStyle curStyle;
    /// <summary>
    /// Filled by CreateExit. GenerateMobs reads element 0 on floors below 5.
    /// </summary>
    static List<Vector3Int> exits = new List<Vector3Int>();
    /// <summary>
    /// Rectangles that MakeTile will not overwrite. They accumulate during generation and are
    /// emptied by CleanUp at the end of GenerateMap.
    /// </summary>
    static List<RectInt> exclusionZones = new List<RectInt>();
    static readonly float noiseScale = 7f; // higher is smaller areas with same tile
    /// <summary>
    /// Random Perlin offsets chosen per level by InitNoiseMap, so each level gets a different grass
    /// colour pattern.
    /// </summary>
    static (float, float) noiseMin;

    public static Tilemap GetLayer(Layer layer) {
        // The default arm only matters for values outside the declared enum members.
        return layer switch {
            Layer.Terrain => Instance.map,
            Layer.Hider => HiderMap,
            Layer.Objects => ObjectMap,
            Layer.Fire => Instance.fireMap,
            Layer.Animation => Instance.animationMap,
            Layer.Features => Instance.featureMap,
            _ => Instance.map
        };
    }

    public static List<MapTile> Tiles => SOCollector.Tiles;
    public static MapTile GetTile(MapTile.Kind kind) {
        // List.Find returns the first tile of that kind, or null if SOCollector holds none.
        return Tiles.Find(tile => tile.kind == kind);
    }


    private void Start() {
        // Generation is driven only by these game-wide events; this component does nothing until
        // levelStarted fires.
        GameController.levelEnded.AddListener(OnLevelEnded);
        GameController.levelStarted.AddListener(OnLevelStart);
    }

    /* tile operations */
    public static bool MakeTile(MapTile tile, Vector3Int position, Layer layer = Layer.Terrain) {
        // Refusing before any write is what protects spawn, exits and vaults. WeightedRandomWalk
        // depends on the false return to retry with another step.
        if (IsInExclusionZone(position)) { return false; }
        GetLayer(layer).SetTile(position, tile);
        // Colouring always targets the terrain layer, whatever layer the tile was placed on.
        ColorTile(position, tile, Layer.Terrain);
        return true;
    }
    public static MapTile GetTileAt(Vector3 position, Layer layer = Layer.Terrain) {
        // An empty cell yields the Blank tile rather than null, so callers can read walkable,
        // interactable and other fields without null checks.
        if (GetLayer(layer).HasTile(position.V3())) { return GetLayer(layer).GetTile<MapTile>(position.V3()); }
        return GetTile(MapTile.Kind.Blank);
    }
    public static bool TryGetTileAt(Vector3 position, out MapTile tile, Layer layer = Layer.Terrain)
    {
        // Unlike GetTileAt, an empty cell is reported as false with a null tile, which lets
        // callers tell an empty layer apart from a Blank tile.
        bool not_blank = GetLayer(layer).HasTile(position.V3());
        tile = not_blank ? GetTileAt(position, layer) : null;
        return not_blank;
    }
    public static bool IsWalkable(Vector3 position) {
        // A cell counts as walkable only if its terrain tile is walkable and not interactable, it
        // is not on the outer ring, and it lies inside the boundary.
        return GetTileAt(position).walkable && !IsOnEdge(position.V3()) && !GetTileAt(position).interactable && boundary.Contains(position.V2());
    }
    public static bool IsWalkableAndEmpty(Vector3 position)
    {
        // Also excludes the player's cell and any cell holding an NPC, for placing things where
        // nothing stands.
        return IsWalkable(position) && Player.player.GridLocation != position.V3() && !MobManager.NPCAtLocation(position.V3(), out NPC _);
    }
    public static bool IsInteractable(Vector3 position) {
        return GetTileAt(position).interactable;
    }
    public static bool TryInteract(Vector3 position, Mob interactor) {
        return GetTileAt(position).TryInteract(position.V3(), interactor);
    }
    public static bool IsFlammable(Vector3 position) {
        // Water never burns. The fire layer must be empty or hold something other than Burnt or
        // Fiery, so a cell cannot be set alight twice.
        return GetTileAt(position).flammable && !GetTileAt(position).IsWater && (!TryGetTileAt(position, out var tile, Layer.Fire) || (tile.kind != MapTile.Kind.Burnt && tile.kind != MapTile.Kind.Fiery)); 
    }
    public static void BurnTile(Vector3 position, int generation = 0, bool starburn = false) { 
        // Non-flammable cells are ignored, so fire can call this on every neighbour without
        // checks.
        if (!IsFlammable(position)) { return; }
        if (!starburn)
        {
            MakeTile(GetTile(MapTile.Kind.Fiery), position.V3(), Layer.Fire);
            // The fire tile spawns a GameObject, and its FireObject gets one more than the
            // caller's generation; a burn started with generation 0 produces generation 1.
            GetLayer(Layer.Fire).GetInstantiatedObject(position.V3()).GetComponent<FireObject>().generation = generation + 1;
        }
        else
        {
            MakeTile(GetTile(MapTile.Kind.StarburnFire), position.V3(), Layer.Fire);
            GetLayer(Layer.Fire).GetInstantiatedObject(position.V3()).GetComponent<FireObject>().generation = generation + 1;
        }
    }
    /* vision logic */
    public static bool IsVisible(Vector3Int target, Vector3Int source) {
        // Euclidean distance up to 1.5 covers the cell itself and all eight neighbours (diagonal
        // about 1.414), so adjacent cells are always visible.
        if (Vector3Int.Distance(target, source) <= 1.5f) { return true; }
        if (!boundary.Contains(target.V2()) || !boundary.Contains(source.V2())) { return false; }
        // Cells on the line are walked in order of distance from the source.
        foreach (var tile in TileLine(target, source))
        {
            // The endpoints are skipped, so a vision-blocking tile can itself be seen, and a
            // viewer standing in one is not blinded.
            if (tile == target || tile == source) { continue; }
            if (GetTileAt(tile).blocksVision) { return false; }
        }
        return true;
    }
    public static bool IsVisible(Vector3Int target) {
        return IsVisible(target, Player.player.GridLocation);
    }
    public static void Reveal() {
        // Every currently cleared hider cell turns back to fog first. Areas seen before but out of
        // view now get re-fogged, and only the cells in view this turn are cleared below.
        GetLayer(Layer.Hider).SwapTile(GetTile(MapTile.Kind.Blank), GetTile(MapTile.Kind.FogOfWar));
        // A square centred on the player; at (3,4) with sightRange 7 it spans x -4..10 and y
        // -3..11.
        RectInt viewRegion = new RectInt(Player.player.GridLocation.x - sightRange, Player.player.GridLocation.y - sightRange, 2 * sightRange + 1, 2 * sightRange + 1);
        foreach (Vector3Int position in viewRegion.allPositionsWithin)
        {
            if (boundary.Contains(position.V2()) && IsVisible(position)) {
                GetLayer(Layer.Hider).SetTile(position, GetTile(MapTile.Kind.Blank));
                // Player.visibleTiles gathers each position cleared here.
                Player.visibleTiles.Add(position);
            }
        }
    }

    /* drawing */
    private static void DrawTileLine(Vector3Int target, Vector3Int source) {
        // Paints the computed line as OuterWall on the terrain map, which makes a line visible on
        // screen.
        Debug.Log(TileLine(target, source).Count);
        foreach (var tile in TileLine(target, source))
        {
            Instance.map.SetTile(new Vector3Int(tile.x, tile.y, 0), GetTile(MapTile.Kind.OuterWall));
        }
    }
    public static List<Vector3Int> TileLine(Vector3Int target, Vector3Int source) {
        // Only cells inside the bounding box of the two endpoints are considered.
        int xmin = Mathf.Min(target.x, source.x), xmax = Mathf.Max(target.x, source.x),
            ymin = Mathf.Min(target.y, source.y), ymax = Mathf.Max(target.y, source.y);
        RectInt rectInBetween = new RectInt(xmin, ymin, xmax - xmin + 1, ymax - ymin + 1);
        Vector3 normal = ((Vector3)(target - source)).V3(); // direction from source to target
        List<Vector3Int> tilesInBetween = new List<Vector3Int>();
        foreach (Vector3Int loc in rectInBetween.allPositionsWithin)
        {
            // Each candidate's offset from source is projected onto the source-to-target direction
            // to find the nearest point on that line.
            Vector3 dir = Vector3.Project(((Vector3)(loc - source)).V3(), normal);
            // For source (0,0), target (2,1) and loc (1,0), the projection is (0.8,0.4) and its L1
            // distance to loc is 0.2+0.4=0.6, under the limit. The projected point converted with
            // V3 must also match loc.
            if ((dir + source).V3() == loc && L1f(dir + source, loc) < 1) { tilesInBetween.Add(loc); } // find tiles within 1 L1 distance to direct line between source-dest
        }
        // Sorted nearest-first by Euclidean distance from source; IsVisible reads cells in this
        // order.
        tilesInBetween.Sort((loc1, loc2) => Vector3.Distance(loc1, source) < Vector3.Distance(loc2, source) ? -1 : 1);
        return tilesInBetween;
    }

    /* Utility functions */
    public static int L1(Vector3Int a, Vector3Int b) { return GridObject.L1(a, b); }
    /// <summary>
    /// Manhattan distance in the xy plane only; z is ignored. WeightedRandomWalk uses this distance
    /// when it takes diagonal steps.
    /// </summary>
    public static float L1f(Vector3 a, Vector3 b) { return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y); }
    /// <summary>
    /// The full 80x80 map gives 6400, which CreateExit and GenerateMobs use as their reference size
    /// for scaling counts.
    /// </summary>
    public static int Area => boundary.width * boundary.height;
    public static Vector3Int SpawnPoint
    {
        get => spawnPoint;
        // Setting this has side effects through SetSpawn: it moves the player, places grass and a
        // campfire, and adds two exclusion zones. Each assignment repeats all of this.
        set {
            spawnPoint = value;
            SetSpawn();
        }
    }

    /* Map Generation */
    private static void GenerateMap(MapStyle style) {
        curStyle = style;
        // Offsets are reset before any grass is placed, so the whole level shares one noise field.
        InitNoiseMap();

        // The boundary comes first because spawn positions, clearing centres and edge points are
        // all derived from it.
        SetMapBoundary(style);
        // The spawn comes before terrain so its exclusion zones stop the terrain fill from
        // overwriting the spawn grass and campfire.
        PickSpawnPoint(style);
        GenerateTerrain(style);
        CreateExit(style);
        Extras(style);
        // Obstacles come after walls and rivers so IsWalkable sees the final terrain when choosing
        // cells.
        GenerateObstacles(style);

        Player.player.RefreshVisibleTiles();

        GenerateMobs(style); //before items do it here for mechanical reasons
        GenerateObjects(style);
        
        // Zones are dropped only after every generation step, so later in-game MakeTile calls such
        // as fire placement are not blocked.
        CleanUp();
        Reveal();
    }

    /// <summary>
    /// Builds a square centred on the origin; semiwidth 20 covers cells -20..19 on each axis
    /// (40x40).
    /// </summary>
    private static RectInt Rect(int semiwidth = 40) { return new RectInt(new Vector2Int(-semiwidth, -semiwidth), new Vector2Int(semiwidth * 2, semiwidth * 2)); }
    public static void SetMapBoundary(MapStyle style) {
        boundary = style switch
        {
            MapStyle.RandomWalk => Rect(20),
            MapStyle.Clearings => Rect(20),
            MapStyle.ForestShrine => Rect(20),
            MapStyle.VaultClearings => Rect(30),
            MapStyle.CinnamareGrove => Rect(40),
            _ => Rect(40)
        };

        // Integer division: a width of 40 gives a size of 21, which fits the whole map with a
        // one-cell margin.
        UIManager.Instance.mapCamera.orthographicSize = boundary.width / 2 + 1;
    }

    private static void GenerateTerrain(MapStyle style) {
        List<Vector3Int> vaultEntrances = new List<Vector3Int>();
        switch (style)
        {
            case MapStyle.Forest:
                // Each cell independently becomes a tree with probability 0.33, otherwise grass.
                float treeChance = 0.33f;
                foreach (var position in boundary.allPositionsWithin)
                {
                    if (UnityEngine.Random.Range(0f, 1f) < treeChance) {
                        MakeTile(GetTile(MapTile.Kind.Tree), position.V3(), Layer.Terrain);
                    }
                    else {
                        MakeTile(GetTile(MapTile.Kind.Grass), position.V3(), Layer.Terrain);
                    }
                }

                // Tries to place 3 campfires with 6 attempts each on walkable cells; fewer may
                // result.
                GenerateNumFeatures(GetTile(MapTile.Kind.Campfire), 3, 6);
                break;
            case MapStyle.RandomWalk:
                // The walk starts at the spawn and carves 2000 grass steps into the all-tree fill.
                // Steps that land in exclusion zones are skipped by MakeTile, but the walk still
                // moves on.
                int gens = 2000;

                foreach (var position in boundary.allPositionsWithin)
                {
                    MakeTile(GetTile(MapTile.Kind.Tree), position.V3(), Layer.Terrain);
                }

                Vector3Int pos = SpawnPoint;
                for (int i = 0; i < gens; i++)
                {
                    MakeTile(GetTile(MapTile.Kind.Grass), pos, Layer.Terrain);
                    pos = pos.RandomAdjacentInMap(false);
                }

                GenerateNumFeatures(GetTile(MapTile.Kind.Campfire), 3, 6);
                break;
            case MapStyle.Clearings:
            case MapStyle.ForestShrine:

                foreach (var position in boundary.allPositionsWithin)
                {
                    MakeTile(GetTile(MapTile.Kind.Tree), position.V3(), Layer.Terrain);
                }
                // Index 0 is the origin and indices 1..4 are points halfway to each corner.
                Vector3Int[] clearingCenters = ClearingCenters();
                for (int i = 0; i < clearingCenters.Length; i++)
                {
                    // Corner clearings get a loose walk around themselves (strictness 0.2) and
                    // then a tighter walk toward the centre, which links them up. The centre
                    // clearing itself gets no blob.
                    if (i > 0) {
                        WeightedRandomWalk(clearingCenters[i], clearingCenters[i], 0.2f, GetTile(MapTile.Kind.Grass), ortho: true);
                        WeightedRandomWalk(clearingCenters[i], clearingCenters[0], 0.85f, GetTile(MapTile.Kind.Grass), ortho: true);
                    }
                }

                GenerateNumFeatures(GetTile(MapTile.Kind.Campfire), 3, 6);
                if (style == MapStyle.ForestShrine) {
                    // An int range excludes its upper bound, so this picks a corner clearing 1..4.
                    int randomPick = UnityEngine.Random.Range(1, 5);
                    // Moves to the next corner and wraps 4 back to 1. Consecutive indices are
                    // corners that share a map edge, so the shrine sits between two neighbouring
                    // clearings.
                    int adjacentCorner = (randomPick == 4) ? 1 : randomPick + 1;
                    Vector3Int forestShrineCenter = (clearingCenters[randomPick] + clearingCenters[adjacentCorner]) / 2;
                    forestShrineCenter = new Vector3(forestShrineCenter.x, forestShrineCenter.y, 0).V3();
                    // The vault is centred on the midpoint, and its first entrance is linked to
                    // the chosen clearing.
                    vaultEntrances = GenerateVault(SOCollector.GetVault("Forest Shrine"), forestShrineCenter, useAsCenter: true);
                    WeightedRandomWalk(vaultEntrances[0], clearingCenters[randomPick], 0.9f, GetTile(MapTile.Kind.Grass), ortho: true);
                    // Mirroring through the origin puts the spawn on the opposite side of the map
                    // from the shrine. The setter also moves the player and adds another campfire.
                    SpawnPoint = -forestShrineCenter;
                    WeightedRandomWalk(SpawnPoint, -clearingCenters[randomPick], 0.9f, GetTile(MapTile.Kind.Grass), ortho: true);
                }
                // Uses the short overload, so this path steps diagonally and is tinted with path
                // colours.
                WeightedRandomWalk(clearingCenters[0], SpawnPoint, 0.9f, GetTile(MapTile.Kind.Grass), colorPath: true);
                break;
            case MapStyle.VaultClearings:

                foreach (var position in boundary.allPositionsWithin)
                {
                    MakeTile(GetTile(MapTile.Kind.Tree), position.V3(), Layer.Terrain);
                }
                for (int i = 1; i < 5; i++)
                {
                    WeightedRandomWalk(ClearingCenters()[i], ClearingCenters()[i], 0.4f, GetTile(MapTile.Kind.Grass), ortho: true);
                }
                // The vault's bounding box starts at (-5,-5) rather than being centred there.
                vaultEntrances = GenerateVault(RandomVault(), new Vector3Int(-5, -5, 0));

                float tiltAssignment = UnityEngine.Random.Range(0f, 1f);
                int[] clearings = new int[4];
                // The visit order starts with clearing 3 or 4 at random and then goes through 1
                // and 2; a roll of 0.3 gives 3, 4, 1, 2.
                clearings[0] = (tiltAssignment < 0.5f) ? 3 : 4;
                clearings[1] = (clearings[0] == 3) ? 4 : 3;
                clearings[2] = 1;
                clearings[3] = 2;

                // Strictness 1 is capped at 0.95 inside the walk. This links spawn at the bottom
                // edge to the first clearing, and the chain below ends at -SpawnPoint, where
                // CreateExit puts the exit.
                WeightedRandomWalk(SpawnPoint, ClearingCenters()[clearings[0]], 1f, GetTile(MapTile.Kind.Grass), ortho: true);
                for (int i = 0; i < 3; i++)
                {
                    WeightedRandomWalk(ClearingCenters()[clearings[i]], ClearingCenters()[clearings[i + 1]], 1f, GetTile(MapTile.Kind.Grass), colorPath: true);
                }
                WeightedRandomWalk(ClearingCenters()[clearings[3]], -SpawnPoint, 1f, GetTile(MapTile.Kind.Grass), colorPath: true);
                // One random clearing is joined to the vault's first entrance so the vault can be
                // reached.
                WeightedRandomWalk(ClearingCenters()[clearings[UnityEngine.Random.Range(0, 4)]], vaultEntrances[0], 1f, GetTile(MapTile.Kind.Grass), ortho: true);

                // Strict 0 means GenerateRiver picks a random strictness.
                GenerateRiver(strict: 0);

                GenerateNumFeatures(GetTile(MapTile.Kind.Campfire), 3, 6);

                break;
            case MapStyle.CinnamareGrove:

                foreach (var position in boundary.allPositionsWithin)
                {
                    MakeTile(GetTile(MapTile.Kind.Tree), position.V3(), Layer.Terrain);
                }

                // Placed with its bounding-box corner at the origin; the first entrance is then
                // linked to the spawn with a loose walk.
                vaultEntrances = GenerateVault(SOCollector.GetVault("Cinnamare Grove"), Vector3Int.zero);
                WeightedRandomWalk(vaultEntrances[0], SpawnPoint, 0.4f, GetTile(MapTile.Kind.Grass), ortho: true);

                GenerateRiver(strict: 0);

                GenerateNumFeatures(GetTile(MapTile.Kind.Campfire), 2, 6);

                break;
            case MapStyle.Debug:
                foreach (var position in boundary.allPositionsWithin)
                {
                    MakeTile(GetTile(MapTile.Kind.Grass), position.V3(), Layer.Terrain);
                }
                GenerateVault(SOCollector.GetVault("sokoban1"), new Vector3Int(5, 0, 0));
                GenerateRiver(strict: 0.02f);
                break;
            default:

                break;
        }
    }

    private static void GenerateRiver(float strict = 0) {
        // One river in five uses the StreamOfSilence tile instead of Water.
        bool stream = UnityEngine.Random.Range(0f, 1f) < 0.2f;
        float str = (strict == 0) ? UnityEngine.Random.Range(0.35f, 0.85f) : strict;
        Vector3Int pos = RandomPointOnEdge();
        Vector3Int end = RandomPointOnEdge();
        // The endpoints must be more than width+2 apart in L1. On a 40-wide map that is over 42,
        // so the river crosses a large part of the map.
        while (L1(pos, end) <= boundary.width + 2) {
            end = RandomPointOnEdge();
        }
        // River walks pick neighbours with Auxiliary.RandomAdjacentTile, may move diagonally, and
        // stop as soon as they are next to the end point.
        WeightedRandomWalk(pos, end, str, stream ? GetTile(MapTile.Kind.StreamOfSilence): GetTile(MapTile.Kind.Water), river: true, ortho: false);
    }

    private static Vector3Int[] ClearingCenters() {
        // Integer halves of the boundary edges; for Rect(20) the corner centres are (-10,10),
        // (10,10), (10,-10) and (-10,-10).
        return new Vector3Int[] 
        { 
            Vector3Int.zero, 
            new Vector3(boundary.xMin / 2, boundary.yMax / 2).V3(), 
            new Vector3(boundary.xMax / 2, boundary.yMax / 2).V3(),
            new Vector3(boundary.xMax / 2, boundary.yMin / 2).V3(),
            new Vector3(boundary.xMin / 2, boundary.yMin / 2).V3()
        };
    }

    private static void Extras(MapStyle style) {
        if (style == MapStyle.RandomWalk) {
            // Picks 1 to 3 rivers. With more rivers the strictness is fixed higher, so the extra
            // rivers run straighter.
            int riverCount = UnityEngine.Random.Range(1, 4);
            switch (riverCount)
            {
                case 1: GenerateRiver(0); break;
                case 2: GenerateRiver(0.6f); GenerateRiver(0.6f); break;
                case 3: GenerateRiver(0.7f); GenerateRiver(0.7f); GenerateRiver(0.7f); break;
            }
        }
        else {
            // Every other style gets one more river here; some styles also made one in
            // GenerateTerrain.
            GenerateRiver(0);
        }
        

        foreach (var position in boundary.allPositionsWithin)
        {
            // The outer ring becomes wall, except cells inside exclusion zones.
            if (IsOnEdge(position.V3())) { MakeTile(GetTile(MapTile.Kind.OuterWall), position.V3(), Layer.Terrain); }
        }
    }

    private static void GenerateObstacles(MapStyle style)
    {
        int numBoulders = 20;
        int numSpiderWebs = 20;
        // 20 boulders with up to 4 random samples each (numAttempts 5 yields 4 tries), so fewer
        // may appear.
        foreach (var loc in GetListOfNTiles(numBoulders, 5, boundary, loc => IsWalkable(loc), 0))
        {
            MakeTile(GetTile(MapTile.Kind.Boulder), loc, Layer.Terrain);
        }

        // Webs only go on walkable cells that have at least one non-walkable neighbour among all
        // eight.
        foreach (var loc in GetListOfNTiles(numSpiderWebs, 5, boundary, loc => IsWalkable(loc) && loc.AdjacentTiles(ortho:false).Exists(pos => !IsWalkable(pos)), 0))
        {
            MakeTile(GetTile(MapTile.Kind.SpiderWeb), loc, Layer.Terrain);
        }
    }
    private static void PickSpawnPoint(MapStyle style) {
        Vector3Int point = Vector3Int.zero;
        switch (style)
        {
            case MapStyle.RandomWalk:
                Vector3Int original = RandomPointOnEdge();
                // Starts on an edge and moves toward the origin by width/8 up to width/4 minus one
                // cells, which is 5..9 on a 40-wide map. It is then nudged to a random neighbour.
                point = original + Auxiliary.Normalize(Vector3Int.zero - original) * UnityEngine.Random.Range(boundary.width / 8, boundary.width / 4);
                point = point.RandomAdjacentInMap(false);
                break;
            case MapStyle.Clearings:
            case MapStyle.CinnamareGrove:
                // Places the spawn near the bottom-left corner: (-15,-15) on a 40-wide map and
                // (-30,-30) on an 80-wide one.
                point = new Vector3Int(-boundary.width * 3 / 8, -boundary.width * 3 / 8, 0);
                break;
            case MapStyle.VaultClearings:
                // Three rows above the bottom edge; on a 60-wide map that is (0,-27).
                point = new Vector3Int(0, boundary.yMin + 3, 0);
                break;
        }
        // Styles without a case, such as Forest, ForestShrine and Debug, spawn at the origin.
        SpawnPoint = point;
    }
    private static void SetSpawn() {
        Player.player.SetLocationTo(SpawnPoint);
        MakeTile(GetTile(MapTile.Kind.Grass), SpawnPoint, Layer.Terrain);
        // The spawn cell and its campfire are each locked as 1x1 zones, so terrain fills and walks
        // leave them alone.
        exclusionZones.Add(new RectInt(SpawnPoint.V2(), new Vector2Int(1, 1)));
        Vector3Int campfirePos = SpawnPoint.RandomAdjacentInMap(false);
        MakeTile(GetTile(MapTile.Kind.Campfire), campfirePos, Layer.Terrain);
        exclusionZones.Add(new RectInt(campfirePos.V2(), new Vector2Int(1, 1)));
    }
    private static void CreateExit(MapStyle style) {
        exits = new List<Vector3Int>();
        switch (style)
        {
            case MapStyle.Forest:
            case MapStyle.RandomWalk:
            case MapStyle.Clearings:
                // Generate at least one exit that's "far away" from player spawn
                List<Vector3Int> exitLocs = GetListOfNTiles(Mathf.Max(1, 3 * Area / 6400), 100, boundary, loc => L1(loc, SpawnPoint) > 50, 15); // look for a tile that's over some dist away from the player's spawn point as exit
                // Falls back to the spawn mirrored through the origin.
                if (exitLocs.Count == 0) { exitLocs.Add(-SpawnPoint); } // if no tile is found
                for (int i = 0; i < Mathf.Min(exitLocs.Count, 3); i++)
                {
                    // Each exit is nudged to a random neighbour before placement.
                    exitLocs[i] = exitLocs[i].RandomAdjacentInMap(false);
                    MakeTile(GetTile(MapTile.Kind.LevelExit), exitLocs[i], Layer.Terrain);
                    // The exit is locked so the path below, the rivers and the walls cannot
                    // overwrite it.
                    exclusionZones.Add(new RectInt(exitLocs[i].V2(), new Vector2Int(1, 1)));
                    // A tinted diagonal-stepping path from the exit back to spawn means every exit
                    // can be reached on grass.
                    WeightedRandomWalk(exitLocs[i], SpawnPoint, 1f, GetTile(MapTile.Kind.Grass), colorPath: true);
                    exits.Add(exitLocs[i]);
                }
                break;
            case MapStyle.VaultClearings:
                // Matches the end of the clearing chain carved in GenerateTerrain.
                MakeTile(GetTile(MapTile.Kind.LevelExit), -SpawnPoint, Layer.Terrain);
                exclusionZones.Add(new RectInt((-SpawnPoint).V2(), new Vector2Int(1, 1)));
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// xMax and yMax are exclusive, so the last column and row are xMax-1 and yMax-1; for Rect(20)
    /// the ring is at x or y equal to -20 or 19.
    /// </summary>
    public static bool IsOnEdge(Vector3Int position) { return position.x == boundary.xMin || position.x == boundary.xMax - 1 || position.y == boundary.yMin || position.y == boundary.yMax - 1; }

    /// <summary>
    /// Hue, saturation and value are each drawn from a narrow range, so tinted paths vary only
    /// slightly.
    /// </summary>
    private static Color GetPathColor() { return UnityEngine.Random.ColorHSV(0.2f, 0.22f, 1f, 0.98f, 0.44f, 0.48f); }
    private static void WeightedRandomWalk(Vector3Int start, Vector3Int end, float strictness, MapTile tile, bool river = false, bool ortho = true, bool colorPath = false) {
        // Orthogonal walks measure progress in Chebyshev distance, diagonal walks in Manhattan
        // distance.
        int Dist(Vector3Int x, Vector3Int y) { if (!ortho) { return L1(x,y); } return Auxiliary.Linf(x, y); }
        // The cap leaves a chance of at least 5% to accept a step away from the end, so the walk
        // cannot lock up when every better step is refused.
        strictness = Mathf.Min(strictness, 0.95f);
        // Biased Random Path
        List<Vector3Int> pathTiles = new List<Vector3Int>() { start };
        // i counts accepted steps only; vetoed or refused steps do not count toward the 8000
        // limit. The start cell itself is never written.
        int i = 1;
        while (i < 8000)
        {
            Vector3Int chosenAdjtile = river ? Auxiliary.RandomAdjacentTile(pathTiles[i - 1], ortho) : Auxiliary.RandomAdjacentInMap(pathTiles[i - 1], ortho);

            if (Dist(chosenAdjtile, end) > Dist(pathTiles[i - 1], end) && UnityEngine.Random.Range(0f, 1f) < strictness) { continue; } // generate adjacent tile, if it worsens the strictness, randomly veto it based on the strictness.
            // River steps within distance 5 of spawn are rejected.
            if (river && Dist(chosenAdjtile, SpawnPoint) < 5) { continue; } // avoid rivers going near the spawn
            if (!MakeTile(tile, chosenAdjtile))
            {
                continue;
            }
            if (colorPath) { GetLayer(Layer.Terrain).SetColor(chosenAdjtile, GetPathColor()); }
            pathTiles.Add(chosenAdjtile);
            i++;
            // Non-river walks must lay at least 270 steps, counting revisited cells, before they
            // may stop next to the end point. Rivers stop the first time they touch it.
            if ((pathTiles.Count >= 270 || river) && Auxiliary.IsExactlyOneTileAway(end, chosenAdjtile, ortho)) { break; }
        }
    }
    /// <summary>
    /// This overload always produces a non-river walk with diagonal steps.
    /// </summary>
    private static void WeightedRandomWalk(Vector3Int start, Vector3Int end, float strictness, MapTile tile, bool colorPath) => WeightedRandomWalk(start, end, strictness, tile, false, false, colorPath);

    private static Vector3Int RandomPointOnEdge() {
        // Axis 0 picks a y and uses the left or right edge; otherwise it picks an x and uses the
        // top or bottom edge, each side with even odds.
        int axis = UnityEngine.Random.Range(0, 2);
        int randomCoord = axis == 0 ? UnityEngine.Random.Range(boundary.yMin, boundary.yMax) : UnityEngine.Random.Range(boundary.xMin, boundary.xMax);
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            // The exclusive maximum is pulled back by one so the point lies on the edge ring that
            // IsOnEdge uses.
            if (axis != 0) { return new Vector3Int(randomCoord, boundary.yMax - 1, 0); }
            else { return new Vector3Int(boundary.xMax - 1, randomCoord, 0); }
        }
        else
        {
            if (axis != 0) { return new Vector3Int(randomCoord, boundary.yMin, 0); }
            else { return new Vector3Int(boundary.xMin, randomCoord, 0); }
        }
    }
    private static void GenerateObjects(MapStyle style) {
        // Counts grow with floor and are capped. Floor 0 gives 2 common, 4 medium and 1 rare;
        // floor 3 gives 5, 7 and 4.
        Dictionary<Ingredient.Rarity, int> numToGenerate = new Dictionary<Ingredient.Rarity, int>()
        {
            { Ingredient.Rarity.Common, Mathf.Min(2 + GameController.floor, 6)},
            { Ingredient.Rarity.Medium, Mathf.Min(4 + GameController.floor, 9)},
            { Ingredient.Rarity.Rare, Mathf.Min(1 + GameController.floor * 2, 4)}
        };
        foreach (Ingredient.Rarity rarity in Enum.GetValues(typeof(Ingredient.Rarity)))
        {
            // The Debug style heaps 50 items of every rarity on the spawn and skips normal
            // placement.
            if (style == MapStyle.Debug)
            {
                for (int i = 0; i < 50; i++)
                {
                    ObjectManager.SpawnItem(Ingredient.GetRandomByRarity(rarity), SpawnPoint);
                }
                continue;
            }

            if (rarity == Ingredient.Rarity.Rare)
            {
                // The full scan guarantees one Haysuckle whenever any walkable cell exists, unlike
                // the sampled placement below.
                if (TryGetTileIn(boundary, out var haysLoc, loc => IsWalkable(loc)))
                {
                    ObjectManager.SpawnItem(Ingredient.Kind.Haysuckle, haysLoc);
                }
            }

            // Each item gets 14 random tries (15 attempts), so the result may hold fewer cells or
            // repeat one.
            List<Vector3Int> newLocs = GetListOfNTiles(numToGenerate[rarity], 15, boundary, loc => IsWalkable(loc), 0);
            foreach (var loc in newLocs)
            {
                ObjectManager.SpawnItem(Ingredient.GetRandomByRarity(rarity), loc);
            }
        }
        if (style == MapStyle.Debug)
        {
            foreach (Potion.Kind kind in Enum.GetValues(typeof(Potion.Kind)))
            {
                for (int i = 0; i < 20; i++)
                {
                    ObjectManager.SpawnItem(kind, SpawnPoint);
                }
            }
            foreach (Equipment.Kind kind in Enum.GetValues(typeof(Equipment.Kind)))
            {
                ObjectManager.SpawnItem(kind, SpawnPoint);
            }
        }

        // Mathf.RoundToInt rounds halves to even: floor 3 gives 0.5, so 0 items; floor 4 gives 1;
        // floor 9 gives 1.5, so 2.
        int equipNum = Mathf.RoundToInt(GameController.floor / 6f);
        if (equipNum == 0) { return; }
        var equipLocs = GetListOfNTiles(equipNum, 50, boundary, x => IsWalkable(x), 0);
        for (int i = 0; i < equipLocs.Count; i++)
        {
            ObjectManager.SpawnItem(Equipment.RandomKind(), equipLocs[i]);
        }
    }
    private static void GenerateNumFeatures(MapTile tile, int totalNumber, int numAttempts)
    {
        // Features only go on cells that are walkable at call time; a placed campfire may make its
        // cell non-walkable for later picks.
        foreach (var loc in GetListOfNTiles(totalNumber, numAttempts, boundary, pos => IsWalkable(pos), 0))
        {
            MakeTile(tile, loc, Layer.Terrain);
        }
    }

    private static void GenerateMobs(MapStyle style) {
        if (style == MapStyle.Debug)
        {
            foreach (var loc in GetListOfNTiles(15, 30, boundary, loc => IsWalkable(loc), minInterDistance: 0))
            {
            }
            // The Debug style moves the player to a fixed cell and spawns one Twittermite pair
            // instead of the normal enemy mix.
            Player.player.SetLocationTo(new Vector3Int(3, 2, 0));
            Twittermite.SpawnPair(new Vector3Int(0, 5, 0));
            return;
        }

        // Scales with area and floor: a 40x40 map gives 35*1600/6400=8.75, rounded to 9, and floor
        // 3 adds 9 for 18 in total.
        int numEnemies = Mathf.RoundToInt(35*Area / 6400f) + (3 * GameController.floor);
        if (GameController.floor == 0) { numEnemies = 10; }
        // Each kind's share of numEnemies comes from this table.
        Dictionary<Enemy.Kind, float> enemyProportions = MobManager.WeightedProportions(GameController.floor);

        foreach (var kind in enemyProportions.Keys)
        {
            // These local functions capture the current kind, so each pass of the loop checks
            // spawnability for its own enemy type. Regular spawns stay at Chebyshev distance 8 or
            // more from the spawn point.
            bool IsSpawnableAwayFromSpawn(Vector3Int pos) { return MobManager.Spawnable(kind, pos) && Auxiliary.Linf(pos, SpawnPoint) >= 8; }
            bool IsSpawnable(Vector3Int v) { return MobManager.Spawnable(kind, v); }
            // A share of 0.25 out of 18 gives 4.5, which rounds to even: 4.
            int total = Mathf.RoundToInt(numEnemies * enemyProportions[kind]);
            foreach (var loc in GetListOfNTiles(total, 20, boundary, IsSpawnableAwayFromSpawn, minInterDistance: 0))
            {
                // A Twittermites entry places a pair at one location rather than a single enemy.
                if (kind == Enemy.Kind.Twittermites) { Twittermite.SpawnPair(loc); }
                else { MobManager.SpawnEnemy(loc, kind, out _); }
            }
            if (GameController.floor < 5)
            {
                // Early floors add guards in an 11x11 square around the first exit, clipped to the
                // boundary, with about 5 times each kind's proportion.
                foreach (var loc in GetListOfNTiles(Mathf.RoundToInt(5 * enemyProportions[kind]), 20, GetSquareAOE(exits[0], 5), IsSpawnable))
                {
                    if (kind == Enemy.Kind.Twittermites)
                    {
                        Twittermite.SpawnPair(loc);
                    }
                    else { MobManager.SpawnEnemy(loc, kind, out _); }
                }
            }
        }
    }
    /* genericized code for spawning stuff */
    public static List<Vector3Int> GetListOfNTiles(int totalNumber, int numAttempts, RectInt area, Predicate<Vector3Int> condition, int minInterDistance = 0) {
        List<Vector3Int> list = new List<Vector3Int>();
        for (int i = 0; i < totalNumber; i++)
        {
            // The loop starts at 1, so numAttempts 5 means 4 samples. A point that fails every try
            // is dropped, so the list can be shorter than totalNumber.
            for (int tries = 1; tries < numAttempts; tries++)
            {
                int x_rand = UnityEngine.Random.Range(area.xMin, area.xMax);
                int y_rand = UnityEngine.Random.Range(area.yMin, area.yMax);
                if (condition(new Vector3Int(x_rand, y_rand, 0)))
                {
                    // The spacing test runs only for a positive minimum. A point too close to an
                    // earlier one uses up a try, and with 0 the same cell can be returned twice.
                    if (minInterDistance > 0 && list.Exists(v => Auxiliary.Linf(v, new Vector3Int(x_rand, y_rand, 0)) < minInterDistance)) { continue; }
                    list.Add(new Vector3Int(x_rand, y_rand, 0));
                    break;
                }
            }
        }
        return list;
    }

    public static bool TryGetTileIn(RectInt area, out Vector3Int tile, Predicate<Vector3Int> condition) {
        List<Vector2Int> tiles = new List<Vector2Int>();
        // Every cell of the area is tested, so the pick is uniform over all matching cells, at the
        // cost of a full scan.
        foreach (var position in area.allPositionsWithin)
        {
           if (condition(position.V3())) { tiles.Add(position); }
        }
        // With no match the out value is the zero vector and the caller must check the result.
        if (tiles.Count == 0) { tile = default; return false; }
        int index = UnityEngine.Random.Range(0, tiles.Count);
        tile = tiles[index].V3();
        return tiles.Count > 0;
    }
    public static RectInt GetSquareAOE(Vector3Int center, int radius) { // DOES NOT WORK WITH NEGATIVE RADIUS
        // Centre (18,0) with radius 5 spans x 13..23. Clamping to a Rect(20) boundary cuts it to
        // 13..19.
        RectInt rect = new RectInt(new Vector2Int(center.x - radius, center.y - radius), new Vector2Int(2 * radius + 1, 2 * radius + 1));
        rect.ClampToBounds(boundary);
        return rect;
    }

    public static List<Vector3Int> GenerateVault(VaultLayout vault, Vector3Int position, bool useAsCenter = false)
    {
        if (useAsCenter) {
            // Integer division moves the corner back half the box; a width of 9 moves it 4 left.
            int posx = -vault.boundingBox.width / 2 + position.x;
            int posy = -vault.boundingBox.height / 2 + position.y;
            position = new Vector3Int(posx, posy, 0);
        }
        RectInt vaultArea = new RectInt(position.V2(), vault.boundingBox.size);
        foreach (Vector3Int tilepos in vaultArea.allPositionsWithin)
        {
            // map position of vault object origin to map object to keep
            var makesStuff = vault.ParseChar(vault.Map[tilepos - position], position);
            makesStuff(tilepos);
        }
        // The area is locked only after the vault has been written, so the vault's own tiles are
        // placed but later terrain, rivers and walls skip it.
        exclusionZones.Add(vaultArea);
        List<Vector3Int> entrances = new List<Vector3Int>();
        foreach (var entrance in vault.entrances)
        {
            // Entrances are stored relative to the layout origin and are shifted into map
            // coordinates here.
            entrances.Add(entrance + position);
        }
        return entrances;
    }

    public static VaultLayout RandomVault() {
        // Even floors use the two sokoban layouts and odd floors use the two random vaults, with
        // even odds between each pair.
        if (GameController.floor % 2 == 0) {
            if (UnityEngine.Random.Range(0f, 1f) >= 0.5f) { return SOCollector.GetVault("sokoban2"); }
            return SOCollector.GetVault("sokoban1");
        }
        else {
            if (UnityEngine.Random.Range(0f, 1f) >= 0.5f) { return SOCollector.GetVault("rand vault 2"); }
            return SOCollector.GetVault("rand vault 1");
        }
    }

    public static bool IsInExclusionZone(Vector3Int position)
    {
        // A linear scan over all zones; MakeTile pays this cost on every call.
        foreach (RectInt zone in exclusionZones)
        {
            if (zone.Contains(position.V2())) { return true; }
        }
        return false;
    }

    /* Aesthetics */
    // noise gen
    private static void InitNoiseMap()
    {
        // New offsets for each level so the Perlin field, and with it the grass hue pattern,
        // differs between levels.
        noiseMin.Item1 = UnityEngine.Random.Range(0f, 1000f);
        noiseMin.Item2 = UnityEngine.Random.Range(0f, 1000f);
    }
    private static void ColorTile(Vector3Int position, MapTile tile, Layer layer = Layer.Terrain)
    {
        // Tiles flagged for a base colour get their preset tint on the given layer; MakeTile
        // always passes Terrain.
        if (tile.needsBaseColor)
        {
            GetLayer(layer).SetColor(position, tile.color);
        }
        if (tile.kind == MapTile.Kind.Grass)
        {
            // Dividing by noiseScale stretches the field: cells 7 apart move one unit in noise
            // space, so nearby grass gets similar hues.
            float x = position.x / noiseScale + noiseMin.Item1;
            float y = position.y / noiseScale + noiseMin.Item2;

            // Mathf.Lerp clamps its factor, so the hue stays between 0.17 and 0.45 even if the
            // noise strays slightly outside 0..1.
            float noiseHue = Mathf.Lerp(0.17f, 0.45f, Mathf.PerlinNoise(x, y));
            // Equal min and max for every channel make this a fixed colour. A colorPath walk sets
            // its tint after MakeTile returns, so path colours replace this hue.
            GetLayer(Layer.Terrain).SetColor(position, UnityEngine.Random.ColorHSV(noiseHue, noiseHue, 1f, 1f, 0.46f, 0.46f));
        }
    }

    /* Cleanup function */
    private static void CleanUp()
    {
        // Runs at the end of generation, so tiles placed during play are never blocked by
        // generation zones.
        exclusionZones.Clear();
    }

    // On level cleanup
    public void OnLevelEnded()
    {
        foreach (Layer layer in Enum.GetValues(typeof(Layer)))
        {
            // Every layer is emptied; asking for the hider layer here also creates it if it is
            // missing.
            GetLayer(layer).ClearAllTiles();
        }
        // The hider tilemap is destroyed and its reference nulled, so HiderMap builds a fresh one
        // from the prefab next level.
        Destroy(hiderMap.gameObject);
        hiderMap = null;
        // Replacing the list also drops zones from a level that ended before CleanUp ran.
        exclusionZones = new List<RectInt>();
    }
    // On level start, completely generate a level.
    public void OnLevelStart()
    {
        // The mob and object managers are reset before any new mobs or items are spawned.
        MobManager.Instance.OnLevelStart();
        ObjectManager.instance.OnLevelStart();
        
        // Floor mapping: 1-2 RandomWalk, 3-4 Clearings, 5 ForestShrine, 6-9 VaultClearings, 10
        // CinnamareGrove. Floor 0 outside debug mode and floors above 10 keep this RandomWalk
        // default.
        MapStyle style = MapStyle.RandomWalk;
        if (GameController.floor == 0 && GameController.Instance.debugMode) { style = MapStyle.Debug; }
        if (GameController.floor > 0 && GameController.floor < 3)
        {
            style = MapStyle.RandomWalk;
        }
        else if (GameController.floor >= 3 && GameController.floor < 5) { 
            style = MapStyle.Clearings; 
        }
        else if (GameController.floor == 5)
        {
            style = MapStyle.ForestShrine;
        } 
        else if (GameController.floor > 5 && GameController.floor < 10)
        {
            style = MapStyle.VaultClearings;
        }
        else if (GameController.floor == 10)
        {
            style = MapStyle.CinnamareGrove;
        }
        GenerateMap(style);
        // Player start-of-level handling runs only after the map, mobs and items are in place.
        Player.LevelStart();
    }
}
