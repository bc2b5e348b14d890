/*
 * Shove pushes enemies adjacent to the caster away, damages those that moved, and puts hedges on
 * the freed and empty adjacent tiles. It then turns the caster's own tile into water. The cast is
 * refused on water or Stream of Silence, so the water it leaves blocks a second cast from the same
 * spot. TryShoveAway chooses a destination in three stages: straight back, then any adjacent tile,
 * then the nearest tile in a square with no outer wall on the line. Its SetLocation turns an
 * unwalkable destination into grass before moving the enemy.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shove : KirinSkill
{
    private int damageDice = 3;
    private int damageSides = 1;

    public Shove()
    {
        skillName = "Shove";
        tooltipDescription = "Rapidly grow a wall of foliage around you, pushing away and damaging enemies.";
        kirin = true;
        cost = -20f;
        threshold = 20f;
        failRate = 1f;
        attackRange = 1;
        requireDirectionInput = false;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        if (MapController.GetTileAt(source.GridLocation, MapController.Layer.Terrain).kind == MapTile.Kind.Water || MapController.GetTileAt(source.GridLocation, MapController.Layer.Terrain).kind == MapTile.Kind.StreamOfSilence)
        {
            InfoUI.Message("You must move to dry land to be able to use this ability.", true);
            Player.skillUseAborted = true;
            return;
        }
        if (!CheckSuccess()) return;

        // This grows by one per 7 Kirinity below the threshold of 20, rounded and never negative;
        // for example, Kirinity 6 gives 2, plus 2 when boosted. It is used only to add die sides
        // to the damage roll.
        int shoveDist = Mathf.Max(0, Mathf.RoundToInt((threshold - Player.player.Kirinity) / 7));
        shoveDist += Player.KirinBoosted ? 2 : 0;

        InfoUI.Message("You summon plants to push away enemies.", false);
        foreach (Vector3Int pos in Auxiliary.AdjacentTiles(source.GridLocation))
        {
            if (MobManager.NPCAtLocation<Enemy>(pos, out Enemy enemy))
            {
                // This is the offset from caster to enemy, so adding it to the enemy's tile pushes
                // the enemy one tile further out.
                Vector3Int direction = pos - source.GridLocation;

                if (TryShoveAway(enemy, pos, direction, out bool damBoost))
                {
                    // An enemy that could not be pushed straight back takes one extra die.
                    int extra = damBoost ? 1 : 0;
                    int d = Auxiliary.DiceRoll(damageDice + extra, damageSides + shoveDist);

                    enemy.TakeDamage(d, false, "The " + enemy.mobName + " is violently forced back.");
                    // The hedge goes on the tile the enemy left. An enemy that could not be moved
                    // gets neither damage nor a hedge.
                    Hedge.SpawnHedge(pos);
                }
            }
            else
            {
                Hedge.SpawnHedge(pos);
            }
        }

        MapController.MakeTile(MapController.GetTile(MapTile.Kind.Water), source.GridLocation, MapController.Layer.Terrain);

        base.PerformSkill(target, source);
    }

    private bool TryShoveAway(Enemy enemy, Vector3Int enemyLoc, Vector3Int dir, out bool damBoost)
    {
        // set to the position of the desired move attempt
        if (CanMoveTo(enemyLoc + dir))
        {
            SetLocation(enemyLoc + dir);
            damBoost = false;
            return true;
        }

        // if there's an obstacle in direct shove path, check adjacent tiles until there's one we can move to
        damBoost = true;

        // The fallback neighbours are taken in AdjacentTiles order, and the first one passing
        // CanMoveTo wins.
        List<Vector3Int> posOpts = Auxiliary.AdjacentTiles(enemyLoc);
        posOpts.RemoveAll(v => !CanMoveTo(v));

        if (posOpts.Count > 0)
        {
            Debug.Log($"found new location for enemy: {posOpts[0]} from {enemyLoc}");
            SetLocation(posOpts[0]);
            return true;
        }

        // if there's no good tile to move to, check 3x3 square around enemy until we find a target with no wall between it and enemy
        RectInt square = MapController.GetSquareAOE(enemyLoc, 3);
        List<Vector3Int> squareOpts = new List<Vector3Int>();

        foreach (Vector2Int pos in square.allPositionsWithin)
        {
            if (CanMoveTo(Auxiliary.V3(pos)))
            {
                // check if there's any wall between enemy and target
                if (MapController.TileLine(Auxiliary.V3(pos), enemyLoc).FindAll(v => MapController.GetTileAt(v, MapController.Layer.Terrain).kind == MapTile.Kind.OuterWall).Count == 0)
                {
                    squareOpts.Add(Auxiliary.V3(pos));
                    Debug.Log($"possible position: {pos}");
                }
            }
        }

        if (squareOpts.Count == 0)
        {
            Debug.Log("nowhere found for enemy");
            return false;
        }

        // Sorting by Linf distance to the enemy puts the closest option first. List.Sort is
        // unstable, so ties have no set order.
        squareOpts.Sort((a, b) => Auxiliary.Linf(a, enemyLoc) - Auxiliary.Linf(b, enemyLoc));

        SetLocation(squareOpts[0]);
        Debug.Log($"found new location for enemy: {squareOpts[0]} from {enemyLoc}");
        return true;

        //set the location to the determined target position
        void SetLocation(Vector3Int pos)
        {
            // CanMoveTo only excludes outer walls, so a destination can be unwalkable terrain.
            // Such tiles are turned into grass before the move.
            if (MapController.IsWalkableAndEmpty(pos))
                enemy.MoveTo(pos - enemy.GridLocation, true);
            else
            {
                Debug.Log("grass tile created for enemy move");
                MapController.MakeTile(MapController.GetTile(MapTile.Kind.Grass), pos, MapController.Layer.Terrain);
                enemy.MoveTo(pos - enemy.GridLocation, true);
            }
        }
    }

    //checks if the position isn't too close to player, is walkable, and isn't occupied
    internal static bool CanMoveTo(Vector3Int pos)
    {
        // A Linf distance of at least 2 keeps the destination outside the ring adjacent to the
        // player. The NPC check rejects tiles held by any NPC.
        return Auxiliary.Linf(pos, Player.player.GridLocation) >= 2
                && MapController.GetTileAt(pos, MapController.Layer.Terrain).kind != MapTile.Kind.OuterWall
                && !MobManager.NPCAtLocation<NPC>(pos, out _);
    }
}
