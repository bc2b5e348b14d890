using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pause menu, opened with Escape, with the autosave and permadeath settings.
/// </summary>
public class EscapeMenu : MonoBehaviour
{
    private static EscapeMenu instance;
    public static EscapeMenu Instance
    {
        get
        {
            if (instance == null) { instance = GameObject.Find("Canvas").GetComponent<EscapeMenu>(); }
            return instance;
        }
    }

    public static bool permadeathActive, autosave = true;
    public GameObject menu;
    [SerializeField] Button autosaveButton, permadeathButton;
    [SerializeField] TextMeshProUGUI autosaveText, permadeathText;

    void Start()
    {
        autosaveButton.onClick.AddListener(() => autosave = !autosave);
        permadeathButton.onClick.AddListener(() => permadeathActive = !permadeathActive);
    }

    // Loading a save can change permadeath, so the labels follow the settings every frame.
    void Update()
    {
        autosaveText.text = "Autosave: " + (autosave ? "on" : "off");
        permadeathText.text = "Permadeath: " + (permadeathActive ? "on" : "off");
    }

    public static bool AnyMenuActive() { return Instance.menu.activeSelf; }
}
