/// <summary>
/// A skill that can be used again only once cooldown game time has passed since lastUsed.
/// </summary>
public class CooldownSkill : Skill
{
    public float cooldown;
    // Far enough in the past that a new skill is ready at once.
    public float lastUsed = -100;

    public bool OffCooldown()
    {
        return TurnController.GameTime > lastUsed + cooldown;
    }
}
