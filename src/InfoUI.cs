using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's panel: message log, floor, life and kirin bars, vitality and flame stacks, the
/// player's effects, the six skill buttons, and the exit and end dialogs.
/// </summary>
public class InfoUI : MonoBehaviour
{
    private static InfoUI _instance;
    public static InfoUI instance
    {
        get
        {
            if (_instance == null) { _instance = GameObject.Find("Canvas").GetComponent<InfoUI>(); }
            return _instance;
        }
    }

    public TextMeshProUGUI floorText;
    public RectTransform panel;
    public Image[] kirinBarButtons;
    [SerializeField] Image lifeBar, kirinBar;
    [SerializeField] TextMeshProUGUI log, lifeText, kirinText, vitalityText, flameText, effectText, endText;
    [SerializeField] GameObject exitDialog, endDialog;
    [SerializeField] Button exitYes, exitNo, endContinue;

    public static RectTransform life { get { return instance.lifeBar.rectTransform; } }
    public static RectTransform kirin { get { return instance.kirinBar.rectTransform; } }

    public static bool messagesAllowed = true;
    /// <summary>
    /// Seconds of play in this run.
    /// </summary>
    public static float TimePassed;
    public static int drank, brewed, defeated;
    static List<string> lines = new List<string>();

    void Start()
    {
        exitYes.onClick.AddListener(() => { UIManager.Toggle(exitDialog, false, false); GameController.ExitLevel(); });
        exitNo.onClick.AddListener(() => UIManager.Toggle(exitDialog, false, false));
        endContinue.onClick.AddListener(() => { UIManager.Toggle(endDialog, false, false); GameController.ExitLevel(); });
        for (int i = 0; i < 6; i++)
        {
            int k = i;
            kirinBarButtons[i].GetComponent<Button>().onClick.AddListener(() =>
            {
                if (InputController.CanInput && !Player.player.waitingForInput) Player.player.UseSkill(Player.kirinAbilities[k], Player.player.GridLocation);
            });
        }
    }

    void Update()
    {
        if (GameController.gameStarted) TimePassed += Time.deltaTime;
    }

    /// <summary>
    /// Adds a line to the log, or with replace overwrites the newest line. An empty newest line
    /// (a cleared prompt) is always overwritten. The log keeps the last 8 lines.
    /// </summary>
    public static void Message(string msg, bool replace = false)
    {
        if (!messagesAllowed) return;
        if (lines.Count > 0 && (replace || lines[lines.Count - 1] == "")) lines[lines.Count - 1] = msg;
        else lines.Add(msg);
        if (lines.Count > 8) lines.RemoveAt(0);
        instance.log.text = string.Join("\n", lines);
    }

    public static void ClearMessageLog()
    {
        lines.Clear();
        instance.log.text = "";
    }

    public static void SetLifeBar()
    {
        Player p = Player.player;
        instance.lifeBar.fillAmount = p.Life / p.maxLife;
        instance.lifeText.text = $"Life {Mathf.Max(p.Life, 0):0}/{p.maxLife:0}";
    }

    /// <summary>
    /// Sets the kirin bar and the skill buttons, each with its skill's name and, when it may fail
    /// at the current kirinity, its chance to fail.
    /// </summary>
    public static void SetKirinBar()
    {
        float k = Player.player.Kirinity;
        instance.kirinBar.fillAmount = k / 100;
        instance.kirinText.text = $"Kirinity {k:0}";
        for (int i = 0; i < 6; i++)
        {
            KirinSkill skill = Player.kirinAbilities[i];
            float fail = Mathf.Min(skill.FailChance(), 100);
            instance.kirinBarButtons[i].GetComponentInChildren<TextMeshProUGUI>().text =
                $"{i + 1} {skill.skillName}" + (fail > 0 ? $" ({fail:0}% fail)" : "");
        }
    }

    public static void InitKirinBar() { SetKirinBar(); }

    public static void UpdateVitalityText()
    {
        instance.vitalityText.text = $"Vitality {Player.player.VitalityStacks}";
        SetLifeBar();
    }

    public static void UpdateFlameStacks()
    {
        instance.flameText.text = $"Flames {Player.player.FlameStacks}";
    }

    /// <summary>
    /// Lists the player's effects in their colours, with the turns left of those that run out.
    /// </summary>
    public static void UpdateEffectList()
    {
        instance.effectText.text = string.Join("\n", Player.player.effects.Select(e =>
            $"<color=#{Hex(e.statusColor.r)}{Hex(e.statusColor.g)}{Hex(e.statusColor.b)}>{e.statusName}</color>"
            + (e.indefiniteDuration ? "" : $" {e.TurnsLeft(Player.player)}")));
    }

    static string Hex(float f) { return ((int)(f * 255)).ToString("X2"); }

    public static void AddEffect(StatusEffect effect) { Auxiliary.Invoke(UpdateEffectList); }

    public static void RemoveEffect(StatusEffect effect) { UpdateEffectList(); }

    public static void SetTooltip(bool life)
    {
        Player p = Player.player;
        Tooltip.Activate(true);
        Tooltip.Set(life ? $"Life {Mathf.Max(p.Life, 0):0}/{p.maxLife:0}\nRefilled at the start of each area."
            : $"Kirinity {p.Kirinity:0}/100\nHigh kirinity makes kirin skills fail and fire skills succeed; above 80 you may catch fire.");
    }

    public static void OpenExitDialog()
    {
        UIManager.Toggle(instance.exitDialog, true, true);
    }

    /// <summary>
    /// The run's figures, then on to the start menu through GameController.ExitLevel.
    /// </summary>
    public static void GameEndDialog()
    {
        instance.endText.text = "You made it home with the cinnamare!\n"
            + $"Time: {(int)TimePassed / 60}:{(int)TimePassed % 60:00}\nDefeated: {defeated}\nBrewed: {brewed}\nDrank: {drank}";
        UIManager.Toggle(instance.endDialog, true, true);
    }
}
