/*
 * Holds one grid cell of a cost-based path search: its total, travelled and heuristic costs, its
 * grid coordinates, and the coordinates of the cell it was reached from.
 */
namespace Firebird
{
using Microsoft.Xna.Framework;

    public struct PathFinderNode
    {
        #region Variables Declaration
        public int F; // f = gone + heuristic
        public int G;
        public int H;  // H is the heuristic.
        public int X;
        public int Y;
        public int PX; // Parent
        public int PY;
        #endregion
        /// <summary>
        /// Only X and Y carry over into the vector; the costs and parent coordinates are dropped.
        /// </summary>
        public static explicit operator Vector2(PathFinderNode node)         {            return new Vector2(node.X, node.Y);        }
    }
}
