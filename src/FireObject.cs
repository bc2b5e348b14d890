/*
 * Burning cell that, after three turns of game time, turns flammable terrain into grass and puts
 * burnt or starburn ash on the fire layer. Until then it may spread to a random in-map neighbour.
 */
using UnityEngine;

public class FireObject : GridObject
{
    float startTime;

    private int duration = 3;
    private float propensityToSpread = .4f;
    private int maxGen = 9;

    public int generation;
    public bool starburn = false;

    protected override void Start()
    {
        startTime = TurnController.GameTime;
        base.Start();
    }

    public override void OnMobTurnFinished()
    {
        if (TurnController.GameTime >= startTime + duration)
        {
            if (MapController.GetTileAt(GridLocation, MapController.Layer.Terrain).flammable)
                MapController.MakeTile(MapController.GetTile(MapTile.Kind.Grass), GridLocation, MapController.Layer.Terrain);
            MapController.MakeTile(MapController.GetTile(starburn ? MapTile.Kind.StarburnAsh : MapTile.Kind.Burnt), GridLocation, MapController.Layer.Fire);
        }
        else
        {
            // Each mob turn there is a 40% chance to spread while generation is below 9; starburn
            // fire never spreads.
            if (!starburn && Random.Range(0, 1f) < propensityToSpread && generation < maxGen)
                MapController.BurnTile(Auxiliary.RandomAdjacentInMap(GridLocation), generation, false);
        }
    }
}
