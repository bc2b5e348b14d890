using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Auxiliary's vector helpers as extension methods, for each receiver type MapController uses.
/// </summary>
public static class VectorExtensions
{
    public static Vector3Int V3(this Vector3 position) { return Auxiliary.V3(position); }
    public static Vector3Int V3(this Vector2Int position) { return Auxiliary.V3(position); }
    public static Vector2Int V2(this Vector3 position) { return Auxiliary.V2(position); }
    public static Vector2Int V2(this Vector3Int position) { return Auxiliary.V2(position); }
    public static Vector3Int RandomAdjacentInMap(this Vector3Int position, bool ortho = false) { return Auxiliary.RandomAdjacentInMap(position, ortho); }
    public static List<Vector3Int> AdjacentTiles(this Vector3Int position, bool ortho = false) { return Auxiliary.AdjacentTiles(position, ortho); }
}
