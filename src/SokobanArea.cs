using UnityEngine;

/// <summary>
/// Sits on the sokoban entrance tile's prefab. The puzzle behind the entrance stays hidden until the
/// player steps onto the entrance; then Reveal uncovers the whole area once, as seen ground.
/// </summary>
public class SokobanArea : MonoBehaviour
{
    public RectInt revealedArea;
    public Vector3Int entranceTile;
    public Vector3Int origin;

    public void Reveal()
    {
        foreach (Vector3Int position in revealedArea.allPositionsWithin)
        {
            MapController.GetLayer(MapController.Layer.Hider).SetTile(position, MapController.GetTile(MapTile.Kind.FogOfWar));
        }
    }
}
