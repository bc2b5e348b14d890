/*
 * Status effect asset that runs on a mob as a coroutine and removes itself when its time or
 * condition ends. One asset serves every mob it is applied to. The applied and effectEnds
 * dictionaries therefore keep each mob's coroutine and end time: ApplyEffect fills them,
 * RemoveEffect clears them, and TurnsLeft reads them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



[CreateAssetMenu(fileName = "StatusEffect", menuName = "poni/Effect", order =8)]
public class StatusEffect : ScriptableObject
{
    public enum Kind
    {
        Chatter,
        Speed,
        Burning,
        Silenced,
        Entangled,
        Healing,
        Calming,
        Enraging,
        Slow,
        Blazing,
        Bleeding,
        Starburnt,
        GreaterHealing,
        Strength,
        Sturdy,
        Restoring,
        Evaded
    }

    public Kind kind;
    public string statusName;
    public Color statusColor;
    public int duration;
    public bool indefiniteDuration;
    public float intensity;

    public bool Fiery { get { return kind == Kind.Burning || kind == Kind.Blazing; } }

    private Dictionary<Mob, Coroutine> applied = new Dictionary<Mob, Coroutine>();
    private Dictionary<Mob, float> effectEnds = new Dictionary<Mob, float>();

    /// <summary>
    /// The checks run in order: missing target; Entangled on a player with BootsOfTravel or on a
    /// mob with Strength; immunity; then durOverride of -2 or less, which cancels. A durOverride of
    /// -1 means the asset's duration.
    /// </summary>
    public void ApplyEffect(Mob target, int durOverride = -1)
    {
        if (GridObject.IsNull(target)) { return; }

        if(target.IsPlayer && kind == Kind.Entangled && Player.equipment.ContainsValue(Equipment.Kind.BootsOfTravel)) { return; }


        if(target.effects.Exists(eff => eff.kind == Kind.Strength) && kind == Kind.Entangled) { return; }

        if (target.immuneTo.Contains(kind)) { return; }

        if(durOverride <= -2){ return;}

        if(durOverride == -1) { durOverride = duration; }

        if(kind == Kind.Entangled)
        {
            // A resisted roll lowers resistance by 0.1, and a landed entangle raises it by 0.5. At
            // 0 the first entangle always lands, and the next fails half the time.
            if (Random.Range(0.0f, 1.0f) < target.TangleResistance)
            {
                target.TangleResistance -= .1f;
                if (target.IsPlayer)
                {
                    InfoUI.Message("You resist repeated entanglement.");
                }
                else
                {
                    InfoUI.Message("The " + target.mobName + " resists repeated entanglement.");
                }
                return;
            }
            target.TangleResistance += .5f;
        }

        // Clearing first makes a reapply restart the timer and keeps the Add calls from throwing
        // on an existing key.
        RemoveEffect(target);
        Coroutine routine = target.StartCoroutine(Apply(target, durOverride));
        applied.Add(target, routine);
        effectEnds.Add(target, TurnController.GameTime + durOverride);

    }

    /// <summary>
    /// Timed effects end at the first check where GameTime is past start plus duration; indefinite
    /// ones wait for RemovalCondition.
    /// </summary>
    private IEnumerator Apply(Mob target, int durOverride = -1)
    {
        if(durOverride < 0) { yield break; }

        target.effects.Add(this);
        if (target.IsPlayer) { InfoUI.AddEffect(this); }

        if (indefiniteDuration)
        {
            yield return new WaitUntil(()=>RemovalCondition(target));
            RemoveEffect(target);
        } 
        else
        {
            float startTime = TurnController.GameTime;
            yield return new WaitUntil(() => TurnController.GameTime > startTime + durOverride);
            RemoveEffect(target);
        }
        
    }

    /// <summary>
    /// Each step checks before acting, so this can run for a mob without the effect, and the
    /// dictionary entries are cleared even if the mob is gone.
    /// </summary>
    public void RemoveEffect(Mob target)
    {
        if (!GridObject.IsNull(target))
        {
            if (target.effects.Contains(this))
            {
                target.effects.Remove(this);
            }

            if (target.IsPlayer)
            {
                InfoUI.RemoveEffect(this);
            }
        }

        if (applied.ContainsKey(target))
        {
            if (!GridObject.IsNull(target)) { target.StopCoroutine(applied[target]); }
            applied.Remove(target);
        }

        if (effectEnds.ContainsKey(target)) { effectEnds.Remove(target); }
    }

    private bool RemovalCondition(Mob target)
    {
        // Silenced lifts once the mob has Chatter; other indefinite kinds end only through
        // RemoveEffect.
        switch (kind)
        {
            case Kind.Silenced:
                return target.effects.Find(effect => effect.kind == Kind.Chatter) != null;
            default:
                return false;
        }
    }

    public int TurnsLeft(Mob target)
    {
        if(effectEnds.TryGetValue(target, out float endTime))
        {
            // An end time of 12 at GameTime 9.5 gives 2 turns; a mob with no entry gets 0.
            return (int)Mathf.Floor(endTime - TurnController.GameTime);
        }

        return 0;
    }
}
