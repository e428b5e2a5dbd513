using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// Tests that change the core's process-wide state (config folder, language, current user,
    /// loaded licence) run alone, not beside other tests.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class CoreSettingsCollection
    {
        public const string Name = "core settings";
    }
}
