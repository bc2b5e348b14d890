/*
 * Ursa defaults its only skill to StarBurn. Each approach, it fires StarBurn when the target is
 * visible, off cooldown and within attackRange by Linf, then still moves.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ursa : Enemy {
    StarBurn stars;
    protected override void Start() {
        base.Start();
        if (skills.Count == 0) {
            skills = new List<Skill> { new StarBurn() };
        }
        stars = skills[0] as StarBurn;
    }

    // Starburn has priority over approaching
    protected override void Approach(Vector3Int goal) {
        if (CanSeeTarget && stars.OffCooldown() && Linf(TargetMob, this) <= stars.attackRange) {
            stars.PerformSkill(goal, this);
            StartCoroutine(Animate(stars, goal));
        }
        base.Approach(goal);
    }
}
