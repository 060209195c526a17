using Xunit;

// The core keeps its state in statics (data store, notification center) and reads the
// TALDERO_SERVER setting from the process environment, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
