using Xunit;

// The parts read their settings from environment variables of the test process: run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
