/*
 * Names the game modes a match can use.
 */
namespace Firebird
{
    public enum GameType
    {
        Deathmatch,
        TimeAttack,
        Survival,
    }
}
