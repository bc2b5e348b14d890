/*
 * Captures game state into a serializable SaveState tree and stores it as JSON inside a zip
 * archive, save.dat, which has one entry for a full save and one for a level save. Save always
 * fills general stats and the inventory; for a full save it also fills the player, map tiles,
 * NPCs, allies and items, and then it may write. Load reads the full-save entry if there is one,
 * and otherwise the level entry. It restores stats and inventory and stops there for a level save
 * or a version mismatch. Otherwise it restores the player, then the tiles, NPCs, allies and items,
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SaveHandler : MonoBehaviour
{
	private static SaveHandler instance;
	public static SaveHandler Instance
	{
		get
		{
			// Looked up once from the GameObject named World and then cached in the static field.
			if (instance == null)
			{
				instance = GameObject.Find("World").GetComponent<SaveHandler>();
			}
			return instance;
		}
	}

	private static string DataPath(bool level) => level ? Application.persistentDataPath + "/saves/levelSave.json" : Application.persistentDataPath + "/saves/save.json";
	/// <summary>
	/// The same flag picks the same entry name for writing, reading and deleting, so the two save
	/// types never overwrite each other.
	/// </summary>
	private static string ZipEntryName(bool levelSave) => levelSave ? "levelSave.json" : "save.json";
	/// <summary>
	/// Set once HandleCompression has extracted the archive, so later extract calls return early;
	/// only a save that deletes the extracted directory clears it.
	/// </summary>
	private static bool uncompressed = false;
	/// <summary>
	/// Compared with the loaded state's saveVer. On a mismatch, general stats and inventory are
	/// still restored, but the player, the map and everything on it are skipped.
	/// </summary>
	public const string saveVer = "v0.3";
	/// <summary>
	/// Root object handed to JsonUtility, which writes public fields of serializable types; for
	/// that reason each nested state class is also marked Serializable.
	/// </summary>
	[Serializable]
	public class SaveState
	{
		public string saveVer;
		
		public bool permadeath;
		public int floor;
		public int vitalityStacks;
		public int flameStacks;
		public Player.Pony pony;
		public float time;
		public int defeated;
		public int brewed;
		public int drank;

		/// <summary>
		/// invItemNames and invQuants are parallel lists of invSize entries. SaveInventory leaves
		/// both unset when the inventory is empty, and LoadInventory reads them only for indices
		/// below invSize.
		/// </summary>
		public int invSize;
		public List<string> invItemNames;
		public List<int> invQuants;
		public List<Equipment.Kind> heldEquips;

		public float gameTime;

		public MapController.MapStyle style;
		public List<TileInfo> tiles;
		public List<NPCState> npcs;
		public List<AllyState> allies;
		public MobState playerState;
		public float kirinity;

		public List<ItemState> items;
		/// <summary>
		/// SaveMapTiles overwrites this for each entrance tile it scans, so only the last one in
		/// scan order is kept. TileInfo.Instantiate applies it to every entrance tile it rebuilds.
		/// </summary>
		public SokobanSave sok;

		[Serializable]
		public class MobState
		{
			public Vector3Int p;
			public float l;
			public List<StatusState> st;
			public float lT;

			/// <summary>
			/// Copies position, life, local game time and each current status effect, together with
			/// its remaining turns for this mob.
			/// </summary>
			public MobState(Mob mob)
			{
                this.l = mob.Life;
                this.lT = mob.localGameTime;
				this.p = mob.GridLocation;
				this.st = new List<StatusState>();
				foreach (StatusEffect s in mob.effects)
				{
					StatusState state = new StatusState();
					state.kind = s.kind;
					// Remaining turns are stored rather than an end time; on load, ApplyEffect
					// receives the same count.
					state.turnsLeft = s.TurnsLeft(mob);
					this.st.Add(state);
				}
			}

			[Serializable]
			public class StatusState
			{
				public StatusEffect.Kind kind;
				public int turnsLeft;
			}
		}

		[Serializable]
		public class NPCState : MobState
		{
			public string n;
			public List<SkillState> s = new List<SkillState>();
			public NPCState(NPC npc) : base(npc)
			{
				this.n = npc.mobName;
				this.s = npc.SkillsInStasis();
			}

			/// <summary>
			/// Spawns by name at the saved position, and on success restores life, local time,
			/// status effects and skills. On failure npc is null and false is returned.
			/// </summary>
			public virtual bool Instantiate(out NPC npc)
			{
				// Twittermites are excluded here, so they are never recreated from a save even
				// though they were written.
				if (n != "Twittermites" && MobManager.SpawnNPC<NPC>(p, n, out npc))
                {
                    npc.Life = l;
                    npc.localGameTime = lT;
                    foreach (MobState.StatusState status in st)
                    {
                        SOCollector.GetStatusEffect(status.kind).ApplyEffect(npc, status.turnsLeft);
                    }
                    foreach (SkillState skillState in s)
                    {
                        npc.skills.Add(skillState.CreateSkill());
                    }
                    return true;
                }
                else 
                {
                    npc = null;
                    return false;
                }
			}
		}

        [Serializable]
        public class AllyState : NPCState
        {
            public float ts, d;
            public int eD, eS;
            public AllyState(Ally ally) : base(ally)
            {
                ts = ally.timeSpawned;
                d = ally.duration;
                eD = ally.extraDice;
                eS = ally.extraSides;
            }

            /// <summary>
            /// Returns true only when the base spawn succeeded and the spawned object is an Ally. A
            /// spawned non-Ally stays in the scene while false is returned.
            /// </summary>
            public override bool Instantiate(out NPC npc)	
            {
                Debug.Log("instantiating Ally");
                if (base.Instantiate(out npc))
                {
                    if (npc is Ally ally)
                    {
                        Debug.Log("success? oco");
                        ally.timeSpawned = ts;
                        ally.duration = d;
                        ally.extraDice = eD;
                        ally.extraSides = eS;
                        return true;
                    }
                }
                return false;
            }
        }

		/// <summary>
		/// Only the kind field that matches the asset's type is set, and the other keeps its
		/// default. LoadItems reads one of the two according to category c.
		/// </summary>
		[Serializable]
		public class ItemState
		{
			public ItemScriptableObject.Category c;
			public Ingredient.Kind iK;
            public Equipment.Kind eK;
			public Vector3Int p;

			public ItemState(Item item)
			{
                ItemScriptableObject io = item.item;
                c = io.category;
                p = Auxiliary.V3(item.transform.position);
				switch (io)
				{
					case Ingredient i:
						iK = i.kind;
						break;
					case Equipment e:
						eK = e.kind;
						break;
				}
			}
		}

		[Serializable]
		public class SkillState
		{
			public string sN;
			public float lU;
			/// <summary>
			/// Turns a stored skill name into a new instance, and an unknown name gives a plain
			/// Skill. Only CooldownSkill instances get their last-use time back.
			/// </summary>
			public Skill CreateSkill()
			{
                Skill skill;
				switch (sN)
				{
					case "Star Burn":
						skill = new StarBurn();
						break;
					case "Summon Forest":
						skill = new SummonForest();
						break;
					case "Summon Monsters":
						skill = new SummonMonsters();
						break;
					case "Spines":
						skill = new Spines();
						break;
					case "Water Bolt":
						skill = new WaterBolt();
						break;
					case "Lightning":
						skill = new Lightning();
						break;
					case "Silence":
						skill = new JungleSpirit.Silence();
						break;
					default:
						skill = new Skill();
						break;
				}
				if (skill is CooldownSkill cs)
				{
					cs.lastUsed = lU;
				}
				return skill;
			}
		}

		[Serializable]
		public class TileInfo
		{
			/// <summary>
			/// One kind per layer: index 0 Terrain, 1 Fire, 2 Hider. The constructor and
			/// Instantiate must keep this order.
			/// </summary>
			public MapTile.Kind[] ks;
			public TileInfo(Vector3Int worldPosition)
			{
				ks = new MapTile.Kind[3];
				ks[0] = MapController.GetTileAt(worldPosition, MapController.Layer.Terrain).kind;
				ks[1] = MapController.GetTileAt(worldPosition, MapController.Layer.Fire).kind;
				ks[2] = MapController.GetTileAt(worldPosition, MapController.Layer.Hider).kind;	
			}

			/// <summary>
			/// localPosition is an offset from the boundary's minimum corner. For example, a
			/// minimum of (-10,-5) and a local (3,2) place the tile at (-7,-3).
			/// </summary>
			public bool Instantiate(Vector3Int localPosition, SaveState state)
			{
				Vector3Int t = localPosition + new Vector3Int(MapController.boundary.xMin, MapController.boundary.yMin, 0);
				// A shorter array fails this tile, and through LoadMapTiles the whole map load,
				// before any layer is written.
				if (ks.Length < 3) return false;
				MapController.MakeTile(MapController.GetTile(ks[0]), t, MapController.Layer.Terrain);
				MapController.MakeTile(MapController.GetTile(ks[1]), t, MapController.Layer.Fire);
				MapController.MakeTile(MapController.GetTile(ks[2]), t, MapController.Layer.Hider);
				
				// The entrance's SokobanArea gets the revealed area, entrance tile and origin from
				// the single saved SokobanSave.
				if (ks[0] == MapTile.Kind.SokobanEntrance)
				{
					GameObject g = MapController.GetTileAt(t, MapController.Layer.Terrain).gameObject;
					if (g != null)
					{
						SokobanArea sok = g.GetComponent<SokobanArea>();
						if (sok != null)
						{
							sok.revealedArea = state.sok.area;
							sok.entranceTile = state.sok.ent;
							sok.origin = state.sok.origin;
						}
					}
				}
				return true;
			}
		}

		[Serializable]
		public class SokobanSave
		{
			public RectInt area;
			public Vector3Int ent, origin;
			public SokobanSave(SokobanArea sok)
			{
				area = sok.revealedArea;
				ent = sok.entranceTile;
				origin = sok.origin;
			}
		}
	}

	/// <summary>
	/// Flattens a 2D array into a list of cells with their indices, because JsonUtility does not
	/// serialize multidimensional arrays.
	/// </summary>
	[Serializable]
	public class Array2D<T>
	{
		public List<Located<T>> list;
		public int width, height;
		/// <summary>
		/// Dimension 0 goes to x and to height, dimension 1 goes to y and to width. For example, a
		/// [2,3] array gives height 2, width 3 and six cells ordered
		/// (0,0),(0,1),(0,2),(1,0),(1,1),(1,2).
		/// </summary>
		public static Array2D<T> GetSerializable(T[,] ts)
		{
			Array2D<T> arr = new Array2D<T>();
			List<Located<T>> list = new List<Located<T>>();
			for (int i = 0; i < ts.GetLength(0); i++)
			{
				for (int j = 0; j < ts.GetLength(1); j++)
				{
					Located<T> loc = new Located<T>();
					loc.value = ts[i, j];
					loc.x = i;
					loc.y = j;
					list.Add(loc);
				}
			}
			arr.width = ts.GetLength(1);
			arr.height = ts.GetLength(0);
			arr.list = list;
			return arr;
		}
	}

	[Serializable]
	public class Located<U>
	{
		public int x, y;
		public U value;
	}

	private void Start()
	{
	}

	/// <summary>
	/// Does nothing before the game has started. A level save keeps only general stats and
	/// inventory. With write false the state is built but stored nowhere.
	/// </summary>
	public static void Save(bool write, bool levelSave)
	{
		if (!GameController.gameStarted) return;
		SaveState state = new SaveState();
		SaveGeneral(state);
		SaveInventory(state);
		if (!levelSave)
		{
			state.playerState = new SaveState.MobState(Player.player);
			state.kirinity = Player.player.Kirinity;
			SaveMapTiles(state);
			SaveNPCS(state);
			SaveItems(state);
		}
		if (write) WriteSave(state, levelSave);
	}

	private static void SaveItems(SaveState state)
	{
		state.items = new List<SaveState.ItemState>();
		// Each grid cell holds a list of items. Null lists and null items are skipped, so empty
		// cells add nothing.
		foreach (List<Item> ls in ObjectManager.itemGrid.Values)
		{
            if (ls == null) continue;
            if (ls.Count > 0)
            {
                foreach (Item item in ls)
                {
                	if (item != null)
                    {
                        state.items.Add(new SaveState.ItemState(item));
                    }
                }
            }
        }
	}

	private static void SaveNPCS(SaveState state)
	{
		state.npcs = new List<SaveState.NPCState>();
		state.allies = new List<SaveState.AllyState>();
		foreach (NPC npc in MobManager.NPCGrid.Values)
		{
            if (!GridObject.IsNull(npc))
            {
                // Ally is tested first and kept in its own list. JsonUtility serializes a list by
                // its declared element type, so allies in the NPC list would lose their extra
                // fields and come back as plain NPCs.
                if (npc is Ally a)
                {
                    state.allies.Add(new SaveState.AllyState(a));
                }
                else state.npcs.Add(new SaveState.NPCState(npc));
            }
		}	
	}

	private static void SaveMapTiles(SaveState state)
	{
		state.style = MapController.curStyle;
		state.tiles = new List<SaveState.TileInfo>();
		Vector3Int origin = new Vector3Int(MapController.boundary.xMin, MapController.boundary.yMin, 0);
		// The scan runs with x outer and y inner, so tile (i,j) lands at index i*height+j, the
		// formula LoadMapTiles reads with. With a height of 20, (2,5) sits at 45.
		for (int i = 0; i < MapController.boundary.width; i++)
		{
			for (int j = 0; j < MapController.boundary.height; j++)
			{
				Vector3Int t = origin + new Vector3Int(i, j, 0);
				state.tiles.Add(new SaveState.TileInfo(t));
                if (MapController.GetTileAt(t, MapController.Layer.Terrain).kind == MapTile.Kind.SokobanEntrance)
                {
                    state.sok = new SaveState.SokobanSave(MapController.GetTileAt(t, MapController.Layer.Terrain).gameObject.GetComponent<SokobanArea>());
                }
			}
		}
	}

	private static void SaveInventory(SaveState state)
	{
		state.invSize = Player.inventory.inventory.Count;
		if (state.invSize > 0)
		{
			state.invItemNames = new List<string>();
			state.invQuants = new List<int>();
			// Items are stored by name rather than by asset reference, and
			// SOCollector.GetItemByName resolves them on load.
			foreach (KeyValuePair<ItemScriptableObject, int> pair in Player.inventory.inventory)
			{
				state.invItemNames.Add(pair.Key.itemName);
				state.invQuants.Add(pair.Value);
			}
		}
		state.heldEquips = new List<Equipment.Kind>();
		// Only the equipped kinds are stored; on load, PickupEquipment rebuilds the slot mapping
		// from them.
		state.heldEquips.AddRange(Player.equipment.Values);
	}

	private static void SaveGeneral(SaveState state)
	{	
		state.saveVer = saveVer;
		state.permadeath = EscapeMenu.permadeathActive;
		state.floor = GameController.floor;
		state.vitalityStacks = Player.player.VitalityStacks;
		state.flameStacks = Player.player.FlameStacks;
		state.pony = Player.pony;
		state.gameTime = TurnController.GameTime;
		state.brewed = InfoUI.brewed;
		state.drank = InfoUI.drank;
		state.defeated = InfoUI.defeated;
		state.time = InfoUI.TimePassed;
	}

	/// <summary>
	/// Opens or creates save.dat in update mode and replaces only the chosen entry, leaving the
	/// other save type's entry intact. The old entry is deleted first because CreateEntry accepts a
	/// duplicate name and would add a second entry beside it.
	/// </summary>
	private static void WriteSave(SaveState state, bool levelSave)
	{
		string json = JsonUtility.ToJson(state);
		using (FileStream zipToOpen = new FileStream(ZipPath(), FileMode.OpenOrCreate))
		{
			using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
			{
				ZipArchiveEntry entry = archive.GetEntry(ZipEntryName(levelSave));
				if (entry != null)
					entry.Delete();

				entry = archive.CreateEntry(ZipEntryName(levelSave));
				using (StreamWriter writer = new StreamWriter(entry.Open()))
				{
					writer.Write(json);
				}
			}
		}
	}

	/// <summary>
	/// Gives an empty string when the entry is missing. Load only calls this after SaveExists has
	/// found the entry.
	/// </summary>
	private static string ReadSave(bool levelSave)
	{
		using (FileStream zipToOpen = new FileStream(ZipPath(), FileMode.OpenOrCreate))
		{
			using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
			{
				ZipArchiveEntry entry = archive.GetEntry(ZipEntryName(levelSave));
				if (entry != null)
				{
					using (StreamReader reader = new StreamReader(entry.Open()))
					{	
                        return reader.ReadToEnd();
					}
				}
			}
		}
		return "";
	}

	/// <summary>
	/// A true return with mapLoaded false means only stats and inventory were restored; mapLoaded
	/// is true only after the tiles are rebuilt.
	/// </summary>
	public static bool Load(out bool mapLoaded)
	{
        bool levelSave;
        if (!SaveExists(out levelSave))
        {
            mapLoaded = false;
            return false;
        }

		SaveState state = JsonUtility.FromJson<SaveState>(ReadSave(levelSave));
		LoadGeneral(state);
		
		// LoadInventory sets mapLoaded to true on success, and each later path that does not
		// rebuild the map sets it back to false.
		if (!LoadInventory(state, out mapLoaded)) return false;
		if (levelSave || state.saveVer != saveVer)
		{
			mapLoaded = false;
			return true;
		}
		// The player is placed before the tiles are rebuilt, so the RefreshVisibleTiles call at
		// the end of LoadMapTiles works from the restored position.
		LoadPlayerState(state);
		if (!LoadMapTiles(state, out mapLoaded)) return false;
		// Return values are ignored, so an NPC or ally that fails to spawn is skipped and loading
		// goes on.
		foreach(SaveState.NPCState npc in state.npcs)
		{
			npc.Instantiate(out _);
		}
		foreach (SaveState.AllyState ally in state.allies)
        {
        	ally.Instantiate(out _);
        }
		LoadItems(state);
		
		return true;
	}

	private static void LoadItems(SaveState state)
	{
		// Only ingredients and equipment are respawned; any other category is passed over.
		foreach (SaveState.ItemState itemState in state.items)
		{
			switch (itemState.c)
			{
				case ItemScriptableObject.Category.Ingredient:
					ObjectManager.SpawnItem(itemState.iK, itemState.p);
					break;
				case ItemScriptableObject.Category.Equip:
					ObjectManager.SpawnItem(itemState.eK, itemState.p);
					break;
			}
		}
	}

	private static bool LoadMapTiles(SaveState state, out bool mapLoaded)
	{
		// The boundary comes from the saved style before the count check, so Area and the loop
		// bounds match the saved map. Too few tiles fail before any tile is made.
		MapController.SetMapBoundary(state.style);
		MapController.curStyle = state.style;
		if (state.tiles.Count < MapController.Area)
		{
			mapLoaded = false;
			return false;
		}
		for (int i = 0; i < MapController.boundary.width; i++)
		{
			for (int j = 0; j < MapController.boundary.height; j++)
			{
				// The index formula must match SaveMapTiles' x-outer, y-inner order.
				if (!state.tiles[i * MapController.boundary.height + j].Instantiate(new Vector3Int(i, j, 0), state))
				{
					mapLoaded = false;
					return false;
				}
			}	
		}
		Player.player.RefreshVisibleTiles();
		mapLoaded = true;
		return true;
	}

	private static void LoadPlayerState(SaveState state)
	{
		// Status effects are applied again through ApplyEffect with their stored remaining turns,
		// after position, life and local time.
		Player.player.Kirinity = state.kirinity;
		Player.player.Life = state.playerState.l;
        Player.player.localGameTime = state.playerState.lT;
		Player.player.SetLocationTo(state.playerState.p);
		foreach (SaveState.MobState.StatusState status in state.playerState.st)
		{
			SOCollector.GetStatusEffect(status.kind).ApplyEffect(Player.player, status.turnsLeft);
		}
	}

	private static bool LoadInventory(SaveState state, out bool mapLoaded)
	{
		// The inventory is replaced with a fresh player inventory. The first name that cannot be
		// resolved aborts the load, and the items added before it are kept.
		Player.inventory = new Inventory { isPlayer = true };
		for (int i = 0; i < state.invSize; i++)
		{
			ItemScriptableObject item;
			if (SOCollector.GetItemByName(state.invItemNames[i], out item))
			{
				Player.inventory.AddItem(item, state.invQuants[i]);
			}
			else 
			{
				Debug.Log(state.invItemNames[i] + " is not found");
				mapLoaded = false;
				return false;
			}
		}
		// The equipment mapping is cleared before each saved kind is picked up again.
		Player.equipment = new Dictionary<Equipment.Slot, Equipment.Kind>();
		foreach(Equipment.Kind e in state.heldEquips)
		{
			Player.PickupEquipment(SOCollector.GetEquipment(e));
		}
		mapLoaded = true;
		return true;
	}

	private static void LoadGeneral(SaveState state)
	{
		EscapeMenu.permadeathActive = state.permadeath;
		GameController.floor = state.floor;
		Player.player.SetPony(state.pony);
        Debug.Log("loading vitality");
		Player.player.VitalityStacks = state.vitalityStacks;
		Player.player.FlameStacks = state.flameStacks;
        TurnController.GameTime = state.gameTime;
		InfoUI.TimePassed = state.time;
		InfoUI.drank = state.drank;
		InfoUI.brewed = state.brewed;
		InfoUI.defeated = state.defeated;
	}

	/// <summary>
	/// Removes only the chosen entry, so the other save type survives. Because of OpenOrCreate, a
	/// missing save.dat is created as an empty archive.
	/// </summary>
	public static void DeleteSave(bool isLevelSave)
	{
		using (FileStream zipToOpen = new FileStream(ZipPath(), FileMode.OpenOrCreate))
		{
			using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
			{
				ZipArchiveEntry entry = archive.GetEntry(ZipEntryName(isLevelSave));
				if (entry != null)
					entry.Delete();
			}
		}
	}

	public static bool SaveExists(out bool isLevelSave)
	{
		using (FileStream zipToOpen = new FileStream(ZipPath(), FileMode.OpenOrCreate))
		{
			using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
			{
				// The full save is checked first, so when both entries exist isLevelSave is false
				// and Load reads the full save.
				if (archive.GetEntry(ZipEntryName(false)) != null)
				{
					isLevelSave = false;
					return true;
				}
				else if (archive.GetEntry(ZipEntryName(true)) != null)
                {
                    isLevelSave = true;
                    return true;
                }
            }
        }
        isLevelSave = false;
        return false;
	}
	
	public static bool CanLoad() 
	{
		return SaveExists(out _);
	}

	private static string ZipPath() => Application.persistentDataPath + "/save.dat";
	private static string ZipDir() => Application.persistentDataPath + "/saves/";
	private void OnApplicationQuit()
	{
	}

	/// <summary>
	/// On save, it rebuilds save.dat from the saves directory and, by default, deletes that
	/// directory. On load, it extracts save.dat once with overwrite.
	/// </summary>
	private static void HandleCompression(bool saving, bool destroyOnSave = true)
	{
		if (saving)
		{
			if (File.Exists(ZipPath())) File.Delete(ZipPath());
			if (Directory.Exists(ZipDir()))
			{
				ZipFile.CreateFromDirectory(ZipDir(), ZipPath());
				if (destroyOnSave)
				{
					Directory.Delete(ZipDir(), true);
					uncompressed = false;
				}
			}
		}
		else
		{
			if (uncompressed) return;
			if (File.Exists(ZipPath()))
			{
				ZipFile.ExtractToDirectory(ZipPath(), ZipDir(), true);
			}
			// The flag is set even when no archive exists, so later loads skip extraction until a
			// save clears it.
			uncompressed = true;
		}
	}
}
