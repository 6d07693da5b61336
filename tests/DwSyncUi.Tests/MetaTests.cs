/*
 * Drives the 目録編集 panel of SyncPage: its one row per page, the title block fetch, saving into the
 * binder's "meta" object, undo and redo of edits and saves, and the CSV export. Open builds a
 * binder of A (L1, L2) and B (M1), renders it, opens the panel and waits for its three rows, so
 * each test starts from the same three pages. The other helpers read the panel's inputs and undo
 * count, or read the binder file back through Harness.OnDisk, so each check covers both what the
 * page shows and what it wrote.
 */
using System.Text.Json;
using AngleSharp.Dom;

namespace DwSyncUi.Tests;

// 目録編集: the MetaPanel rows, 表題欄から取得, 保存 and its undo, EXCEL に出力 (issue 8).
public class MetaTests
{
    static async Task<string> Open(Harness h)
    {
        var b = h.Binder(h.Dwg("A", 1, "L1", "L2"), h.Dwg("B", 1, "M1"));
        h.Render(b);
        h.WaitLog("■ b.xbd: 2 文書");
        await h.Click("目録編集");
        h.Wait(() => MetaRows(h).Count == 3, "meta rows");
        return b;
    }

    static List<IElement> MetaRows(Harness h) => h.Cut.FindAll(".metapanel tbody tr").ToList();

    /// <summary>
    /// Per the save test, column 0 is the name, 1 the scale and 2 the group.
    /// </summary>
    static IElement Field(Harness h, int row, int col) => MetaRows(h)[row].QuerySelectorAll("input")[col];

    /// <summary>
    /// Input 0 is the project name written as meta.projectName, and input 1 starts as "1:".
    /// </summary>
    static IElement Cat(Harness h, int i) => h.Cut.FindAll(".metapanel .setrow input")[i];

    static string Undo(Harness h) => h.Cut.FindAll(".undobar .cnt")[0].TextContent;

    static JsonElement Meta(Harness h, string b) => h.OnDisk(b).GetProperty("meta");

    /// <summary>
    /// Pages are keyed by page number as a string, and a page never saved reads as "".
    /// </summary>
    static string PageName(Harness h, string b, string page) =>
        Meta(h, b).GetProperty("pages").TryGetProperty(page, out var p) ? p.GetProperty("name").GetString()! : "";

    [Fact]
    public async Task Meta_edit_lists_each_page_with_document_layout_and_fields_and_closes()
    {
        using var h = new Harness();
        await Open(h);
        var cells = MetaRows(h).Select(r => r.Children.Take(3).Select(c => c.TextContent).ToArray()).ToList();
        // Each row starts with page number, document name and layout name, numbered across
        // documents: A has pages 1 and 2, B has page 3.
        Assert.Equal([["1", "A", "L1"], ["2", "A", "L2"], ["3", "B", "M1"]], cells);
        Assert.All(MetaRows(h), r => Assert.Equal(3, r.QuerySelectorAll("input").Length));
        Assert.Equal(["", "1:"], new[] { Cat(h, 0), Cat(h, 1) }.Select(i => i.GetAttribute("value")));
        Assert.Contains("業務名", h.Cut.Find(".metapanel").TextContent);
        await h.Click("閉じる");
        Assert.Empty(h.Cut.FindAll(".metapanel"));
    }

    [Fact]
    public async Task Title_blocks_show_beside_each_row_and_a_rows_take_fills_its_fields()
    {
        using var h = new Harness();
        await Open(h);
        await h.Click("表題欄から取得");
        h.WaitLog("✔ 表題欄から 3 頁分を取得しました");
        // Columns 6 to 8 show the title block read from the drawing, which Dwg builds as l+"図",
        // "1:100" and "注"+l.
        Assert.Equal(["L2図", "1:100", "注L2"], MetaRows(h)[1].Children.Skip(6).Take(3).Select(c => c.TextContent));
        Assert.Contains("表題欄: P工事", h.Cut.Find(".metapanel .setrow").TextContent);

        // The row's button copies its own title block into its fields only, so row 0 stays empty.
        await h.Tap(() => MetaRows(h)[1].QuerySelector("button")!);
        Assert.Equal("L2図", Field(h, 1, 0).GetAttribute("value"));
        Assert.Equal("1:100", Field(h, 1, 1).GetAttribute("value"));
        Assert.Equal("表題欄から取得", Field(h, 1, 0).GetAttribute("title"));
        Assert.Equal("", Field(h, 0, 0).GetAttribute("value"));
    }

