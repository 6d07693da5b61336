/*
 * Runs the binder sync actions and the settings panel for the page. Most actions follow one
 * pattern: set busy, render, await a ToolRunner call that writes its output to AddLine or
 * UpdateLine, log a result line from the exit code, then clear busy and call CheckStatus in
 * finally. RunUpdate first replays queued edits through ApplyPendingCore in a fixed order
 * (renames, path modes, rotations, removals, additions, order) and only then runs the update
 * itself. AddLine moves each output line onto the renderer and passes it to NoteLayoutWarning,
 * which fills layoutWarnings by document index. SkippedDocs, AllChangedSkipped and the ignore
 * actions read that map.
 */
using System.Text.RegularExpressions;
using DwSyncCore;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DwSyncUi;

public partial class SyncPage : ComponentBase, IDisposable
{
    /// <summary>
    /// These services are filled in by component injection before lifecycle methods run, so the
    /// null! initialisers are never read.
    /// </summary>
    [Inject] private AppSettings Config { get; set; } = null!;
    [Inject] private ToolRunner Runner { get; set; } = null!;
    [Inject] private IClipboard Clip { get; set; } = null!;
    [Inject] private IFilePicker Picker { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private RunState Run { get; set; } = null!;
    [Inject] private StartupState Startup { get; set; } = null!;

    /// <summary>
    /// True only when status is loaded, at least one document has State "変更", and every such
    /// document has an ignorable warning. For example, changed documents 2 and 5 with an ignorable
    /// warning only for 2 give false; no changed documents also give false.
    /// </summary>
    private bool AllChangedSkipped
    {
        get
        {
            if (status == null) return false;
            var changed = status.Docs.Where(d => d.State == "変更").ToList();
            return changed.Count > 0 && changed.All(d => SkippedDocs.Contains(d.Index));
        }

    }
    /// <summary>
    /// Rebuilt from layoutWarnings on every read: it keeps only entries whose CanIgnore is set, in
    /// ascending index order.
    /// </summary>
    private List<int> SkippedDocs =>
        layoutWarnings.Where(kv => kv.Value.CanIgnore).Select(kv => kv.Key).OrderBy(i => i).ToList();

    private async Task IgnoreAllAndUpdate()
    {
        if (busy) return;
        // Read once, so the list shown in the dialog is the same list passed to RunUpdate, even if
        // AddLine changes layoutWarnings while the dialog is open.
        var docs = SkippedDocs;
        if (docs.Count == 0) return;
        string list = string.Join("\n", docs.Select(i => $"　文書{i}「{DocName(i)}」"));
        bool ok = await Picker.ConfirmAsync(
            $"次の文書を、注意を無視して更新します。\n\n{list}\n\n" +
            "図面から無くなったレイアウトのページと、そのページに付いていた注釈（付箋・メモなど）は無くなります。" +
            "残るレイアウトの注釈は引き継ぎます。\n\n" +
            "更新前の状態には［更新前に戻す］で戻せます。\n\n続けますか？");
        if (!ok) return;
        // allowShrink lets the update drop layouts that have vanished, and docs limits it to the
        // listed documents.
        await RunUpdate(allowShrink: true, docs: docs);
    }

    /// <summary>
    /// Returns an empty string when status is not loaded or has no row with that index.
    /// </summary>
    private string DocName(int index) =>
        status?.Docs.FirstOrDefault(x => x.Index == index) is { } d
            ? PendingName(d) : "";

    // ─────── 同期 ───────

    private async Task RunUpdate(bool allowShrink = false,
        IReadOnlyList<int>? docs = null, IReadOnlyList<string>? excludeDwgs = null)
    {
        // Resets per-run state first, so messages, warnings and the diff view describe only this
        // run.
        busy = true;
        updateFailed = false;
        ClearFailures();
        // A caller that passes excludeDwgs is retrying with some drawings skipped, so the existing
        // skip list is kept in that case.
        if (excludeDwgs == null) skippedDwgs.Clear();
        bool failed = false;
        bool keepPend = false;
        BeginCancelable();
        StartBatch();
        layoutWarnings.Clear();
        applyStopped = null;
        CloseDiff();
        StateHasChanged();
        try
        {
            // 保留中の指示を先に適用する。
            if (HasPending)
            {
                // Null means every queued edit was applied; otherwise the value is the name of the
                // step that stopped.
                applyStopped = await ApplyPendingCore();
                if (applyStopped != null)
                {
                    // ここで止めた場合はまだ適用していない指示が残っている。捨てずに持ち越す。
                    keepPend = true;
                    // canceling is checked here so a user cancel is logged as a cancel and not as
                    // a failure.
                    if (canceling)
                    {
                        applyStopped = null; // キャンセルで止めただけで、失敗ではない
                        AddLine("■ キャンセルしました。まだ適用していない指示は保留のまま残しています");
                        return;
                    }
                    AddLine($"✘ 適用を中止しました（{applyStopped} で失敗）。残りの指示は保留のまま残しています");
                    failed = true;
                    return;
                }
            }
            // The cancel may also arrive after every pending edit was applied, and then the update
            // is not started.
            if (canceling)
            {
                AddLine("■ キャンセルしました");
                // 止めたので「失敗」ではない
            }
            else
            {
                AddLine("");
                // UpdateLine receives the tool output while it runs.
                int code = await Runner.UpdateAsync(binderPath!, force, UpdateLine, KeepBak(), allowShrink, docs, excludeDwgs);
                // Exit code 3 means updated with warnings and is not a failure. For example, code
                // 3 with no failed documents gives false, while code 0 with one entry in
                // failedDocs gives true.
                failed = code is not 0 and not 3 || failedDocs.Count > 0;
                // A cancel report takes precedence over every exit-code message.
                if (canceledReport is (int s, int t))
                {
                    AddLine($"■ キャンセルしました（{s} / {t} 件は反映済み。残りは次の［更新する］で反映します）");
                }
                else if (code == 0) AddLine("✔ 更新が完了しました");
                else if (failedDocs.Count > 0 && !RetryUseless)
                    AddLine("✘ 更新できなかった図面があります（理由はログのとおり。ほかの図面は反映済みです）。「リトライ」か［この図面を飛ばす］をお使いください");
                else if (code == 2 && RetryUseless)
                    AddLine("✘ DocuWorks の出力先が分かりません。⚙ の「監視フォルダ」を確認してから、もう一度［更新する］を押してください");
                else if (code == 2) AddLine("✘ 印刷の回収に失敗しました。DocuWorks 側の変換が終わってから「リトライ」を押してください（出力が監視フォルダに落ちていない場合は ⚙ の監視フォルダを確認）");
                else if (code == 3) AddLine("⚠ 注意のある図面があります。下の一覧の注記をご覧ください");
                else AddLine($"✘ 更新に失敗しました (exit={code})");
            }
        }
        finally
        {
            EndCancelable();
            busy = false;
            force = false;
            // failedDocs and captureFailCode are copied before CheckStatus and put back
            // afterwards, so this run's failures survive the status reload.
            var fails = failedDocs.ToList();
            int failCode = captureFailCode;
            // keepPend is true only when applying stopped partway, so unapplied edits are carried
            // over.
            await CheckStatus(keepPend);
            failedDocs.AddRange(fails);
            captureFailCode = failCode;
            updateFailed = failed;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Restores the binder to the backup whose time status reports, after the user confirms.
    /// </summary>
    private async Task RunRestore()
    {
        string name = Path.GetFileName(binderPath!);
        bool ok = await Picker.ConfirmAsync(
            $"「{name}」を {status?.BackupAt} の状態に戻します。\n" +
            "それ以降の更新・追加・削除・頁振りは無かったことになります。\n\n戻しますか？");
        if (!ok) return;

        busy = true;
        StateHasChanged();
        try
        {
            AddLine("");
            int c = await Runner.RestoreAsync(binderPath!, AddLine);
            AddLine(c == 0 ? "✔ 更新前の状態に戻しました" : $"✘ 元に戻せませんでした (exit={c})");
        }
        finally
        {
            busy = false;
            // Any earlier update failure no longer applies once the binder has been rolled back.
            updateFailed = false;
            await CheckStatus();
            StateHasChanged();
        }
    }

    private async Task RunPageNum()
    {
        busy = true;
        StateHasChanged();
        try
        {
            // The page-number settings on the panel are packed into one PgnConfig for the helper.
            var cfg = new PgnConfig("#", pgnStartPage, pgnStartNum, pgnSize,
                pgnBold, pgnPos, pgnFont);
            int c = await Runner.PageNumAsync(binderPath!, cfg, AddLine);
            AddLine(c == 0 ? "✔ 頁番号を振りました" : $"✘ 頁振りに失敗しました (exit={c})");
        }
        finally { busy = false; await CheckStatus(keepPending: true); StateHasChanged(); }
    }

    private async Task RelinkDoc(DocRow d)
    {
        string? dwg = await Picker.PickFileAsync(
            $"文書{d.Index}「{d.Name}」の元になった図面を選択", "AutoCAD 図面 (*.dwg)|*.dwg|すべてのファイル (*.*)|*.*");
        // A null or empty path means the file dialog was cancelled.
        if (string.IsNullOrEmpty(dwg)) return;

        busy = true;
        StateHasChanged();
        try
        {
            int c = await Runner.RelinkAsync(binderPath!, d.Index, dwg, AddLine);
            AddLine(c == 0
                ? $"✔ 文書{d.Index} の図面を「{Path.GetFileName(dwg)}」に繋ぎ直しました" +
                    "（注釈・頁番号・文書名・並び順はそのままです）"
                : $"✘ 繋ぎ直しに失敗しました (exit={c})");
        }
        finally { busy = false; await CheckStatus(keepPending: true); StateHasChanged(); }
    }

    private async Task RunPgnAlign()
    {
        busy = true;
        StateHasChanged();
        try
        {
            int c = await Runner.PgnAlignAsync(binderPath!, pgnAlignPage, AddLine);
            AddLine(c == 0 ? $"✔ {pgnAlignPage} 頁の位置に揃えました" : $"✘ 一括変更に失敗しました (exit={c})");
        }
        finally { busy = false; await CheckStatus(keepPending: true); StateHasChanged(); }
    }

    private async Task RemovePageNum()
    {
        busy = true;
        StateHasChanged();
        try
        {
            int c = await Runner.PageNumRemoveAsync(binderPath!, AddLine);
            AddLine(c == 0 ? "✔ 頁番号を消しました" : $"✘ 削除に失敗しました (exit={c})");
        }
        finally { busy = false; await CheckStatus(keepPending: true); StateHasChanged(); }
    }

    // ヘルパー出力は別のスレッドから来ることがある。Blazor の状態への反映はレンダラのスレッドで行う
    private void AddLine(string line)
    {
        // The returned task is discarded. The log, the warning map and the render are all changed
        // inside the renderer dispatch.
        _ = InvokeAsync(() => { log.Add(line); NoteLayoutWarning(line); StateHasChanged(); });
    }

    // ヘルパーが出す注意の各行を SkipNotices で拾って、文書ごとにまとめる。
    private void NoteLayoutWarning(string line)
    {
        // The first pattern that matches and whose group 1 parses as an integer wins. Group 2,
        // trimmed, fills the note's placeholder. A later line for the same document replaces the
        // earlier note. A match whose group 1 is not a number falls through to the next pattern.
        foreach (var (pattern, note, loss, canIgnore) in SkipNotices)
        {
            var m = Regex.Match(line, pattern);
            if (m.Success && int.TryParse(m.Groups[1].Value, out int di))
            {
                layoutWarnings[di] = new(
                    string.Format(note, m.Groups[2].Value.Trim()), loss, canIgnore);
                return;
            }
        }
    }

    // ［このまま更新する］。失われるものがあると理解した人だけが押す
    private async Task IgnoreAndUpdate(DocRow d, SkipNote note)
    {
        // Updates a single document after the user confirms. Unlike RunUpdate, it does not apply
        // pending edits first.
        if (busy) return;
        // The pending-change notice is added to the dialog only when edits are queued.
        string pend = HasPending
            ? $"\n※ 保留中の変更 {PendingCount} 件は取り消されます（先に［更新する］で反映してください）。\n"
            : "";
        bool ok = await Picker.ConfirmAsync(
            $"文書{d.Index}「{PendingName(d)}」を、このまま更新します。\n\n" +
            note.Loss + "\n" + pend +
            "\n更新前の状態には［更新前に戻す］で戻せます。\n\n続けますか？");
        if (!ok) return;

        busy = true;
        bool failed = false;
        applyStopped = null;
        CloseDiff();
        StartBatch();
        StateHasChanged();
        try
        {
            AddLine("");
            AddLine($"文書{d.Index} を、失われるものがあることを承知のうえで更新します…");
            int c = await Runner.UpdateDocAsync(binderPath!, d.Index, UpdateLine, KeepBak());
            failed = c != 0 && c != 3;  // 3 は注意つきで更新済み
            if (c is 0 or 3) layoutWarnings.Remove(d.Index);  // 直して更新したので案内は引く
            if (c == 0) AddLine("✔ 更新が完了しました");
            else if (c == 2) AddLine("✘ 印刷の回収に失敗しました。DocuWorks 側の変換が終わってから「リトライ」を押してください");
            else AddLine($"✘ 更新に失敗しました (exit={c})");
        }
        finally
        {
            busy = false;
            // CheckStatus runs before updateFailed is set, so the reload cannot change the flag
            // shown for this run.
            await CheckStatus();
            updateFailed = failed;
            StateHasChanged();
        }
    }

    // ─────── 環境チェック ───────

    private bool AccoreMissing => !File.Exists(Config.AccoreConsole);

    /// <summary>
    /// This is an iterator, so the checks run only when the result is enumerated, and they run
    /// again on every enumeration.
    /// </summary>
    private IEnumerable<(string name, bool ok, string detail)> EnvChecks()
    {
        string dw = Path.Combine(Environment.SystemDirectory, "xdwapi.dll");
        bool dwOk = File.Exists(dw);
        yield return ("DocuWorks (xdwapi.dll)", dwOk, dwOk ? dw : "DocuWorks がインストールされていません");

        bool pr = false;
        // Any error while listing printers leaves pr false, so that check is shown as not found.
        try
        {
            foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                if (string.Equals(printer, "DocuWorks Printer", StringComparison.OrdinalIgnoreCase))
                {
                    pr = true;
                    break;
                }
            }
        }
        catch { }
        yield return ("DocuWorks Printer", pr, pr ? "インストール済み" : "プリンタが見つかりません");

        yield return ("AutoCAD (accoreconsole)", !AccoreMissing,
            AccoreMissing ? "未設定です。自動検出を試してください" : Config.AccoreConsole);
        // The tools check passes only when both configured paths exist.
        bool tools = File.Exists(Config.BinderBuildPath) && File.Exists(Config.CapturePath);
        yield return ("同期ツール (DwBinderBuild / DwPlotCapture)", tools, tools ? "OK" : "パスを設定してください");
    }

    private async Task PickPath(Action<string> assign, string filter)
    {
        // A null path means the dialog was cancelled, and nothing is assigned.
        string? p = await Picker.PickFileAsync("ファイルを選択", filter);
        if (p != null) { assign(p); StateHasChanged(); }
    }

    // 見つかったものだけ Config に入れる。保存は利用者が押す
    private void RunAutoDetect()
    {
        int found = 0;
        // The helper tools are searched for only when their configured path does not exist. The
        // accoreconsole path below is always searched again and overwritten when found.
        if (!File.Exists(Config.BinderBuildPath) && AutoDetect.FindTool("DwBinderBuild.exe", "DwBinderBuild") is { } bb)
        { Config.BinderBuildPath = bb; found++; }
        if (!File.Exists(Config.CapturePath) && AutoDetect.FindTool("DwPlotCapture.exe", "DwPlotCapture") is { } pc)
        { Config.CapturePath = pc; found++; }
        if (AutoDetect.FindAccoreConsole() is { } ac)
        {
            Config.AccoreConsole = ac; found++;
            AddLine("検出: " + ac);
        }
        else AddLine("accoreconsole.exe が見つかりません（AutoCAD がインストールされていますか？）");
        // This must come after the accoreconsole step because the plotter folders are looked up
        // from that path.
        var (plotters, styles) = AutoDetect.FindPlotterFolders(Config.AccoreConsole);
        if (plotters != null) { Config.PlottersFolder = plotters; found++; AddLine("検出: " + plotters); }
        if (styles != null) { Config.PlotStylesFolder = styles; found++; }
        var watch = AutoDetect.FindWatchFolders();
        if (watch.Count > 0)
        {
            int before = Config.WatchFolders.Count;
            // Union keeps the existing folders first and drops entries that differ only in case.
            // added counts only new folders, but found counts the step even when nothing new was
            // added.
            Config.WatchFolders = Config.WatchFolders.Union(watch, StringComparer.OrdinalIgnoreCase).ToList();
            int added = Config.WatchFolders.Count - before;
            if (added > 0) AddLine($"検出: DocuWorks 個人フォルダ配下 {added} 件を監視に追加");
            found++;
        }
        else AddLine("DocuWorks の個人フォルダ (DWFolders) が見つかりません。監視フォルダを手で指定してください。");
        AddLine(found > 0 ? "自動検出が完了しました。内容を確認して「保存」を押してください。"
                          : "自動検出できる項目がありませんでした。");
        StateHasChanged();
    }

    private void ToggleSettings()
    {
        showSettings = !showSettings;
        // Settings are reloaded each time the panel opens, not when it closes.
        if (showSettings) SettingsStore.Reload(Config);
    }

    private void ShowLicense()
    {
        string path = Path.Combine(AppContext.BaseDirectory, "LICENSE.txt");
        if (!File.Exists(path))
        {
            AddLine($"使用許諾のファイルが見つかりません: {path}");
            return;
        }
        try
        {
            // Shell execute opens the file with whatever program is associated with .txt. The
            // returned process handle is disposed right away.
            using var _ = System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception e)
        {
            AddLine($"使用許諾を開けませんでした: {e.Message}（場所: {path}）");
        }
    }

    // 設定を読み直す
    private void ReloadSettings()
    {
        SettingsStore.Reload(Config);
        AddLine(Config.LoadError == null
            ? "設定を読み直しました。"
            : $"設定を読み直しましたが、まだ読めません: {Config.LoadError}");
    }

    private async Task SaveSettings()
    {
        // 読めていない設定の上に、いま画面にある値（空の欄は空の欄）で黙って保存しない
        if (Config.LoadError != null &&
            !await Picker.ConfirmAsync(
                $"設定ファイルを読めていません。{Environment.NewLine}{Environment.NewLine}" +
                $"このまま保存すると、いま画面に出ている内容（空の欄は空のまま）で上書きします。{Environment.NewLine}" +
                "元の設定は失われます。保存しますか？"))
        {
            AddLine("設定の保存を取りやめました（設定ファイルを読めていません）。");
            return;
        }
        try
        {
            // LoadError is cleared only after Save returns. If Save throws, the panel stays open
            // and LoadError is unchanged.
            SettingsStore.Save(Config);
            Config.LoadError = null;
            string msg = "設定を保存しました";
            string? captureCfg = SettingsStore.CaptureConfigPath(Config.CapturePath);
            if (captureCfg != null) msg += $"（{captureCfg}）";
            AddLine(msg);
            showSettings = false;
        }
        catch (Exception e) { AddLine($"設定の保存に失敗しました: {e.Message}"); }
    }

    private void ConfirmAdd()
    {
        if (scanBatch == null) return;
        foreach (var (dwg, layouts) in scanBatch)
        {
            // Layouts keep their scan order and are filtered by the selection. A drawing with no
            // selected layouts queues nothing.
            var names = layouts.Where(l => batchSelected[dwg].Contains(l.Name)).Select(l => l.Name).ToList();
            if (names.Count > 0) pendingAdds.Add(new PendingAdd(dwg, names));
        }
        // Confirming also clears the scan state, just as cancelling does.
        CancelAdd();
    }

    private void CancelAdd()
    {
        scanBatch = null;
        batchSelected.Clear();
        scanBusy = false;
    }

    // 保留していた操作を、上から順に一度だけ動かす。
    private async Task<string?> ApplyPendingCore()
    {
        AddLine("");
        AddLine("― 保留中の変更を適用します ―");

        var removedIdx = pendingRemoves.ToList(); // 削除で番号が変わる前に、元の番号を固めておく
        // The add count is taken before any additions are removed from the queue. Stopped uses it
        // to tell whether additions ran.
        int addedCount = pendingAdds.Count;

        // 名前
        foreach (var (index, name) in pendingRenames.ToList())
        {
            // Each loop walks a copy because entries are removed inside it. Entries already done
            // are removed, so a later run resumes at the step that failed.
            if (await Runner.RenameAsync(binderPath!, index, name, AddLine, KeepBak()) != 0)
                return Stopped($"文書{index} の名前変更", removedIdx, addedCount);
            pendingRenames.Remove(index);
        }

        // 保存パス管理はモードごとにまとめて呼ぶ
        var byMode = pendingPathModes.GroupBy(kv => kv.Value)
            .Select(g => (mode: g.Key, idx: g.Select(kv => kv.Key).OrderBy(i => i).ToList())).ToList();
        // Documents are grouped by mode, giving one call per mode. For example, {4: A, 1: A, 2: B}
        // gives calls (A, [1, 4]) and (B, [2]).
        foreach (var (mode, idx) in byMode)
        {
            if (await Runner.PathModeAsync(binderPath!, mode, idx, AddLine, KeepBak()) != 0)
                return Stopped($"{idx.Count} 文書の保存パス管理", removedIdx, addedCount);
            foreach (var i in idx) pendingPathModes.Remove(i);
        }

        // 回転
        foreach (var (index, angle) in pendingRotates.ToList())
        {
            if (await Runner.RotateAsync(binderPath!, index, angle, AddLine, KeepBak()) != 0)
                return Stopped($"文書{index} の回転", removedIdx, addedCount);
            pendingRotates.Remove(index);
        }

        // 削除は後ろから（前を消すと番号がずれる）
        foreach (var index in pendingRemoves.OrderByDescending(x => x).ToList())
        {
            if (await Runner.RemoveAsync(binderPath!, index, AddLine, KeepBak()) != 0)
                return Stopped($"文書{index} の削除", removedIdx, addedCount);
            pendingRemoves.Remove(index);
        }

        // 追加。一件ずつ時間がかかるので、各件の前にキャンセルを見る
        foreach (var add in pendingAdds.ToList())
        {
            // Cancel is checked only here. Steps before this point always run to completion or
            // failure.
            if (canceling) return Stopped("キャンセル", removedIdx, addedCount);
            if (await Runner.AddAsync(binderPath!, add.Dwg, add.Layouts, AddLine, KeepBak()) != 0)
                return Stopped(Path.GetFileName(add.Dwg) + " の追加", removedIdx, addedCount);
            pendingAdds.Remove(add);
        }

        // 並び順（並び替え操作で積んだもの）
        if (pendingOrder != null)
        {
            // 順番は元の番号で付いている。削除で下がったぶんを引いて今の番号に直し、足した分を後ろへ
            var cur = pendingOrder.Where(i => !removedIdx.Contains(i)).ToList();
            // Example: order [3, 1, 4, 2], removed [2], one addition. cur is [3, 1, 4], renumbered
            // to [2, 1, 3], then Range(4, 1) appends 4, giving [2, 1, 3, 4].
            var order = cur.Select(i => i - removedIdx.Count(r => r < i)).Concat(Enumerable.Range(cur.Count + 1, addedCount));
            if (await Runner.OrderAsync(binderPath!, order, AddLine, KeepBak()) != 0)
                return Stopped("並べ替え", removedIdx, addedCount);
            pendingOrder = null;
        }

        AddLine("― 適用が完了しました ―");
        return null;
    }

    /// <summary>
    /// Returns the step name for the caller's message. The order is dropped when the counts of
    /// removals or additions differ from the counts taken at the start.
    /// </summary>
    private string Stopped(string step, List<int> removedIdx, int addedCount)
    {
        // 止まるまでに削除・追加が一部でも済んでいたら、保留の並び順は
        // 番号がずれているので使わない
        if (pendingOrder != null && (removedIdx.Count != pendingRemoves.Count || addedCount != pendingAdds.Count))
        {
            pendingOrder = null;
            AddLine("　並べ替えの指示は文書番号が変わったため取り消しました。もう一度並べてください");
        }
        return step;
    }

    private async Task CreateNewBinder()
    {
        // A null path means the save dialog was cancelled.
        string? outPath = await Picker.PickSaveBinderAsync();
        if (outPath == null) return;

        busy = true;
        BeginCancelable();
        List<PendingAdd>? keepRest = null; // 途中で止めたときに残す追加予定
        bool made = false; // 新しいバインダーを書いたか
        StateHasChanged();
        try
        {
            AddLine("");
            AddLine($"― バインダーを作成します: {Path.GetFileName(outPath)} ―");
            // All queued additions are passed in queue order.
            int code = await Runner.CreateBinderAsync(outPath, pendingAdds.Select(a => (a.Dwg, (IReadOnlyList<string>)a.Layouts)).ToList(), UpdateLine);
            if (code == 0) { AddLine("✔ バインダーを作成しました"); binderPath = outPath; made = true; }
            else if (code == 3 && canceledReport is (int saved, int total))
            {
                AddLine($"■ キャンセルしました。{saved} / {total} 図面でバインダーを作りました" +
                    $"（入らなかった図面は追加予定に残しています。［更新する］で入れられます）");
                // The first saved entries are taken to be the drawings that made it into the
                // binder. Only the rest stay queued.
                keepRest = pendingAdds.Skip(saved).ToList();
                binderPath = outPath;
                made = true;
            }
            else if (code == 5) AddLine("■ キャンセルしました。バインダーは作っていません（既にあったバインダーはそのままです）");
            else AddLine($"✘ 作成に失敗しました (exit={code})");
        }
        finally
        {
            EndCancelable();
            busy = false;
            // On failure binderPath still points to the previous binder, or is null, in which case
            // File.Exists returns false and only a render happens. No new binder is opened then, so the
            // queued changes stay.
            if (File.Exists(binderPath))
            {
                // When a new binder was written, pending edits are not kept, and then only
                // keepRest is put back below.
                await CheckStatus(keepPending: !made);
                // 途中で止めたとき、予定していた追加を丸ごと消さない
                if (keepRest is { Count: > 0 })
                {
                    pendingAdds.Clear();
                    pendingAdds.AddRange(keepRest);
                    StateHasChanged();
                }
            }
            else StateHasChanged();
        }
    }
}
