/*
 * Byte-sized tags for network packets, each with a fixed explicit value.
 */
using Firebird;

namespace Firebird
{
    public enum PacketHeader : byte
    {
        PasswordAcceptance = 0,
        CharacterSelect = 1,
        Input = 2,
        LoadingState = 3,
        PlayerState = 4,
        ProjectileShot = 5,
        WorldState = 6,
        SpawnInfo = 7,
    }
}
