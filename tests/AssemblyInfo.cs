// The game keeps its state in statics (repositories, the party, the shared random generator): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
