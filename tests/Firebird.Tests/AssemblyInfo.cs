using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Xunit;

// The game keeps its state in static classes (Config, Controls, Game1), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class GLLibrary
{
    // Each test starts a game of its own. SDL unloads libGL when a game's window closes, while MonoGame
    // keeps the GL entry points it found first, so the library is held loaded for the whole run.
    [ModuleInitializer]
    internal static void Hold()
    {
        IntPtr handle;
        NativeLibrary.TryLoad("libGL.so.1", out handle);
    }
}
