/*
 * Keeps a static map from grid cells to lists of the items lying there. Each SpawnItem overload
 * instantiates the shared item prefab under the object container, fills it with data looked up in
 * SOCollector, and registers it through AddToGrid. Lookups, removals and clearing all go through
 * the same dictionary. When a level ends, the game object of every listed item is destroyed and
 * the map is emptied.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;
using System.Collections.Generic;

public class ObjectManager : MonoBehaviour
{
    private static ObjectManager _instance;
    public static ObjectManager instance {
        get
        {
            // The manager is found on first access by its scene path, so the "/World/Objects"
            // object with this component must exist before any item is spawned.
            if(_instance == null) { _instance = GameObject.Find("/World/Objects").GetComponent<ObjectManager>(); }
            return _instance;
        }
    }
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private Transform objectContainer;
    public static List<Ingredient> Ingredients { get{ return SOCollector.Ingredients; } }
    public static List<Potion> Potions { get { return SOCollector.Potions; } }
    /// <summary>
    /// Being static, this map outlives scene objects, and a key may hold a null or empty list,
    /// which every method here checks for.
    /// </summary>
    public static Dictionary<Vector3Int, List<Item>> itemGrid = new Dictionary<Vector3Int, List<Item>>();

    // Start is called before the first frame update
    private void Start()
    {
        GameController.levelEnded.AddListener(OnLevelEnded);
    }

    public static ItemScriptableObject GetItemObj(Ingredient.Kind kind) {
        return Ingredients.Find(ingredient => ingredient.kind == kind);
    }
    public static ItemScriptableObject GetItemObj(Potion.Kind kind) {
        return Potions.Find(potion => potion.kind == kind);
    }
    /// <summary>
    /// Adds an item to the items grid.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="position"></param>
    private static void AddToGrid(Item item, Vector3 position) {
        // Items are keyed by the cell that Auxiliary.V3 gives for the world position, not by the
        // raw position.
        Vector3Int loc = Auxiliary.V3(position);
        // Check if invalid key or null at key
        // If so, instantiate a valid key
        if (itemGrid.ContainsKey(loc) && itemGrid[loc] != null) {
            // The Contains check keeps the same item from being listed twice in one cell.
            if (!itemGrid[loc].Contains(item)) {
                itemGrid[loc].Add(item);
            }
        }
        else if (itemGrid.ContainsKey(loc) && itemGrid[loc] == null) {
            // in valid, but is a key. Null at key
            itemGrid[loc] = new List<Item>();
            itemGrid[loc].Add(item);
        }
        else {
            itemGrid.Add(loc, new List<Item> { item });
        }
    }

    public static void RemoveFromGrid(Item item, Vector3Int position) {
        if (itemGrid.ContainsKey(position) && itemGrid[position] != null) {
            // Only the list entry goes; the item's game object is left alone, and an empty list
            // stays under the key.
            if(itemGrid[position].Contains(item)) { itemGrid[position].Remove(item); }
        }
    }
    public static void ClearPosition(Vector3Int position) {
        if (itemGrid.ContainsKey(position) && itemGrid[position] != null) {
            // Each game object is destroyed before the list is emptied, and the cell keeps its now
            // empty list.
            foreach (Item item in itemGrid[position]) { Destroy(item.gameObject); }
            itemGrid[position].Clear();
        }
    }

    public static Item SpawnItem(Ingredient.Kind ingredient, Vector3 position) {
        Item item = Instantiate(instance.itemPrefab, position, Quaternion.identity, instance.objectContainer).GetComponent<Item>();
        item.SetItem(GetItemObj(ingredient));
        AddToGrid(item, position);
        return item; 
    }
    public static Item SpawnItem(Potion.Kind potion, Vector3 position) {
        Item item = Instantiate(instance.itemPrefab, position, Quaternion.identity, instance.objectContainer).GetComponent<Item>();
        item.SetItem(GetItemObj(potion));
        AddToGrid(item, position);
        return item;
    }
    public static Item SpawnItem(Equipment.Kind kind, Vector3 position) {
        Item item = Instantiate(instance.itemPrefab, position, Quaternion.identity, instance.objectContainer).GetComponent<Item>();
        item.SetItem(SOCollector.GetEquipment(kind));
        AddToGrid(item, position);
        return item;
    }
    public static List<Item> ItemsAtLocation(Vector3Int position) {
        // The stored list itself is returned, so a caller that changes it changes the grid; an
        // unknown cell gets a new empty list.
        if (itemGrid.ContainsKey(position) && itemGrid[position] != null) { return itemGrid[position]; }
        return new List<Item>();
    }
    private void OnLevelEnded() {
        foreach(List<Item> items in itemGrid.Values) {
            if(items != null && items.Count > 0) {
                foreach(Item item in items) {
                    Destroy(item.gameObject);
                }
            }
        }
        // Clearing waits until after the loop, since changing the dictionary while it is being
        // enumerated would throw.
        itemGrid.Clear();
    }
    public void OnLevelStart() {
        itemGrid = new Dictionary<Vector3Int, List<Item>>();
    }
}
