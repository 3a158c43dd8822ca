using GameLauncher.Models.Patcher;

// The fixture changes process-wide environment (data and temp folders), so no test may run beside it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameLauncher.Tests.Foundation;

/// <summary>
/// Points the per-user data folder and the temp folder at a scratch directory, so the
/// foundation tests never touch the real profile. Tests in this collection share static state.
/// </summary>
public sealed class FoundationFixture : IDisposable
{
    private readonly string? _oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string? _oldTemp = Environment.GetEnvironmentVariable("TMPDIR");
    public string Scratch { get; } = Path.Combine(Path.GetTempPath(), "gl-found-" + Guid.NewGuid().ToString("N"));

    public FoundationFixture()
    {
        Directory.CreateDirectory(Scratch);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Scratch, "data"));
        Environment.SetEnvironmentVariable("TMPDIR", Path.Combine(Scratch, "tmp") + "/");
        Directory.CreateDirectory(Path.Combine(Scratch, "tmp"));
    }

    /// <summary>
    /// Gives the test its own launcher id, hence its own data root.
    /// </summary>
    public static void UseLauncherId(long id) => LauncherSettings.SetOverride("LauncherId", id.ToString());

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldData);
        Environment.SetEnvironmentVariable("TMPDIR", _oldTemp);
        LauncherSettings.SetOverride("LauncherId", null);
        try { Directory.Delete(Scratch, true); } catch { }
    }
}

[CollectionDefinition("Foundation")]
public class FoundationCollection : ICollectionFixture<FoundationFixture> { }
