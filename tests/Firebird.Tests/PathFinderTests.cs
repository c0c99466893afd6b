/*
 * Checks a grid path search and the world-space pathfinding built on it. The first three tests run
 * PathFinderFast on a small byte grid whose wall row may have a single gap. They check that a path
 * runs from the end back to the start in one-cell steps over empty cells, and that a blocked,
 * walled or off-grid target gives null. The last test turns Farseer bodies into platforms and lets
 * AIPathfinding rasterize them. It then polls GetPath until the worker delivers a path, maps both
 * ends back to world coordinates and checks how colliders order by Y.
 */
using System.Collections.Generic;
using System.Threading;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Firebird;
using Microsoft.Xna.Framework;
using Xunit;

public class PathFinderTests
{
    // 8 x 6 cells of open space split by a blocked row at y = 3 with one gap at x = 6.
    private static byte[,] GridWithGap(bool gapOpen)
    {
        // Indexed [x, y], so the grid is 8 cells wide and 6 tall, and a y of 9 falls outside it.
        byte[,] grid = new byte[8, 6];
        for (int x = 0; x < 8; x++)
            for (int y = 0; y < 6; y++)
                grid[x, y] = (y == 3 && (x != 6 || !gapOpen)) ? (byte)PathFinderHelper.BLOCKED_TILE : (byte)PathFinderHelper.EMPTY_TILE;
        return grid;
    }

    [Fact]
    public void FindPath_GoesThroughTheGap_FromEndBackToStart()
    {
        byte[,] grid = GridWithGap(true);
        // The start (1, 1) is below the wall and the end (1, 5) is above it, so every valid path
        // must pass through the gap at (6, 3).
        List<Vector2> path = new PathFinderFast(grid).FindPath(new Point(1, 1), new Point(1, 5));

        // The returned list is ordered end first and start last.
        Assert.Equal(new Vector2(1, 5), path[0]);
        Assert.Equal(new Vector2(1, 1), path[path.Count - 1]);
        Assert.Contains(new Vector2(6, 3), path);
        // Each step may change X and Y by at most one, so diagonal moves pass. Every cell after
        // path[0] must be empty.
        for (int i = 1; i < path.Count; i++)
        {
            Assert.True(System.Math.Abs(path[i].X - path[i - 1].X) <= 1 && System.Math.Abs(path[i].Y - path[i - 1].Y) <= 1);
            Assert.Equal(PathFinderHelper.EMPTY_TILE, grid[(int)path[i].X, (int)path[i].Y]);
        }
    }

    [Fact]
    public void FindPath_IsNullWhenBlockedOrOutsideTheGrid()
    {
        Assert.Null(new PathFinderFast(GridWithGap(false)).FindPath(new Point(1, 1), new Point(1, 5)));
        // The target (2, 3) is itself a wall cell.
        Assert.Null(new PathFinderFast(GridWithGap(true)).FindPath(new Point(1, 1), new Point(2, 3)));
        // y = 9 is beyond the 6 rows.
        Assert.Null(new PathFinderFast(GridWithGap(true)).FindPath(new Point(1, 1), new Point(1, 9)));
    }

    [Fact]
    public void FindPath_StartEqualToEnd_IsThatOneCell()
    {
        List<Vector2> path = new PathFinderFast(GridWithGap(true)).FindPath(new Point(2, 2), new Point(2, 2));

        Assert.Equal(new List<Vector2> { new Vector2(2, 2) }, path);
    }

    // A ledge inside the four walls PlatformManager puts around a 26 x 16 map, wherever the map lies.
    [Theory]
    [InlineData(0, 0)]
    [InlineData(500, -300)]
    public void AIPathfinding_GivesAPathFromTheFloorOntoALedge(float mapX, float mapY)
    {
        World world = new World(Vector2.Zero);
        List<Platform> platforms = new List<Platform>();
        // Each Vector4 is centre X, centre Y, width, height. The side walls' inner faces sit at x
        // = ±26 and the top and bottom walls' at y = ±16. The ledge's top is at y = -6.
        foreach (Vector4 box in new[] { new Vector4(-31, 0, 10, 32), new Vector4(31, 0, 10, 32), new Vector4(0, 21, 52, 10), new Vector4(0, -21, 52, 10), new Vector4(0, -6.5f, 12, 1) })
        {
            Platform platform = new Platform((GModel)null);
            // CreateRectangle takes half extents, hence the halved width and height.
            Fixture fixture = BodyFactory.CreateBody(world).CreateFixture(new PolygonShape(PolygonTools.CreateRectangle(box.Z / 2, box.W / 2), 1));
            platform.Collider = new PlatformCollider(fixture, platform, box.Z, box.W);
            // Every box is shifted by the map offset, so the second case checks grid generation
            // away from the origin.
            platform.Collider.Position = new Vector2(box.X + mapX, box.Y + mapY);
            platforms.Add(platform);
        }
        AIPathfinding pathfinding = new AIPathfinding();
        pathfinding.GenerateGrid(platforms);

        // A search runs on a worker: a later call hands over what the first one started.
        Vector2 from = new Vector2(-20 + mapX, -14 + mapY), to = new Vector2(mapX, -4 + mapY);
        List<Vector2> path = pathfinding.GetPath(from, to, 0);
        // Polls at most 200 times, 10 ms apart, about two seconds. If no path arrives, path[0]
        // below throws and the test fails.
        for (int i = 0; i < 200 && (path == null || path.Count == 0); i++)
        {
            Thread.Sleep(10);
            path = pathfinding.GetPath(from, to, 0);
        }

        // Path entries are grid cells, and GetWorldXPos/GetWorldYPos turn them back into world
        // units, compared here after truncation to int.
        Assert.Equal(new Point((int)to.X, (int)to.Y), new Point(pathfinding.GetWorldXPos((int)path[0].X), pathfinding.GetWorldYPos((int)path[0].Y)));
        Vector2 start = path[path.Count - 1];
        Assert.Equal(new Point((int)from.X, (int)from.Y), new Point(pathfinding.GetWorldXPos((int)start.X), pathfinding.GetWorldYPos((int)start.Y)));

        // The grid sorts platforms by descending Y, even a fraction apart.
        platforms[4].Collider.Position = platforms[2].Collider.Position - new Vector2(0, 0.4f);
        // A negative result means the collider with the larger Y sorts first.
        Assert.True(platforms[2].Collider.CompareTo(platforms[4].Collider) < 0);
        Assert.True(platforms[4].Collider.CompareTo(platforms[2].Collider) > 0);
    }
}
