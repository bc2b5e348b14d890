/*
 * Turns keyboard and mouse input into player actions each frame: moving, using the six numbered
 * skills, opening the potion UI, moving the cursor highlighter and showing hover tooltips. Update
 * polls these only when CanInput holds or a skill is waiting for a target. While a skill waits for
 * a target, move keys and clicks write into Player.player.input and clear waitingForInput instead
 * of acting. OnWait, OnPickup, OnMapView, OnEscape and OnClick are not called from Update; the
 * only exception is OnClick, which calls OnPickup and OnWait when the player's own cell is
 * clicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.Tilemaps;

public class InputController : MonoBehaviour
{
    Player player;
    /// <summary>
    /// Each MoveKey pairs a direction index into MoveKey.directions with the keys bound to it.
    /// </summary>
    [SerializeField] List<MoveKey> moveKeys;
    /// <summary>
    /// Entry i fires Player.kirinAbilities[i]; CheckNumInputs reads exactly six entries.
    /// </summary>
    List<Key> numSkillInputs = new List<Key> { Key.Digit1, Key.Digit2, Key.Digit3, Key.Digit4, Key.Digit5, Key.Digit6 };

    [SerializeField] GridObject highlighter;
    /// <summary>
    /// True only when no UI or escape menu is open, no animation plays, the player is alive, the
    /// start sequence is over, the game has started and it is the player's turn.
    /// </summary>
    public static bool CanInput { get { return !InUI && !Player.inAnimation && Player.player.Alive 
                && !GameController.inStartSeq && GameController.gameStarted 
                && TurnController.isPlayerTurn && !EscapeMenu.AnyMenuActive(); } }
    public static bool InUI { get { return UIManager.InUI; } }

    void Start()
    {
        player = Player.player;
    }

    void Update()
    {
        // Input is also polled while a skill waits for a target, even if CanInput is false.
        if (CanInput || Player.player.waitingForInput)
        {
            CheckMoveInputs();
            CheckMouseLocation();
            CheckNumInputs();
            // debug
            if (GameController.Instance.debugMode && Keyboard.current[Key.N].wasPressedThisFrame)
            {
                GameController.ExitLevel(false);
            }
            if (Keyboard.current[Key.T].wasPressedThisFrame && Player.equipment.ContainsValue(Equipment.Kind.HeatedTeapot))
            {
                PotionUI.Enable();
            }
        }
        // Tooltips are checked every frame outside the input gate, so hovering still works in
        // menus and after death.
        CheckTooltip();
        if (!Player.player.Alive && Keyboard.current.enterKey.wasPressedThisFrame)
        {
            StartMenu.Instance.ReturnToStartMenu();
        }
    }

    bool CheckAnyInput()
    {
        return Keyboard.current.anyKey.wasPressedThisFrame;
    }

    void CheckMoveInputs()
    {
        foreach (MoveKey m in moveKeys)
            foreach (Key k in m.keys)
                if (Keyboard.current[k].wasPressedThisFrame)
                {
                    // Any held Shift swallows the press. Left Shift falls through to the return
                    // below, and right Shift returns at once. Only the first pressed bound key is
                    // handled each frame.
                    if (!Keyboard.current[Key.LeftShift].isPressed)
                    {
                        if (Keyboard.current[Key.RightShift].isPressed) return;
                        if (Player.player.waitingForInput)
                        {
                            // A move key answers a target prompt with the adjacent cell and marks
                            // it as a direction. KirinSkill.TargetFromInput then extends that cell
                            // out to the skill's range.
                            Player.player.input = Player.player.GridLocation + MoveKey.directions[m.direction];
                            Player.player.inputIsDirection = true;
                            Player.player.waitingForInput = false;
                            return;
                        }
                        player.MoveTo(MoveKey.directions[m.direction], true);
                        
                    }
                    return;
                }
    }

    void CheckNumInputs()
    {
        if (Player.player.waitingForInput) return;
        for (int i = 0; i < 6; i++)
            if (Keyboard.current[numSkillInputs[i]].wasPressedThisFrame)
                Player.player.UseSkill(Player.kirinAbilities[i], Player.player.GridLocation);
    }

    void OnWait()
    {
        if (!CanInput || Player.player.waitingForInput) return;
        TurnController.AdvancePlayerTurn(Player.PlayerTurnTime);
    }

    /// <summary>
    /// Equipment goes through Player.PickupEquipment and everything else into Player.inventory.
    /// Then each item leaves the grid and is destroyed.
    /// </summary>
    void OnPickup()
    {
        if (!CanInput || Player.player.waitingForInput) return;
        List<Item> items = ObjectManager.ItemsAtLocation(player.GridLocation);
        for(int i = items.Count-1; i >= 0; i--)
        {
            if (items[i].item.category == ItemScriptableObject.Category.Equip)
                Player.PickupEquipment(items[i].item as Equipment);
            else
                Player.inventory.AddItem(items[i].item);
            items[i].OnPickup();
        }
    }

    void OnMapView()
    {
        if (Player.player.waitingForInput || Player.inAnimation) return;
        // Closing the map camera works even inside UI, but opening it needs InUI to be false. Both
        // are blocked while targeting or animating.
        if (UIManager.Instance.mapCamera.gameObject.activeSelf)
        {
            UIManager.Instance.mapCamera.gameObject.SetActive(false);
        }
        else if (!InUI)
        {
            UIManager.Instance.mapCamera.gameObject.SetActive(true);
        }
    }

    void OnEscape()
    {
        if (Player.player.waitingForInput)
        {
            // Escape during target selection cancels it: input becomes null, the prompt message is
            // blanked and UIManager.Escape is not called.
            Player.player.input = null;
            Player.player.waitingForInput = false;
            InfoUI.Message("", true);
        }
        else UIManager.Escape();
    }

    void OnClick(InputValue raw)
    {
        // Acts only when the read value equals 1 and CanInput holds, so unlike Update, click
        // targeting also needs CanInput. The cursor cell comes from the origin of the camera ray
        // through the mouse.
        if(raw.Get<float>() == 1 && CanInput)
        {
            Ray ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
            Vector3Int cursorLocation = Auxiliary.V3(ray.origin);
            // A target click must land in Player.visibleTiles. Any other click while waiting falls
            // through to the normal handling below.
            if (Player.player.waitingForInput && Player.visibleTiles.Contains(cursorLocation))
            {
                Player.player.input = cursorLocation;
                Player.player.inputIsDirection = false;
                Player.player.waitingForInput = false;
                return;
            }
            if (cursorLocation == Player.player.GridLocation)
            {
                OnPickup();
                OnWait();
            } else if (MapController.IsVisible(cursorLocation) && GridObject.Linf(cursorLocation, Player.player.GridLocation) <= 7)
            {
                // A visible cell at most 7 away by GridObject.Linf is not walked to as a path.
                // MoveTo receives the offset passed through Auxiliary.Normalize instead of the
                // clicked cell.
                Player.player.MoveTo(Auxiliary.Normalize(cursorLocation - Player.player.GridLocation), true);
            }
        }
    }

    void CheckMouseLocation()
    {
        Ray ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
        Vector3Int cursorLocation = Auxiliary.V3(ray.origin);
        highlighter.GridLocation = cursorLocation;
    }

    /// <summary>
    /// Checks hover regions in priority order and stops at the first match. The order is: the herb
    /// container, the open potion UI, then, once the game has started, the life display, the kirin
    /// display and the six skill buttons in the info panel. Every other position hides the tooltip.
    /// </summary>
    void CheckTooltip()
    {
        Vector2 mousePos = Mouse.current.position.ReadValue();
        if (RectTransformUtility.RectangleContainsScreenPoint(InventoryUI.Instance.herbContainer, mousePos))
        {
            InventoryUI.CheckForTooltip(mousePos);
            return;
        }
        if (PotionUI.Active)
        {
            PotionUI.CheckForTooltips(mousePos);
            return;
        }
        if (GameController.gameStarted)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(InfoUI.life, mousePos))
            {
                InfoUI.SetTooltip(true);
                return;
            }
            if (RectTransformUtility.RectangleContainsScreenPoint(InfoUI.kirin, mousePos))
            {
                InfoUI.SetTooltip(false);
                return;
            }
            else if (RectTransformUtility.RectangleContainsScreenPoint(InfoUI.instance.panel, mousePos))
            {
                for (int i = 0; i < 6; i++)
                {
                    // Button i shows the description of Player.kirinAbilities[i], the same index
                    // the number keys use.
                    if (RectTransformUtility.RectangleContainsScreenPoint(InfoUI.instance.kirinBarButtons[i].rectTransform, mousePos))
                    {
                        Tooltip.Activate(true);
                        Tooltip.Set(Player.kirinAbilities[i].tooltipDescription);
                        return;
                    }
                }
                Tooltip.Activate(false);
            }
            else Tooltip.Activate(false);
        }
        else Tooltip.Activate(false);
    }
}
