/*
 * Keeps one player's match counters. Round wins, kills, deaths and shots fired are plain totals.
 * Kills and hits suffered are kept per opponent, in four-slot arrays indexed by the opponent's
 * PlayerIndex cast to int.
 */
using Microsoft.Xna.Framework;

namespace Firebird {
    class CharacterStats {     
        /*--CONSTRUCTOR--*/
        public CharacterStats(PlayerIndex playerIndex) {
            this.playerIndex = playerIndex;

            ShotsFired = 0;
            RoundsWon = 0;
            deaths = 0;
            kills = 0;
            hits = 0;

            // There is one slot per PlayerIndex value, since One through Four cast to 0 through 3.
            // getKillsBy, getHitsBy and addHit index these arrays directly with the cast value.
            KilledBy = new int[4];
            for (int i = 0; i < 4; i++) {
                KilledBy[i] = 0;
            }

            hitBy = new int[4];
            for (int i = 0; i < 4; i++) {
                hitBy[i] = 0;
            }
        }

        /*--PUBLIC FUNCTIONS--*/
        public void addKill() {
            kills++;
        }

        public int getHitsBy(PlayerIndex attacker) {
            return hitBy[(int)attacker];
        }

        public void addHit(PlayerIndex attacker) {
            hitBy[(int)attacker]++;
        }

        public int getKillsBy(PlayerIndex killer) {
            return KilledBy[(int)killer];
        }

        public void winRound() {
            this.RoundsWon++;
        }

        public int roundsWon() {
            return RoundsWon;
        }

        public void fireShot() {
            ShotsFired++;
        }

        public void addDeath() {
            this.deaths++;
        }

        public string getResults(GameType gt) {
            // Puts a leading newline before round wins, kills and deaths, each on its own line.
            // With 2 wins, 5 kills and 1 death this gives "\n2\n5\n1".
            return "\n" + RoundsWon + "\n" + kills + "\n" + deaths;
        }

        /*--MEMBER VARIABLES--*/
        int ShotsFired;
        int RoundsWon;

        public int[] KilledBy;
        public int[] hitBy;

        PlayerIndex playerIndex;

        int deaths;
        public int kills;
        public int hits;
    }
}
