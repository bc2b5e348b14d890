/*
 * Runs the game's lifecycle through static state and three static events. StartGame restores a
 * save or resets the player and counters for a new run, and NextLevel shows the area number and
 * raises levelStarted. ExitLevel handles death, the last area and normal progress, and GameOver
 * stops play. Grid objects listen to levelEnded and levelStarted, so the order these events fire
 * in decides which objects are cleared before the next area begins.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using System.Linq.Expressions;
using System.Linq;

public class GameController : MonoBehaviour
{
    private static GameController instance;
    public static GameController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GameObject.Find("World").GetComponent<GameController>();
            }
            return instance;
        }
    }

    public static bool haveCinnamare
    {
        get
        {
            // True only when the item resolves by name and the inventory holds at least one of it.
            return SOCollector.GetItemByName("Cinnamare", out ItemScriptableObject cinna) && Player.inventory.inventory.TryGetValue(cinna, out int count) && count > 0;
        }
    }

    public static bool gameStarted = false;
    public static bool inStartSeq = false;

    public bool debugMode = false;

    public static int floor = 0;

    public static UnityEvent levelEnded = new UnityEvent();
    public static UnityEvent levelStarted = new UnityEvent();
    public static UnityEvent levelLoaded = new UnityEvent();

    

    public static bool loaded = false;

    static List<string> deathmessages = new List<string>()
    {
        "Ouch!  What the hay... ",
        ":numver: ",
        "L + no mares + no health left + ",
        "You see snowpity at the end of the tunnel... ",
    };

    static string skipMessage = "You begin your quest for cinnamare.";

    static List<string> startMessages = new List<string>()
    {
        "You seek cinnamare, a rare spice you need for your newest type of tea.",
        "It can only be found in distant, dangerous parts of the Peaks of Peril,",
        "Which shouldn't be a problem for you, right?  You are a Kirin, after all.",
    };

    public static void StartGame(bool loading)
    {
        // levelEnded fires first so that objects from any current level are cleared before loading
        // or resetting.
        levelEnded.Invoke();

        InfoUI.messagesAllowed = true;

        bool levelRestored = false;
        bool canLoadMap = true;
        Player.inventory.Clear();
        Player.equipment.Clear();
        if (loading)
        {
            // Load reports whether the saved map can be used, and levelRestored says whether a
            // level in progress came back.
            canLoadMap = SaveHandler.Load(out levelRestored);
            loaded = levelRestored;
            InfoUI.instance.floorText.text = $"Area {floor}";
        }
        if(!loading || !canLoadMap)
        {
            floor = 0;
            // A load that failed part way may have filled the inventory or equipment.
            Player.inventory.Clear();
            Player.equipment.Clear();
            Player.player.VitalityStacks = 0;
            Player.player.FlameStacks = 0;
            foreach (StatusEffect effect in Player.player.effects)
            {
                // Each removal runs a frame later, after this loop over effects has finished.
                Auxiliary.Invoke(() => { effect.RemoveEffect(Player.player); });
            }
            Player.player.Life = Player.player.maxLife;
            Player.player.Kirinity = 10;
            TurnController.GameTime = 0;
            InfoUI.TimePassed = 0;
            InfoUI.drank = InfoUI.brewed = InfoUI.defeated = 0;
            Player.player.localGameTime = TurnController.GameTime;
            NextLevel();
        }

        // A usable save with no stored level starts a fresh area on the saved floor with full
        // life. A stored level is announced through levelLoaded. A new game or failed load,
        // already given a level above, plays the intro.
        if (loading && canLoadMap && !levelRestored)
        {
            Player.player.Life = Player.player.maxLife;
            Player.player.Kirinity = 10;
            NextLevel();
            InfoUI.Message("You resume your quest.", true);
            gameStarted = true;
        }
        else if (loading && canLoadMap)
        {
            levelLoaded.Invoke();
            InfoUI.Message("You resume your quest.", true);
            gameStarted = true;
            loaded = false;
        }
        else
        {
            Instance.StartCoroutine(StartMessages());
        }
    }

    static IEnumerator StartMessages()
    {
        inStartSeq = true;
        for(int i = 0; i < startMessages.Count; i++)
        {
            InfoUI.Message(startMessages[i] + " [Enter]", true);
            // The extra frame keeps the Enter press that advanced one line from being read again
            // for the next line.
            yield return new WaitUntil(() => Keyboard.current.enterKey.wasPressedThisFrame);
            yield return null;
        }
        InfoUI.Message(skipMessage, true);
        inStartSeq = false;
        gameStarted = true;
    }


    public static void NextLevel()
    {
        InfoUI.instance.floorText.text = $"Area {floor}";
        levelStarted.Invoke();
    }
    public static void ExitLevel(bool death = false)
    {
        if (death)
        {
            levelEnded.Invoke();
            InfoUI.ClearMessageLog();
            foreach(StatusEffect effect in Player.player.effects)
            {
                Auxiliary.Invoke(() => { effect.RemoveEffect(Player.player); }); 
            }
        }
        else if(floor == 10)
        {
            // Area 10 ends the run: the save is deleted, the start menu shows a load button only
            // if a save still exists, and the floor resets.
            InfoUI.ClearMessageLog();
            SaveHandler.DeleteSave(false);
            UIManager.Toggle(StartMenu.Instance.startMenu, true, true);
            UIManager.Toggle(StartMenu.Instance.loadButton, true, SaveHandler.CanLoad());
            floor = 0;
            levelEnded.Invoke();
        }
        else
        {
            InfoUI.ClearMessageLog();
            InfoUI.Message("You continue to the next area.", false);
            // The floor advances and is saved before levelEnded, and levelEnded fires before
            // NextLevel, so old objects are cleared before the new area starts.
            floor++;
            SaveHandler.Save(true, true);
            levelEnded.Invoke();
            NextLevel();
        }
    }

    public static void GameOver()
    {
        // The int Range excludes the count, so any death message can be picked; messages are
        // switched off after this final one.
        InfoUI.Message(deathmessages[Random.Range(0, deathmessages.Count)] + "Game over!  [Enter] to return to menu.", true);
        InfoUI.messagesAllowed = false;
        gameStarted = false;
    }
}
