/*
 * Player-side NPC that targets only enemies, mostly walks toward the player when idle, can expire
 * after a set span of game time, and adds bonus dice and sides to its melee rolls.
 */
using UnityEngine;

public class Ally : NPC
{
    public bool timed;
    public float timeSpawned;
    public float duration = 100;
    public int extraDice;
    public int extraSides;

    private float followStrictness = .85f;

    private bool needsDeathMessage = true;

    public override void OnMobTurnFinished()
    {
        // If it spawned at time 20 with duration 100, it expires on the first mob turn that ends
        // at time 120 or later; needsDeathMessage is cleared so Die does not add a second message.
        if (timed && TurnController.GameTime >= timeSpawned + duration)
        {
            InfoUI.Message(this is Spark ? $"Your {mobName} fades away." : "Your Ent returns to the forest.", false);
            needsDeathMessage = false;
            Die();
            return;
        }

        base.OnMobTurnFinished();
    }
    public override bool IsValidTarget(Mob mob)
    {
        return mob is Enemy;
    }

    protected override void Idle()
    {
        // With followStrictness at .85, about 85% of idle turns step toward the player.
        if(Random.Range(0, 1f) < followStrictness)
            MoveTowards(Player.player.GridLocation);
        else 
            base.Idle();
    }
    protected override void Die()
    {
        if (needsDeathMessage) InfoUI.Message($"Your {mobName} dies.", false);
        base.Die();
    }
    protected override int MeleeDamage()
    {
        return Auxiliary.DiceRoll(damageDice + extraDice, damageSides + extraSides);
    }
}
