using Xunit;

// The app keeps its state in singletons, files and environment settings: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
