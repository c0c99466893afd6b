using Xunit;

// The game keeps its state in static classes (Config, Controls, Game1), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
