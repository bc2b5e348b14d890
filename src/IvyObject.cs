/*
 * Resets the features tile at location to blank once duration units of game time have passed since
 * Start, checking after every mob turn.
 */
using UnityEngine;

public class IvyObject : MonoBehaviour
{
    public int duration = 4;
    public float startTime;
    public Vector3Int location;

    void Start()
    {
        startTime = TurnController.GameTime;
        TurnController.mobTurnFinished.AddListener(OnMobTurnFinished);
    }

    void OnMobTurnFinished()
    {
        if (TurnController.GameTime >= startTime+duration)
        {
            MapController.MakeTile(MapController.GetTile(MapTile.Kind.Blank), location, MapController.Layer.Features);
        }
    }
}
