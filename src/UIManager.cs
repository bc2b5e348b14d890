using UnityEngine;

/// <summary>
/// Knows whether a UI is open (which blocks the player's input) and which one Escape closes.
/// </summary>
public class UIManager : MonoBehaviour
{
    private static UIManager instance;
    public static UIManager Instance
    {
        get
        {
            if (instance == null) { instance = GameObject.Find("Canvas").GetComponent<UIManager>(); }
            return instance;
        }
    }

    public Camera mapCamera;
    public static bool InUI;
    static GameObject open;

    /// <summary>
    /// Shows or hides obj and sets whether the player is in a UI. The last UI shown this way is
    /// the one Escape closes.
    /// </summary>
    public static void Toggle(GameObject obj, bool inUI, bool active)
    {
        obj.SetActive(active);
        InUI = inUI;
        open = inUI && active ? obj : null;
    }

    /// <summary>
    /// Closes the open UI, else opens the escape menu. The start menu stays until a game begins.
    /// </summary>
    public static void Escape()
    {
        if (StartMenu.Instance.startMenu.activeSelf) return;
        if (open != null) Toggle(open, false, false);
        else Toggle(EscapeMenu.Instance.menu, true, true);
    }
}
