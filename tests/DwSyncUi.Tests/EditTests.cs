/*
 * Checks pending edits on an open binder: rename, rotate, remove marks, reordering by buttons,
 * drag and keys, and row selection. It also covers path modes, copying and pasting names, applying
 * every edit in one batch, and updates with warnings, failures, retry and cancel. Relinking a
 * moved drawing, page numbering and restore from backup are tested too. Each test opens a binder
 * with Start, edits through the table rows, then clicks an update button and compares the table
 * columns with the binder JSON read back through OnDisk. The helpers reach a row by position, set
 * an input or select, press a row button or send a key.
 */
using System.Text.Json;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DwSyncUi.Tests;

// Issue 6: a binder open — pending edits, apply, update, warnings, failures, relink, page numbers, restore.
public class EditTests
{
    // Opens the binder at start. Row handlers are new delegates each render, so wait out the
    // opening's last render before clicking (else a stale handler id).
    private static async Task Start(Harness h, string b)
    {
        h.Render(b);
        h.WaitLog($"■ {Path.GetFileName(b)}: ");
        await h.Cut.InvokeAsync(() => { });
    }

    /// <summary>
    /// Column i of every table row. The tests read column 2 as the name, 3 as the path mode, 6 as
    /// the status, 8 as the page numbers and 9 as the rotation.
    /// </summary>
    private static List<string> Col(Harness h, int i) => h.Rows().Select(r => r[i]).ToList();
    /// <summary>
    /// Returns "" when there is no pending span, so tests can assert "no pending changes" with a
    /// plain string compare.
    /// </summary>
    private static string Pending(Harness h) => h.Cut.FindAll("span.pending").FirstOrDefault()?.TextContent ?? "";
    private static IElement Undo(Harness h) => h.Cut.Find("button[aria-label='元に戻す']");
    private static IElement Redo(Harness h) => h.Cut.Find("button[aria-label='やり直し']");
    /// <summary>
    /// The Ctrl and Shift flags drive row selection: a Shift click extends a range from the last
    /// clicked row, and a Ctrl click toggles one row.
    /// </summary>
    private static Task Press(IElement e, bool ctrl = false, bool shift = false) => e.ClickAsync(new MouseEventArgs { CtrlKey = ctrl, ShiftKey = shift });
    private static Task Set(IElement e, object value) => e.ChangeAsync(new ChangeEventArgs { Value = value });
    private static Task Name(Harness h, int pos, string name) => Set(h.Tr(pos).QuerySelector("input.docname")!, name);
    private static Task Rotate(Harness h, int pos, string deg) => Set(h.Tr(pos).QuerySelector("select")!, deg);
    /// <summary>
    /// The first button in a row's actions marks the row for removal, or shows 取消 and clears the
    /// mark when the row is already marked.
    /// </summary>
    private static Task Mark(Harness h, int pos) => Press(h.Tr(pos).QuerySelector(".rowactions button")!);
    /// <summary>
    /// Keys go to the docs section, which handles ArrowDown, Shift+ArrowDown, Delete and Ctrl+A in
    /// the tests below.
    /// </summary>
    private static Task Key(Harness h, string key, bool ctrl = false, bool shift = false) =>
        h.Cut.Find("section.docs").KeyDownAsync(new KeyboardEventArgs { Key = key, CtrlKey = ctrl, ShiftKey = shift });
    private static JsonElement Doc(Harness h, string b, int i) => h.OnDisk(b).GetProperty("docs")[i];
    /// <summary>
    /// The drawing version is the fourth value of the first line on the first page minus 20. A
    /// stored 22.0 gives version 2.
    /// </summary>
    private static int Ver(Harness h, string b, int i) => (int)Doc(h, b, i).GetProperty("pages")[0].GetProperty("lines")[0][3].GetDouble() - 20;
    private static int Pages(Harness h, string b, int i) => Doc(h, b, i).GetProperty("pages").GetArrayLength();

    private static async Task Update(Harness h, string button, int done = 1)
    {
        await h.Click(button);
        h.Wait(() => h.LogCount("✔ 更新が完了しました") == done, "update done");
    }

