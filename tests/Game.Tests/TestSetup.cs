// The engine stand-in and the game keep static state (scenes, CController, NetworkManager): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
