/*
 * Checks start-up pieces: the validator accepts only the factory fix's name, each string id
 * resolves in both the UI and invariant cultures, and the about view model shows the four-part
 * assembly version.
 */
using BaseFilterEngineFix;
using BaseFilterEngineFix.ViewModels;
using Xunit;

// The registry tests share the BFE key, and the telemetry test listens on a fixed address.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void OnlyTheFactorysFixIsValid()
    {
        Assert.True(FixValidator.IsFixValid(FixFactory.CreateFix().ShortName));
        Assert.False(FixValidator.IsFixValid("other"));
    }

    [Fact]
    public void EveryStringIdResolvesLocalizedAndNeutral()
    {
        var ids = new[] { "ToolNotSupported", "ValidationFailed", "BfeKeyAlreadyExistsMessage", "BfeKeyFailedBackupSuccessful",
            "BfeKeyFailedBackupFailed", "BfeKeyFailedNoBackup", "DefaultTitle", "FixDescription", "ApplyFixButtonText", "FixSucceeded",
            "FixSucceededKeySaved", "AboutLinkText", "EulaLinkText", "EulaUrl", "OkButtonText", "TelemetryUrl" };
        foreach (var id in ids)
        {
            // Both lookups must give text, so an id may not be missing from either the localized
            // or the neutral strings.
            Assert.False(string.IsNullOrEmpty(ResourceManager.GetResourceStringById(id, true)), id);
            Assert.False(string.IsNullOrEmpty(ResourceManager.GetResourceStringById(id, false)), id);
        }
    }

    [Fact]
    public void AboutShowsTheProgramsFourPartVersion()
    {
        Assert.Equal(typeof(AboutWindowVM).Assembly.GetName().Version.ToString(4), new AboutWindowVM().Version);
    }
}
