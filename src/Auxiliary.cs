/*
 * Static helpers used across grid code. They run a delegate after a delay or on the next frame
 * through a coroutine on the World object's component, and pick adjacent cells and direction steps
 * on the tile grid. They also make dice and weighted random rolls, convert between float and
 * integer vectors, and measure L1 and Chebyshev distance. Adjacent cells come from
 * MoveKey.directions indexed by a Direction cast from 0 to 7, and the ortho flag limits the choice
 * to the first four entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class Auxiliary : MonoBehaviour
{
    public delegate void Mare();

    private static Auxiliary instance;

    public static Auxiliary Instance
    {
        get
        {
            // The component is cached after the first lookup, which needs a root object named
            // World that carries this component.
            if (instance == null)
            {
                instance = GameObject.Find("/World").GetComponent<Auxiliary>();
            }
            return instance;
        }
    }

    public static void Invoke(Mare mare, float time)
    {
        // The coroutine runs on the shared instance, so the callback fires only while that object
        // stays active.
        Instance.StartCoroutine(Invoker(mare, time));
    }
    public static IEnumerator Invoker(Mare mare, float time)
    {
        yield return new WaitForSeconds(time);
        mare();
    }
    public static void Invoke(Mare mare)
    {
        Instance.StartCoroutine(Invoker(mare));
    }
    public static IEnumerator Invoker(Mare mare)
    {
        // Yielding null once puts the call off to the next frame.
        yield return null;
        mare();
    }

    public static Vector3Int RandomAdjacentTile(Vector3Int position, bool ortho = false)
    {
        // The result is not bounds-checked and may lie off the map.
        int directionIndex = UnityEngine.Random.Range(0, ortho ? 4 : 8);

        return position + MoveKey.directions[(MoveKey.Direction)directionIndex];
    }
    public static List<Vector3Int> AdjacentTiles(Vector3Int position, bool ortho = false)
    {
        List<Vector3Int> returnList = new List<Vector3Int>();
        for(int i = 0; i < (ortho ? 4 : 8); i++)
        {
            returnList.Add(position + MoveKey.directions[(MoveKey.Direction)i]);
        }
        return returnList;
    }

    //checks in bounds
    public static Vector3Int RandomAdjacentInMap(Vector3Int position, bool ortho = false)
    {
        // A start cell outside the boundary is returned unchanged with a warning. Otherwise
        // neighbours are rolled again until one is inside the boundary and not on the map edge.
        if (!MapController.boundary.Contains(V2(position)))
        {
            Debug.LogWarning("trying to find map adjacent tile out of bounds");
            return position;
        }
        Vector3Int adjacent = RandomAdjacentTile(position, ortho);
        while (!MapController.boundary.Contains(V2(adjacent)) || MapController.IsOnEdge(adjacent))
        {
            adjacent = RandomAdjacentTile(position, ortho);
        }
        return adjacent;
    }
    public static Vector3Int RandomAdjacentInMap(Vector3Int position, Predicate<Vector3Int> valid, bool ortho = false)
    {
        // Neighbours must pass valid and also be in bounds and off the edge, and one is chosen
        // uniformly. If none qualify, position itself comes back, so callers that subtract
        // position get a zero step.
        Predicate<Vector3Int> extraBoundary = loc => valid(loc) && MapController.boundary.Contains(V2(loc)) && !MapController.IsOnEdge(loc);
        if (AdjacentTiles(position, ortho).Exists(extraBoundary))
        {
            int selectionIndex = UnityEngine.Random.Range(0, AdjacentTiles(position, ortho).FindAll(extraBoundary).Count);
            return AdjacentTiles(position, ortho).FindAll(extraBoundary)[selectionIndex];
        }
        return position;
    }

    public static bool IsExactlyOneTileAway(Vector3Int target, Vector3Int source, bool ortho = false)
    {
        // With ortho only the four side neighbours count (L1 of 1); otherwise diagonals count too
        // (Chebyshev distance 1, excluding the cell itself).
        Vector3Int diff = target - source;
        if(ortho)
            return L1(target, source) == 1;
        else
            return Mathf.Abs(diff.x) <= 1 && Mathf.Abs(diff.y) <= 1 && target != source;
    }

    public static RectInt RectAround(Vector3Int center, int radius)
    {
        // Radius 2 around (5,5) gives position (3,3) and size 5, which covers cells 3 through 7 on
        // both axes.
        return new RectInt(V2(center) - radius * Vector2Int.one, (2 * radius + 1) * Vector2Int.one);
    }

    //diagonal to ortho, choosing a component at random
    public static Vector3Int ComponentDirection(Vector3Int direction)
    {
        // An axis-aligned direction collapses to its unit sign. A diagonal such as (3,-2) keeps x
        // or y at random and recurses, giving (1,0) or (0,-1).
        if (direction.x == 0 && direction.y == 0)
            return Vector3Int.zero;

        if (direction.x == 0)
            return direction.y > 0 ? new Vector3Int(0, 1, 0) : new Vector3Int(0, -1, 0);
        if (direction.y == 0)
            return direction.x > 0 ? new Vector3Int(1, 0, 0) : new Vector3Int(-1, 0, 0);

        return ComponentDirection(UnityEngine.Random.Range(0, 2) == 0 ? new Vector3Int(direction.x, 0, 0) : new Vector3Int(0, direction.y, 0));
    }

    //ortho to diagonal
    public static Vector3Int[] DirectionsToward(Vector3Int direction)
    {
        // Zero gives a single zero entry. An axis-aligned input such as (0,5) gives (0,1), then
        // the flanking diagonals (1,1) and (-1,1). A diagonal such as (2,-3) gives (1,-1), then
        // (1,0) and (0,-1). Index 0 is the straight-on step in both cases.
        Vector3Int[] returnArray = new Vector3Int[direction == Vector3Int.zero ? 1 : 3];
        if (direction == Vector3Int.zero)
        {
            returnArray[0] = Vector3Int.zero;
            return returnArray;
        }
        if (direction.x == 0 || direction.y == 0)
        {
            returnArray[0] = direction.x == 0 ? new Vector3Int(0, (int)Mathf.Sign(direction.y), 0) : new Vector3Int((int)Mathf.Sign(direction.x), 0, 0);
            returnArray[1] = direction.x == 0 ? returnArray[0] + Vector3Int.right : returnArray[0] + Vector3Int.up;
            returnArray[2] = direction.x == 0 ? returnArray[0] - Vector3Int.right : returnArray[0] - Vector3Int.up;
            return returnArray;
        }
        returnArray[0] = new Vector3Int((int)Mathf.Sign(direction.x), (int)Mathf.Sign(direction.y), 0);
        returnArray[1] = new Vector3Int((int)Mathf.Sign(direction.x), 0, 0);
        returnArray[2] = new Vector3Int(0, (int)Mathf.Sign(direction.y), 0);
        return returnArray;
    }

    //moves directionally towards a target, ignores orthogonal to that
    public static Vector3Int RandomTowards(Vector3Int direction)
    {
        if (direction == Vector3Int.zero)
            return Vector3Int.zero;

        // The direction is nonzero here, so the array has three entries and indices 0 to 2 are
        // valid.
        int trichotomy = UnityEngine.Random.Range(0, 3);
        return DirectionsToward(direction)[trichotomy];
    }
    public static Vector3Int AvailableTowards(Vector3Int direction, Predicate<Vector3Int> requirement)
    {
        if (direction == Vector3Int.zero)
            return direction;

        // Tries the straight step first, then the two flanking steps, and returns the first one
        // the requirement accepts. A zero result means none passed.
        for(int i = 0; i < 3; i++)
        {
            if (requirement(DirectionsToward(direction)[i]))
                return DirectionsToward(direction)[i];
        }
        return Vector3Int.zero;
    }

    public static Vector3Int Normalize(Vector3 direction)
    {
        if(direction == new Vector3Int(0,0,0))
            return new Vector3Int(0,0,0);
        return MapController.TileLine(V3(direction), new Vector3Int(0,0,0))[1];
    }

    public static int DiceRoll(int dice, int sides)
    {
        // Negative dice count as none and sides below 1 as one side, so DiceRoll(0, x) is 0 and
        // DiceRoll(3, 0) is 3. The int Range excludes its maximum, which is why sides + 1 is
        // passed.
        dice = Mathf.Max(0, dice);
        sides = Mathf.Max(1, sides);
        int sum = 0;
        for (int i = 0; i < dice; i++)
        {
            sum += UnityEngine.Random.Range(1, sides + 1);
        }
        return sum;
    }
    public static int DiceRoll(float dice, float sides)
    {
        dice = Mathf.Max(0, dice);
        sides = Mathf.Max(1, sides);
        // Fractional parts become chances to round up. For example, 2.25 dice roll 3 dice a
        // quarter of the time and 2 otherwise, and sides are rounded the same way independently.
        float diff_d = dice - Mathf.Floor(dice);
        float diff_s = sides - Mathf.Floor(sides);
        int d = UnityEngine.Random.Range(0f, 1f) < diff_d ? Mathf.CeilToInt(dice) : Mathf.FloorToInt(dice);
        int s = UnityEngine.Random.Range(0f, 1f) < diff_s ? Mathf.CeilToInt(sides) : Mathf.FloorToInt(sides);
        return DiceRoll(d, s);
    }

    //adds all values, get random value between 0 and that, return first item whose value exceeds it
    public static T RandomByWeights<T>(Dictionary<T, float> weightDict)
    {
        if(weightDict is null || weightDict.Count == 0)
            return default(T);
        float totalWeight = 0;
        foreach(float w in weightDict.Values)
        {
            totalWeight += w;
        }
        // The float Range is inclusive of totalWeight, so the last key can still win when roll
        // equals the sum.
        float roll = UnityEngine.Random.Range(0f, totalWeight);

        // With weights {a:1, b:3} and a roll of 2.5, the running total passes a at 1 and covers
        // the roll at b's 4, so b wins. Keys are checked in the dictionary's enumeration order.
        float accum = 0;
        foreach (KeyValuePair<T, float> pair in weightDict)
        {
            accum += pair.Value;
            if (roll <= accum)
            {
                return pair.Key;
            }
        }
        return default(T);
    }

    /// <summary>
    /// Float inputs are rounded per axis with Mathf.RoundToInt, which rounds .5 to the even
    /// neighbour (2.5 becomes 2), and z is dropped.
    /// </summary>
    public static Vector3Int V3(Vector3 position) { return new Vector3Int(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), 0); }
    public static Vector3Int V3(Vector2Int position) { return new Vector3Int(position.x, position.y, 0); }
    public static Vector3Int V3(Vector2 position) { return new Vector3Int(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y), 0); }
    public static Vector2Int V2(Vector3 position) { return new Vector2Int(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y)); }
    public static Vector2Int V2(Vector3Int position) { return new Vector2Int(position.x, position.y); }
    public static Vector2Int V2(Vector2 position) { return new Vector2Int(Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.y)); }
    public static int L1(GridObject a, GridObject b) { return L1(a.GridLocation, b.GridLocation); }
    /// <summary>
    /// Both distances ignore z. From (0,0) to (3,-2), L1 is 5 and Linf is 3.
    /// </summary>
    public static int L1(Vector3Int a, Vector3Int b) { return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y); }
    public static int Linf(Vector3Int a, Vector3Int b) { return Mathf.Max(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y)); }
    public static int Linf(GridObject a, GridObject b) { return Linf(a.GridLocation, b.GridLocation); }
}
