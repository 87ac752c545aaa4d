using Xunit;

// The products' tests share servers, the isolated store and the trial files: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
