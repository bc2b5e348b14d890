using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hand-made area pasted into a level. Map holds one character per tile at its offset from the
/// vault's bottom-left origin (+y up); ParseChar says what each character makes there.
/// </summary>
[CreateAssetMenu(fileName = "Vault", menuName = "poni/Vault", order = 10)]
public class VaultLayout : ScriptableObject
{
    public RectInt boundingBox;
    /// <summary>
    /// Relative to the origin; the first one is where the level's paths lead.
    /// </summary>
    public List<Vector3Int> entrances = new List<Vector3Int>();
    public Dictionary<Vector3Int, char> Map { get; } = new Dictionary<Vector3Int, char>();

    /// <summary>
    /// '#' wall, 'T' tree, '~' water, '0' boulder, '>' exit, '&' campfire, ':' web, '+' sokoban
    /// entrance; anything else is grass, with equipment on 'e', a herb on 'h' and the cinnamare on 'C'.
    /// </summary>
    public Action<Vector3Int> ParseChar(char c, Vector3Int origin)
    {
        MapTile.Kind kind = c switch
        {
            '#' => MapTile.Kind.OuterWall,
            'T' => MapTile.Kind.Tree,
            '~' => MapTile.Kind.Water,
            '0' => MapTile.Kind.Boulder,
            '>' => MapTile.Kind.LevelExit,
            '&' => MapTile.Kind.Campfire,
            ':' => MapTile.Kind.SpiderWeb,
            '+' => MapTile.Kind.SokobanEntrance,
            _ => MapTile.Kind.Grass
        };
        return position =>
        {
            if (c == '+')
            {
                // Set on the prefab before the tile is made, so the tile's copy and any save carry
                // the area.
                SokobanArea area = MapController.GetTile(kind).gameObject.GetComponent<SokobanArea>();
                area.revealedArea = new RectInt(origin.x, origin.y, boundingBox.width, boundingBox.height);
                area.entranceTile = position;
                area.origin = origin;
            }
            MapController.MakeTile(MapController.GetTile(kind), position);
            if (c == 'e') ObjectManager.SpawnItem(Equipment.RandomKind(true), position);
            else if (c == 'h') ObjectManager.SpawnItem(Ingredient.RandomItem(GameController.floor), position);
            else if (c == 'C') ObjectManager.SpawnItem(Ingredient.Kind.Cinnamare, position);
        };
    }
}
