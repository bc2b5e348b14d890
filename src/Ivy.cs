/*
 * Ivy places ivy features over a square around a chosen tile, skipping unwalkable and water tiles.
 * PerformSkill sets the range and radius from kirin boost, rolls success, resolves the target, and
 * calls the static SpawnIvy for each tile. SpawnIvy either brings forward existing ivy or creates
 * a new ivy tile and tells its IvyObject where it sits.
 */
using UnityEngine;

public class Ivy : KirinSkill
{
    /// <summary>
    /// The radius is 2, or 3 when boosted, and is passed to GetSquareAOE.
    /// </summary>
    private int Radius => 2 + (Player.KirinBoosted ? 1 : 0);

    public Ivy()
    {
        skillName = "Ivy";
        tooltipDescription = "Grow creeping ivy in an area around you, reducing enemy action and movement speed.";
        kirin = true;
        cost = -15f;
        threshold = 25f;
        failRate = 2f;
        attackRange = 5;
        requireDirectionInput = true;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        attackRange = 5 + (Player.KirinBoosted ? 1 : 0);
        // Success is rolled first, so a failed roll returns before TargetFromInput is called.
        if (!CheckSuccess()) return;

        target = TargetFromInput(target, v => MapController.GetTileAt(v, MapController.Layer.Terrain).blocksVision, true, v => { });

        RectInt square = MapController.GetSquareAOE(target, Radius);
        //create ivy objects around target
        foreach (Vector2Int pos in square.allPositionsWithin)
        {
            // V3 turns the 2D square position into a grid tile. Water is excluded even when it is
            // walkable.
            if (MapController.IsWalkable(Auxiliary.V3(pos)) && !MapController.GetTileAt(Auxiliary.V3(pos), MapController.Layer.Terrain).IsWater)
                SpawnIvy(Auxiliary.V3(pos));
        }

        base.PerformSkill(target, source);
    }

    /// <summary>
    /// The method is static, so it needs no Ivy instance.
    /// </summary>
    public static void SpawnIvy(Vector3Int location)
    {
        //if there's already ivy, start it growing earlier
        if (MapController.GetTileAt(location, MapController.Layer.Features).kind == MapTile.Kind.Ivy)
        {
            // Existing ivy is not duplicated. Instead, its IvyObject startTime is set to the next
            // game time value.
            MapController.GetLayer(MapController.Layer.Features).GetInstantiatedObject(location)
                    .GetComponent<IvyObject>().startTime = TurnController.GameTime + 1;
        }
        //else create a new ivy object over the target
        else if (MapController.GetTileAt(location, MapController.Layer.Features).kind != MapTile.Kind.OuterWall)
        {
            // Outer walls never get ivy. Any other feature tile gets a new ivy tile.
            MapController.MakeTile(MapController.GetTile(MapTile.Kind.Ivy), location, MapController.Layer.Features);
            // MakeTile creates the object, and its IvyObject is then given the tile location.
            MapController.GetLayer(MapController.Layer.Features).GetInstantiatedObject(location).GetComponent<IvyObject>().location = location;
        }
    }
}
