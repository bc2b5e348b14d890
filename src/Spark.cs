/*
 * Defines a one-shot ally that deals damage on its first adjacent melee hit, may ignite the
 * target, and then dies; it ignores all incoming damage. With at least three extra dice plus
 * sides, it also runs a private Burn skill that hits and ignites adjacent enemies and burns
 * flammable tiles, dying only after the animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spark : Ally {
    public bool burnsOnAttack {
        get {
            // Counts extra dice and sides together: 2 + 1 qualifies, 1 + 1 does not.
            return extraDice + extraSides >= 3;
        }
    }
    protected override void MeleeAttack(Mob target) {
        if (effects.Exists(effect => effect.kind == StatusEffect.Kind.Entangled)) {
            return;
        }
        // A target that is not exactly one tile away is left alone, and the Spark survives.
        if (Auxiliary.IsExactlyOneTileAway(target.GridLocation, GridLocation)) {
            int damage = Auxiliary.DiceRoll(damageDice + extraDice, damageSides + extraSides);
            string msg = "The " + target.mobName + " is burned by the Spark.";
            target.TakeDamage(damage, msg: msg);
            if (Random.Range(0f, 1f) < .5f) {
                SOCollector.GetStatusEffect(StatusEffect.Kind.Burning).ApplyEffect(target, -1);
            }
            if (Player.equipment.ContainsValue(Equipment.Kind.UrsaCharm)) {
                SOCollector.GetStatusEffect(StatusEffect.Kind.Starburnt).ApplyEffect(target, -1);
            }
            if (burnsOnAttack) {
                UseSkill(new Burn(), GridLocation);
                // Die is deferred until InAnimation clears, so the Spark stays in place while Burn
                // plays.
                StartCoroutine(DieAfterAnimation());
            } else {
                Die();
            }
        }
    }
    /// <summary>
    /// This is super silly. We want the animation to go first, then the spark to die.
    /// </summary>
    IEnumerator DieAfterAnimation() {
        yield return new WaitUntil(() => !InAnimation);
        Die();
    }
    /// <summary>
    /// Empty override: the Spark takes no damage from any source.
    /// </summary>
    public override void TakeDamage(float damage, bool DOT = false, string msg = "none", Vector3Int? source = null) {
    }
    // Causes the Spark to explode when it melees
    private class Burn : Skill {
        StatusEffect burning;
        int damageDice = 2; int damageSides = 4;
        public Burn() {
            skillName = "Burn";
            attackRange = 1;
            burning = SOCollector.GetStatusEffect(StatusEffect.Kind.Burning);
        }
        /// <summary>
        /// Each adjacent enemy takes a DiceRoll over damageDice and damageSides plus the Spark's
        /// extras, then gets Burning. Flammable tiles burn whether or not they are occupied.
        /// </summary>
        public override void PerformSkill(Vector3Int target, Mob source) {
            Spark spark = source as Spark;
            foreach (Vector3Int adj in Auxiliary.AdjacentTiles(spark.GridLocation)) {
                Enemy enemy;
                if (MobManager.NPCAtLocation(adj, out enemy)) {
                    int damage = Auxiliary.DiceRoll(damageDice + spark.extraDice, damageSides + spark.extraSides);
                    enemy.TakeDamage(damage);
                    burning.ApplyEffect(enemy, -1);
                }
                if (MapController.GetTileAt(adj, MapController.Layer.Terrain).flammable) {
                    MapController.BurnTile(adj, 0);
                }
            }
        }
    }
}
