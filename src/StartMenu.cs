using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu shown at launch and after a run: a new game with one of the three ponies, or the
/// saved game when there is one.
/// </summary>
public class StartMenu : MonoBehaviour
{
    private static StartMenu instance;
    public static StartMenu Instance
    {
        get
        {
            if (instance == null) { instance = GameObject.Find("Canvas").GetComponent<StartMenu>(); }
            return instance;
        }
    }

    public GameObject startMenu, loadButton;
    // In the order of Player.Pony: Autumn, Brownie, Forest Fall.
    [SerializeField] Button[] ponyButtons;

    void Start()
    {
        for (int i = 0; i < ponyButtons.Length; i++)
        {
            Player.Pony pony = (Player.Pony)i;
            ponyButtons[i].onClick.AddListener(() => { Player.player.SetPony(pony); Begin(false); });
        }
        loadButton.GetComponent<Button>().onClick.AddListener(() => Begin(true));
        Show();
    }

    void Begin(bool loading)
    {
        UIManager.Toggle(startMenu, false, false);
        GameController.StartGame(loading);
    }

    void Show()
    {
        UIManager.Toggle(startMenu, true, true);
        UIManager.Toggle(loadButton, true, SaveHandler.CanLoad());
    }

    /// <summary>
    /// After death: closes any open UI, ends the run and brings the menu back.
    /// </summary>
    public void ReturnToStartMenu()
    {
        if (UIManager.InUI) UIManager.Escape();
        GameController.ExitLevel(true);
        Show();
    }
}
