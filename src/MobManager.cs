using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Tracks every NPC on the current floor by grid cell, so each cell holds at most one NPC. The grid
/// is static and shared, so it persists across levels until OnLevelEnded clears it.
/// </summary>
public class MobManager : MonoBehaviour
{
    private static MobManager instance;
    public static MobManager Instance {
        get
        {
            // Finds the component lazily by scene path the first time it is needed, so a
            // MobManager object must exist at /World/Mobs.
            if(instance == null) { instance = GameObject.Find("/World/Mobs").GetComponent<MobManager>(); }
            return instance;
        }
    }
    [SerializeField] private Transform enemyContainer;

    public static Dictionary<Vector3Int, NPC> NPCGrid = new Dictionary<Vector3Int, NPC>();

    // Start is called before the first frame update
    private void Start()
    {
        GameController.levelEnded.AddListener(OnLevelEnded);

        TurnController.mobTurnFinished.AddListener(OnMobTurnFinished);
    }
    private void OnMobTurnFinished()
    {
        // Changes are collected first and applied after the loop, because changing a Dictionary
        // while enumerating it throws.
        List<Vector3Int> removals = new List<Vector3Int>();
        List<NPC> additions = new List<NPC>();
        foreach(KeyValuePair<Vector3Int, NPC> kvp in NPCGrid) {
            if(GridObject.IsNull(kvp.Value)) {
                removals.Add(kvp.Key);
            } else if (kvp.Value.GridLocation != kvp.Key) {
                // An NPC that moved during its turn is still keyed by its old cell, so it is
                // removed there and added again at its GridLocation.
                additions.Add(kvp.Value);
                removals.Add(kvp.Key);
            }
        }
        foreach(Vector3Int key in removals) {
            NPCGrid.Remove(key);
        }
        foreach(NPC moved in additions) {
            // Add throws if two moved NPCs end on the same cell, or if one lands on a cell whose
            // entry was not removed this pass.
            NPCGrid.Add(moved.GridLocation, moved);
        }
    }

    #region Random Generation
    /// <summary>
    /// Call this method to spawn a specific enemy at a specific position.
    /// </summary>
    /// <param name="position"></param>
    /// <param name="kind"></param>
    /// <returns></returns>
    public static bool SpawnEnemy(Vector3Int position, Enemy.Kind kind, out Enemy enemy) {
        GameObject prefab = SOCollector.GetNPC(kind);
        if(prefab != null && prefab.GetComponent<Enemy>() != null) { return SpawnNPC(position, prefab, out enemy); }

        enemy = null;
        return false;
    }

    public static bool SpawnNPC<T>(Vector3Int position, string name, out T npc) where T : NPC {
        GameObject prefab = SOCollector.GetNPC(name);
        if (prefab != null && prefab.GetComponent<T>() != null) { return SpawnNPC(position, prefab, out npc); }

        npc = null;
        return false;
    }
    private static bool SpawnNPC<T>(Vector3Int position, GameObject prefab, out T npc) where T : NPC {
        // A spawn is refused on an occupied cell, inside the exclusion zone, or on the player's
        // cell. A key whose value is null counts as free.
        if ((NPCGrid.ContainsKey(position) && NPCGrid[position] != null)
                    || MapController.IsInExclusionZone(position)
                    || Player.player.GridLocation == position) {
            npc = null;
            return false;
        }

        GameObject npcObject = Instantiate(prefab, Instance.enemyContainer);
        npc = npcObject.GetComponent<T>();
        npc.SetLocationTo(position);
        // A key can be present with a null value, so the entry is overwritten instead of added.
        if (NPCGrid.ContainsKey(position)) { NPCGrid[position] = npc; } else { NPCGrid.Add(position, npc); }

        WorldUI.MakeLifeBar(npc);
        return true;
    }

    // These versions of the method are provided as a way to spawn an enemy randomly within range of SpawnPosition
    // They check for reachability from SpawnPosition (That is, enemies won't spawn outside of a walled-off area)
    public static bool SpawnNPCInRange(Vector3Int position, Enemy.Kind kind, int range, bool requireLOS, out Enemy enemy) {
        return SpawnNPCInRange(position, SOCollector.GetNPC(kind), range, requireLOS, out enemy);
    }
    public static bool SpawnNPCInRange<T>(Vector3Int position, string name, int range, bool requireLOS, out T npc) where T : NPC {
        return SpawnNPCInRange(position, SOCollector.GetNPC(name), range, requireLOS, out npc);
    }
    private static bool SpawnNPCInRange<T>(Vector3Int position, GameObject prefab, int range, bool requireLOS, out T npc) where T : NPC {
        // The search square is centred on position with side 2*range+1. For example, range 3 gives
        // a 7x7 area from x-3 to x+3, clipped to the map.
        RectInt bounds = new RectInt(new Vector2Int(position.x - range, position.y - range), new Vector2Int(2 * range + 1, 2 * range + 1));
        bounds.ClampToBounds(MapController.boundary);
        // Asks for one tile, with 50 as the second limit. Line of sight to the centre is checked
        // only when requireLOS is set.
        List<Vector3Int> locations = MapController.GetListOfNTiles(1, 50, bounds,
            loc => MapController.IsWalkableAndEmpty(loc) && (requireLOS ? MapController.IsVisible(loc, position) : true));

        // No candidate tile, or no prefab with the NPC type, means no spawn. SpawnNPC can still
        // refuse the tile, for example when the player stands on it.
        if(locations.Count > 0 && prefab != null && prefab.GetComponent<T>() != null) { return SpawnNPC(locations[0], prefab, out npc); }

        npc = null;
        return false;
    }
    #endregion

