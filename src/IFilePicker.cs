namespace DwSyncUi;

/// <summary>
/// Native Windows file dialogs.
/// </summary>
public interface IFilePicker
{
    /// <summary>Pick an existing .xbd binder. Returns null on cancel.</summary>
    Task<string?> PickBinderAsync();

    /// <summary>Pick one or more .dwg files (multi-select). Empty array on cancel.</summary>
    Task<string[]> PickDwgsAsync();

    /// <summary>Pick any single existing file with a custom filter
    /// (e.g. "CSV files (*.csv)|*.csv"). Null on cancel.</summary>
    Task<string?> PickFileAsync(string title, string filter);

    /// <summary>Save dialog for a .xbd binder.</summary>
    Task<string?> PickSaveBinderAsync();

    /// <summary>Save dialog for a .csv evidence file.</summary>
    Task<string?> PickSaveEvidenceAsync(string defaultName);

    /// <summary>Yes/No confirmation dialog. Returns true on Yes.</summary>
    Task<bool> ConfirmAsync(string message);
}
