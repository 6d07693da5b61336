/*
 * Undoes or redoes a drawing's name and scale metadata: each method checks the caller's guard,
 * logs a heading, delegates to Runner and refreshes the meta panel if shown.
 */
using Microsoft.AspNetCore.Components;

namespace DwSyncUi;

public partial class SyncPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Path mode values; Abs matches the default PathMode of DocRow.
    /// </summary>
    private static class PathModes
    {
        public const string Abs = "abs";
        public const string Rel = "rel";
        public const string Same = "same";
    }

    private async Task<bool> MetaUndoAsync(string path, string label, int? preSave, Func<bool> canRun)
    {
        if (!canRun()) return false;
        AddLine("");
        AddLine($"■ 図面名・縮尺: 「{label}」を元に戻します");
        var ok = await Runner!.MetaUndoAsync(path, AddLine);
        // The panel is told only when shown, with preSave passed through.
        if (metaShown && metaPanel != null) await metaPanel.AfterBinderMetaChanged(ok, preSave);
        return ok;
    }

    private async Task<bool> MetaResetAsync(string path, string label, Dictionary<string, string> changes, Func<bool> canRun)
    {
        if (!canRun()) return false;
        var cat = DocCatalog;
        AddLine("");
        AddLine($"■ 図面名・縮尺: 「{label}」をやり直します");
        // Any non-null result from SetMetaAsync counts as a change.
        var changed = await Runner!.SetMetaAsync(path, changes, true, AddLine,
            label, cat.ProjectName, cat.ScaleFormat, cat.FoundProject) != null;
        if (changed) AddLine("✔ やり直しました");
        if (metaShown && metaPanel != null) await metaPanel.AfterBinderMetaChanged(changed, null);
        return changed;
    }
}
