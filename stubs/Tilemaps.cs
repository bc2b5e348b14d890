// Stand-in for the Unity engine: tiles and tilemaps.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Tilemaps
{
    public class TileBase : ScriptableObject
    {
        public virtual bool StartUp(Vector3Int position, ITilemap tilemap, GameObject go) => true;
    }

    public class Tile : TileBase
    {
        public Sprite sprite;
        public Color color = Color.white;
        /// <summary>Prefab copied onto each cell holding this tile.</summary>
        public GameObject gameObject;
    }

    public class ITilemap
    {
        internal Tilemap tilemap;
    }

    public class TilemapRenderer : Renderer { }

    public class Tilemap : Behaviour
    {
        class Cell { public TileBase tile; public Color color; public GameObject instance; }
        readonly Dictionary<Vector3Int, Cell> cells = new Dictionary<Vector3Int, Cell>();

        /// <summary>A null tile removes the cell; a Tile with a gameObject gets a copy of it at the cell's centre.</summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            cells.TryGetValue(position, out Cell old);
            if (old?.tile == tile) return;
            if (old?.instance != null) Destroy(old.instance);
            if (tile == null) { cells.Remove(position); return; }
            var cell = cells[position] = new Cell { tile = tile, color = tile is Tile t ? t.color : Color.white };
            GameObject prefab = (tile as Tile)?.gameObject;
            if (prefab != null)
            {
                // Cells are taken as one unit square with the copy at their centre, while Unity
                // takes the cell size from the parent Grid and the offset from the tilemap's
                // tileAnchor.
                cell.instance = Instantiate(prefab, transform.position + position + new Vector3(0.5f, 0.5f, 0), Quaternion.identity, transform);
                cell.instance.tileInstance = true;
            }
            tile.StartUp(position, new ITilemap { tilemap = this }, cell.instance);
        }
        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out Cell c) ? c.tile : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
        public bool HasTile(Vector3Int position) => cells.ContainsKey(position);
        public void SetColor(Vector3Int position, Color color) { if (cells.TryGetValue(position, out Cell c)) c.color = color; }
        public Color GetColor(Vector3Int position) => cells.TryGetValue(position, out Cell c) ? c.color : Color.white;
        public GameObject GetInstantiatedObject(Vector3Int position) => cells.TryGetValue(position, out Cell c) ? c.instance : null;
        public void SwapTile(TileBase changeTile, TileBase newTile)
        {
            foreach (var p in cells.Where(kv => kv.Value.tile == changeTile).Select(kv => kv.Key).ToList()) SetTile(p, newTile);
        }
        public void ClearAllTiles()
        {
            foreach (Cell c in cells.Values)
                if (c.instance != null) Destroy(c.instance);
            cells.Clear();
        }
        internal void CopyCells(Tilemap from)
        {
            foreach (var kv in from.cells)
            {
                SetTile(kv.Key, kv.Value.tile);
                SetColor(kv.Key, kv.Value.color);
            }
        }
    }
}
