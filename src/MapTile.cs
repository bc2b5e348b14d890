/*
 * Defines a Unity tile asset that carries per-kind map flags and handles a mob's interaction with
 * the tile. TryInteract first checks the interactable flag and that the mob is adjacent, then acts
 * on the tile's kind. Campfires and level exits open UI for the player, while boulders are pushed
 * one tile by rewriting the map through MapController and damage whoever stands where they land.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using static Mob;

[CreateAssetMenu(menuName = "poni/Map Tile", fileName = "Map Tile", order = 2)]
public class MapTile : Tile {
    public enum Kind { Grass, Tree, OuterWall, Hider, FogOfWar, Blank, Item, Campfire, Hedge, Water, StreamOfSilence, Burnt, Fiery, LevelExit, AnimTile, SpiderWeb, Boulder, StarburnFire, StarburnAsh, SokobanEntrance, Ivy }
    public bool walkable, blocksVision;
    public Kind kind;
    public bool interactable;
    public bool flammable;
    public bool needsBaseColor = false;
    public bool IsWater => kind == Kind.Water || kind == Kind.StreamOfSilence;

    /// <summary>
    /// Returns false if the tile isn't interactable, the interactor isn't exactly one tile away, or
    /// a boulder's far side isn't walkable; otherwise returns true.
    /// </summary>
    public bool TryInteract(Vector3Int position, Mob interactor) {
        if (!interactable) return false;
        if (!Auxiliary.IsExactlyOneTileAway(position, interactor.GridLocation))
            return false;
        switch (kind) {
            case Kind.Campfire:
                if (interactor is Player)
                    PotionUI.Enable();
                break;
            case Kind.LevelExit:
                if (interactor is Player) {
                    if (GameController.floor == 10) {
                        if (GameController.haveCinnamare)
                            InfoUI.GameEndDialog();
                        else InfoUI.Message("You sense that the cinnamare is nearby, and you're not going to leave without it!", true);
                    }
                    else InfoUI.OpenExitDialog();
                }
                break;
            case Kind.Boulder:
                // The push runs from the interactor through the boulder. For example, an
                // interactor at (2,3) and a boulder at (3,3) give a delta of (1,0) and a target of
                // (4,3).
                Vector3Int delta = position - interactor.GridLocation;
                if (MapController.IsWalkable(position + delta)) {
                    if (interactor.IsPlayer)
                        InfoUI.Message("You push the boulder.");
                    // Landing on water removes the boulder instead of placing it.
                    if (!MapController.GetTileAt(position + delta).IsWater) {
                        MapController.MakeTile(MapController.GetTile(Kind.Boulder), position + delta); // Move the boulder to the new location.
                    }
                    else InfoUI.Message("The boulder splashes into the water.");
                    MapController.MakeTile(MapController.GetTile(Kind.Grass), position); // Replace the boulder's old position with a normal tile.
                    // Damage is applied at the target after the move, to the player if there,
                    // otherwise to any NPC there.
                    if (Player.player.GridLocation == position + delta)
                        Player.player.TakeDamage(5, msg:"The boulder crushes you!");
                    else {
                        if (MobManager.NPCAtLocation(position + delta, out NPC npc))
                            npc.TakeDamage(5, msg: $"The boulder crushes the {npc.mobName}!");
                    }
                }
                else return false;
                break;
        }
        return true;
    }

    public override bool StartUp(Vector3Int position, ITilemap tilemap, GameObject go) {
        return base.StartUp(position, tilemap, go);
    }
}
