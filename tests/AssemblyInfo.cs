using Xunit;

// The engine stand-in, the singletons and SessionInfo.serverId are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
