/*
 * Mouse buttons a controls file line can bind, matched by name ignoring case.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Talmevik
{
    public enum MouseButton
    {
        LEFT, MIDDLE, RIGHT, X1, X2
    }
}
