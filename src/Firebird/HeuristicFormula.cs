/*
 * Distance estimates a pathfinder can pick from, numbered upward from one.
 */
using Talmevik;
using Microsoft.Xna.Framework;

namespace Firebird
{
    public enum HeuristicFormula
    {
        Manhattan = 1,
        MaxDXDY = 2,
        DiagonalShortCut = 3,
        Euclidean = 4,
        EuclideanNoSQR = 5,
        Custom1 = 6
    }
}