    [Fact]
    public async Task Rename_rotate_and_remove_marks_are_undoable_steps_and_Discard_drops_them()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"), h.Dwg("C", 1, "N1"));
        var before = File.ReadAllText(b);
        await Start(h, b);
        Assert.True(h.Button("更新する").HasAttribute("disabled"));
        // " X " is refused with a row warning (a name needs at least two characters). It counts as
        // no change, and the row keeps A.
        await Name(h, 0, " X ");
        Assert.Contains("文書名は 2 文字以上", h.Cut.Find("tr.rowwarn").TextContent);
        Assert.Equal(("", "A"), (Pending(h), h.Rows()[0][2]));
        await Name(h, 0, "A改");
        Assert.Empty(h.Cut.FindAll("tr.rowwarn"));
        Assert.Equal("保留中の変更 1 件（「更新する」で反映）", Pending(h));
        Assert.Equal("変更を適用して更新する", h.Button("変更を適用").TextContent);
        await Rotate(h, 1, "0"); // already 0°: no step
        Assert.Equal("↶ 2", Undo(h).TextContent);
        await Rotate(h, 1, "90");
        // The 90° rotation is the third undo step, labelled 回転, and shows in column 9 of row 1.
        Assert.Equal(("↶ 3", "元に戻す: 回転", "90"), (Undo(h).TextContent, Undo(h).GetAttribute("title"), h.Rows()[1][9]));

        // Click B, Ctrl-click C, then mark C. Because C is in the selection, both B and C get
        // marked, for 4 changes with the rename and rotation.
        await Press(h.Tr(1));
        await Press(h.Tr(2), ctrl: true);
        await Mark(h, 2);
        Assert.Equal(["B", "C"], h.Cut.FindAll("tr.removing").Select(r => r.QuerySelector("input")!.GetAttribute("value")));
        Assert.Contains("変更 4 件", Pending(h));
        await Mark(h, 1); // 取消 on a selected row: the whole selection
        Assert.Empty(h.Cut.FindAll("tr.removing"));
        // Undo restores both marks as one step, and redo clears them again.
        await Press(Undo(h));
        Assert.Equal(2, h.Cut.FindAll("tr.removing").Count);
        Assert.Equal(("↷ 1", "やり直し: 削除の印"), (Redo(h).TextContent, Redo(h).GetAttribute("title")));
        await Press(Redo(h));
        Assert.Empty(h.Cut.FindAll("tr.removing"));
        await Mark(h, 0); // not in the selection: that row alone
        Assert.Equal("取消", h.Cut.Find("tr.removing .rowactions button").TextContent);
        // The 3 changes are the rename, the rotation and A's mark.
        Assert.Contains("変更 3 件", Pending(h));