    #region Enemy Methods

    /// <summary>
    /// Returns true if Mob at designated location, else returns false.
    /// </summary>
    /// <param name="position"></param>
    /// <param name="npc"></param>
    /// <returns></returns>
    public static bool NPCAtLocation<T>(Vector3Int position, out T npc) where T : NPC {
        if (NPCGrid.ContainsKey(position)) {
            // The "as" cast yields null for an NPC of another type, so a cell holding a different
            // NPC type reports no match.
            T match = NPCGrid[position] as T;
            if(match != null && !GridObject.IsNull(match)) {
                npc = match;
                return true;
            }
        }
        npc = null;
        return false;
    }
    /// <summary>
    /// Call this to refresh the enemy grid when an enemy moves.
    /// The Player will call this.
    /// </summary>
    public static void RefreshGrid(Vector3Int oldLoc, Vector3Int newLoc, NPC npc) {
        // The old entry is removed only if it still points to this NPC, so an NPC that has since
        // taken that cell is left in place.
        if(NPCGrid.ContainsKey(oldLoc) && NPCGrid[oldLoc] == npc) { NPCGrid.Remove(oldLoc); }

        // If newLoc is already occupied, the occupant is first refreshed to its own location, or
        // dropped if it is gone; this NPC is added only if that frees the cell.
        if(NPCGrid.ContainsKey(newLoc)) { RemoveEnemyAt(newLoc, false); }
        if(!NPCGrid.ContainsKey(newLoc)) { NPCGrid.Add(newLoc, npc); }
    }
    /// <summary>
    /// This method should not really be in use
    /// The game object should remove itself from the grid in the turn controller
    /// </summary>
    /// <param name="position"></param>
    /// <param name="strict"></param>
    public static void RemoveEnemyAt(Vector3Int position, bool strict) {
        if (NPCGrid.ContainsKey(position))
        {
            // Unless strict, a live NPC is moved to its GridLocation rather than removed. This
            // calls RefreshGrid back, so the two methods recurse into each other.
            if (GridObject.IsNull(NPCGrid[position]) || strict) { NPCGrid.Remove(position); } else { RefreshGrid(position, NPCGrid[position].GridLocation, NPCGrid[position]); }
        }
    }
    #endregion

