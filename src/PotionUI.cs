using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The brewing screen, opened at a campfire or with the Heated Teapot: held herbs go into the pot,
/// a pot holding exactly a tea's recipe brews that tea, and a held tea can be drunk.
/// </summary>
public class PotionUI : MonoBehaviour
{
    private static PotionUI instance;
    static PotionUI Instance
    {
        get
        {
            if (instance == null) { instance = GameObject.Find("Canvas").GetComponent<PotionUI>(); }
            return instance;
        }
    }

    [SerializeField] GameObject panel;
    // herbSlots show the herbs held; teaSlots every tea, in the order of SOCollector.Potions.
    [SerializeField] Image[] herbSlots, teaSlots;
    [SerializeField] TextMeshProUGUI potText;
    [SerializeField] Button brewButton;
    static Inventory pot = new Inventory();
    static List<ItemScriptableObject> herbs = new List<ItemScriptableObject>();
    static List<ItemScriptableObject> Teas { get { return new List<ItemScriptableObject>(SOCollector.Potions); } }

    public static bool Active { get { return Instance.panel.activeSelf; } }

    void Start()
    {
        for (int i = 0; i < herbSlots.Length; i++)
        {
            int k = i;
            herbSlots[i].GetComponent<Button>().onClick.AddListener(() => AddHerb(herbs[k]));
        }
        for (int i = 0; i < teaSlots.Length; i++)
        {
            int k = i;
            teaSlots[i].GetComponent<Button>().onClick.AddListener(() => { Player.player.DrinkPotion(SOCollector.Potions[k]); Refresh(); });
        }
        brewButton.onClick.AddListener(Brew);
    }

    public static void Enable()
    {
        pot = new Inventory();
        UIManager.Toggle(Instance.panel, true, true);
        Refresh();
    }

    static void AddHerb(ItemScriptableObject herb)
    {
        if (Player.inventory.GetQuantity(herb) > pot.GetQuantity(herb)) pot.AddItem(herb);
        Refresh();
    }

    /// <summary>
    /// The herbs leave the inventory only when the pot brews; the pot is emptied either way. The
    /// Teapot of Plenty brews one more tea.
    /// </summary>
    static void Brew()
    {
        Potion tea = SOCollector.Potions.Find(p => Inventory.SameContents(pot, p.Recipe));
        if (pot.inventory.Count == 0) InfoUI.Message("The pot is empty.", true);
        else if (tea == null) InfoUI.Message("Those herbs make no tea you know.", true);
        else
        {
            foreach (KeyValuePair<ItemScriptableObject, int> herb in pot.inventory) Player.inventory.TryRemoveItem(herb.Key, herb.Value);
            int n = tea.numPerRecipe + (Player.equipment.ContainsValue(Equipment.Kind.TeapotOfPlenty) ? 1 : 0);
            Player.inventory.AddItem(tea, n);
            InfoUI.brewed += n;
            InfoUI.Message($"You brew {n} {tea.itemName}.");
        }
        pot = new Inventory();
        Refresh();
    }

    static void Refresh()
    {
        Inventory inv = Player.inventory;
        herbs = inv.inventory.Keys.Where(i => i is Ingredient && inv.GetQuantity(i) > 0).ToList();
        InventoryUI.Fill(Instance.herbSlots, herbs, h => inv.GetQuantity(h) - pot.GetQuantity(h));
        InventoryUI.Fill(Instance.teaSlots, Teas, inv.GetQuantity);
        Instance.potText.text = "Pot: " + InventoryUI.Contents(pot.inventory);
    }

    /// <summary>
    /// A tea's tooltip names its recipe.
    /// </summary>
    public static void CheckForTooltips(Vector2 mousePos)
    {
        int tea = InventoryUI.Hover(Instance.teaSlots, Teas, mousePos);
        int herb = InventoryUI.Hover(Instance.herbSlots, herbs, mousePos);
        Tooltip.Activate(tea >= 0 || herb >= 0);
        if (tea >= 0) Tooltip.Set(SOCollector.Potions[tea].GetTooltipText(out _) + "\nRecipe: " + InventoryUI.Contents(SOCollector.Potions[tea].Recipe.inventory));
        else if (herb >= 0) Tooltip.Set(herbs[herb].GetTooltipText(out _));
    }
}
