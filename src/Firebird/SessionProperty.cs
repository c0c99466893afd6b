/*
 * Keys for session settings: map number, round count and password flag.
 */
namespace Firebird
{
    enum SessionProperty
    {
        MapNum,
        NumberOfRounds,
        Passworded,
    }
}