        // 破棄 drops every pending change and disables the update button again. Discarding is itself
        // an undo step.
        await h.Click("破棄");
        Assert.Equal(("", "A", "0"), (Pending(h), h.Rows()[0][2], h.Rows()[1][9]));
        Assert.True(h.Button("更新する").HasAttribute("disabled"));
        // Undo brings back all three discarded changes. The binder file is unchanged, since
        // nothing was applied.
        await Press(Undo(h));
        Assert.Equal(("A改", "90", 1), (h.Rows()[0][2], h.Rows()[1][9], h.Cut.FindAll("tr.removing").Count));
        h.WaitLog("↶ 元に戻しました: 保留中の変更を破棄");
        Assert.Equal(before, File.ReadAllText(b));
    }

    [Fact]
    public async Task Move_buttons_drag_and_keys_reorder_and_mark_and_apply_maps_the_order_after_removals()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"), h.Dwg("C", 1, "N1"), h.Dwg("D", 1, "P1"));
        await Start(h, b);
        // The top row's up button is disabled.
        Assert.True(h.Tr(0).QuerySelector("button[title='上へ']")!.HasAttribute("disabled"));
        await Press(h.Tr(0).QuerySelector("button[title='下へ']")!);
        Assert.Equal(["B", "A", "C", "D"], Col(h, 2));
        // Dragging the last row onto the first puts D on top. The earlier move plus this drag are
        // two undo steps but one pending change.
        await h.Tr(3).DragStartAsync(new());
        await h.Tr(0).DragEnterAsync(new());
        Assert.Contains("dragover", h.Tr(0).ClassName);
        await h.Tr(0).DropAsync(new());
        await h.Tr(3).DragEndAsync(new());
        Assert.Equal(["D", "B", "A", "C"], Col(h, 2));
        Assert.Equal(("保留中の変更 1 件（「更新する」で反映）", "↶ 2"), (Pending(h), Undo(h).TextContent));
        await Press(Undo(h));
        Assert.Equal(["B", "A", "C", "D"], Col(h, 2));
        await Press(Redo(h));

        // Two ArrowDowns and a Shift+ArrowDown leave B and A selected, which are rows 1 and 2 of
        // D, B, A, C.
        await Key(h, "ArrowDown");
        await Key(h, "ArrowDown");
        await Key(h, "ArrowDown", shift: true);
        Assert.Equal(["B", "A"], h.Cut.FindAll("tr.selected").Select(r => r.QuerySelector("input")!.GetAttribute("value")));
        // Delete marks both selected rows in one undo step.
        await Key(h, "Delete");
        Assert.Equal(("↶ 3", "元に戻す: 削除の印"), (Undo(h).TextContent, Undo(h).GetAttribute("title")));
        Assert.Equal(2, h.Cut.FindAll("tr.removing").Count);
        // Ctrl+A selects all four rows, including the two marked ones.
        await Key(h, "a", ctrl: true);
        Assert.Equal(4, h.Cut.FindAll("tr.selected").Count);

        // Applying removes B and A and keeps the D-before-C order.
        await Update(h, "変更を適用して更新する");
        Assert.Equal(["D", "C"], h.DocNames(b)); // the order [4,3] of the documents left is sent as 2,1
        Assert.Equal(["D", "C"], Col(h, 2));
    }

    [Fact]
    public async Task Click_Ctrl_Shift_select_rows_whose_path_mode_changes_and_Add_DWG_queues_on_an_open_binder()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"), h.Dwg("C", 1, "N1"));
        await Start(h, b);
        // Pressing the path-mode header button with no row selected only logs a hint and opens no
        // panel.
        await Press(h.Cut.Find("th.pathhead2 button"));
        h.WaitLog("保存パス管理を変える行を選んでから押してください");
        Assert.Empty(h.Cut.FindAll(".pathpanel"));
        // Clicking A and Shift-clicking C selects all three rows. The Ctrl click on B then takes
        // it out, leaving A and C.
        await Press(h.Tr(0));
        await Press(h.Tr(2), shift: true);
        Assert.Equal(3, h.Cut.FindAll("tr.selected").Count);
        await Press(h.Tr(1), ctrl: true);
        await Press(h.Cut.Find("th.pathhead2 button"));
        Assert.Contains("選んだ 2 件の図面", h.Cut.Find(".pathpanel").TextContent);
        await h.Click("バインダーと同一フォルダ");
        Assert.Empty(h.Cut.FindAll(".pathpanel"));
        // Only A and C change to same-folder; B keeps its absolute mode. The path cell's title
        // flags the change as planned.
        Assert.Equal(["同一フォルダ", "絶対パス", "同一フォルダ"], Col(h, 3));
        Assert.Equal("A.dwg（変更予定）", h.Tr(0).QuerySelector("td.pathcell")!.GetAttribute("title"));

        await h.Scan(h.Dwg("D", 1, "Q1", "Q2"));
        await h.Click("選択した");
        // Cells 4 to 6 of the queued row show the file, the page count with layout names, and the
        // pending tag.
        Assert.Equal(["D.dwg", "2 件（Q1, Q2）", "追加予定"], h.Cut.Find("tr.added").Children.Skip(4).Take(3).Select(c => c.TextContent.Trim()));
        // The 3 changes are the two path-mode changes and the add.
        Assert.Contains("変更 3 件", Pending(h));
        await Update(h, "変更を適用して更新する");
        // The added D is saved with the abs path mode.
        Assert.Equal(["same", "abs", "same", "abs"], h.OnDisk(b).GetProperty("docs").EnumerateArray().Select(d => d.GetProperty("pathMode").GetString()));
        Assert.Equal(["A", "B", "C", "D"], Col(h, 2));
        // D's two layouts become two pages of document 4.
        Assert.Equal(2, Pages(h, b, 3));
    }

    [Fact]
    public async Task Copy_names_copies_in_display_order_and_paste_renames_from_the_top()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"), h.Dwg("C", 1, "N1"));
        await Start(h, b);
        await Press(h.Tr(0).QuerySelector("button[title='下へ']")!);
        await h.Click("文書名をコピー");
        // Names are copied in display order after the move, joined by CRLF.
        Assert.Equal("B\r\nA\r\nC", h.Ctx.JSInterop.Invocations["navigator.clipboard.writeText"].Single().Arguments[0]);
        h.WaitLog("文書名 3 件をコピーしました");

        // An empty clipboard only logs a message: no rename and no new undo step.
        h.Ctx.JSInterop.Setup<string?>("navigator.clipboard.readText").SetResult("");
        await h.Click("文書名を貼り付け");
        h.WaitLog("クリップボードに貼り付けられる文字がありません");
        Assert.Equal(["B", "A", "C"], Col(h, 2));
        Assert.Equal("↶ 1", Undo(h).TextContent);

        // Two lines rename the top two rows. The trailing newline adds no third name, so C keeps
        // its name.
        h.Ctx.JSInterop.Setup<string?>("navigator.clipboard.readText").SetResult("新B\r\n新A\r\n");
        await h.Click("文書名を貼り付け");
        h.WaitLog("文書名 2 件を貼り付けました");
        Assert.Equal(["新B", "新A", "C"], Col(h, 2));
        Assert.Equal(("↶ 2", "元に戻す: 文書名の貼り付け"), (Undo(h).TextContent, Undo(h).GetAttribute("title")));
        await Update(h, "変更を適用して更新する");
        Assert.Equal(["新B", "新A", "C"], h.DocNames(b));
    }

    [Fact]
    public async Task Apply_does_every_kind_of_edit_in_one_batch_with_one_backup_that_restore_returns_to()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"), h.Dwg("C", 1, "N1"), h.Dwg("D", 1, "P1"));
        var before = File.ReadAllText(b);
        var e = h.Dwg("E", 1, "Q1");
        // A's drawing is written again as version 2 before opening, so the apply also updates A.
        h.Dwg("A", 2, "L1");
        await Start(h, b);
        // Six edits, one of each kind: rename C, rotate A, mark B, drag D to the top, set row 0
        // (now D) to the relative path mode, and add E.
        await Name(h, 2, "C改");
        await Rotate(h, 0, "90");
        await Mark(h, 1);
        await h.Tr(3).DragStartAsync(new());
        await h.Tr(0).DropAsync(new());
        await Press(h.Tr(0));
        await Press(h.Cut.Find("th.pathhead2 button"));
        await h.Click("バインダーからの相対パス");
        await h.Scan(e);
        await h.Click("選択した");
        Assert.Equal("保留中の変更 6 件（「更新する」で反映）", Pending(h));

        await Update(h, "変更を適用して更新する");
        // B is gone, D is first, C is renamed and E is appended. Document 1 (A) is rotated 90° and
        // updated to version 2.
        Assert.Equal(["D", "A", "C改", "E"], h.DocNames(b));
        Assert.Equal(["D", "A", "C改", "E"], Col(h, 2));
        Assert.Equal(("rel", 90, 2), (Doc(h, b, 0).GetProperty("pathMode").GetString(), Doc(h, b, 1).GetProperty("rotate").GetInt32(), Ver(h, b, 1)));
        Assert.All(Col(h, 6), s => Assert.Equal("最新", s));
        // The .dbuk backup holds the binder as it was before the whole batch, so one restore
        // returns to it.
        Assert.Equal(before, File.ReadAllText(b + ".dbuk"));

        await h.Click("更新前に戻す");
        h.WaitLog("✔ 更新前の状態に戻しました");
        Assert.Equal(before, File.ReadAllText(b));
        Assert.Equal(["A", "B", "C", "D"], Col(h, 2));
    }

    [Fact]
    public async Task Update_updates_the_changed_documents_and_force_rebuilds_all()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"));
        await Start(h, b);
        // With nothing known to be stale the update button is disabled. 状態を確認 then finds A's new
        // version.
        Assert.True(h.Button("更新する").HasAttribute("disabled"));
        h.Dwg("A", 2, "L1");
        await h.Click("状態を確認");
        Assert.Equal(["変更", "最新"], Col(h, 6));
        await Update(h, "更新する");
        Assert.Equal(["最新", "最新"], Col(h, 6));
        Assert.Equal((2, 1), (Ver(h, b, 0), Ver(h, b, 1)));
        // Only changed documents are updated, so nothing is logged for document 2.
        Assert.DoesNotContain("文書2:", h.Log);
        Assert.True(h.Button("更新する").HasAttribute("disabled"));

        // The force checkbox enables the button with nothing changed, rebuilds both documents, and
        // is unchecked again afterward.
        await Set(h.Cut.Find("label.force input"), true);
        Assert.False(h.Button("更新する").HasAttribute("disabled"));
        await Update(h, "更新する", 2);
        Assert.Contains("✔ 文書2 を更新しました", h.Log);
        Assert.False(h.Cut.Find("label.force input").HasAttribute("checked"));
    }

    [Fact]
    public async Task Layout_warnings_skip_a_document_until_it_is_updated_ignoring_them()
    {
        using var h = new Harness();
        // A and B lose their second layouts and C gets a new version. The lost layouts raise
        // warnings that hold A and B back.
        var b = h.Binder(h.Dwg("A", 1, "L1", "L2"), h.Dwg("B", 1, "M1", "M2"), h.Dwg("C", 1, "N1"));
        h.Dwg("A", 1, "L1");
        h.Dwg("B", 1, "M1");
        h.Dwg("C", 2, "N1");
        await Start(h, b);
        await h.Click("更新する");
        h.WaitLog("⚠ 注意のある図面があります");
        Assert.Equal(["変更", "変更", "最新"], Col(h, 6));
        var warns = h.Cut.FindAll("tr.rowwarn");
        Assert.Equal(2, warns.Count);
        Assert.Contains("レイアウト L2 が図面に見つかりません", warns[0].TextContent);
        // A and B keep their two pages, while C is updated to version 2.
        Assert.Equal((2, 2, 2), (Pages(h, b, 0), Pages(h, b, 1), Ver(h, b, 2)));
        Assert.Contains("変更のある文書はすべて見送られています", h.Cut.Find(".skipnote").TextContent);
        Assert.True(h.Button("更新する").HasAttribute("disabled"));

        // 無視して更新 on the first warning row updates only A and drops its missing page; B stays
        // warned and changed.
        await h.Click("無視して更新");
        h.WaitLog("✔ 更新が完了しました");
        Assert.Contains("レイアウト M2", h.Cut.Find("tr.rowwarn").TextContent);
        Assert.Equal(["最新", "変更", "最新"], Col(h, 6));
        Assert.Equal(1, Pages(h, b, 0));

        // The update that ignores all layout warnings handles B. Its warning row then only records
        // that M2 was dropped and offers no buttons.
        await Update(h, "レイアウト変更の注意を全て無視して更新", 2);
        Assert.Equal(1, Pages(h, b, 1));
        Assert.Contains("レイアウト M2 は図面から無くなっていたため", h.Cut.Find("tr.rowwarn").TextContent);
        Assert.Empty(h.Cut.FindAll("tr.rowwarn button"));
        Assert.Empty(h.Cut.FindAll(".skipnote"));
    }

    [Fact]
    public async Task No_watch_folder_says_so_and_offers_no_retry()
    {
        using var h = new Harness(watchFolder: false);
        // The watch folder exists while the binder is made and is deleted before it is opened.
        Directory.CreateDirectory(Path.Combine(h.Dir, "watch"));
        var b = h.Binder(h.Dwg("A", 1, "L1"));
        Directory.Delete(Path.Combine(h.Dir, "watch"));
        h.Dwg("A", 2, "L1");
        await Start(h, b);
        await h.Click("更新する");
        h.WaitLog("✘ DocuWorks の出力先が分かりません");
        // This failure gives no retry button, and A stays at version 1.
        Assert.Empty(h.Cut.FindAll("button.retry"));
        Assert.Equal(1, Ver(h, b, 0));
    }

    [Fact]
    public async Task A_failing_drawing_offers_retry_skip_which_updates_the_rest_and_cancel()
    {
        using var h = new Harness();
        var a = h.Dwg("A", 1, "L1");
        var b = h.Binder(a, h.Dwg("B", 1, "M1"));
        // A's drawing is broken after the binder is made, so its update fails, while B has a new
        // version.
        File.WriteAllText(a, "{ broken");
        h.Dwg("B", 2, "M1");
        await Start(h, b);
        await h.Click("更新する");
        h.WaitLog("✘ 更新できなかった図面があります");
        // B is updated even though A failed.
        Assert.Equal(2, Ver(h, b, 1));
        // リトライ fails again, so the failure for document 1 is logged a second time.
        await h.Click("リトライ");
        h.Wait(() => h.LogCount("✘ 文書1 を更新できませんでした") == 2, "retried");
        h.Dwg("B", 3, "M1");
        // Skipping A updates the rest, which picks up the version 3 of B written just before.
        await Update(h, "この図面を飛ばす（A.dwg）");
        h.WaitLog("― 文書1 は飛ばしました");
        Assert.Equal(3, Ver(h, b, 1));
        Assert.Equal(["変更", "最新"], Col(h, 6));
        Assert.Empty(h.Cut.FindAll("button.retry"));

        // A third failure, then キャンセル clears the retry choices.
        await h.Click("更新する");
        h.Wait(() => h.LogCount("✘ 文書1 を更新できませんでした") == 3, "failed again");
        await h.Click("キャンセル");
        Assert.Empty(h.Cut.FindAll("button.retry"));
    }

    [Fact]
    public async Task Cancel_during_an_update_stops_before_the_next_drawing()
    {
        using var h = new Harness();
        var f = h.Dwg("F", 1, "P1");
        var b = h.Binder(h.Dwg("A", 1, "L1"), f, h.Dwg("C", 1, "N1"));
        using var pipe = h.Pipe(f);
        await Start(h, b);
        h.Dwg("A", 2, "L1");
        h.Dwg("C", 2, "N1");
        // The pipe's content comes from a version 2 drawing, so F also reads as changed.
        pipe.Json = File.ReadAllText(h.Dwg("F2", 2, "P1"));
        await h.Click("状態を確認");
        Assert.Equal(["変更", "変更", "変更"], Col(h, 6));
        var held = pipe.Hold(2); // read 1: choosing what to update; read 2: printing drawing 2
        var run = h.Click("更新する");
        await held;
        await h.Click("キャンセル");
        pipe.Release();
        await run;
        h.WaitLog("■ キャンセルしました（2 / 3 件は反映済み");
        // A and F reached version 2. C stays at 1 because the cancel stopped the run before it.
        Assert.Equal((2, 2, 1), (Ver(h, b, 0), Ver(h, b, 1), Ver(h, b, 2)));
        Assert.Equal(["最新", "最新", "変更"], Col(h, 6));
    }

    [Fact]
    public async Task Apply_stopping_partway_keeps_the_rest_pending_and_drops_an_order_the_removal_shifted()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"), h.Dwg("C", 1, "N1"));
        var d = h.Dwg("D", 1, "P1");
        await Start(h, b);
        // Mark A, move B below C, queue D, then delete D's file so the add step fails partway
        // through the apply.
        await Mark(h, 0);
        await Press(h.Tr(1).QuerySelector("button[title='下へ']")!);
        await h.Scan(d);
        await h.Click("選択した");
        File.Delete(d);
        await h.Click("変更を適用して更新する");
        h.WaitLog("並べ替えの指示は文書番号が変わったため取り消しました");
        var banner = h.Cut.FindAll(".banner.warn").Single(x => x.TextContent.Contains("変更の適用が途中で止まりました"));
        Assert.Contains("D.dwg の追加 で失敗しています", banner.TextContent);
        // The removal is applied. The order stays B, C because the move was dropped, and the
        // failed add remains as the 1 pending change.
        Assert.Equal(["B", "C"], h.DocNames(b));
        Assert.Equal(["B", "C"], Col(h, 2));
        Assert.Equal("保留中の変更 1 件（「更新する」で反映）", Pending(h));
        Assert.Single(h.Cut.FindAll("tr.added"));
        // 確認 dismisses the banner about the stopped apply.
        await h.Click("確認");
        Assert.DoesNotContain("変更の適用が途中で止まりました", h.Cut.Markup);
    }

    [Fact]
    public async Task Choosing_the_drawing_again_relinks_a_missing_document()
    {
        using var h = new Harness();
        var a = h.Dwg("A", 1, "L1");
        var b = h.Binder(a, h.Dwg("B", 1, "M1"));
        // A's drawing is moved into another folder, so document 1 opens as missing (欠落).
        var moved = Path.Combine(Directory.CreateDirectory(Path.Combine(h.Dir, "moved")).FullName, "A.dwg");
        File.Move(a, moved);
        await Start(h, b);
        Assert.Equal(["欠落", "最新"], Col(h, 6));
        h.Prompt("文書1「A」の元になった図面を選択", moved);
        await h.Click("図面を選び直す");
        h.WaitLog("✔ 文書1 の図面を「A.dwg」に繋ぎ直しました");
        // The file answered in the prompt becomes document 1's stored dwg path.
        Assert.Equal(moved, Doc(h, b, 0).GetProperty("dwg").GetString());
        Assert.Equal(["最新", "最新"], Col(h, 6));
    }

    [Fact]
    public async Task Page_numbering_numbers_renumbers_aligns_and_removes()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1", "L2"), h.Dwg("B", 1, "M1"));
        await Start(h, b);
        // Num(i) is the i-th number input of the page numbering section. Inputs 0 to 2 set the
        // start page, start number and size, and input 3 is the page to align to.
        IElement Num(int i) => h.Cut.FindAll("section.pgn input.num")[i];
        await Set(Num(0), "2");
        await Set(Num(1), "5");
        await Set(Num(2), "9");
        await Set(h.Cut.FindAll("section.pgn select")[0], "メイリオ");
        await Set(h.Cut.Find("section.pgn input[type=checkbox]"), true);
        await Set(h.Cut.FindAll("section.pgn select")[1], "br");
        await h.Click("頁を振る");
        h.WaitLog("✔ 頁番号を振りました");
        var pn = h.OnDisk(b).GetProperty("pageNum");
        Assert.Equal((2, 5, 9.0, true, "br", "メイリオ"), (pn.GetProperty("startPage").GetInt32(), pn.GetProperty("startNum").GetInt32(),
            pn.GetProperty("sizePt").GetDouble(), pn.GetProperty("bold").GetBoolean(), pn.GetProperty("pos").GetString(), pn.GetProperty("font").GetString()));
        // Numbering starts at page 2 with number 5. A's pages 1 and 2 get none and 5, and B's page
        // 3 gets 6, so the column shows 5 and 6.
        Assert.Equal(["5", "6"], Col(h, 8));

        // A gains a third layout. After the update the numbers would be A 5〜6 and B 7, marked as
        // planned until renumbered.
        h.Dwg("A", 1, "L1", "L2", "L3");
        await h.Click("状態を確認");
        await Update(h, "更新する");
        Assert.Equal(["5〜6（予定）", "7（予定）"], Col(h, 8));
        await h.Click("頁番号を振り直す");
        h.Wait(() => h.LogCount("✔ 頁番号を振りました") == 2, "renumbered");
        // Renumbering records the new total of 4 pages.
        Assert.Equal(4, h.OnDisk(b).GetProperty("pageNum").GetProperty("pageCount").GetInt32());
        Assert.Equal(["5〜6", "7"], Col(h, 8));
        // The renumber button disappears once the numbers match the pages.
        Assert.DoesNotContain(h.Cut.FindAll("button"), x => x.TextContent == "頁番号を振り直す");

        await Set(Num(3), "3");
        await h.Click("位置を一括変更");
        h.WaitLog("✔ 3 頁の位置に揃えました");
        Assert.Equal(3, h.OnDisk(b).GetProperty("pageNum").GetProperty("alignPage").GetInt32());
        await h.Click("番号を消す");
        h.WaitLog("✔ 頁番号を消しました");
        // Removing the numbers stores pageNum as JSON null, and the column shows a dash.
        Assert.Equal(JsonValueKind.Null, h.OnDisk(b).GetProperty("pageNum").ValueKind);
        Assert.Equal(["—", "—"], Col(h, 8));
    }

    [Fact]
    public async Task Restore_asks_then_puts_back_the_backup_and_lists_the_binder_as_it_was()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"));
        var before = File.ReadAllText(b);
        h.Dwg("A", 2, "L1");
        await Start(h, b);
        Assert.Empty(h.Cut.FindAll("p.undorow"));
        await Update(h, "更新する");
        Assert.Equal(["最新", "最新"], Col(h, 6));
        // Declining the confirm leaves the updated binder in place.
        h.Confirm(false);
        await h.Click("更新前に戻す");
        Assert.NotEqual(before, File.ReadAllText(b));
        h.Confirm(true);
        await h.Click("更新前に戻す");
        h.WaitLog("✔ 更新前の状態に戻しました");
        Assert.Equal(before, File.ReadAllText(b));
        // After the restore, A shows as changed again, and a .dbuk-old file is left beside the
        // binder.
        Assert.Equal(["変更", "最新"], Col(h, 6));
        Assert.True(File.Exists(b + ".dbuk-old"));
    }
}
