/*
 * Inventory counts items per ItemScriptableObject and refreshes InventoryUI after each change.
 * Item is a grid object showing one item's sprite and name; on pickup it leaves the grid and
 * destroys itself, after InputController.OnPickup has moved its item into an Inventory.
 */
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    /// <summary>
    /// Counts can reach 0 through TryRemoveItem while the key stays, so ContainsKey alone does not
    /// mean the item is held.
    /// </summary>
    public Dictionary<ItemScriptableObject, int> inventory;
    public bool isPlayer;

    public Inventory()
    {
        inventory = new Dictionary<ItemScriptableObject, int>();
    }

    /// <summary>
    /// Create a "recipe book" inventory
    /// </summary>
    public Inventory(List<Ingredient> list)
    {
        inventory = new Dictionary<ItemScriptableObject, int>();
        // Each list entry adds one, so an ingredient listed twice gets count 2. Construction also
        // refreshes InventoryUI.
        foreach (Ingredient i in list)
            AddItem(i);
}
    public void AddItem(ItemScriptableObject item, int num = 1)
    {
        if (inventory.ContainsKey(item))
        {
            inventory[item] += num;
        }
        else
        {
            inventory.Add(item, num);
        }
        InventoryUI.UpdateUI();
        // isPlayer is false unless set, so only an inventory marked as the player's shows this
        // message, and it shows on every Cinnamare added.
        if (isPlayer && item is Ingredient i && i.kind == Ingredient.Kind.Cinnamare)
        {
            InfoUI.Message("You found some cinnamare!!  Now you just need to escape and get back home...", true);
        }
            
    }

    public bool TryRemoveItem(ItemScriptableObject item, int num)
    {
        // All or nothing: with too few or none, the count is untouched and false is returned.
        if(inventory.ContainsKey(item) && inventory[item] >= num)
        {
            inventory[item] -= num;
            InventoryUI.UpdateUI();
            return true;
        }
        return false;
    }

    public int GetQuantity(ItemScriptableObject item)
    {
        if (inventory.ContainsKey(item)) return inventory[item];
        return 0;
    }

    public static bool SameContents(Inventory inv1, Inventory inv2)
    {
        // Equal only if each side's keys exist in the other with equal counts, so a key held at 0
        // differs from a missing key.
        return ContainsOther(inv1, inv2) && ContainsOther(inv2, inv1);
    }

    /// <summary>
    /// Returns true if inv2 has all of the same contents as inv1
    /// </summary>
    public static bool ContainsOther(Inventory inv1, Inventory inv2)
    {
        if (inv1.inventory == null || inv2.inventory == null) return false;
        foreach(ItemScriptableObject item in inv1.inventory.Keys)
        {
            if (!inv2.inventory.ContainsKey(item)) return false;
            if (inv1.GetQuantity(item) != inv2.GetQuantity(item)) return false;
        }
        return true;
    }

    public void Clear()
    {
        inventory.Clear();
        InventoryUI.UpdateUI();
    }
}

public class Item : GridObject {
    public ItemScriptableObject item;
    [SerializeField] SpriteRenderer sprite;

    public void SetItem(ItemScriptableObject item)
    {
        this.item = item;
        sprite.sprite = item.sprite;
        gameObject.name = item.itemName;
    }

    public void OnPickup()
    {
        ObjectManager.RemoveFromGrid(this, Auxiliary.V3(GridLocation));
        Destroy(gameObject);
    }
}
