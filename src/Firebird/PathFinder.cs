/*
 * Pathfinding contract: FindPath turns start and end grid points into a list of positions. A debug
 * event reports from and to coordinates, node type and costs.
 */
using Talmevik;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    internal interface IPathFinder
    {
        event PathFinderDebugHandler PathFinderDebug;
        List<Vector2> FindPath(Point start, Point end);
    }

    /// <summary>
    /// Each value is a separate bit, so node states can be combined.
    /// </summary>
    public enum PathFinderNodeType
    {
        Start = 1,
        End = 2,
        Open = 4,
        Close = 8,
        Current = 16,
        Path = 32
    }

    public delegate void PathFinderDebugHandler(int fromX, int fromY, int x, int y, PathFinderNodeType type, int totalCost, int cost);
}
