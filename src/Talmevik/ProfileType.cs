/*
 * Four profiler modes: update and draw, each also in an ALL variant.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Talmevik
{
    /// <summary>
    /// Profiler drawing modes
    /// </summary>
    public enum ProfileType
    {
        UPDATE, DRAW, ALLUPDATE, ALLDRAW
    }
}
