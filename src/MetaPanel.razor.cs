using System.Globalization;
using System.Text.Json;
using DwSyncCore;
using Microsoft.AspNetCore.Components;

namespace DwSyncUi;

/// <summary>
/// 目録編集: the per-page drawing name, scale and group of the open binder plus its catalog fields.
/// Edits stay in memory (keyed by page) until 保存; each one is an undo step on the page's bar.
/// </summary>
public partial class MetaPanel : ComponentBase
{
    public sealed record PanelState(int? Page);

    private sealed record Cat(string ProjectName, string ScaleFormat, string FoundProject);

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    [Inject] public ToolRunner Runner { get; set; } = default!;

    [Parameter] public string BinderPath { get; set; } = "";
    [Parameter] public BinderStatus Status { get; set; } = default!;
    [Parameter] public bool Busy { get; set; }
    [Parameter] public Action<bool> SetBusy { get; set; } = _ => { };
    [Parameter] public Action<string> AddLine { get; set; } = _ => { };
    [Parameter] public Func<DocRow, string> PendingName { get; set; } = d => d.Name;
    [Parameter] public Action OnClose { get; set; } = () => { };
    [Parameter] public Action<string, Func<Task<bool>>, Func<Task<bool>>> PushUndo { get; set; } = (_, _, _) => { };
    [Parameter] public Action<string, List<MetaChange>, CatalogChange, PanelState> PushSavedUndo { get; set; } = (_, _, _, _) => { };
    [Parameter] public Func<Task> OnCatalog { get; set; } = () => Task.CompletedTask;

    private List<MetaRow>? loaded;                      // rows as the binder has them
    private readonly Dictionary<int, MetaRow> edits = new(); // page → edited row
    private Cat loadedCat = new("", "1:", ""), cat = new("", "1:", "");
    private int? focusedPage;
    private bool loading;

    private bool Dirty => edits.Count > 0 || cat != loadedCat;

    protected override async Task OnInitializedAsync()
    {
        loading = true;
        try { await Load(useBusy: true); }
        finally { loading = false; }
    }

    /// <summary>Called by the page after a saved step was undone or redone on the binder.</summary>
    public async Task AfterBinderMetaChanged(bool changed, int? page)
    {
        if (changed)
        {
            // The page's own undo/redo is running; only claim the busy flag when nobody holds it.
            await Load(useBusy: !Busy);
            focusedPage = page;
        }
        await InvokeAsync(StateHasChanged);
    }

    private async Task Load(bool useBusy)
    {
        if (useBusy) SetBusy(true);
        try
        {
            var list = await Runner.MetaAsync(BinderPath, AddLine);
            if (list == null) { AddLine("✘ 図面名・縮尺を読めませんでした"); return; }
            Apply(list);
        }
        finally { if (useBusy) SetBusy(false); }
    }

    private void Apply(MetaList list)
    {
        loaded = list.Rows.OrderBy(r => r.Page).ToList();
        edits.Clear();
        loadedCat = cat = new Cat(list.ProjectName ?? "", list.ScaleFormat ?? "", list.FoundProject ?? "");
    }

    private MetaRow Cur(MetaRow orig) => edits.TryGetValue(orig.Page, out var e) ? e : orig;

    private string DocName(int doc) =>
        Status?.Docs.FirstOrDefault(d => d.Index == doc) is { } d ? PendingName(d) : "";

    private static string Text(ChangeEventArgs e) => (e.Value?.ToString() ?? "").Trim();

    private static MetaRow TakeFound(MetaRow r) => r with
    {
        Name = r.FoundName.Length > 0 ? r.FoundName : r.Name,
        Scale = r.FoundScale.Length > 0 ? r.FoundScale : r.Scale,
        Origin = "found",
    };

    // Sets a page's row; a row equal to the binder's again is no longer an edit.
    private void SetRow(MetaRow row)
    {
        var orig = loaded?.FirstOrDefault(r => r.Page == row.Page);
        if (orig == null) return;
        if (row == orig) edits.Remove(row.Page); else edits[row.Page] = row;
    }

