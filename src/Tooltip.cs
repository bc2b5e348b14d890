using TMPro;
using UnityEngine;

/// <summary>
/// The one tooltip panel, shown while the mouse rests on something with a description.
/// </summary>
public class Tooltip : MonoBehaviour
{
    private static Tooltip instance;
    static Tooltip Instance
    {
        get
        {
            if (instance == null) { instance = GameObject.Find("Canvas").GetComponent<Tooltip>(); }
            return instance;
        }
    }

    [SerializeField] GameObject panel;
    [SerializeField] TextMeshProUGUI text;

    public static void Activate(bool active) { Instance.panel.SetActive(active); }

    public static void Set(string s) { Instance.text.text = s; }
}
