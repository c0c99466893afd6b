using System.Collections.Generic;
using Firebird;
using Microsoft.Xna.Framework;
using Xunit;

public class PathFinderTests
{
    // 8 x 6 cells of open space split by a blocked row at y = 3 with one gap at x = 6.
    private static byte[,] GridWithGap(bool gapOpen)
    {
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
        List<Vector2> path = new PathFinderFast(grid).FindPath(new Point(1, 1), new Point(1, 5));

        Assert.Equal(new Vector2(1, 5), path[0]);
        Assert.Equal(new Vector2(1, 1), path[path.Count - 1]);
        Assert.Contains(new Vector2(6, 3), path);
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
        Assert.Null(new PathFinderFast(GridWithGap(true)).FindPath(new Point(1, 1), new Point(2, 3)));
        Assert.Null(new PathFinderFast(GridWithGap(true)).FindPath(new Point(1, 1), new Point(1, 9)));
    }

    [Fact]
    public void FindPath_StartEqualToEnd_IsThatOneCell()
    {
        List<Vector2> path = new PathFinderFast(GridWithGap(true)).FindPath(new Point(2, 2), new Point(2, 2));

        Assert.Equal(new List<Vector2> { new Vector2(2, 2) }, path);
    }

    private class Item
    {
        public int Key;
    }

    [Fact]
    public void PriorityQueue_PopsInOrder_AndUpdateReordersAChangedItem()
    {
        PriorityQueueB<int> numbers = new PriorityQueueB<int>();
        foreach (int n in new[] { 5, 3, 9, 1, 7, 3 })
            numbers.Push(n);
        List<int> popped = new List<int>();
        while (numbers.Count > 0)
            popped.Add(numbers.Pop());
        Assert.Equal(new List<int> { 1, 3, 3, 5, 7, 9 }, popped);

        PriorityQueueB<Item> items = new PriorityQueueB<Item>(Comparer<Item>.Create((a, b) => a.Key.CompareTo(b.Key)));
        Item changed = new Item { Key = 8 };
        items.Push(new Item { Key = 2 });
        items.Push(new Item { Key = 4 });
        int index = items.Push(changed);
        changed.Key = 1;
        items.Update(index);
        Assert.Same(changed, items.Pop());
        Assert.Equal(2, items.Pop().Key);
    }
}
