using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Firebird
{
    /// <summary>
    /// A* search over a byte grid whose cells are PathFinderHelper.EMPTY_TILE or BLOCKED_TILE,
    /// moving in eight directions without cutting the corners of blocked cells.
    /// Each search keeps its own state, so several threads may search one grid at once.
    /// </summary>
    class PathFinderFast : IPathFinder
    {
        private const int StraightCost = 10;
        private const int DiagonalCost = 14;
        private static readonly sbyte[,] directions = { { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 }, { 1, 1 }, { 1, -1 }, { -1, 1 }, { -1, -1 } };

        private byte[,] grid;

        /// <summary>
        /// Declared for IPathFinder; searches do not raise it.
        /// </summary>
        public event PathFinderDebugHandler PathFinderDebug { add { } remove { } }

        /// <summary>
        /// Creates a pathfinder over the grid, indexed [x, y].
        /// </summary>
        public PathFinderFast(byte[,] grid)
        {
            this.grid = grid;
        }

        /// <summary>
        /// Finds a path between two grid cells. The list runs from the end back to the start
        /// (callers take positions from its back); it is null when there is no path.
        /// </summary>
        public List<Vector2> FindPath(Point start, Point end)
        {
            if (!IsEmpty(start.X, start.Y) || !IsEmpty(end.X, end.Y))
                return null;

            PathFinderNode[,] nodes = new PathFinderNode[grid.GetLength(0), grid.GetLength(1)];
            byte[,] state = new byte[grid.GetLength(0), grid.GetLength(1)];
            PriorityQueueB<PathFinderNode> open = new PriorityQueueB<PathFinderNode>(
                Comparer<PathFinderNode>.Create((a, b) => a.F != b.F ? a.F.CompareTo(b.F) : a.H.CompareTo(b.H)));

            PathFinderNode node = new PathFinderNode { X = start.X, Y = start.Y, PX = start.X, PY = start.Y };
            node.H = node.F = Heuristic(start.X, start.Y, end);
            nodes[start.X, start.Y] = node;
            state[start.X, start.Y] = (byte)PathFinderNodeType.Open;
            open.Push(node);

            while (open.Count > 0)
            {
                node = open.Pop();
                if (state[node.X, node.Y] == (byte)PathFinderNodeType.Close)
                    continue;
                state[node.X, node.Y] = (byte)PathFinderNodeType.Close;

                if (node.X == end.X && node.Y == end.Y)
                    return BuildPath(nodes, end);

                for (int d = 0; d < 8; d++)
                {
                    int x = node.X + directions[d, 0];
                    int y = node.Y + directions[d, 1];
                    if (!IsEmpty(x, y) || state[x, y] == (byte)PathFinderNodeType.Close)
                        continue;
                    bool diagonal = d >= 4;
                    if (diagonal && (!IsEmpty(x, node.Y) || !IsEmpty(node.X, y)))
                        continue;

                    int g = node.G + (diagonal ? DiagonalCost : StraightCost);
                    if (state[x, y] == (byte)PathFinderNodeType.Open && nodes[x, y].G <= g)
                        continue;

                    PathFinderNode next = new PathFinderNode { X = x, Y = y, PX = node.X, PY = node.Y, G = g };
                    next.H = Heuristic(x, y, end);
                    next.F = g + next.H;
                    nodes[x, y] = next;
                    state[x, y] = (byte)PathFinderNodeType.Open;
                    open.Push(next);
                }
            }
            return null;
        }

        private List<Vector2> BuildPath(PathFinderNode[,] nodes, Point end)
        {
            List<Vector2> path = new List<Vector2>();
            PathFinderNode node = nodes[end.X, end.Y];
            while (true)
            {
                path.Add((Vector2)node);
                if (node.X == node.PX && node.Y == node.PY)
                    return path;
                node = nodes[node.PX, node.PY];
            }
        }

        private bool IsEmpty(int x, int y)
        {
            return x >= 0 && y >= 0 && x < grid.GetLength(0) && y < grid.GetLength(1)
                && grid[x, y] == PathFinderHelper.EMPTY_TILE;
        }

        private int Heuristic(int x, int y, Point end)
        {
            int dx = Math.Abs(x - end.X);
            int dy = Math.Abs(y - end.Y);
            return DiagonalCost * Math.Min(dx, dy) + StraightCost * Math.Abs(dx - dy);
        }
    }
}
