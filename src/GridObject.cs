/*
 * Base for anything placed on the tile grid. It holds an integer cell and keeps the transform in
 * step with it, and it subscribes to turn and level events in Start so subclasses only override
 * the hooks. Objects are destroyed when a level ends unless persistOnLevelEnd is set. IsNull
 * treats objects marked for removal as gone before Unity actually destroys them.
 */
using UnityEngine;
using UnityEngine.Events;

public class GridObject : MonoBehaviour
{
    [SerializeField]
    private Vector3Int gridLocation;
    public Vector3Int GridLocation
    {
        get { return gridLocation; }
        set
        {
            // z is forced to 0 and the transform jumps to the cell, so setting this property moves
            // the object instantly.
            gridLocation = new Vector3Int(value.x, value.y, 0);
            transform.position = gridLocation;
        }
    }
    public void SetLocationTo(Vector3 location) { GridLocation = Auxiliary.V3(location); }
    public void SetLocationTo(Vector3Int location) { GridLocation = location; }
    public void SetLocationTo(Vector2 location) { GridLocation = Auxiliary.V3(location); }
    public void SetLocationTo(Vector2Int location) { GridLocation = Auxiliary.V3(location); }


    public bool slatedForRemoval = false;
    public bool persistOnLevelEnd = false;


    // Start is called before the first frame update
    protected virtual void Start()
    {
        TurnController.gameTurnAdvanced.AddListener(OnGameTurnAdvanced);
        TurnController.playerTurnFinished.AddListener(OnPlayerTurnFinished);
        TurnController.mobTurnFinished.AddListener(OnMobTurnFinished);
        GameController.levelEnded.AddListener(OnLevelEnd);
        GameController.levelStarted.AddListener(OnLevelStart);

        // Start reads the cell back from the rounded transform position, overriding the serialized
        // value.
        gridLocation = Auxiliary.V3(transform.position);
    }

    public virtual void OnGameTurnAdvanced() { }
    public virtual void OnPlayerTurnFinished() { }
    public virtual void OnMobTurnFinished() { }
    public void Destroy()
    {
        // The flag is set first because Unity destroys the object only at the end of the frame,
        // and IsNull should see it as gone straight away.
        slatedForRemoval = true;
        Destroy(gameObject);
    }
    public static bool IsNull(GridObject obj) { return obj == null || obj.slatedForRemoval; }
    public virtual void OnLevelEnd()
    {
        if (!persistOnLevelEnd)
            Destroy(gameObject);
    }
    public virtual void OnLevelStart() { }
    /// <summary>
    /// These match Auxiliary's L1 and Linf: z is ignored, and from (0,0) to (3,-2) they give 5 and
    /// 3.
    /// </summary>
    public static int L1(GridObject a, GridObject b) { return L1(a.GridLocation, b.GridLocation); }
    public static int L1(Vector3Int a, Vector3Int b) { return Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y); }
    public static int Linf(Vector3Int a, Vector3Int b) { return Mathf.Max(Mathf.Abs(a.x - b.x), Mathf.Abs(a.y - b.y)); }
    public static int Linf(GridObject a, GridObject b) { return Linf(a.GridLocation, b.GridLocation); }
}
