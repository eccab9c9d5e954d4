using Xunit;

// The game keeps its state in singletons and statics, as Unity does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
