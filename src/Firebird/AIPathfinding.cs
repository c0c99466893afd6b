/*
 * Builds a blocked/empty byte grid from the player-collidable platforms and answers A* path
 * requests on thread-pool workers, with three independent request slots. GenerateGrid collects the
 * platforms and sizes a grid that holds them. It centres the grid on them through xOffset and
 * yOffset, marks each platform's cells as blocked and builds the shared PathFinderFast, so it must
 * run before any GetPath call. GetPath never waits: when a slot's last job has finished it swaps
 * that slot's two path buffers, stores start and end in grid coordinates and queues
 * PathfinderThreadTask, which writes its result into PreviousPath. Grid coordinates are world
 * coordinates minus the offsets, and GetWorldXPos and GetWorldYPos undo that.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Firebird
{
    class AIPathfinding
    {
        /// <summary>
        /// World-to-grid shift for columns, set by GenerateGrid; grid column = (int)worldX -
        /// xOffset.
        /// </summary>
        private int xOffset;
        private int yOffset;
        /// <summary>
        /// Static, so every instance shares the grid built by the most recent GenerateGrid call.
        /// </summary>
        private static byte[,] grid;
        private static PathFinderFast pathFinder;

        #region Multithreaded Pathfinding
        /// <summary>
        /// State for one request slot, shared between the game thread that calls GetPath and the
        /// pool worker that fills it; the volatile fields make the worker's writes visible to the
        /// caller.
        /// </summary>
        private class PathfindingThreadInfo
        {
            public volatile List<Vector2> CurrentPath;
            public volatile List<Vector2> PreviousPath;
            public Point Source;
            public Point Destination;
            /// <summary>
            /// Starts true so the first GetPath call on a slot launches a search.
            /// </summary>
            public volatile bool Finished = true;

            public PathfindingThreadInfo()
            {
                CurrentPath = new List<Vector2>();
                PreviousPath = new List<Vector2>();
            }
        }
        /// <summary>
        /// Three slots, so the index passed to GetPath must be 0, 1 or 2.
        /// </summary>
        private static PathfindingThreadInfo[] threads = new PathfindingThreadInfo[3];
        #endregion

        static AIPathfinding()
        {
            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = new PathfindingThreadInfo();
            }
        }

        public void GenerateGrid(List<Platform> levelElements)
        {
            List<int> rows = new List<int>(), cols = new List<int>();
            PriorityQueueB<PlatformCollider> pq = new PriorityQueueB<PlatformCollider>(); // Sort our platforms by y-position in descending order

            foreach (Platform p in levelElements)
            {
                if (p.PlayerCollidable)
                {
                    pq.Push(p.Collider);
                    cols.Add((int)p.Collider.Position.X);
                    rows.Add((int)p.Collider.Position.Y);
                }
            }

            // Draining the queue fills the array in pop order; every later pass only reads this
            // array.
            PlatformCollider[] platList = new PlatformCollider[pq.Count];
            int ind = 0;
            while (pq.Count > 0)
            {
                platList[ind] = pq.Pop();
                ind++;
            }

            // Widest row, counting each platform whose Y equals the row plus one border cell; two
            // platforms at Y 10 with widths 4 and 6 give 1+4 + 1+6 = 12.
            int maxWidth = 0;
            foreach (int row in rows)
            {
                int width = GetWidthOfRow(row, platList);
                if (width > maxWidth)
                    maxWidth = width;
            }

            // Tallest column, counted the same way by X position and height.
            int maxHeight = 0;
            foreach (int col in cols)
            {
                int height = GetHeightOfCol(col, platList);
                if (height > maxHeight)
                    maxHeight = height;
            }

            // The platforms' outer edges, with the border cell around each, wherever the level lies
            int left = int.MaxValue, right = int.MinValue, bottom = int.MaxValue, top = int.MinValue;
            foreach (PlatformCollider p in platList)
            {
                // A platform at X 10 with width 5 has a half-width of ceil(2.5) = 3, so it pushes
                // left down to 10 - 3 - 1 = 6 and right up to 14.
                left = Math.Min(left, (int)p.Position.X - (int)Math.Ceiling(p.Width / 2.0) - 1);
                right = Math.Max(right, (int)p.Position.X + (int)Math.Ceiling(p.Width / 2.0) + 1);
                bottom = Math.Min(bottom, (int)p.Position.Y - (int)Math.Ceiling(p.Height / 2.0) - 1);
                top = Math.Max(top, (int)p.Position.Y + (int)Math.Ceiling(p.Height / 2.0) + 1);
            }

            // Pad the grid size to the nearest next power of two to be efficient enough for the A* Search
            // (we don't want to hit non-power-of-two rows/column addressing issues)
            maxWidth = PathFinderHelper.RoundUpToPowerOfTwo(Math.Max(maxWidth, right - left)) * 2;
            // Height gets the same treatment: the larger of the column total and the outer span,
            // rounded up to a power of two, then doubled.
            maxHeight = PathFinderHelper.RoundUpToPowerOfTwo(Math.Max(maxHeight, top - bottom)) * 2;

            // The grid is centred on the platforms
            this.xOffset = (left + right) / 2 - maxWidth / 2;
            // With left 6, right 14 and maxWidth 64, xOffset is 10 - 32 = -22, so world x 10 lands
            // in grid column 32, the middle.
            this.yOffset = (bottom + top) / 2 - maxHeight / 2;
            // Each call replaces the grid outright; nothing from an earlier level carries over.
            grid = new byte[maxWidth, maxHeight];

            // Set grid to all walkable
            for (int i = 0; i < maxWidth; i++)
            {
                for (int j = 0; j < maxHeight; j++)
                {
                    grid[i, j] = PathFinderHelper.EMPTY_TILE;
                }
            }

            foreach (PlatformCollider p in platList)
            {
                Vector2 pos = p.Position;
                // Half sizes round up and the loops below run from -half to +half inclusive, so a
                // platform 5 wide blocks 2*3+1 = 7 columns around its centre.
                int halfWidth = (int)Math.Ceiling(p.Width / 2.0);
                int halfHeight = (int)Math.Ceiling(p.Height / 2.0);

                int x = GetGridXPos(pos);
                int y = GetGridYPos(pos);

                // Mark all spaces taken up by the platform as unwalkable
                for (int i = -halfWidth; i <= halfWidth; i++)
                {
                    for (int j = -halfHeight; j <= halfHeight; j++)
                    {
                        // The doubled, centred grid size keeps these indices inside the array.
                        grid[x + i, y + j] = PathFinderHelper.BLOCKED_TILE;
                    }
                }
            }

            // Built only after all platforms are marked, so the finder sees the finished grid.
            pathFinder = new PathFinderFast(grid);
        }

        /// <summary>
        /// Matches platforms by exact equality of their float Y with the integer row, sums 1 +
        /// Width for each match and rounds the total up.
        /// </summary>
        int GetWidthOfRow(int row, PlatformCollider[] orderedPlatformColliders)
        {
            float width = 0;
            foreach (PlatformCollider p in orderedPlatformColliders)
            {
                if (p.Position.Y == row)
                    width += 1 + p.Width;   // Add 1 for the border region around each platform
            }
            return (int)Math.Ceiling(width);
        }

        int GetHeightOfCol(int col, PlatformCollider[] orderedPlatformColliders)
        {
            float height = 0;
            foreach (PlatformCollider p in orderedPlatformColliders)
            {
                if (p.Position.X == col)
                    height += 1 + p.Height;   // Add 1 for the border region around each platform
            }
            return (int)Math.Ceiling(height);
        }


        /// <summary>
        /// Returns straight away with the newest completed path for the slot, which is empty on the
        /// first call because both buffers start empty.
        /// </summary>
        public List<Vector2> GetPath(Vector2 startPos, Vector2 endPos, int index)
        {
            PathfindingThreadInfo thread = threads[index];

            // While the slot's job is still running, the call just returns the last path; requests
            // made meanwhile are dropped, not queued.
            if (thread.Finished)
            {
                // The worker left its result in PreviousPath, so the swap moves it to CurrentPath,
                // and the old list becomes the next write target.
                List<Vector2> temp = thread.CurrentPath;
                thread.CurrentPath = thread.PreviousPath;
                thread.PreviousPath = temp;

                thread.Source = new Point(GetGridXPos(startPos), GetGridYPos(startPos));
                thread.Destination = new Point(GetGridXPos(endPos), GetGridYPos(endPos));
                
                // Cleared before queueing, so the worker's final Finished = true cannot be
                // overwritten after it runs.
                thread.Finished = false;

                ThreadPool.QueueUserWorkItem(PathfinderThreadTask, index);
            }

            // Callers may receive a list the worker later replaces in the slot; the reference
            // returned here is not modified by GetPath.
            return thread.CurrentPath;
        }

        private int GetGridXPos(Vector2 pos)
        {
            // The int cast truncates toward zero, so world x 10.7 maps from 10.
            return (int)pos.X - xOffset;
        }

        public int GetWorldXPos(int x)
        {
            return x + xOffset;
        }

        private int GetGridYPos(Vector2 pos)
        {
            return (int)pos.Y - yOffset;
        }

        public int GetWorldYPos(int y)
        {
            return y + yOffset;
        }

        /// <summary>
        /// Runs on a thread-pool thread; the boxed slot index picks which slot to read and fill.
        /// </summary>
        static void PathfinderThreadTask(Object threadContext)
        {
            int index = (int)threadContext;
            PathfindingThreadInfo thread = threads[index];

            // The path is stored before Finished is set, so GetPath only swaps once the new list
            // is in place.
            thread.PreviousPath = pathFinder.FindPath(thread.Source, thread.Destination);
            thread.Finished = true;
        }
    }
}
