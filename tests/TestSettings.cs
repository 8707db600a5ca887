using Xunit;

// The apps' services are process-wide (SimpleIoc.Default, the service locator, the Foundation manager,
// GeminiDevice's protocol): test classes run one after another so that none sees another's registrations.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
