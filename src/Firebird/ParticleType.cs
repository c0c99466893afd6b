/*
 * Names every particle effect the game can trigger; Tera's shards use TeraSpecial and its block
 * uses VitreusShield.
 */
using Firebird;

namespace Firebird
{
    enum ParticleType
    {
        FieryExplosion,
        IcyExplosion,
        ShadowExplosion,
        ElectricExplosion,
        FireTrail,
        IceTrail,
        ShadowTrail,
        NoxShield,
        CaleoShield,
        VitreusShield,
        SmokePoof,
        TeraSpecial,
        PlayerHealthDecrease,
        YellowWhiteStars,
        NoxSelect,
        CaleoSelect,
        VitSelect,
    }
}
