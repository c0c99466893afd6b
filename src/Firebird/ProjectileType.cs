/*
 * Projectile kinds; Tera's constructor sets its own kind to Tera.
 */
using Microsoft.Xna.Framework.Input;

namespace Firebird
{
    enum ProjectileType
    {
        Caleo,
        Nox,
        Vitreus,
        Tera,
        Explosion
    }
}
