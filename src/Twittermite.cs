using System.Collections.Generic;
using UnityEngine;

public class Twittermite : Enemy {
    static int turnsBetweenLightning = 4;
    public Twittermite otherInPair;
    public Pair pair;

    public static Pair SpawnPair(Vector3Int position) {
        Enemy mite1;
        if (MobManager.SpawnEnemy(position, Kind.Twittermites, out mite1)) {
            Enemy mite2;
            // The partner must spawn within 4 tiles. If it cannot, the first mite is removed and
            // destroyed and null is returned.
            if (MobManager.SpawnNPCInRange(position, Kind.Twittermites, 4, true, out mite2)) {
                return new Pair(mite1 as Twittermite, mite2 as Twittermite);
            } else {
                MobManager.RemoveEnemyAt(position, true);
                Destroy(mite1.gameObject);
            }
        }
        return null;
    }

    public override void TakeDamage(float damage, bool DOT = false, string msg = "none", Vector3Int? source = null) {
        if (!IsPlayer && msg != "none") {
            InfoUI.Message(msg + string.Format(" ({0})", damage), false);
        }
        // Damage is split evenly between the two mites. For example, a 10-damage hit takes 5 from
        // each.
        Life -= damage / 2;
        otherInPair.Life -= damage / 2;
    }
    public override void MoveTo(Vector3Int direction, bool useTurn = true) {
        // A mite won't move more than 8 tiles (L1) from its partner; it steps back towards the
        // partner instead.
        if (L1(GridLocation + direction, otherInPair.GridLocation) > 8) {
            direction = otherInPair.GridLocation - GridLocation;
            direction = Auxiliary.AvailableTowards(direction, d => MapController.IsWalkable(d + GridLocation));
        }
        base.MoveTo(direction, true);
    }
    public override void OnPlayerTurnFinished() {
        base.OnPlayerTurnFinished();
        // Lightning fires only when more than 4 time units have passed since the last strike and
        // the mites can see both the target and each other.
        if (TurnController.GameTime > pair.lastLightningTime + turnsBetweenLightning && CanSeeTarget
            && MapController.IsVisible(GridLocation, otherInPair.GridLocation)) {
            pair.Lightning();
        }
        // Life is averaged every turn, so any healing or damage that bypassed TakeDamage is still
        // shared.
        pair.AverageLife();
    }
    protected override void Approach(Vector3Int goal) {
        // The shared pair logic moves both mites, so each mite's Approach moves the pair again.
        pair.GetMoveDirection();
    }
    protected override void Die() {
        // Pair.Die sets the dead flag before killing the partner, which stops the two Die calls
        // from recursing.
        if (!pair.dead) {
            pair.Die(this);
        }
        base.Die();
    }

    public class Pair {
        public Twittermite mite1;
        Twittermite mite2;
        public float lastLightningTime;
        public Lightning lightning;
        public Vector3Int direction1;
        public Vector3Int direction2;
        public float directionTime;
        public bool dead;

        public Pair(Twittermite m1, Twittermite m2) {
            mite1 = m1; mite2 = m2;
            mite1.otherInPair = m2;
            mite1.pair = this;
            mite2.otherInPair = m1;
            mite2.pair = this;
            lightning = new Lightning();
        }
        public void Lightning() {
            lastLightningTime = TurnController.GameTime;
            lightning.PerformSkill(mite1.GridLocation, mite2);
            mite1.StartCoroutine(mite1.Animate(lightning, mite1.GridLocation));
        }
        public void GetMoveDirection() {
            directionTime = TurnController.GameTime;
            List<Vector3Int> lineAdjPath = MapController.TileLine(mite1.GridLocation, mite2.GridLocation);
            Vector3Int mitePerp = mite1.GridLocation - mite2.GridLocation;
            Vector3Int m1ToPlayer = mite1.GridLocation - Player.player.GridLocation;
            Vector3Int m2ToPlayer = mite2.GridLocation - Player.player.GridLocation;
            if (lineAdjPath.Exists(loc => loc == Player.player.GridLocation)) {
            // If a mouse is between a twittermite and the player, the twittermites will target the mouse closest
            // to them *and* the player.  That way, even if the other twittermite moves closer to the player it will
            // not attack the player.
                int playerDist = L1(mite1, Player.player) - L1(mite2, Player.player);
                int miteDist = L1(mite1, mite2);
                if (playerDist == 0 || miteDist < 8) {
                    direction1 = Auxiliary.Normalize(m1ToPlayer);
                    direction2 = Auxiliary.Normalize(m2ToPlayer);
                } else if (playerDist > 0) {
                    direction1 = Auxiliary.Normalize(m1ToPlayer);
                    direction2 = Auxiliary.Normalize(m1ToPlayer);
                } else {
                    direction1 = Auxiliary.Normalize(m2ToPlayer);
                    direction2 = Auxiliary.Normalize(m2ToPlayer);
                }
            } else if (Vector3.Dot(m1ToPlayer, m2ToPlayer) > 0) {
            // If the player is behind two mice, the twittermites will simply run away from the player.  Any mouse
            // that's in the way will be caught by the twittermite that has its back to that mouse.
                direction1 = -Auxiliary.Normalize(m1ToPlayer);
                direction2 = -Auxiliary.Normalize(m2ToPlayer);
            } else {
            // If the player is off to the side, then the twittermites will try to move as close together as possible
            // in a line that is perpendicular to the shortest segment between them.
                Vector3 perp = Vector3.Project(m1ToPlayer, mitePerp) - m1ToPlayer;  // vector from player to mitePerp
                perp.Normalize();
                direction1 = Auxiliary.Normalize(perp);
                direction2 = Auxiliary.Normalize(perp);
            }
            Vector3Int newLoc1 = mite1.GridLocation + direction1;
            Vector3Int newLoc2 = mite2.GridLocation + direction2;
            // When the next positions are within 2 tiles, each mite is pushed away from the other.
            if (L1(newLoc1, newLoc2) <= 2) {
            // This prevents twittermites from accidentally falling behind each other.  It might break in some cases
            // but I can't find them if they exist.
                direction1 += newLoc1 - newLoc2;
                direction2 += newLoc2 - newLoc1;
            }
            direction1 = Auxiliary.AvailableTowards(direction1, d => MapController.IsWalkableAndEmpty(d + mite1.GridLocation));
            direction2 = Auxiliary.AvailableTowards(direction2, d => MapController.IsWalkableAndEmpty(d + mite2.GridLocation));
            // The move order is random, so neither mite always gets first pick of a contested
            // tile.
            if (Random.Range(0f, 1f) < .5f) {
                mite1.MoveTo(direction1); mite2.MoveTo(direction2);
            } else {
                mite2.MoveTo(direction2); mite1.MoveTo(direction1);
            }
        }
        public void AverageLife() {
            float avgLife = (mite1.Life + mite2.Life) / 2f;
            mite1.Life = avgLife; mite2.Life = avgLife;
        }
        public void Die(Twittermite source) {
        // Some enemies (Ursa) will kill twittermites that the player cannot see, resulting in the logical error of
        // the other twittermite continuing to follow the player through walls.  So, we need this shared "dead" flag.
            if (!dead) {
                dead = true;
                if (source == mite1) {
                    mite2.Die();
                } else {
                    mite1.Die();
                }
            }
        }
    }
}
