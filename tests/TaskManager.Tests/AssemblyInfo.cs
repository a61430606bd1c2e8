using Xunit;

// The tests share one database and TMData's static recordCount, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
