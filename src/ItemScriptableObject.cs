/*
 * Base item asset holding a name, sprite, category and tooltip text.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Item", menuName = "poni/Item", order = 5)]
public class ItemScriptableObject : ScriptableObject
{
    public enum Category { None, Ingredient, Potion, Equip }
    public string itemName;
    public Sprite sprite;
    public Category category;
    public string tooltipText;


    public static ItemScriptableObject Ingredient(Ingredient.Kind ingredient)
    {
        return null;
    }

    public static ItemScriptableObject Potion(Potion.Kind potion)
    {
        return null;
    }

    /// <summary>
    /// lineidx is where tooltipText starts in the result; for itemName "Tea" it is 4, just past the
    /// newline.
    /// </summary>
    public virtual string GetTooltipText(out int lineidx)
    {
        string output = itemName + "\n" + tooltipText;
        lineidx = itemName.Length + 1;
        return output;
    }
}
