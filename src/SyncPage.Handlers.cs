using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;
using DwSyncCore;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DwSyncUi;

// The page's state and the handlers that the render tree (SyncPage.razor.cs) calls.
public partial class SyncPage : ComponentBase, IDisposable
{
    private bool busy, statusStale, showSettings, force, updateFailed, canceling;
    private BinderStatus? status;
    private string? applyStopped;
    private string? cancelFile;
    private (int, int)? canceledReport;
    private int captureFailCode;
    // Document indexes in display order while a reorder is pending.
    private List<int>? pendingOrder;
    private List<(string Dwg, List<LayoutRow> Layouts)>? scanBatch;
    private bool scanBusy;
    private int scanTotal;
    private DiffResult? diff;
    private int diffPage;
    private string? diffHeading;
    private int zoomStep;
    private bool metaShown;
    private MetaPanel? metaPanel;
    private bool pathPanel;
    private KeepState? keepState;
    private string? updateVersion, updateUrl;
    private string? adUrl, adClickUrl, adCaption;
    private ElementReference logPre;
    private int scrolledLogCount;
    private bool pgnBold;
    // Whether the current batch already wrote the binder (and so made its backup).
    private bool batchWrote;
    // The moving end of a Shift selection; anchorPos is the fixed end.
    private int cursorPos = -1;
    private CatalogChange? lastCatalog;

    private string? binderPath
    {
        get => binderPathValue.Length == 0 ? null : binderPathValue;
        set => binderPathValue = value ?? "";
    }

    // ─────── 起動 ───────

