/*
 * Temporarily swaps out a terrain tile. Start records the game time and subscribes to the
 * mob-turn-finished event, and after each mob turn, once duration has passed, it restores the
 * stored tile and optional color and refreshes the player's visibility.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class HedgeObject : MonoBehaviour {
    public int duration = 3;
    [SerializeField]
    public float startTime;
    public Vector3Int location;
    public MapTile overwritten;
    public bool colorOverwritten;
    public Color color;

    void Start() {
        startTime = TurnController.GameTime;
        TurnController.mobTurnFinished.AddListener(OnMobTurnFinished);
    }
    void OnMobTurnFinished() {
        if (TurnController.GameTime >= startTime + duration) {
            MapController.MakeTile(overwritten, location, MapController.Layer.Terrain);
            if (colorOverwritten) {
                MapController.GetLayer(MapController.Layer.Terrain).SetColor(location, color);
            }
            Player.player.RefreshVisibleTiles();
            Player.player.RefreshVisibleMobs();
        }
    }
}
