/*
 * Eight compass directions in clockwise order from N, used by stick bindings.
 */
using Microsoft.Xna.Framework;

namespace Talmevik
{
    public enum Direction
    {
        N,
        NE,
        E,
        SE,
        S,
        SW,
        W,
        NW
    }
}
