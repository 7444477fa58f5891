using Xunit;

// The engine stand-in and the logger hold process-wide state: the tests run one at a time, the
// shared cabinet's first.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Program.Tests.CabinetFirstOrderer", "Program.Tests")]