    [Fact]
    public async Task Save_writes_the_edits_into_the_binder_and_unsaved_steps_go_with_the_panel()
    {
        using var h = new Harness();
        var b = await Open(h);
        await h.Type(() => Field(h, 0, 0), "一階平面図");
        await h.Type(() => Field(h, 0, 1), "1:50");
        await h.Type(() => Field(h, 0, 2), "意匠");
        await h.Type(() => Cat(h, 0), "新庁舎");
        // Each typed change is one undo step: three fields plus the catalog make 4.
        Assert.Equal("4", Undo(h));
        await h.Click("↶");
        // Undo reverts only the last step (the catalog), and the page 1 name stays.
        h.Wait(() => Cat(h, 0).GetAttribute("value") == "" && Undo(h) == "3", "catalog edit undone");
        Assert.Equal("一階平面図", Field(h, 0, 0).GetAttribute("value"));
        await h.Click("↷");
        h.Wait(() => Cat(h, 0).GetAttribute("value") == "新庁舎", "catalog edit redone");

        await h.Click("保存");
        h.WaitLog("✔ 図面名・縮尺を保存しました（1 頁）");
        var page = Meta(h, b).GetProperty("pages").GetProperty("1");
        // Typed values are saved with origin "manual".
        Assert.Equal(["一階平面図", "1:50", "意匠", "manual"],
            new[] { "name", "scale", "group", "origin" }.Select(k => page.GetProperty(k).GetString()));
        Assert.Equal("新庁舎", Meta(h, b).GetProperty("projectName").GetString());
        // The save replaces the four edit steps with one save step.
        Assert.Equal("1", Undo(h));

        await h.Type(() => Field(h, 1, 0), "二階");
        Assert.Equal("2", Undo(h));
        await h.Click("閉じる");
        // Closing the panel drops the unsaved edit's step, so the save is the only step left.
        Assert.Equal("1", Undo(h));
        Assert.Equal("元に戻す: 1 頁の図面名・縮尺", h.Button("↶").GetAttribute("title"));
        Assert.Equal("", PageName(h, b, "2"));
    }

    [Fact]
    public async Task Undo_of_a_save_restores_the_binders_meta_redo_applies_it_and_another_path_refuses()
    {
        using var h = new Harness();
        var b = await Open(h);
        await h.Type(() => Field(h, 0, 0), "一階");
        await h.Click("保存");
        h.Wait(() => PageName(h, b, "1") == "一階", "saved on disk");

        // Undoing a save rewrites the binder's meta on disk, and the open panel reloads from it.
        await h.Click("↶");
        h.WaitLog("↶ 元に戻しました: 1 頁の図面名・縮尺");
        Assert.Equal("", PageName(h, b, "1"));
        h.Wait(() => Field(h, 0, 0).GetAttribute("value") == "", "panel reloaded");

        await h.Click("↷");
        h.WaitLog("↷ やり直しました: 1 頁の図面名・縮尺");
        Assert.Equal("一階", PageName(h, b, "1"));
        h.Wait(() => Field(h, 0, 0).GetAttribute("value") == "一階", "panel shows the redo");

        // Each redo writes its own save's 業務名, not the latest save's (issue 12).
        string Project() => Meta(h, b).GetProperty("projectName").GetString()!;
        foreach (var p in new[] { "第1工区", "第2工区" })
        {
            await h.Type(() => Cat(h, 0), p);
            await h.Click("保存");
            h.Wait(() => Project() == p, "catalog saved");
        }
        // With saves for 一階, 第1工区 and 第2工区 the count is 3. Two undos go to 2 (第1工区) and 1 (""),
        // and two redos go back up to 3. Each redo writes the project name of its own save.
        foreach (var (button, p, count) in new[] { ("↶", "第1工区", "2"), ("↶", "", "1"), ("↷", "第1工区", "2"), ("↷", "第2工区", "3") })
        {
            await h.Click(button);
            h.Wait(() => Undo(h) == count && Project() == p && Cat(h, 0).GetAttribute("value") == p, $"{button} → {p}");
        }

        // With the path field naming another binder, undo refuses and leaves both the count and
        // the file unchanged.
        await h.Type(() => h.Cut.Find("input.path"), Path.Combine(h.Dir, "other.xbd"));
        await h.Click("↶");
        h.WaitLog("↶ 元に戻せませんでした: 目録の項目");
        Assert.Equal("3", Undo(h));
        Assert.Equal("一階", PageName(h, b, "1"));
    }

    [Fact]
    public async Task Excel_output_writes_the_catalog_beside_the_binder()
    {
        using var h = new Harness();
        await Open(h);
        await h.Click("EXCEL に出力");
        var csv = Path.Combine(h.Dir, "b_目録.csv");
        h.WaitLog($"✔ 目録を出力しました: {csv}");
        // The first two lines are skipped. Each row holds page number, layout, two empty fields
        // and a last number, which matches the page number here.
        Assert.Equal(["1,L1,,,1", "2,L2,,,2", "3,M1,,,3"], File.ReadAllLines(csv).Skip(2));
    }
}
