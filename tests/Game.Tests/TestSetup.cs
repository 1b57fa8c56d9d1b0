using Xunit;

// The game's singletons are static, so scenes are built one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
