/*
 * Plays skill visuals as coroutines that paint tiles onto MapController's Animation layer, wait,
 * and erase them. Animate is the entry point. It picks a routine by the asset's clip and yields to
 * it, so the caller waits for the whole effect, then clears the Animation layer. The helpers share
 * only that layer and the tile fields. ExplosionRadius, ShootProjectile and StarBurn clear the
 * layer themselves; Lightning leaves its tiles for Animate's final clear.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu(fileName = "GridAnimation", menuName = "poni/Animation", order = 8)]
public class GridAnimation : ScriptableObject
{
    public enum Clip
    {
        Entangle, Fireball, Inferno, Burn, Thorn, Lightning, WaterBolt, Spines, StarBurn
    };

    public Clip clip;
    public float animSpeed = 1;
    /// <summary>
    /// Seconds between Lightning frames. It is private and not marked SerializeField, so Unity
    /// doesn't serialize it and every asset uses this value.
    /// </summary>
    private float timeBetweenLightningFrames = 0.08f;

    public string skillName;
    /// <summary>
    /// ExplosionRadius and StarBurn draw the leading edge of a blast with explosionTile1 and the
    /// cells it has already passed with explosionTile2.
    /// </summary>
    [SerializeField] MapTile explosionTile1;
    [SerializeField] MapTile explosionTile2;
    [SerializeField] MapTile projecTile;


    bool buffer = false;

    /// <summary>
    /// Entangle and Burn take their radius from skill.attackRange, and Fireball and Inferno use
    /// fixed radii of 2 and 3. Lightning reads offshoot tiles from skill, so skill must be a
    /// Lightning.
    /// </summary>
    public IEnumerator Animate(Vector3Int target, Vector3Int source, Skill skill)
    {
        switch (clip)
        {
            case Clip.Entangle:
                yield return ExplosionRadius(target, skill.attackRange);
                break;
            case Clip.Fireball:
                yield return ShootProjectile(target, source);
                yield return ExplosionRadius(target, 2);
                break;
            case Clip.Burn:
                yield return ExplosionRadius(target, skill.attackRange);
                break;
            case Clip.Inferno:
                yield return ExplosionRadius(target, 3);
                break;
            case Clip.Thorn:
                yield return ShootProjectile(target, source);
                break;
            case Clip.Lightning:
                yield return Lightning(target, source, skill as Lightning);
                break;
            case Clip.WaterBolt:
                yield return ShootProjectile(target, source);
                break;
            case Clip.Spines:
                yield return ShootProjectile(target, source);
                break;
            case Clip.StarBurn:
                yield return StarBurn(target);
                break;
        } 
        
        MapController.GetLayer(MapController.Layer.Animation).ClearAllTiles();
    }

    private IEnumerator ExplosionRadius(Vector3Int position, int radius)
    {
        // Each step i stores its square in aoe[i-1], so the next step can tell inner cells from
        // the new ring. For radius 2, frame one fills square 1 with explosionTile1. Frame two
        // fills square 2, with the square-1 cells in explosionTile2 and the new ring in
        // explosionTile1. Frame three draws only the outer ring, in explosionTile2. Radius 1 gives
        // just the first frame, and radius 0 draws nothing.
        RectInt[] aoe = new RectInt[radius];
        for (int i = 1; i <= radius+1; i++)
        {
            MapController.GetLayer(MapController.Layer.Animation).ClearAllTiles();

            // The fading-ring frame reads aoe[i-3], so it exists only when the radius is above 1.
            if (radius > 1 && i == radius+1)
            {
                foreach (Vector3Int tile in aoe[i - 2].allPositionsWithin)
                {
                    if (!aoe[i - 3].Contains(Auxiliary.V2(tile)))
                    {
                        MapController.MakeTile(explosionTile2, tile, MapController.Layer.Animation);
                    }
                }
                yield return new WaitForSeconds(0.2f);
                break;
            }

            // The loop stops here once every square is drawn, which is where radius 0 and 1 exit.
            if (i - 1 >= radius)
            {
                break;
            }
            aoe[i - 1] = MapController.GetSquareAOE(position, i);
            

            foreach(Vector3Int tile in aoe[i-1].allPositionsWithin)
            {
                
                if (i == 1)
                {
                    MapController.MakeTile(explosionTile1, tile, MapController.Layer.Animation);
                    continue;
                }

                if (aoe[i - 2].Contains(Auxiliary.V2(tile)))
                {
                    MapController.MakeTile(explosionTile2, tile, MapController.Layer.Animation);
                    continue;
                }
                MapController.MakeTile(explosionTile1, tile, MapController.Layer.Animation);
                
            }
            yield return new WaitForSeconds(0.2f);
        }

        MapController.GetLayer(MapController.Layer.Animation).ClearAllTiles();
    }

    private IEnumerator ShootProjectile(Vector3Int target, Vector3Int source)
    {
        // Each step blanks the previous cell and draws the projectile on the next one. So
        // positions[0] is only ever blanked, and a line of n cells takes n-1 frames of 0.15
        // seconds.
        List<Vector3Int> positions = MapController.TileLine(target, source);

        for(int i = 1; i < positions.Count; i++)
        {
            MapController.GetLayer(MapController.Layer.Animation).SetTile(positions[i-1], MapController.GetTile(MapTile.Kind.Blank));
            MapController.MakeTile(projecTile, positions[i], MapController.Layer.Animation);
            yield return new WaitForSeconds(0.15f);
        }

        MapController.GetLayer(MapController.Layer.Animation).ClearAllTiles();
    }

    private IEnumerator Lightning(Vector3Int target, Vector3Int source, Lightning lightning)
    {
        // Nothing is drawn unless a Twittermite stands on target. The bolt then runs between
        // pair.mite1 and its otherInPair, whichever of the two was hit.
        if (MobManager.NPCAtLocation(target,out Twittermite targetMite))
        {

            
            Twittermite end = targetMite.pair.mite1;
            Twittermite start = end.otherInPair;

            List<Vector3Int> positions = MapController.TileLine(start.GridLocation, end.GridLocation);

            // Cells light from both ends toward the middle, one pair per frame. With six cells,
            // lowerTop is 2, so the frames light 0 and 5, then 1 and 4, then 2 and 3, followed by
            // an extra wait. An empty line only waits.
            if (positions.Count % 2 == 0)
            {
                int lowerTop = positions.Count/2 - 1;
                for(int i = 0; i <= lowerTop; i++)
                {
                    MapController.MakeTile(projecTile, positions[i], MapController.Layer.Animation);
                    MapController.MakeTile(projecTile, positions[positions.Count-1-i], MapController.Layer.Animation);
                    yield return new WaitForSeconds(timeBetweenLightningFrames);
                }
                yield return new WaitForSeconds(timeBetweenLightningFrames);
            }
            else
            {
                // With five cells, lowerTop is 2: the loop lights 0 and 4, then 1 and 3, and the
                // middle cell gets its own frame. A single cell is lit alone.
                int lowerTop = (positions.Count-1)/2;
                if (lowerTop == 0)
                {
                    MapController.MakeTile(projecTile, positions[lowerTop], MapController.Layer.Animation);
                    yield return new WaitForSeconds(timeBetweenLightningFrames);
                }
                else
                {
                    for (int i = 0; i < lowerTop; i++)
                    {
                        MapController.MakeTile(projecTile, positions[i], MapController.Layer.Animation);
                        MapController.MakeTile(projecTile, positions[positions.Count - 1 - i], MapController.Layer.Animation);
                        yield return new WaitForSeconds(timeBetweenLightningFrames);
                    }
                    MapController.MakeTile(projecTile, positions[lowerTop], MapController.Layer.Animation);
                    yield return new WaitForSeconds(timeBetweenLightningFrames);
                }
            }

            // The skill's offshootElec cells appear one per frame after the main bolt.
            foreach (Vector3Int tile in lightning.offshootElec)
            {
                MapController.MakeTile(projecTile, tile, MapController.Layer.Animation);
                yield return new WaitForSeconds(timeBetweenLightningFrames);
            }

            yield return new WaitForSeconds(timeBetweenLightningFrames);
        }
    }

    private IEnumerator StarBurn(Vector3Int target)
    {
        // get the directions
        List<Vector3Int> dirs = Auxiliary.AdjacentTiles(target, false);
        // Turning neighbours into offsets lets each one be scaled by a distance.
        dirs = dirs.ConvertAll(dir => dir - target);


        // The burst moves inward over five frames. At i=3, explosionTile1 sits three cells out
        // along each offset. Each later frame moves it one cell closer, with explosionTile2 on the
        // cell it left. At i=-1, only explosionTile2 on target remains.
        for(int i = 3; i >= -1; i--)
        {
            foreach(Vector3Int dir in dirs)
            {
                if (i >= 0)
                {
                    MapController.MakeTile(explosionTile1, target + i * dir, MapController.Layer.Animation);
                }

                if (i < 3)
                {
                    MapController.MakeTile(explosionTile2, target + (i+1) * dir, MapController.Layer.Animation);
                }
            }
            yield return new WaitForSeconds(0.2f);
            MapController.GetLayer(MapController.Layer.Animation).ClearAllTiles();
        }
    }
}
