/*
 * Light kinds; each Tera shard carries a Point light.
 */
using Microsoft.Xna.Framework;

namespace Firebird
{
    public enum LightType
    {
        Point,
        Directional,
    }
}
