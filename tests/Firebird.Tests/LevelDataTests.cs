/*
 * Checks the level list that LevelSelectRectangleGrid builds in its static constructor. One test
 * checks the shipped names, lock flags, level files and song names. The other rewrites the list
 * file with a malformed line and expects a FormatException, then puts the shipped text back.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using Firebird.GameScreens.SelectionParts;
using Xunit;

public class LevelDataTests
{
    [Fact]
    public void UseLevels_ListsFiveShippedLevels_WithTheirSongs_AndLocksTheLastTwoInTrial()
    {
        Assert.Equal(new[] { "Race to the Top", "The Spire", "The Forge", "Library", "The Stronghold" }, LevelSelectRectangleGrid.MapNames);
        Assert.Equal(new[] { false, false, false, true, true }, LevelSelectRectangleGrid.Lock);
        foreach (string file in LevelSelectRectangleGrid.FileNames)
        {
            Assert.StartsWith("LevelData/", file);
            // The file path is also the assertion message, so a failure names the level file that
            // is missing from the test output folder.
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, file)), file);
            // The songs table is keyed by the level file path. The pattern allows letters only
            // after Music_, so a song stored with its ".mp3" extension, as the list file writes
            // it, would fail.
            Assert.Matches("^Audio/Music_[A-Za-z]+$", LevelSelectRectangleGrid.songs[file]);
        }
    }

    // The list is read once, by the static constructor, from a fixed path: the test swaps the file and
    // runs that constructor in a fresh copy of the game assembly.
    [Fact]
    public void UseLevels_LineWithTooFewFields_FailsWithFormatException()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "LevelData", "uselevels.txt");
        string shipped = File.ReadAllText(path);
        // A collectible load context loads the game assembly a second time, so the static
        // constructor runs again and reads the rewritten file; Unload releases that copy.
        AssemblyLoadContext context = new AssemblyLoadContext("uselevels", true);
        try
        {
            // The first line has four semicolon-separated fields, the second only two.
            File.WriteAllText(path, "RaceToTheTop.lvl;Music_RaceToTheTop.mp3;Race to the Top;false\nTheSpire.lvl;Music_TheSpire.mp3\n");
            Type grid = context.LoadFromAssemblyPath(typeof(LevelSelectRectangleGrid).Assembly.Location).GetType(typeof(LevelSelectRectangleGrid).FullName);

            // An exception thrown by a static constructor reaches the caller wrapped in
            // TypeInitializationException, so the FormatException is checked as its inner
            // exception.
            TypeInitializationException e = Assert.Throws<TypeInitializationException>(() => RuntimeHelpers.RunClassConstructor(grid.TypeHandle));
            Assert.IsType<FormatException>(e.InnerException);
        }
        finally
        {
            // The shipped list is restored in the finally block, so later tests read it even when
            // an assertion above has failed.
            File.WriteAllText(path, shipped);
            context.Unload();
        }
    }
}
