using Xunit;

// The programs keep their settings in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
