/*
 * Drives the panel opened by each document row's previewcell button. An unchanged document shows
 * its binder pages one at a time, and a changed one compares binder and DWG as an overlay or side
 * by side. Paging moves across documents in display order, and the zoom buttons move in steps of
 * 50%. The tests also cover the evidence CSV written through a prompt, and the banner shown when a
 * binder no longer matches its .dwkeep copy, with its compare, restore and accept actions. Svg
 * decodes an image's base64 data URI, so checks can read the drawn lines.
 */
using System.Text;
using AngleSharp.Dom;

namespace DwSyncUi.Tests;

// 内容確認 / 変更内容確認, paging and zoom, 変更内容を保存…, the kept copy (issue 7).
public class PreviewTests
{
    static Task Preview(Harness h, int row) => h.Tap(() => h.Cut.FindAll("td.previewcell button")[row]);

    /// <summary>
    /// The src is "data:image/svg+xml;base64,&lt;payload&gt;"; the text after the comma is decoded.
    /// </summary>
    static string Svg(IElement img) =>
        Encoding.UTF8.GetString(Convert.FromBase64String(img.GetAttribute("src")!.Split(',')[1]));

    static string Pos(Harness h) => h.Cut.Find(".navpos").TextContent;

    /// <summary>
    /// Index 0 steps back and index 1 steps forward, as the paging test uses them.
    /// </summary>
    static IElement Nav(Harness h, int i) => h.Cut.FindAll("button.navbtn")[i];

