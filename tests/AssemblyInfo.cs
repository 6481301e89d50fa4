using Xunit;

// The program keeps its state in static classes (Setting, CoreDB, the services), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
