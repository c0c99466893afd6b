/*
 * The two gamepad sticks that a stickdirection controls line can name.
 */
namespace Talmevik
{
    public enum Stick { LEFT, RIGHT };
}
