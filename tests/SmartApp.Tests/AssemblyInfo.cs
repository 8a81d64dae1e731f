using Xunit;

// The program's registries (Singleton, LogProvider) are process-wide: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
