using System.Text.Json.Serialization;

namespace DwSyncCore;

/// <summary>The settings the user edits under ⚙ 詳細設定; stored by SettingsStore as settings.json.</summary>
public sealed class AppSettings
{
    public string BinderBuildPath { get; set; } = "";
    public string CapturePath { get; set; } = "";
    public string AccoreConsole { get; set; } = "";
    public string PlottersFolder { get; set; } = "";
    public string PlotStylesFolder { get; set; } = "";
    public string RestoreFileDia { get; set; } = "1";
    public List<string> WatchFolders { get; set; } = new();
    /// <summary>Address of the ad feed (JSON); blank means no ads and no update notice fetch.</summary>
    public string AdFeedUrl { get; set; } = "";
    /// <summary>Why settings.json could not be read; null when it was read (or did not exist). Not saved.</summary>
    [JsonIgnore] public string? LoadError { get; set; }
}

/// <summary>Per-circuit state of a cancellable run: the file whose existence tells the helper to stop.</summary>
public sealed class RunState
{
    public string? CancelFile { get; set; }
}

/// <summary>What the program was started with: the binder to open at start, if any.</summary>
public sealed class StartupState
{
    public string? BinderPath { get; init; }

    // The first argument that is not an option (an option without '=' takes the next argument as its value).
    public static StartupState FromArgs(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith('-')) return new StartupState { BinderPath = args[i] };
            if (!args[i].Contains('=')) i++;
        }
        return new StartupState();
    }
}