    [Fact]
    public async Task Content_check_shows_the_binders_pages_one_at_a_time()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1", "L2"));
        h.Render(b);
        h.WaitLog("■ b.xbd: 1 文書");
        Assert.Equal("内容確認", h.Cut.Find("td.previewcell button").TextContent);
        await Preview(h, 0);
        h.Wait(() => h.Cut.FindAll(".diffpanel").Count == 1, "preview");
        Assert.Equal("文書1「A」 — 内容の確認", h.Cut.Find(".diffpanel h2").TextContent);
        var pages = h.OnDisk(b).GetProperty("docs")[0].GetProperty("pages");
        foreach (var (layout, i) in new[] { ("L1", 0), ("L2", 1) })
        {
            Assert.Equal($"{i + 1} / 2", h.Cut.Find(".pg").TextContent);
            Assert.EndsWith(layout, Pos(h));
            var img = h.Cut.Find(".diffpanes img");
            Assert.StartsWith("data:image/svg+xml;base64,", img.GetAttribute("src"));
            // Dwg sets each layout's x2 to 100+i, and the drawn SVG has to carry the x2 stored for
            // that page in the binder.
            Assert.Contains($"x2=\"{pages[i].GetProperty("lines")[0][2].GetDouble()}\"", Svg(img));
            if (i == 0) await h.Tap(() => Nav(h, 1));
        }
        // A plain preview has no legend entries.
        Assert.Empty(h.Cut.FindAll(".difflegend .lg"));
    }

    [Fact]
    public async Task Change_check_compares_overlay_and_side_by_side_with_one_sided_layouts_noted()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1", "L2"));
        // Rewrites A as version 2 with L1 and L3. L1 now differs, L2 is only in the binder and L3
        // is only in the DWG: 3 pages.
        h.Dwg("A", 2, "L1", "L3");
        h.Render(b);
        h.WaitLog("■ b.xbd: 1 文書（変更 1");
        Assert.Equal("変更", h.Rows()[0][6]);
        Assert.Equal("変更内容確認", h.Cut.Find("td.previewcell button").TextContent);
        await Preview(h, 0);
        h.Wait(() => h.Cut.FindAll(".diffpanel").Count == 1, "comparison");
        Assert.Contains("変更内容の確認", h.Cut.Find(".diffpanel h2").TextContent);
        Assert.Equal("1 / 3", h.Cut.Find(".pg").TextContent);
        Assert.Equal("重ね合わせ", h.Cut.Find(".diffview img").GetAttribute("alt"));
        Assert.Contains("stroke=\"blue\"", Svg(h.Cut.Find(".diffview img")));
        Assert.Equal(3, h.Cut.FindAll(".difflegend .lg").Count);
        // Dwg's y2 is 20+version, so version 1 and 2 share no line and all of L1 changes.
        Assert.Equal("100% が変わっています", h.Cut.Find(".diffnote").TextContent);

        await h.Click("左右に並べる");
        Assert.Equal(["現バインダープレビュー", "現DWGプレビュー"], h.Cut.FindAll(".diffpanes img").Select(i => i.GetAttribute("alt")!));
        Assert.Equal(["現バインダープレビュー（赤＝削除オブジェクト）", "現DWGプレビュー（青＝追加オブジェクト）"],
            h.Cut.FindAll(".diffcaps span").Select(s => s.TextContent));
        await h.Tap(() => Nav(h, 1));
        Assert.EndsWith("L3", Pos(h));
        Assert.Equal("このページは「現DWGプレビュー」にだけあります", h.Cut.Find(".diffnote").TextContent);
        await h.Tap(() => Nav(h, 1));
        Assert.EndsWith("L2", Pos(h));
        // Pages run L1, L3, L2 here: the common page, then the DWG-only page, then the binder-only
        // page.
        Assert.Equal("このページは「現バインダープレビュー」にだけあります", h.Cut.Find(".diffnote").TextContent);
        // A page that exists on one side only shows a single image.
        Assert.Single(h.Cut.FindAll(".diffpanes img"));
    }

    [Fact]
    public async Task Paging_steps_to_neighbours_in_display_order_zoom_and_close()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1", "L2"), h.Dwg("B", 1, "M1"));
        h.Render(b);
        h.WaitLog("■ b.xbd: 2 文書");
        // Moving A down puts B first, and paging follows that order.
        await h.Tap(() => h.Cut.FindAll("td.movecell button")[1]); // A ▼: display order B, A
        Assert.Equal("B", h.Rows()[0][2]);
        await Preview(h, 0);
        h.Wait(() => h.Cut.FindAll(".diffpanel").Count == 1, "preview of B");
        Assert.True(Nav(h, 0).HasAttribute("disabled"));
        // On a document's last page, the next button moves to the next document.
        Assert.Equal("次の文書「A」へ", Nav(h, 1).GetAttribute("title"));
        await h.Tap(() => Nav(h, 1));
        h.Wait(() => h.Cut.Find(".diffpanel h2").TextContent.StartsWith("文書1「A」"), "A");
        Assert.Equal("1 / 2", h.Cut.Find(".pg").TextContent);
        Assert.Equal("前の文書「B」へ", Nav(h, 0).GetAttribute("title"));
        await h.Tap(() => Nav(h, 1));
        Assert.Equal("2 / 2", h.Cut.Find(".pg").TextContent);
        Assert.True(Nav(h, 1).HasAttribute("disabled"));
        // Two steps back go from A page 2 to A page 1, then to B.
        await h.Tap(() => Nav(h, 0));
        await h.Tap(() => Nav(h, 0));
        h.Wait(() => h.Cut.Find(".diffpanel h2").TextContent.StartsWith("文書2「B」"), "back to B");

        string Zoom() => h.Cut.FindAll(".diffpos").Last().TextContent;
        Assert.Equal("100%", Zoom());
        await h.Click("＋");
        await h.Click("＋");
        // Each ＋ adds 50%, so 100% becomes 200%, and － takes it back to 150%, which the panes
        // receive as --zoom:1.5.
        Assert.Equal("200%", Zoom());
        await h.Click("－");
        Assert.Equal("150%", Zoom());
        Assert.Equal("--zoom:1.5", h.Cut.Find(".diffpanes").GetAttribute("style"));
        await h.Click("全体表示");
        Assert.Equal("100%", Zoom());
        await h.Click("閉じる");
        Assert.Empty(h.Cut.FindAll(".diffpanel"));
    }

    [Fact]
    public async Task Save_changes_writes_the_evidence_csv_where_asked_and_cancel_writes_nothing()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"));
        h.Dwg("A", 2, "L1");
        h.Render(b);
        h.WaitLog("■ b.xbd: 1 文書");
        await Preview(h, 0);
        h.Wait(() => h.Cut.FindAll(".diffpanel").Count == 1, "comparison");
        var dest = Path.Combine(h.Dir, "evidence.csv");
        // A null answer to the prompt cancels: no file is written and nothing is logged.
        h.Prompt("変更内容の保存先", null);
        await h.Click("変更内容を保存…");
        Assert.False(File.Exists(dest));
        Assert.DoesNotContain("変更内容を保存", h.Log);

        h.Prompt("変更内容の保存先", dest);
        await h.Click("変更内容を保存…");
        h.WaitLog($"✔ 変更内容を保存しました: {dest}");
        var csv = File.ReadAllLines(dest);
        // The CSV may begin with a byte order mark, which is trimmed before comparing the header.
        Assert.StartsWith("レイアウト,種別", csv[0].TrimStart('\uFEFF'));
        // One row per layout. L1 is in both, on A3 on both sides, and 100.0 since every line
        // moved.
        Assert.Equal("L1,両方,A3,A3,1,1,100.0", csv[1]);
    }

    [Fact]
    public async Task A_replaced_binder_is_compared_restored_from_the_kept_copy_or_accepted()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"));
        var other = Path.Combine(h.Dir, "other.xbd");
        Assert.Equal(0, h.Tool("create", other, "--add", h.Dwg("B", 1, "M1"), ""));
        // Creating the binder also wrote b.xbd.dwkeep, and copying another binder over b.xbd makes
        // the two disagree.
        var keep = File.ReadAllText(b + ".dwkeep");
        File.Copy(other, b, true);
        h.Render(b);
        string Banner() => string.Join("", h.Cut.FindAll(".banner.warn").Select(x => x.TextContent));
        h.Wait(() => Banner().Contains("別のバインダーに置き換わっている"), "replaced banner");
        Assert.Contains($"（控え: {File.GetLastWriteTime(b + ".dwkeep"):yyyy/MM/dd HH:mm}）", Banner());

        await h.Click("控えと比べる");
        h.Wait(() => h.Cut.FindAll(".diffpanel").Count == 1, "keep comparison");
        Assert.Equal("b.xbd — 控えとの比較", h.Cut.Find(".diffpanel h2").TextContent);
        await h.Click("左右に並べる");
        Assert.Contains("今のバインダー", h.Cut.Find(".diffcaps").TextContent);

        await h.Click("控えから戻す");
        h.WaitLog("✔ 控えから戻しました");
        h.Wait(() => !Banner().Contains("置き換わって"), "banner gone after restore");
        Assert.Equal(["A"], h.DocNames(b));
        // Restoring copies the keep text back and saves the replaced binder as
        // b.xbd.replaced-*.xbd.
        Assert.Equal(keep, File.ReadAllText(b));
        var kept = Assert.Single(Directory.GetFiles(h.Dir, "b.xbd.replaced-*.xbd"));
        Assert.Equal(["B"], h.DocNames(kept));

        File.Copy(other, b, true);
        await h.Click("状態を確認");
        h.Wait(() => Banner().Contains("置き換わって"), "replaced again");
        await h.Click("今のものを正とする");
        h.WaitLog("✔ 今のバインダーを控えにしました");
        h.Wait(() => !Banner().Contains("置き換わって"), "banner gone after accept");
        // Accepting makes the current binder the new .dwkeep.
        Assert.Equal(File.ReadAllText(other), File.ReadAllText(b + ".dwkeep"));
        Assert.Equal(["B"], h.DocNames(b));
    }
}
