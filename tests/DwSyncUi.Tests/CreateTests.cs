/*
 * Drives the rendered component through the Harness to check how a new binder is built when none
 * is open. The tests scan drawings into the add panel, choose layouts by checkbox, queue them as
 * pending rows and write the binder file. Each test builds its own Harness in a using block and
 * renders it. It then acts through clicks and checkbox changes and checks both the markup and the
 * log or file on disk. The helpers read the queued rows, toggle one layout checkbox by its
 * position, and read the undo button's text.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;

namespace DwSyncUi.Tests;

// Issue 5: no binder open → 新しいバインダーを作る.
public class CreateTests
{
    /// <summary>
    /// Joins the second and third cells of each queued row (tr.added) with a space, so a row reads
    /// like "A.dwg 2 件（L1, L3）" in the asserts. An empty list means nothing is queued.
    /// </summary>
    private static List<string> Queued(Harness h) => h.Cut.FindAll("section.docs tbody tr.added")
        .Select(r => $"{r.Children[1].TextContent.Trim()} {r.Children[2].TextContent.Trim()}").ToList();

    /// <summary>
    /// The box index counts layout checkboxes across every scanned drawing in scan order. With A
    /// holding L1, L2, L3 and B holding M1, box 2 is L3 and box 3 is M1.
    /// </summary>
    private static Task Check(Harness h, int box, bool on) =>
        h.Cut.FindAll(".layoutlist input")[box].ChangeAsync(new ChangeEventArgs { Value = on });

    private static string Undo(Harness h) => h.Cut.Find("button[aria-label='元に戻す']").TextContent;

    [Fact]
    public async Task Add_DWG_lists_each_drawings_layouts_checked_and_logs_one_it_cannot_read()
    {
        using var h = new Harness();
        // A file whose content is not a drawing, placed between two good ones, so the scan must
        // log it and still list the drawings after it.
        var bad = Path.Combine(h.Dir, "bad.dwg");
        File.WriteAllText(bad, "{ not a drawing");
        h.Render();
        await h.Scan(h.Dwg("A", 1, "L1", "L2"), bad, h.Dwg("B", 1, "M1"));
        // Only the two readable drawings get a heading, in the order they were passed to Scan.
        Assert.Equal(["A.dwg", "B.dwg"], h.Cut.FindAll("h3.dwghead").Select(x => x.TextContent));
        var labels = h.Cut.FindAll(".layoutlist label");
        // Whitespace runs inside each label are collapsed before comparing, so line breaks in the
        // markup do not matter.
        Assert.Equal(["[1] L1 用紙=A3 / ペン=mono.ctb", "[2] L2 用紙=A3 / ペン=mono.ctb", "[1] M1 用紙=A3 / ペン=mono.ctb"],
            labels.Select(l => Regex.Replace(l.TextContent, @"\s+", " ").Trim()));
        // Every listed layout starts checked, so the add button offers all 3.
        Assert.All(labels, l => Assert.True(l.QuerySelector("input")!.HasAttribute("checked")));
        Assert.Contains($"✘ 図面を読めません: {bad}", h.Log);
        Assert.Contains("選択した 3 件を追加予定に入れる", h.Button("選択した").TextContent);
        // Scanning alone writes no .xbd file into the test folder.
        Assert.Empty(Directory.GetFiles(h.Dir, "*.xbd"));
    }

    [Fact]
    public async Task Checked_layouts_are_queued_in_scan_order_as_one_step_and_Cancel_queues_nothing()
    {
        using var h = new Harness();
        var a = h.Dwg("A", 1, "L1", "L2", "L3");
        var b = h.Dwg("B", 1, "M1");
        h.Render();
        await h.Scan(a, b);
        // Unchecking all four boxes leaves 0 selected, which disables the add button.
        for (var i = 0; i < 4; i++) await Check(h, i, false);
        Assert.Contains("選択した 0 件", h.Button("選択した").TextContent);
        Assert.True(h.Button("選択した").HasAttribute("disabled"));
        // The boxes are re-checked out of order (L3, then L1, then M1). The queued rows below
        // still follow scan order, with L1 before L3.
        await Check(h, 2, true);
        await Check(h, 0, true);
        await Check(h, 3, true);
        Assert.False(h.Button("選択した").HasAttribute("disabled"));
        await h.Click("選択した 3 件");
        Assert.Equal(["A.dwg 2 件（L1, L3）", "B.dwg 1 件（M1）"], Queued(h));
        Assert.Empty(h.Cut.FindAll(".addpanel"));
        // The whole add is one undo step, shown as ↶ 1.
        Assert.Equal("↶ 1", Undo(h));
        Assert.Equal("バインダー作成（2 図面）", h.Button("バインダー作成").TextContent);

        // A second scan followed by キャンセル closes the panel and leaves the two earlier queued rows
        // as they were.
        await h.Scan(h.Dwg("C", 1, "N1"));
        await h.Click("キャンセル");
        Assert.Empty(h.Cut.FindAll(".addpanel"));
        Assert.Equal(2, Queued(h).Count);

        // One undo removes both queued drawings together, which shows they were queued as a single
        // step.
        await h.Cut.Find("button[aria-label='元に戻す']").ClickAsync(new());
        Assert.Empty(Queued(h));
    }

    [Fact]
    public async Task Cancel_on_a_queued_row_removes_it_and_undo_redo_bring_it_back_and_take_it_again()
    {
        using var h = new Harness();
        h.Render();
        await h.Scan(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"));
        await h.Click("選択した");
        // The button in the first queued row removes that row, so A goes and B stays.
        await h.Cut.Find("section.docs tbody tr.added button").ClickAsync(new());
        Assert.Equal(["B.dwg 1 件（M1）"], Queued(h));
        var undo = h.Cut.Find("button[aria-label='元に戻す']");
        Assert.Equal("元に戻す: 追加予定の取り消し", undo.GetAttribute("title"));
        await undo.ClickAsync(new());
        Assert.Equal(2, Queued(h).Count);
        // Undo and redo each log the label of the step they act on.
        h.WaitLog("↶ 元に戻しました: 追加予定の取り消し");
        var redo = h.Cut.Find("button[aria-label='やり直し']");
        Assert.Equal(("やり直し: 追加予定の取り消し", "↷ 1"), (redo.GetAttribute("title"), redo.TextContent));
        await redo.ClickAsync(new());
        Assert.Equal(["B.dwg 1 件（M1）"], Queued(h));
        h.WaitLog("↷ やり直しました: 追加予定の取り消し");
    }

    [Fact]
    public async Task Create_writes_the_queued_drawings_in_order_and_opens_the_new_binder()
    {
        using var h = new Harness();
        h.Render();
        await h.Scan(h.Dwg("B", 1, "M1"), h.Dwg("A", 1, "L1", "L2"));
        // Box 0 is B's M1 and box 1 is A's L1, so A is queued with L2 only.
        await Check(h, 1, false);
        await h.Click("選択した");
        var xbd = Path.Combine(h.Dir, "new", "n.xbd");
        Directory.CreateDirectory(Path.GetDirectoryName(xbd)!);
        // The answer for the save prompt is set before the click, keyed by the prompt's title.
        h.Prompt("バインダーの保存先", xbd);
        await h.Click("バインダー作成（2 図面）");
        h.WaitLog("✔ バインダーを作成しました");
        // Drawings are written in queue order, B then A, not sorted by name.
        Assert.Equal(["B", "A"], h.DocNames(xbd));
        var docs = h.OnDisk(xbd).GetProperty("docs");
        Assert.Equal("M1", docs[0].GetProperty("pages")[0].GetProperty("layout").GetString());
        // Only the checked layout L2 becomes a page of A.
        Assert.Equal(["L2"], docs[1].GetProperty("pages").EnumerateArray().Select(p => p.GetProperty("layout").GetString()));
        h.Wait(() => h.Rows().Count == 2, "the new binder's table");
        Assert.Equal(["B", "A"], h.Rows().Select(r => r[2]));
        Assert.All(h.Rows(), r => Assert.Equal("最新", r[6]));
        // After creating, the new binder is open, and its path fills the path input.
        Assert.Equal(xbd, h.Cut.Find("input.path").GetAttribute("value"));
    }

    [Fact]
    public async Task Cancel_while_creating_stops_before_the_next_drawing_and_keeps_the_rest_queued()
    {
        using var h = new Harness();
        var f = h.Dwg("F", 1, "P1");
        // The pipe on F lets the test pause the helper while it works on that drawing.
        using var pipe = h.Pipe(f);
        h.Render();
        await h.Scan(f, h.Dwg("B", 1, "M1"));
        await h.Click("選択した");
        var xbd = Path.Combine(h.Dir, "c.xbd");
        h.Prompt("バインダーの保存先", xbd);
        var held = pipe.Hold(1);
        // The click is started but not awaited, so the test can press cancel while the create is
        // still running.
        var run = h.Click("バインダー作成");
        await held; // the helper is printing drawing 1, past its cancel check
        await h.Click("キャンセル");
        pipe.Release();
        await run;
        // Drawing 1 still finishes after the cancel, so the binder is written with 1 of the 2
        // drawings.
        h.WaitLog("■ キャンセル: 1 / 2");
        h.WaitLog("■ キャンセルしました。1 / 2 図面でバインダーを作りました");
        Assert.Equal(["F"], h.DocNames(xbd));
        h.Wait(() => h.Rows().Count == 1, "the binder with drawing 1");
        // B is not lost: it stays queued as a pending change of the binder that is now open.
        Assert.Equal(["B.dwg"], h.Cut.FindAll("tr.added").Select(r => r.Children[4].TextContent));
        Assert.Contains("保留中の変更 1 件", h.Cut.Find("span.pending").TextContent);
    }

    [Fact]
    public async Task A_create_that_fails_keeps_the_drawings_queued()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"));
        h.Render();
        // A binder is already open here, so the create starts from an open binder.
        await h.Type(() => h.Cut.Find("input.path"), b);
        await h.Scan(h.Dwg("B", 1, "M1"));
        await h.Click("選択した");
        // The queued drawing's file is deleted after queuing, so writing the new binder fails.
        File.Delete(h.Dwg("B", 1));
        h.Prompt("バインダーの保存先", Path.Combine(h.Dir, "n.xbd"));
        await h.Click("バインダー作成");
        h.WaitLog("✘ 作成に失敗しました");
        // After the failure the open binder stays listed with its one row, and B is still queued.
        h.Wait(() => h.Rows().Count == 1, "the open binder");
        Assert.Equal(["B.dwg"], h.Cut.FindAll("tr.added").Select(r => r.Children[4].TextContent));
    }
}
