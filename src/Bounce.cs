/*
 * Bounce moves the player several tiles to a chosen tile and then stabs each enemy adjacent to the
 * landing tile. PerformSkill sets the range from boost and silence, resolves the target, and
 * rejects bad landing tiles before rolling success. On success it moves the player, attacks the
 * neighbours and then hands off to the base skill.
 */
using UnityEngine;

public class Bounce : KirinSkill
{
    public Bounce()
    {
        skillName = "Bounce";
        tooltipDescription = "Use some very bouncy mushrooms to jump several tiles.";
        kirin = true;
        cost = -10f;
        threshold = 45f;
        failRate = 1f;
        attackRange = 4;
        requireDirectionInput = true;
    }

    public override void PerformSkill(Vector3Int target, Mob source)
    {
        // The range is 4, or 6 when kirin-boosted. The next line sets it to 3 whenever silenced,
        // so silence overrides the boost.
        attackRange = 4 + (Player.KirinBoosted ? 2 : 0);
        attackRange = Player.Silenced ? 3 : attackRange;
        target = TargetFromInput(target, v => MapController.GetTileAt(v, MapController.Layer.Terrain).blocksVision, true, v => { });

        // This check runs before CheckSuccess, so a bad landing tile aborts without a success
        // roll. The player's own tile, which would be a zero move, is rejected here too.
        if (Player.player.GridLocation == target || MobManager.NPCAtLocation<NPC>(target, out _) 
            || MapController.GetTileAt(target, MapController.Layer.Terrain).interactable)
        {
            InfoUI.Message("You can't jump there.", true);
            Player.skillUseAborted = true;
            return;
        }

        if (!CheckSuccess()) return;

        InfoUI.Message("You spring to your target.", false);
        // MoveTo takes an offset, not an absolute tile, so the current location is subtracted.
        Player.player.MoveTo(target - Player.player.GridLocation, false);

        bool stabExtraMsg = false;

        //attack enemies around the landing spot
        foreach (Vector3Int pos in Auxiliary.AdjacentTiles(target))
        {
            if (MobManager.NPCAtLocation<Enemy>(pos, out Enemy enemy))
            {
                // The flag makes the landing message appear only once, however many enemies are
                // hit.
                if (!stabExtraMsg)
                    InfoUI.Message("You attack adjacent enemies as you land!", false);
                stabExtraMsg = true;

                // Melee damage is rolled separately for each adjacent enemy.
                int d = Player.player.MeleeDamage(0, 0);

                enemy.TakeDamage(d, false, "You stab the " + enemy.mobName + " with your horn.");
            }
        }

        base.PerformSkill(target, source);
    }
}
