// The engine stand-in keeps one scene for the process, as Unity does: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
