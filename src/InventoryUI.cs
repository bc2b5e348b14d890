/*
 * Shows the player's inventory: UpdateUI reads Player.inventory, puts each herb with a positive
 * count into the static herb list and the herb slots, and writes the tea and worn-equipment lines.
 * CheckForTooltip reads that same list, so a hovered slot index names the herb shown there; it
 * assumes UpdateUI has run since the inventory last changed. Fill, Hover and Contents are public
 * helpers that PotionUI also calls for its own slots and pot text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the herbs and teas the player holds, with counts, and the equipment worn.
/// </summary>
public class InventoryUI : MonoBehaviour
{
    /// <summary>
    /// Found on the "Canvas" object on first use and kept afterwards.
    /// </summary>
    private static InventoryUI instance;
    public static InventoryUI Instance
    {
        get
        {
            if (instance == null) { instance = GameObject.Find("Canvas").GetComponent<InventoryUI>(); }
            return instance;
        }
    }

    public RectTransform herbContainer;
    [SerializeField] Image[] herbSlots;
    [SerializeField] TextMeshProUGUI teaText, equipText;
    /// <summary>
    /// Shared by UpdateUI and CheckForTooltip, so slot i and herbs[i] stay the same item.
    /// </summary>
    static List<ItemScriptableObject> herbs = new List<ItemScriptableObject>();

    public static void UpdateUI()
    {
        Dictionary<ItemScriptableObject, int> inv = Player.inventory.inventory;
        // Herbs whose count has dropped to zero stay as dictionary keys, so they are filtered out
        // here and leave no empty slot.
        herbs = inv.Keys.Where(i => i is Ingredient && inv[i] > 0).ToList();
        Fill(Instance.herbSlots, herbs, h => inv[h]);
        Instance.teaText.text = "Teas: " + Contents(inv.Where(p => p.Key is Potion));
        // Each worn equipment kind is looked up in SOCollector to get its display name.
        Instance.equipText.text = "Worn: " + string.Join(", ", Player.equipment.Values.Select(k => SOCollector.GetEquipment(k).uiName));
    }

    public static void CheckForTooltip(Vector2 mousePos)
    {
        // With 3 herbs and 6 slots, a point over slot 4 finds nothing, because Hover checks only
        // slots 0 to 2.
        int i = Hover(Instance.herbSlots, herbs, mousePos);
        Tooltip.Activate(i >= 0);
        if (i >= 0) Tooltip.Set(herbs[i].GetTooltipText(out _));
    }

    /// <summary>
    /// Shows an item in each of the first slots, each slot named after its item, and hides the rest.
    /// </summary>
    public static void Fill(Image[] slots, List<ItemScriptableObject> items, Func<ItemScriptableObject, int> count)
    {
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i].gameObject.SetActive(i < items.Count);
            // Slots past the item count are already hidden above, and they have no item to read.
            if (i >= items.Count) continue;
            slots[i].gameObject.name = items[i].itemName;
            slots[i].sprite = items[i].sprite;
            slots[i].GetComponentInChildren<TextMeshProUGUI>().text = $"{items[i].itemName} x{count(items[i])}";
        }
    }

    /// <summary>
    /// The index of the shown slot under the point, or -1.
    /// </summary>
    public static int Hover(Image[] slots, List<ItemScriptableObject> items, Vector2 point)
    {
        // The loop stops at the shorter of items and slots, so a hidden slot never matches and
        // more items than slots cannot overrun.
        for (int i = 0; i < items.Count && i < slots.Length; i++)
            if (RectTransformUtility.RectangleContainsScreenPoint(slots[i].rectTransform, point)) return i;
        return -1;
    }

    public static string Contents(IEnumerable<KeyValuePair<ItemScriptableObject, int>> items)
    {
        // Entries with a count of zero or less are left out; if nothing remains, the result is an
        // empty string.
        return string.Join(", ", items.Where(p => p.Value > 0).Select(p => $"{p.Key.itemName} x{p.Value}"));
    }
}