    #region Static data shared by multiple classes
    /// <summary>
    /// Every non-Dragon kind needs an entry in minFloor, likeliestFloor and baseWeight, or Weight
    /// throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<Enemy.Kind, int> minFloor = new Dictionary<Enemy.Kind, int> {
        {Enemy.Kind.AngryRabbit, 0},
        {Enemy.Kind.Parasprite, 1 },
        {Enemy.Kind.Twittermites, 2 },
        {Enemy.Kind.Merpony, 3 },
        {Enemy.Kind.Timberwolf, 5 },
        {Enemy.Kind.Manticore, 6 },
        {Enemy.Kind.JungleSpirit, 7 },
        {Enemy.Kind.Ursa, 9 },
    };
    public static Dictionary<Enemy.Kind, int> likeliestFloor = new Dictionary<Enemy.Kind, int> {
        {Enemy.Kind.AngryRabbit, 1 },
        {Enemy.Kind.Parasprite, 2 },
        {Enemy.Kind.Twittermites, 4 },
        {Enemy.Kind.Merpony, 6 },
        {Enemy.Kind.Timberwolf, 7 },
        {Enemy.Kind.Manticore, 8 },
        {Enemy.Kind.JungleSpirit, 8 },
        {Enemy.Kind.Ursa, 10 },
    };
    public static Dictionary<Enemy.Kind, int> baseWeight = new Dictionary<Enemy.Kind, int> {
        {Enemy.Kind.AngryRabbit, 35 },
        {Enemy.Kind.Parasprite, 20 },
        {Enemy.Kind.Twittermites, 20 },
        {Enemy.Kind.Merpony, 45 },
        {Enemy.Kind.Timberwolf, 35 },
        {Enemy.Kind.Manticore, 20 },
        {Enemy.Kind.JungleSpirit, 18 },
        {Enemy.Kind.Ursa, 8},
    };
    /// <summary>
    /// Based on baseWeight, minFloor, and likeliestFloor, get the likelihood that each enemy will
    /// be associated with the floor in question
    /// </summary>
    /// <param name="floor"></param>
    /// <returns></returns>
    private static int Weight(Enemy.Kind kind, int floor) {
        // Generally, enemies have a midpoint where they are most likely to start.
        // They will also appear at higher floors with fewer instances
        // They will have 0 weighting below their minimum floor
        if(floor < minFloor[kind]) { return 0; }
        if(floor <= likeliestFloor[kind]) {
            // Below the peak floor, weight falls by 2 per floor. For example, Merpony on floor 4
            // gives 45 - 2*(6-4) = 41, with a floor of 1.
            return Mathf.Max(baseWeight[kind] - 2 * (likeliestFloor[kind] - floor), 1);
        }else {
            // Above the peak floor, weight falls by 1 per floor. For example, AngryRabbit on floor
            // 10 gives 35 - 9 = 26, never below 1.
            return Mathf.Max(baseWeight[kind] - (floor - likeliestFloor[kind]), 1);
        }
    }
    /// <summary>
    /// Based on floor number, who weightings and minimum floor, return a normalized distro among enemy types
    /// </summary>
    /// <param name="floor"></param>
    /// <returns></returns>
    public static Dictionary<Enemy.Kind, float> WeightedProportions(int floor) {
        int totalWeights = 0;
        Dictionary<Enemy.Kind, float> proportions = new Dictionary<Enemy.Kind, float>();
        foreach (Enemy.Kind kind in Enum.GetValues(typeof(Enemy.Kind))) {
            // Dragons always appear on one floor, unique from all other regular spawns
            // They are excepted from this functionality, as well as from regular enemy
            // generation functionality.
            if (kind != Enemy.Kind.Dragon) {
                totalWeights += Weight(kind, floor);
                // Weight is called twice per kind. Both calls return the same value, so the total
                // matches the stored entries.
                proportions.Add(kind, Weight(kind, floor));
            }
        }
        // normalize values to total weight
        foreach (Enemy.Kind kind in Enum.GetValues(typeof(Enemy.Kind))) {
            // proportions holds floats, so this is float division. If every weight is 0, the total is 0
            // and the results become NaN.
            if (proportions.ContainsKey(kind)) { proportions[kind] = proportions[kind] / totalWeights; }
        }
        return proportions;
    }

    /// <summary>
    /// Certain enemies only spawn on certain tiles. This method returns true if it's legal to spawn the given enemy
    /// type on that tile type.
    /// </summary>
    /// <param name="kind"></param>
    /// <param name="loc"></param>
    /// <returns></returns>
    public static bool Spawnable(Enemy.Kind kind, Vector3Int loc) {
        bool allowed = true;
        switch (kind) {
            case Enemy.Kind.Merpony:
                // Merpony is allowed only on water, and must still pass the walkable and exclusion
                // checks below.
                allowed = MapController.GetTileAt(loc, MapController.Layer.Terrain).IsWater;
                break;
            case Enemy.Kind.JungleSpirit:
                // This should only spawn on tiles adjacent to walkable tiles, which are tree tiles
                allowed = MapController.GetTileAt(loc, MapController.Layer.Terrain).kind == MapTile.Kind.Tree
                    && Auxiliary.AdjacentTiles(loc, false).Exists(pos => MapController.IsWalkable(pos));
                // JungleSpirit returns here, skipping the walkable check below, because its own
                // tile is a tree.
                return allowed && !MapController.IsInExclusionZone(loc);
        }
        /*
         * Here, for simplicity's sake, we'll just make sure that enemies can't spawn in the starting tiles
         * that are in the exclusion zone
         */
        return (MapController.IsWalkable(loc) && !MapController.IsInExclusionZone(loc)) && allowed;
    }
    #endregion

    public static bool AnyEnemyAnimated() {
        foreach(NPC npc in NPCGrid.Values) {
            // Entries are not null-checked here, so a destroyed NPC still in the grid would be
            // read.
            if(npc.InAnimation) { return true; }
        }

        return false;
    }

    #region Level Start/End
    public void OnLevelEnded() {
        // Reset the persistent mob grid.
        foreach(KeyValuePair<Vector3Int, NPC> kvp in NPCGrid) {
            // Null values are skipped, since keys with null entries are allowed in the grid.
            if(kvp.Value != null) { Destroy(kvp.Value.gameObject); }
        }
        NPCGrid.Clear();
    }
    public void OnLevelStart() {
        NPCGrid = new Dictionary<Vector3Int, NPC>();
    }
    #endregion
}