    // Takes the fields that differ between from and to onto cur, so an undo leaves fields that other
    // steps (or 表題欄から取得) changed alone.
    private static MetaRow Merge(MetaRow cur, MetaRow from, MetaRow to) => cur with
    {
        Name = from.Name != to.Name ? to.Name : cur.Name,
        Scale = from.Scale != to.Scale ? to.Scale : cur.Scale,
        Origin = from.Origin != to.Origin ? to.Origin : cur.Origin,
        Group = from.Group != to.Group ? to.Group : cur.Group,
        FoundName = from.FoundName != to.FoundName ? to.FoundName : cur.FoundName,
        FoundScale = from.FoundScale != to.FoundScale ? to.FoundScale : cur.FoundScale,
        FoundNote = from.FoundNote != to.FoundNote ? to.FoundNote : cur.FoundNote,
    };

    private static Cat Merge(Cat cur, Cat from, Cat to) => new(
        from.ProjectName != to.ProjectName ? to.ProjectName : cur.ProjectName,
        from.ScaleFormat != to.ScaleFormat ? to.ScaleFormat : cur.ScaleFormat,
        from.FoundProject != to.FoundProject ? to.FoundProject : cur.FoundProject);

    private Task<bool> Rerender()
    {
        _ = InvokeAsync(StateHasChanged);
        return Task.FromResult(true);
    }

    private void EditRow(int page, string what, Func<MetaRow, MetaRow> change)
    {
        focusedPage = page;
        var orig = loaded?.FirstOrDefault(r => r.Page == page);
        if (orig == null) return;
        var before = Cur(orig);
        var after = change(before);
        if (after == before) return;
        SetRow(after);
        PushUndo($"{what}（{page} 頁）", () => RestoreRow(page, after, before), () => RestoreRow(page, before, after));
    }

    private Task<bool> RestoreRow(int page, MetaRow from, MetaRow to)
    {
        if (loaded?.FirstOrDefault(r => r.Page == page) is { } orig) SetRow(Merge(Cur(orig), from, to));
        return Rerender();
    }

    private void EditCat(string label, Func<Cat, Cat> change)
    {
        var before = cat;
        var after = change(before);
        if (after == before) return;
        cat = after;
        PushUndo(label, () => { cat = Merge(cat, after, before); return Rerender(); },
                        () => { cat = Merge(cat, before, after); return Rerender(); });
    }

    private async Task FetchTitles()
    {
        if (Busy || loaded == null) return;
        SetBusy(true);
        try
        {
            var titles = await Runner.TitlesAsync(BinderPath, AddLine);
            if (titles == null) { AddLine("✘ 表題欄を読み取れませんでした"); return; }
            var n = 0;
            foreach (var t in titles)
            {
                if (loaded.FirstOrDefault(r => r.Page == t.Page) is not { } orig) continue;
                SetRow(Cur(orig) with { FoundName = t.FoundName ?? "", FoundScale = t.FoundScale ?? "", FoundNote = t.Note ?? "" });
                n++;
            }
            if (titles.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t.FoundProject)) is { } p)
                cat = cat with { FoundProject = p.FoundProject.Trim() };
            AddLine($"✔ 表題欄から {n} 頁分を取得しました");
        }
        finally { SetBusy(false); }
    }

    private async Task Save()
    {
        if (Busy || !Dirty) return;
        var saved = edits.Values.OrderBy(r => r.Page)
            .Select(r => new MetaChange(r.Page, r.Name, r.Scale, r.Origin, r.Group, r.FoundName, r.FoundScale, r.FoundNote))
            .ToList();
        var changes = saved.ToDictionary(c => c.Page.ToString(CultureInfo.InvariantCulture), c => JsonSerializer.Serialize(c, Json));
        var catChange = new CatalogChange(
            cat.ProjectName != loadedCat.ProjectName ? cat.ProjectName : null,
            cat.ScaleFormat != loadedCat.ScaleFormat ? cat.ScaleFormat : null,
            cat.FoundProject != loadedCat.FoundProject ? cat.FoundProject : null);
        var label = saved.Count > 0 ? $"{saved.Count} 頁の図面名・縮尺" : "目録の項目";
        SetBusy(true);
        try
        {
            var result = await Runner.SetMetaAsync(BinderPath, changes, true, AddLine, label,
                catChange.ProjectName, catChange.ScaleFormat, catChange.FoundProject);
            if (result == null) { AddLine("✘ 保存できませんでした"); return; }
            Apply(result);
            AddLine($"✔ 図面名・縮尺を保存しました（{saved.Count} 頁）");
            PushSavedUndo(label, saved, catChange, new PanelState(focusedPage));
        }
        finally { SetBusy(false); }
    }
}