    protected override async Task OnInitializedAsync()
    {
        if (UpdateNotice.TryGet() is { } u) (updateVersion, updateUrl) = u;
        if (!string.IsNullOrWhiteSpace(Startup.BinderPath))
        {
            binderPath = Startup.BinderPath;
            await CheckStatus(false, true);
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (log.Count != scrolledLogCount && log.Count > 0)
        {
            scrolledLogCount = log.Count;
            await JS.InvokeVoidAsync("dwsync.scrollToEnd", logPre);
        }
        if (firstRender) await LoadAd();
    }

    private async Task LoadAd()
    {
        string feed = Config.AdFeedUrl;
        if (string.IsNullOrWhiteSpace(feed) || SettingsStore.AdHiddenToday()) return;
        var payload = await Ads.FetchAsync(feed);
        if (payload == null) return;
        UpdateNotice.Save(payload);
        if (payload.Ads?.FirstOrDefault() is { Video: { Length: > 0 } video } ad)
        {
            adUrl = new Uri(new Uri(feed), video).ToString();
            adCaption = ad.Caption;
            adClickUrl = Ads.AllowedClickUrl(ad.Link);
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        if (cancelFile != null) File.Delete(cancelFile);
        Run.CancelFile = null;
    }

    // ─────── 状態 ───────

    private async Task CheckStatus(bool keepPending = false, bool announce = false)
    {
        string? path = binderPath;
        if (string.IsNullOrWhiteSpace(path)) return;
        var s = await Runner.StatusAsync(path, AddLine);
        ClearFailures();
        updateFailed = false;
        if (s == null)
        {
            if (status != null) statusStale = true;
            StateHasChanged();
            return;
        }
        bool another = !string.Equals(s.Binder, status?.Binder, StringComparison.OrdinalIgnoreCase);
        status = s;
        statusStale = false;
        keepState = await Runner.KeepStateAsync(path);
        if (!keepPending)
        {
            DiscardPending();
            undoHistory.RemoveOwner("list");
            selected.Clear();
            anchorPos = cursorPos = -1;
        }
        if (another)
        {
            undoHistory.Clear();
            layoutWarnings.Clear();
            skippedDwgs.Clear();
            CloseDiff();
            metaShown = false;
            metaPanel = null;
            var p = s.PageNum;
            (pgnStartPage, pgnStartNum, pgnSize, pgnBold, pgnPos, pgnFont) = (p.StartPage, p.StartNum, p.SizePt, p.Bold, p.Pos, p.Font);
        }
        if (announce)
            AddLine($"■ {Path.GetFileName(s.Binder)}: {s.Docs.Count} 文書（変更 {s.Docs.Count(d => d.State == "変更")}・欠落 {s.Docs.Count(d => d.State == "欠落")}）");
        StateHasChanged();
    }

    private void ClearFailures()
    {
        failedDocs.Clear();
        captureFailCode = 0;
    }

    // code 4: DocuWorks has no watch folder to write to, so trying again cannot help.
    private bool RetryUseless => captureFailCode == 4;

    private async Task SkipFailedAndUpdate()
    {
        foreach (var f in failedDocs) skippedDwgs.Add(f.Dwg);
        await RunUpdate(excludeDwgs: skippedDwgs.ToList());
    }

    private void DismissFailure()
    {
        updateFailed = false;
        ClearFailures();
    }

    // Besides logging, notes the failed drawings and the cancel report that the helper prints.
    private void UpdateLine(string line)
    {
        AddLine(line);
        _ = InvokeAsync(() =>
        {
            var m = Regex.Match(line, @"✘ 文書(\d+) を更新できませんでした \(code=(\d+)\): (.+)$");
            if (m.Success)
            {
                captureFailCode = int.Parse(m.Groups[2].Value);
                failedDocs.Add(new FailedDoc(int.Parse(m.Groups[1].Value), captureFailCode, m.Groups[3].Value.Trim()));
            }
            m = Regex.Match(line, @"■ キャンセル: (\d+) / (\d+)");
            if (m.Success) canceledReport = (int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
        });
    }

    private void StartBatch() => batchWrote = false;

    // False for the batch's first write, so that write makes the backup; true after it.
    private bool KeepBak()
    {
        bool keep = batchWrote;
        batchWrote = true;
        return keep;
    }

    private void BeginCancelable()
    {
        cancelFile = Path.Combine(Path.GetTempPath(), $"dwsync-cancel-{Guid.NewGuid():N}");
        Run.CancelFile = cancelFile;
        canceling = false;
        canceledReport = null;
    }

    private void RequestCancel()
    {
        if (cancelFile == null) return;
        canceling = true;
        File.WriteAllText(cancelFile, "");
    }

    private void EndCancelable()
    {
        if (cancelFile != null) File.Delete(cancelFile);
        cancelFile = null;
        Run.CancelFile = null;
    }

    // ─────── 保留中の変更 ───────

    private bool HasPending => PendingCount > 0;

    private int PendingCount => pendingAdds.Count + pendingRemoves.Count + pendingRotates.Count +
        pendingRenames.Count + pendingPathModes.Count + (pendingOrder != null ? 1 : 0);

    private string PendingName(DocRow d) => pendingRenames.TryGetValue(d.Index, out var n) ? n : d.Name;

    private string PendingRotate(DocRow d) =>
        (pendingRotates.TryGetValue(d.Index, out var r) ? r : d.Rotate).ToString(CultureInfo.InvariantCulture);

    private DocRow? Doc(int index) => status?.Docs.FirstOrDefault(d => d.Index == index);

    // The selection when the row is in it, else the row alone.
    private List<int> Targets(int index) => selected.Contains(index) ? selected.Order().ToList() : [index];

    private void SetName(DocRow d, string value)
    {
        string name = value.Trim();
        if (name == d.Name)
        {
            pendingRenames.Remove(d.Index);
            shortNames.Remove(d.Index);
        }
        else if (name.Length < 2) shortNames.Add(d.Index);
        else
        {
            pendingRenames[d.Index] = name;
            shortNames.Remove(d.Index);
        }
    }

    private void SetRotateTargets(DocRow d, int degrees)
    {
        foreach (var i in Targets(d.Index))
        {
            if (Doc(i)?.Rotate == degrees) pendingRotates.Remove(i);
            else pendingRotates[i] = degrees;
        }
    }

    // All targets already marked → unmark them; else mark them all.
    private void ToggleRemoveTargets(int index)
    {
        var targets = Targets(index);
        if (targets.All(pendingRemoves.Contains)) pendingRemoves.ExceptWith(targets);
        else pendingRemoves.UnionWith(targets);
    }

    private void ApplyPathMode(string mode)
    {
        foreach (var i in selected)
        {
            if (Doc(i)?.PathMode == mode) pendingPathModes.Remove(i);
            else pendingPathModes[i] = mode;
        }
        pathPanel = false;
    }

    private void OpenPathPanel()
    {
        if (selected.Count == 0) AddLine("保存パス管理を変える行を選んでから押してください（Ctrl・Shift・Ctrl+A で複数選べます）");
        else pathPanel = true;
    }

    private string PathModeOf(DocRow d) => pendingPathModes.TryGetValue(d.Index, out var m) ? m : d.PathMode;

    private string PathModeShort(DocRow d) => PathModeOf(d) switch
    {
        PathModes.Rel => "相対パス",
        PathModes.Same => "同一フォルダ",
        _ => "絶対パス",
    };

    private string PathTitle(DocRow d) => PathModeOf(d) switch
    {
        PathModes.Rel => d.DwgRel,
        PathModes.Same => Path.GetFileName(d.Dwg),
        _ => d.Dwg,
    } + (pendingPathModes.ContainsKey(d.Index) ? "（変更予定）" : "");

    private string PathCellClass(DocRow d) =>
        pendingPathModes.ContainsKey(d.Index) ? "edited" : PathModeOf(d) == PathModes.Rel && !d.CanRel ? "warn" : "";

    private void DiscardPending()
    {
        pendingAdds.Clear();
        pendingRemoves.Clear();
        pendingRotates.Clear();
        pendingRenames.Clear();
        pendingPathModes.Clear();
        pendingOrder = null;
        shortNames.Clear();
    }

    private List<DocRow> OrderedDocs()
    {
        if (status == null) return [];
        if (pendingOrder == null) return status.Docs;
        return pendingOrder.Select(i => status.Docs.First(d => d.Index == i)).ToList();
    }

    // An order equal to the binder's own is no pending change.
    private void SetOrder(List<int> order) =>
        pendingOrder = order.SequenceEqual(status!.Docs.Select(d => d.Index)) ? null : order;

    private bool CanMove(int pos, int dir) => pos + dir >= 0 && pos + dir < OrderedDocs().Count;

    private void MoveRow(int pos, int dir)
    {
        if (!CanMove(pos, dir)) return;
        var order = OrderedDocs().Select(d => d.Index).ToList();
        (order[pos], order[pos + dir]) = (order[pos + dir], order[pos]);
        SetOrder(order);
    }

    private void BeginDrag(int pos) => dragFrom = pos;

    private void EndDrag() => dragFrom = dragOver = -1;

    private void DropRow(int pos)
    {
        int from = dragFrom;
        EndDrag();
        if (from < 0 || from == pos) return;
        var order = OrderedDocs().Select(d => d.Index).ToList();
        int index = order[from];
        order.RemoveAt(from);
        order.Insert(pos, index);
        SetOrder(order);
    }

    private string RowClass(bool removing, bool isSel, int pos) =>
        string.Join(" ", new[] { removing ? "removing" : "", isSel ? "selected" : "",
            dragFrom >= 0 && dragOver == pos && dragFrom != pos ? "dragover" : "" }.Where(c => c.Length > 0));

    private void SelectRange(int from, int to, bool add)
    {
        var docs = OrderedDocs();
        if (!add) selected.Clear();
        for (int p = Math.Min(from, to); p <= Math.Max(from, to); p++) selected.Add(docs[p].Index);
    }

    private void ClickRow(MouseEventArgs e, int pos)
    {
        int index = OrderedDocs()[pos].Index;
        if (e.ShiftKey && anchorPos >= 0) SelectRange(anchorPos, pos, e.CtrlKey);
        else
        {
            if (e.CtrlKey) { if (!selected.Remove(index)) selected.Add(index); }
            else { selected.Clear(); selected.Add(index); }
            anchorPos = pos;
        }
        cursorPos = pos;
    }

    private void OnDocsKeyDown(KeyboardEventArgs e)
    {
        var docs = OrderedDocs();
        if (docs.Count == 0) return;
        if (e.CtrlKey && e.Key is "a" or "A")
        {
            selected.UnionWith(docs.Select(d => d.Index));
            anchorPos = 0;
            cursorPos = docs.Count - 1;
        }
        else if (e.Key is "ArrowUp" or "ArrowDown")
        {
            cursorPos = Math.Clamp(cursorPos + (e.Key == "ArrowUp" ? -1 : 1), 0, docs.Count - 1);
            if (e.ShiftKey && anchorPos >= 0) SelectRange(anchorPos, cursorPos, false);
            else
            {
                anchorPos = cursorPos;
                SelectRange(cursorPos, cursorPos, false);
            }
        }
        else if (e.Key == "Delete" && selected.Count > 0 && !busy)
        {
            int first = selected.First();
            TrackList("削除の印", () => ToggleRemoveTargets(first));
        }
    }

    private static string BadgeClass(string state) => state switch
    {
        "変更" => "changed",
        "欠落" => "missing",
        _ => "ok",
    };

    // The page numbers that the binder's numbering gives this document's pages.
    private string PageRange(DocRow d)
    {
        var p = status?.PageNum;
        if (p == null || p.Format.Length == 0) return "—";
        int first = Math.Max(d.FirstPage, p.StartPage), last = d.FirstPage + d.Pages - 1;
        if (first > last) return "—";
        string Num(int page) => p.Format.Replace("#", (p.StartNum + page - p.StartPage).ToString(CultureInfo.InvariantCulture));
        return first == last ? Num(first) : $"{Num(first)}〜{Num(last)}";
    }

    // ─────── 元に戻す ───────

    private ListSnapshot Snapshot() => new(pendingAdds.ToList(), new(pendingRemoves), new(pendingRotates),
        new(pendingRenames), new(pendingPathModes), pendingOrder?.ToList(), new(shortNames));

    private Task<bool> Restore(ListSnapshot s)
    {
        DiscardPending();
        pendingAdds.AddRange(s.Adds);
        pendingRemoves.UnionWith(s.Removes);
        foreach (var (k, v) in s.Rotates) pendingRotates[k] = v;
        foreach (var (k, v) in s.Renames) pendingRenames[k] = v;
        foreach (var (k, v) in s.PathModes) pendingPathModes[k] = v;
        pendingOrder = s.Order?.ToList();
        shortNames.UnionWith(s.ShortNames);
        return Task.FromResult(true);
    }

    private void PushIfChanged(string label, ListSnapshot before)
    {
        var after = Snapshot();
        if (after.Key != before.Key)
            undoHistory.Push(new UndoHistory.Step(label, "list", () => Restore(before), () => Restore(after)));
    }

    private void TrackList(string label, Action change)
    {
        var before = Snapshot();
        change();
        PushIfChanged(label, before);
    }

    private async Task TrackListAsync(string label, Func<Task> change)
    {
        var before = Snapshot();
        await change();
        PushIfChanged(label, before);
    }

    private async Task UndoLast()
    {
        if (busy) return;
        int redo = undoHistory.RedoCount;
        var s = await undoHistory.UndoAsync();
        if (s != null) AddLine(undoHistory.RedoCount > redo ? $"↶ 元に戻しました: {s.Label}" : $"↶ 元に戻せませんでした: {s.Label}");
    }

    private async Task RedoLast()
    {
        if (busy) return;
        int undo = undoHistory.Count;
        var s = await undoHistory.RedoAsync();
        if (s != null) AddLine(undoHistory.Count > undo ? $"↷ やり直しました: {s.Label}" : $"↷ やり直せませんでした: {s.Label}");
    }

    private string UndoTitle => undoHistory.Count > 0 ? $"元に戻す: {undoHistory.NextLabel}" : "元に戻す";
    private string RedoTitle => undoHistory.RedoCount > 0 ? $"やり直し: {undoHistory.NextRedoLabel}" : "やり直し";

    // ─────── 目録編集 ───────

    // The edit's event ran on the panel, so the page's undo bar is rendered again here.
    private void PushMetaStep(string label, Func<Task<bool>> undo, Func<Task<bool>> redo)
    {
        undoHistory.Push(new UndoHistory.Step(label, "meta-edit", undo, redo));
        StateHasChanged();
    }

    // A saved edit is undone in the binder itself; the unsaved steps it saved go.
    private void PushMetaSavedStep(string label, List<MetaChange> changes, CatalogChange cat, MetaPanel.PanelState state)
    {
        string path = binderPath!;
        var dict = changes.ToDictionary(c => c.Page.ToString(CultureInfo.InvariantCulture), c => JsonSerializer.Serialize(c));
        bool CanRun() => !busy && string.Equals(binderPath, path, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(status?.Binder, Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase);
        undoHistory.RemoveOwner("meta-edit");
        undoHistory.Push(new UndoHistory.Step(label, "meta",
            () => MetaUndoAsync(path, label, state.Page, CanRun), () => { lastCatalog = cat; return MetaResetAsync(path, label, dict, CanRun); }));
    }

    private CatalogChange DocCatalog => lastCatalog ?? new CatalogChange(null, null, null);

    private void SetBusyFromPanel(bool value)
    {
        busy = value;
        StateHasChanged();
    }

    private void OpenMeta() => metaShown = true;

    private void CloseMetaByUser()
    {
        metaShown = false;
        metaPanel = null;
        undoHistory.RemoveOwner("meta-edit");
        StateHasChanged();
    }

    private async Task MakeCatalog()
    {
        busy = true;
        StateHasChanged();
        try
        {
            var path = await Runner.CatalogAsync(binderPath!, AddLine);
            if (path == null) { AddLine("✘ 目録を出力できませんでした"); return; }
            AddLine($"✔ 目録を出力しました: {path}");
            OpenWithShell(path, "目録");
        }
        finally { busy = false; StateHasChanged(); }
    }

    private void OpenWithShell(string path, string what)
    {
        try
        {
            using var _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception e) { AddLine($"{what}を開けませんでした: {e.Message}（場所: {path}）"); }
    }

    // ─────── 開く・追加 ───────

    private async Task Browse()
    {
        string? p = await Picker.PickBinderAsync();
        if (p == null) return;
        binderPath = p;
        await CheckStatus(false, true);
    }

    private async Task BeginAddDwg()
    {
        string[] dwgs = await Picker.PickDwgsAsync();
        if (dwgs.Length == 0) return;
        scanBatch = new();
        batchSelected.Clear();
        scanTotal = dwgs.Length;
        scanBusy = true;
        StateHasChanged();
        foreach (var dwg in dwgs)
        {
            var layouts = await Runner.LayoutsAsync(dwg, AddLine);
            if (layouts is not { Count: > 0 }) continue;
            scanBatch.Add((dwg, layouts));
            batchSelected[dwg] = layouts.Select(l => l.Name).ToHashSet();
            StateHasChanged();
        }
        scanBusy = false;
        if (scanBatch.Count == 0) scanBatch = null;
    }

    private void ToggleLayout(string dwg, string name, bool on)
    {
        if (!batchSelected.TryGetValue(dwg, out var set)) batchSelected[dwg] = set = new();
        if (on) set.Add(name); else set.Remove(name);
    }

    private int TotalSelected => batchSelected.Values.Sum(s => s.Count);

    // ─────── プレビュー ───────

    private void OpenDiff(DiffResult r, string title, string? heading, string oldCaption, string newCaption)
    {
        diff = r;
        diffPage = 0;
        diffTitle = title;
        diffHeading = heading;
        diffOldCaption = oldCaption;
        diffNewCaption = newCaption;
    }

    private async Task ShowPreview(DocRow d)
    {
        busy = true;
        string token = diffToken = Guid.NewGuid().ToString("N");
        StateHasChanged();
        try
        {
            var r = await Runner.PreviewAsync(binderPath!, d.Index, AddLine);
            // A preview closed or replaced meanwhile is not shown.
            if (token != diffToken) return;
            if (r == null) AddLine($"✘ 文書{d.Index} のプレビューを作れませんでした");
            else OpenDiff(r, $"文書{d.Index}「{PendingName(d)}」", null, "現バインダープレビュー", "現DWGプレビュー");
        }
        finally { busy = false; StateHasChanged(); }
    }

    private void CloseDiff()
    {
        diff = null;
        diffPage = 0;
        diffHeading = null;
        diffToken = "";
    }

    private async Task GoPage(int step)
    {
        if (diff == null) return;
        int page = diffPage + step;
        if (page >= 0 && page < diff.Pages.Count) { diffPage = page; return; }
        if (NeighborDoc(step) is not { } next) return;
        await ShowPreview(next);
        if (step < 0 && diff != null) diffPage = diff.Pages.Count - 1;
    }

    private DocRow? NeighborDoc(int dir)
    {
        if (diff == null) return null;
        var docs = OrderedDocs();
        int i = docs.FindIndex(d => d.Index == diff.Doc);
        return i >= 0 && i + dir >= 0 && i + dir < docs.Count ? docs[i + dir] : null;
    }

    private void SetOverlay(bool on) => diffOverlay = on;

    private void Zoom(int step) => zoomStep = Math.Clamp(zoomStep + step, 0, ZoomLevels.Length - 1);

    private string ZoomCss => ZoomLevels[zoomStep].ToString(CultureInfo.InvariantCulture);

    private static string DiffImg(string path)
    {
        try
        {
            string mime = Path.GetExtension(path).ToLowerInvariant() == ".svg" ? "image/svg+xml" : "image/png";
            return $"data:{mime};base64,{Convert.ToBase64String(File.ReadAllBytes(path))}";
        }
        catch { return ""; }
    }

    private string DiffNote(DiffPage page) => page.Kind switch
    {
        "single" => "",
        "old" => $"このページは「{diffOldCaption}」にだけあります",
        "new" => $"このページは「{diffNewCaption}」にだけあります",
        _ => (page.Identical ? "同一です" : $"{page.ChangedPercent.ToString("0.#", CultureInfo.InvariantCulture)}% が変わっています") +
             (diff?.SamePaper == false ? "（用紙が変わっています）" : ""),
    };

    private async Task SaveEvidence()
    {
        if (diff == null) return;
        string? dest = await Picker.PickSaveEvidenceAsync(Path.GetFileName(diff.Evidence));
        if (dest == null) return;
        try
        {
            File.Copy(diff.Evidence, dest, true);
            AddLine($"✔ 変更内容を保存しました: {dest}");
        }
        catch (Exception e) { AddLine($"✘ 変更内容を保存できませんでした: {e.Message}"); }
    }

    // ─────── 控え ───────

    private async Task CompareWithKeep()
    {
        busy = true;
        StateHasChanged();
        try
        {
            var r = await Runner.KeepCompareAsync(binderPath!, AddLine);
            if (r == null) AddLine("✘ 控えと比べられませんでした");
            else OpenDiff(r, Path.GetFileName(binderPath!), "控えとの比較", "控え", "今のバインダー");
        }
        finally { busy = false; StateHasChanged(); }
    }

    private async Task RestoreFromKeep()
    {
        if (!await Picker.ConfirmAsync($"「{Path.GetFileName(binderPath)}」を控え（{keepState?.KeepTime}）に戻します。\n" +
            "今のバインダーは別の名前で残します。\n\n戻しますか？")) return;
        busy = true;
        StateHasChanged();
        try
        {
            AddLine("");
            int c = await Runner.KeepRestoreAsync(binderPath!, AddLine);
            AddLine(c == 0 ? "✔ 控えから戻しました" : $"✘ 控えから戻せませんでした (exit={c})");
        }
        finally { busy = false; await CheckStatus(); }
    }

    private async Task AcceptCurrent()
    {
        busy = true;
        StateHasChanged();
        try
        {
            int c = await Runner.KeepAcceptAsync(binderPath!, AddLine);
            AddLine(c == 0 ? "✔ 今のバインダーを控えにしました" : $"✘ 控えを更新できませんでした (exit={c})");
            keepState = await Runner.KeepStateAsync(binderPath!);
        }
        finally { busy = false; StateHasChanged(); }
    }

    // ─────── 文書名・レイヤー一発整理 ───────

    private async Task CopyNames()
    {
        var names = OrderedDocs().Select(PendingName).ToList();
        try
        {
            await Clip.SetTextAsync(string.Join("\r\n", names));
            AddLine($"文書名 {names.Count} 件をコピーしました");
        }
        catch (JSException e) { AddLine($"✘ コピーできませんでした: {e.Message}"); }
    }

    private async Task PasteNames()
    {
        var lines = (await Clip.GetTextAsync() ?? "").Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
        if (lines.All(string.IsNullOrWhiteSpace))
        {
            AddLine("クリップボードに貼り付けられる文字がありません");
            return;
        }
        var docs = OrderedDocs();
        int n = Math.Min(lines.Length, docs.Count);
        for (int i = 0; i < n; i++) SetName(docs[i], lines[i]);
        AddLine($"文書名 {n} 件を貼り付けました");
    }

    private void OpenInLayerChange()
    {
        if (status == null) return;
        string path = status.Binder + ".lcwork.json";
        var items = status.Docs.Where(d => d.Dwg.Length > 0).Select(d => new SpecItemJson(d.Dwg, d.Layouts)).ToList();
        LcWorkResult r;
        try { r = WriteLcWork(path, items); }
        catch (Exception e) { AddLine($"✘ 作業リストを書けませんでした: {e.Message}"); return; }
        AddLine($"作業リストを{(r.Created ? "作りました" : "更新しました")}: {r.Path}（追加 {r.Added}・削除 {r.Removed}・そのまま {r.Kept}）");
        foreach (var m in r.Missing) AddLine($"　図面が見つかりません: {m}");
        if (AutoDetect.FindTool("LayerChange.exe", "LayerChange") is not { } exe)
        {
            AddLine("レイヤー一発整理 (LayerChange.exe) が見つかりません。作業リストだけ書き出しました");
            return;
        }
        try
        {
            var psi = new System.Diagnostics.ProcessStartInfo(exe) { UseShellExecute = false };
            psi.ArgumentList.Add(path);
            using var _ = System.Diagnostics.Process.Start(psi);
            AddLine($"レイヤー一発整理を起動しました: {exe}");
        }
        catch (Exception e) { AddLine($"✘ レイヤー一発整理を起動できませんでした: {e.Message}"); }
    }

    // Writes the work list and compares it, drawing by drawing, with the one written before.
    private static LcWorkResult WriteLcWork(string path, List<SpecItemJson> items)
    {
        bool created = !File.Exists(path);
        var old = created ? [] : JsonSerializer.Deserialize<List<SpecItemJson>>(File.ReadAllText(path)) ?? [];
        var oldDwgs = old.Select(o => o.Dwg).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var newDwgs = items.Select(i => i.Dwg).ToHashSet(StringComparer.OrdinalIgnoreCase);
        File.WriteAllText(path, JsonSerializer.Serialize(items, new JsonSerializerOptions
            { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        return new LcWorkResult(path, created, newDwgs.Count(d => !oldDwgs.Contains(d)), oldDwgs.Count(d => !newDwgs.Contains(d)),
            newDwgs.Count(oldDwgs.Contains), items.Select(i => i.Dwg).Where(d => !File.Exists(d)).ToList());
    }

    // ─────── お知らせ・広告 ───────

    private async Task OpenUpdateLink()
    {
        if (updateUrl != null) await JS.InvokeVoidAsync("open", updateUrl, "_blank", "noopener");
    }

    private void DismissUpdate()
    {
        if (updateVersion != null) SettingsStore.SetUpdateDismissedVersion(updateVersion);
        updateVersion = null;
    }

    private async Task OpenAdLink()
    {
        if (adClickUrl != null) await JS.InvokeVoidAsync("open", adClickUrl, "_blank", "noopener");
    }

    private void HideAdToday()
    {
        SettingsStore.HideAdToday();
        adUrl = null;
    }
}
