using System.Diagnostics;
using System.Text;
using System.Text.Json;
using DwSyncUi;

namespace DwSyncCore;

/// <summary>
/// Runs DwBinderBuild.exe for every job on binders and drawings. Action commands stream their
/// output lines to the log and return the exit code; query commands print one JSON document on
/// stdout (camelCase) and their log lines on stderr.
/// </summary>
public sealed class ToolRunner(AppSettings config, RunState run)
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public Task<BinderStatus?> StatusAsync(string binder, Action<string> log) => Query<BinderStatus>(log, "status", binder);
    public Task<KeepState?> KeepStateAsync(string binder) => Query<KeepState>(_ => { }, "keep-state", binder);
    public Task<List<LayoutRow>?> LayoutsAsync(string dwg, Action<string> log) => Query<List<LayoutRow>>(log, "layouts", dwg);

    public Task<int> CreateBinderAsync(string outPath, List<(string Dwg, IReadOnlyList<string> Layouts)> dwgs, Action<string> log) =>
        Action(log, false, ["create", outPath, .. dwgs.SelectMany(d => new[] { "--add", d.Dwg, string.Join("|", d.Layouts) })]);

    public Task<int> UpdateAsync(string binder, bool force, Action<string> log, bool keepBak, bool allowShrink,
        IReadOnlyList<int>? docs, IReadOnlyList<string>? excludeDwgs)
    {
        var args = new List<string> { "update", binder };
        if (force) args.Add("--force");
        if (allowShrink) args.Add("--allow-shrink");
        if (docs is { Count: > 0 }) args.AddRange(["--docs", string.Join(",", docs)]);
        foreach (var x in excludeDwgs ?? []) args.AddRange(["--exclude", x]);
        return Action(log, keepBak, args);
    }

    public Task<int> UpdateDocAsync(string binder, int index, Action<string> log, bool keepBak) =>
        Action(log, keepBak, ["update-doc", binder, $"{index}"]);
    public Task<int> RestoreAsync(string binder, Action<string> log) => Action(log, false, ["restore", binder]);
    public Task<int> PageNumRemoveAsync(string binder, Action<string> log) => Action(log, false, ["pagenum-remove", binder]);

    public Task<int> PageNumAsync(string binder, PgnConfig c, Action<string> log) =>
        Action(log, false, ["pagenum", binder, "--format", c.Format, "--start-page", $"{c.StartPage}", "--start-num", $"{c.StartNum}",
            "--size", $"{c.SizePt}", "--bold", c.Bold ? "true" : "false", "--pos", c.Pos, "--font", c.Font]);

    public Task<int> PgnAlignAsync(string binder, int page, Action<string> log) => Action(log, false, ["pgn-align", binder, $"{page}"]);
    public Task<int> RelinkAsync(string binder, int index, string dwg, Action<string> log) =>
        Action(log, false, ["relink", binder, $"{index}", dwg]);

    public Task<int> RenameAsync(string binder, int index, string name, Action<string> log, bool keepBak) =>
        Action(log, keepBak, ["rename", binder, $"{index}", name]);
    public Task<int> RotateAsync(string binder, int index, int degrees, Action<string> log, bool keepBak) =>
        Action(log, keepBak, ["rotate", binder, $"{index}", $"{degrees}"]);
    public Task<int> RemoveAsync(string binder, int index, Action<string> log, bool keepBak) =>
        Action(log, keepBak, ["remove", binder, $"{index}"]);
    public Task<int> AddAsync(string binder, string dwg, IReadOnlyList<string> layouts, Action<string> log, bool keepBak) =>
        Action(log, keepBak, ["add", binder, dwg, string.Join("|", layouts)]);
    public Task<int> OrderAsync(string binder, IEnumerable<int> order, Action<string> log, bool keepBak) =>
        Action(log, keepBak, ["order", binder, string.Join(",", order)]);
    public Task<int> PathModeAsync(string binder, string mode, IEnumerable<int> docs, Action<string> log, bool keepBak) =>
        Action(log, keepBak, ["pathmode", binder, mode, string.Join(",", docs)]);

    public Task<DiffResult?> PreviewAsync(string binder, int index, Action<string> log) => Query<DiffResult>(log, "preview", binder, $"{index}");
    public Task<DiffResult?> KeepCompareAsync(string binder, Action<string> log) => Query<DiffResult>(log, "keep-compare", binder);
    public Task<int> KeepRestoreAsync(string binder, Action<string> log) => Action(log, false, ["keep-restore", binder]);
    public Task<int> KeepAcceptAsync(string binder, Action<string> log) => Action(log, false, ["keep-accept", binder]);

    public Task<MetaList?> MetaAsync(string binder, Action<string> log) => Query<MetaList>(log, "meta", binder);
    public Task<List<TitleRow>?> TitlesAsync(string binder, Action<string> log) => Query<List<TitleRow>>(log, "titles", binder);

    /// <summary>changes maps a page number to that page's MetaChange as JSON.</summary>
    public async Task<MetaList?> SetMetaAsync(string binder, Dictionary<string, string> changes, bool record, Action<string> log,
        string? label, string? projectName, string? scaleFormat, string? foundProject)
    {
        var set = new MetaChangeSet(changes.Values.Select(c => JsonSerializer.Deserialize<MetaChange>(c, Json)!).ToArray(),
            label, projectName, scaleFormat, foundProject);
        var file = Path.Combine(Path.GetTempPath(), $"dwsync-meta-{Guid.NewGuid():N}.json");
        await File.WriteAllTextAsync(file, JsonSerializer.Serialize(set, Json));
        try { return await Query<MetaList>(log, record ? ["meta-set", binder, file, "--record"] : ["meta-set", binder, file]); }
        finally { File.Delete(file); }
    }

    public async Task<bool> MetaUndoAsync(string binder, Action<string> log) => await Action(log, false, ["meta-undo", binder]) == 0;

    /// <summary>Writes the 目録 table beside the binder; returns its path.</summary>
    public async Task<string?> CatalogAsync(string binder, Action<string> log) =>
        (await RunAsync(log, false, ["catalog", binder], true)) is (0, { } o) && o.Trim().Length > 0 ? o.Trim() : null;

    private async Task<T?> Query<T>(Action<string> log, params string[] args) where T : class
    {
        var (code, stdout) = await RunAsync(log, false, args, true);
        if (code != 0 || string.IsNullOrWhiteSpace(stdout)) return null;
        try { return JsonSerializer.Deserialize<T>(stdout, Json); }
        catch (JsonException e) { log($"✘ 結果を読めません: {e.Message}"); return null; }
    }

    private async Task<int> Action(Action<string> log, bool keepBak, IEnumerable<string> args) =>
        (await RunAsync(log, keepBak, args, false)).Code;

    private async Task<(int Code, string? Stdout)> RunAsync(Action<string> log, bool keepBak, IEnumerable<string> args, bool query)
    {
        var psi = new ProcessStartInfo(config.BinderBuildPath)
        {
            RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8,
        };
        foreach (var a in args) psi.ArgumentList.Add(a);
        foreach (var a in new[] { "--accore", config.AccoreConsole, "--capture", config.CapturePath, "--filedia", config.RestoreFileDia })
            psi.ArgumentList.Add(a);
        if (config.PlottersFolder.Length > 0) { psi.ArgumentList.Add("--plotters"); psi.ArgumentList.Add(config.PlottersFolder); }
        if (config.PlotStylesFolder.Length > 0) { psi.ArgumentList.Add("--styles"); psi.ArgumentList.Add(config.PlotStylesFolder); }
        if (keepBak) psi.ArgumentList.Add("--keep-bak");
        if (run.CancelFile is { } cancel) { psi.ArgumentList.Add("--cancel"); psi.ArgumentList.Add(cancel); }

        using var p = new Process { StartInfo = psi };
        var stdout = new StringBuilder();
        p.OutputDataReceived += (_, e) => { if (e.Data == null) return; if (query) stdout.AppendLine(e.Data); else log(e.Data); };
        p.ErrorDataReceived += (_, e) => { if (e.Data != null) log(e.Data); };
        try { p.Start(); }
        catch (Exception e)
        {
            log($"✘ DwBinderBuild を起動できません（{config.BinderBuildPath}）: {e.Message}");
            return (-1, null);
        }
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        await p.WaitForExitAsync();
        return (p.ExitCode, stdout.ToString());
    }
}
