/*
 * Item asset for an ingredient kind, with static helpers that roll a random kind for a given floor
 * number.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Ingredient", menuName = "poni/Ingredient", order = 4)]
public class Ingredient : ItemScriptableObject
{

    public enum Kind { FoalsBreath, DragonMint, Kiregano, Hoofsemary, Chamomare, Bergapon, Haysuckle, Cinnamare }

    public enum Rarity { Common, Medium, Rare };

    public Kind kind;
    public Ingredient()
    {
        category = Category.Ingredient;
    }

    /// <summary>
    /// Common gives FoalsBreath 35% of the time, else Chamomare. Medium splits 30/33/37% among
    /// Kiregano, Hoofsemary and Bergapon. Rare always gives DragonMint.
    /// </summary>
    public static Kind GetRandomByRarity(Rarity rarity)
    {
        float roll = Random.Range(0.0f, 1.0f);
        switch (rarity) {
            case Rarity.Common:
                return roll < 0.35 ? Kind.FoalsBreath : Kind.Chamomare;
            case Rarity.Medium:
                return roll < 0.30 ? Kind.Kiregano : roll < 0.63 ? Kind.Hoofsemary : Kind.Bergapon;
            case Rarity.Rare:
                return Kind.DragonMint;
            default: return Kind.FoalsBreath;
        }
    }
    public static Kind RandomItem(int floor)
    {
        // Both chances grow with floor. At floor 3, rolls below 0.08 give Rare, below 0.24 give
        // Medium, and the rest give Common. From floor 29 on, Common cannot come up.
        float rareChance = (5 + floor) / 100f;
        float mediumChance = (10 + 2 * floor) / 100f;
        float roll = Random.Range(0.0f, 1.0f);


        return GetRandomByRarity(roll < rareChance ? Rarity.Rare : roll < rareChance + mediumChance ? Rarity.Medium : Rarity.Common);
    }
}
