/*
 * Asset binding a grid direction to a list of keys; the static table turns each direction into a
 * one-cell step.
 */
using UnityEngine.InputSystem;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Move Key", menuName = "poni/Move Key", order = 1)]
public class MoveKey : ScriptableObject
{
    public enum Direction { Up, Left, Down, Right, UpperLeft, UpperRight, LowerLeft, LowerRight }
    /// <summary>
    /// Offsets use x for right and y for up, so diagonals change both by one, and z stays 0.
    /// </summary>
    public static Dictionary<Direction, Vector3Int> directions = new Dictionary<Direction, Vector3Int>()
    {
        {Direction.Up, new Vector3Int(0, 1, 0) },
        {Direction.Left, new Vector3Int(-1, 0, 0) },
        {Direction.Down, new Vector3Int(0, -1, 0) },
        {Direction.Right, new Vector3Int(1, 0, 0) },
        {Direction.UpperLeft, new Vector3Int(-1, 1, 0) },
        {Direction.UpperRight, new Vector3Int(1, 1, 0) },
        {Direction.LowerLeft, new Vector3Int(-1, -1, 0) },
        {Direction.LowerRight, new Vector3Int(1, -1, 0) }
    };
    public Direction direction;
    public List<Key> keys;
}
