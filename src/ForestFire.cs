/*
 * Forest Fire rolls an ignite chance for each tile the player can see and turns each hit into a
 * fire tile. It then hurts whoever stands on that tile. Enemies take scaled dice damage and
 * burning, plus starburn when the Ursa charm is equipped. The player is hurt unless fire-immune,
 * and allies other than Sparks are hurt unless kirin-boosted. The burning and starburn effects are
 * fetched once in the constructor and reused on every cast.
 */
using UnityEngine;

public class ForestFire : KirinSkill
{
    private StatusEffect burning;

    /// <summary>
    /// The chance is 15%, plus 4% per flame stack, plus 8% per 5 Kirinity above the threshold; the
    /// last term is never below zero. For example, 2 stacks and Kirinity 80 give
    /// 0.15+0.08+0.16=0.39. The value is not clamped, and at 1 or more every visible tile ignites.
    /// </summary>
    private float IgniteChance => 0.15f + 0.04f * Player.player.FlameStacks + 0.08f * Mathf.Max((Player.player.Kirinity - threshold) / 5f, 0f);

    private int damageDice = 3;
    private int damageSides = 5;
   
    public ForestFire()
    {
        skillName = "Forest Fire";
        tooltipDescription = "Randomly ignite tiles and enemies within sight.";
        kirin = false;
        cost = 30f;
        threshold = 70f;
        failRate = 2.5f;
        attackRange = 7;
        requireDirectionInput = false;
        burning = SOCollector.GetStatusEffect(StatusEffect.Kind.Burning);
        starburn = SOCollector.GetStatusEffect(StatusEffect.Kind.Starburnt);
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        if (!CheckSuccess()) return;

        // One extra die side is added per full 5 Kirinity above 70, and the count is never
        // negative. For example, Kirinity 82 gives 2, and fire boost adds 3 more.
        int extraSides = Mathf.Max(Mathf.FloorToInt((Player.player.Kirinity - threshold) / 5f), 0);
        extraSides += Player.FireBoosted ? 3 : 0;

        // This is integer division, so there is one extra die per two flame stacks: 5 stacks give
        // 2.
        int extraDice = Player.player.FlameStacks / 2;

        foreach (Vector3Int pos in Player.visibleTiles)
        {
            // Each visible tile gets its own independent roll.
            if (Random.Range(0f, 1f) < IgniteChance)
            {
                //make fire tile at the chosen location
                MapController.BurnTile(pos);

                //damage and burn any unlucky mobs in the worst case scenario
                if(MobManager.NPCAtLocation<Enemy>(pos, out Enemy enemy))
                {
                    int d = Auxiliary.DiceRoll(damageDice + extraDice, damageSides + extraSides);
                    enemy.TakeDamage(d, false, "The " + enemy.mobName + " catches on fire!");
                    burning.ApplyEffect(enemy, -1);
                    
                    if(Player.equipment.ContainsValue(Equipment.Kind.UrsaCharm))
                        starburn.ApplyEffect(enemy, -1);
                }
                // The player's own tile can ignite, dealing 1d4 unless the player is fire-immune.
                if(Player.player.GridLocation == pos && !Player.FireImmune)
                {
                    Player.player.TakeDamage(Auxiliary.DiceRoll(1, 4), false, "You are caught in the flames!");
                }
                // Spark allies are exempt, and kirin boost shields every ally from the flames.
                if (MobManager.NPCAtLocation<Ally>(pos, out Ally ally) && ally is not Spark && !Player.KirinBoosted)
                {
                    ally.TakeDamage(Auxiliary.DiceRoll(3, 3), false, "Your " + ally.mobName + " is caught in the flames!");
                    burning.ApplyEffect(ally, -1);
                }
            }
        }

        base.PerformSkill(target, source);
    }
}
