/*
 * Potion item asset. It names itself after its kind, builds an Inventory from its ingredient list
 * on demand, and applies the one-off effects of drinking a potion to the player.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Potion", menuName = "poni/Potion", order = 3)]
public class Potion : ItemScriptableObject
{
    public enum Kind { ChatterTea, Fiery, EarlGrey, Frothy, Vitality, CalmingTea, EarlRed, StronkTea, Flames, ThickTea, TastyTea};

    public Kind _kind;
    /// <summary>
    /// Setting kind also renames the item to the enum name, e.g. EarlGrey. Writing _kind directly,
    /// as the inspector does, leaves itemName unchanged.
    /// </summary>
    public Kind kind
    {
        get { return _kind; }
        set { _kind = value; itemName = value.ToString(); }
    }
    public List<Ingredient> recipe;

    private Inventory _recipe;
    /// <summary>
    /// The Inventory is built from recipe on the first read and cached, so later reads return the
    /// same object.
    /// </summary>
    public Inventory Recipe
    {
        get
        {
            if(_recipe == null)
            {
                _recipe = new Inventory(recipe);
            }
            return _recipe;
        }
    }

    public int numPerRecipe = 3;
    public List<StatusEffect> effects = new List<StatusEffect>();

    public Potion()
    {
        category = Category.Potion;
    }

    /// <summary>
    /// Healing scales with VitalityStacks: with 2 stacks, EarlGrey restores 11 life and EarlRed 18.
    /// Vitality adds its stack before healing, so the first one restores 30 + 5 = 35.
    /// </summary>
    public void InstantEffects()
    {
        switch (kind)
        {
            case Kind.StronkTea:
                // Exists guards the Find, which returns null when no Entangled effect is present.
                if (Player.player.effects.Exists(eff => eff.kind == StatusEffect.Kind.Entangled))
                {
                    Player.player.effects.Find(eff => eff.kind == StatusEffect.Kind.Entangled).RemoveEffect(Player.player);
                }
                break;

            case Kind.Flames:
                Player.player.FlameStacks++;
                InfoUI.Message("You feel more powerful.");
                InfoUI.UpdateFlameStacks();

                if (Player.Silenced)
                {
                    Player.player.effects.Find(eff => eff.kind == StatusEffect.Kind.Silenced).RemoveEffect(Player.player);
                }
                break;
            case Kind.Vitality:
                Player.player.VitalityStacks++;
                Player.player.Life += 30 + 5 * Player.player.VitalityStacks;
                // RemoveEffect edits Player.player.effects, the list this loop walks, so the
                // removal is passed to Auxiliary.Invoke instead of being called directly.
                foreach(StatusEffect effect in Player.player.effects)
                {
                    if(effect.Fiery || effect.kind == StatusEffect.Kind.Bleeding || effect.kind == StatusEffect.Kind.Starburnt)
                    {
                        Auxiliary.Invoke(()=> effect.RemoveEffect(Player.player));
                    }
                }
                InfoUI.Message("You feel very healthy!  Permanent increase to life.");
                InfoUI.UpdateVitalityText();
                break;
            case Kind.EarlGrey:
                Player.player.Life += 5 + 3 * Player.player.VitalityStacks;
                break;
            case Kind.EarlRed:
                Player.player.Life += 10 + 4 * Player.player.VitalityStacks;
                foreach (StatusEffect effect in Player.player.effects)
                {
                    if (effect.Fiery || effect.kind == StatusEffect.Kind.Bleeding || effect.kind == StatusEffect.Kind.Starburnt)
                    {
                        Auxiliary.Invoke(() => effect.RemoveEffect(Player.player));
                    }
                }
                break;
            // Fiery and Flames both lift silence, but only Fiery reports it.
            case Kind.Fiery:
                if (Player.Silenced)
                {
                    Player.player.effects.Find(eff => eff.kind == StatusEffect.Kind.Silenced).RemoveEffect(Player.player);
                    InfoUI.Message("You break free of the silence");
                }
                break;
        }
    } 
}
