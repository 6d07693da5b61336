/*
 * Checks the rules the jobs rest on through small scenarios. For UndoHistory, it covers how steps
 * move between the undo and redo lists on success, failure, exceptions, the 100-step cap, owner
 * removal and a new push. For UpdateNotice, it covers how a stored feed entry is kept, cleared or
 * rejected on save and read, and hidden by a dismissed version. It also checks how document-name
 * edits in the rendered list become undo steps.
 */
namespace DwSyncUi.Tests;

// The rules the jobs rest on: UndoHistory, UpdateNotice, ListSnapshot keys.
public class RulesTests
{
    /// <summary>
    /// Builds a step whose undo and redo succeed by default, so a test overrides only the delegate
    /// it wants to fail or throw.
    /// </summary>
    static UndoHistory.Step Step(string label, string owner = "list", Func<Task<bool>>? undo = null, Func<Task<bool>>? redo = null) =>
        new(label, owner, undo ?? (() => Task.FromResult(true)), redo ?? (() => Task.FromResult(true)));

    [Fact]
    public async Task A_failed_or_throwing_undo_or_redo_keeps_the_step_where_it_was()
    {
        var u = new UndoHistory();
        u.Push(Step("a"));
        // UndoAsync still returns this step when its undo reports false, but the step stays on the
        // undo list, so Count stays 2 and the redo list stays empty.
        u.Push(Step("fails", undo: () => Task.FromResult(false)));
        Assert.Equal("fails", (await u.UndoAsync())!.Label);
        Assert.Equal((2, 0, "fails"), (u.Count, u.RedoCount, u.NextLabel));

        u.Push(Step("throws", undo: () => throw new IOException("x")));
        // An exception from the undo delegate propagates out of UndoAsync and likewise leaves the
        // step where it was.
        await Assert.ThrowsAsync<IOException>(u.UndoAsync);
        Assert.Equal((3, 0, "throws"), (u.Count, u.RedoCount, u.NextLabel));

        var r = new UndoHistory();
        r.Push(Step("redo fails", redo: () => Task.FromResult(false)));
        await r.UndoAsync();
        // A redo that reports false keeps the step on the redo list rather than moving it back.
        await r.RedoAsync();
        Assert.Equal((0, 1, "redo fails"), (r.Count, r.RedoCount, r.NextRedoLabel));
    }

    [Fact]
    public async Task History_keeps_the_last_100_steps_drops_an_owners_steps_and_a_push_clears_redo()
    {
        var u = new UndoHistory();
        // 101 pushes against the cap of 100 drop s1; even-numbered steps belong to "meta" and odd
        // ones to "list".
        for (int i = 1; i <= 101; i++) u.Push(Step($"s{i}", i % 2 == 0 ? "meta" : "list"));
        Assert.Equal(100, u.Count);
        await u.UndoAsync();
        await u.UndoAsync();
        // The two undos moved s101 and s100 to redo, leaving s2..s99; removing "meta" strips the
        // 49 even steps from undo and s100 from redo, so 49 odd steps and s101 remain.
        u.RemoveOwner("meta");
        Assert.Equal((49, 1, "s99", "s101"), (u.Count, u.RedoCount, u.NextLabel, u.NextRedoLabel));
        while (u.Count > 0) await u.UndoAsync();
        // Undo runs newest first, so s3, undone last, heads the redo list.
        Assert.Equal("s3", u.NextRedoLabel);
        u.Push(Step("new"));
        Assert.Equal((1, 0), (u.Count, u.RedoCount));
    }

    [Theory]
    [InlineData("1.0.0", "https://example.com/d")]
    [InlineData("0.9.9", "https://example.com/d")]
    [InlineData("2.0.0", "http://example.com/d")]
    public void A_feed_entry_that_is_not_newer_or_not_https_clears_the_stored_notice(string version, string url)
    {
        using var h = new Harness();
        Save("3.0.0", "https://example.com/3");
        Assert.Equal(("3.0.0", "https://example.com/3"), UpdateNotice.TryGet());
        Save(version, url);
        Assert.Null(UpdateNotice.TryGet());
        // Each rejected entry removes the stored file as well as hiding the notice.
        Assert.False(File.Exists(UpdateNotice.JsonPath));
    }

    [Fact]
    public void Only_the_exact_dismissed_version_is_hidden_and_a_stored_link_is_checked_again_on_read()
    {
        using var h = new Harness();
        Save("1.2.0", "https://example.com/12");
        // The dismissed version is compared as an exact string, so "1.2" does not hide "1.2.0".
        SettingsStore.SetUpdateDismissedVersion("1.2");
        Assert.Equal(("1.2.0", "https://example.com/12"), UpdateNotice.TryGet());
        SettingsStore.SetUpdateDismissedVersion("1.2.0");
        Assert.Null(UpdateNotice.TryGet());

        // A file changed on disk to a non-https link is rejected when read, not only when saved.
        File.WriteAllText(UpdateNotice.JsonPath, """{"version":"3.0.0","url":"javascript:alert(1)"}""");
        Assert.Null(UpdateNotice.TryGet());
    }

    static void Save(string version, string url) =>
        UpdateNotice.Save(new AdPayload(null, new() { ["dwsync"] = new LatestEntry(version, url) }));

    [Fact]
    public async Task An_edit_that_changes_nothing_pushes_no_step_and_free_text_names_do_not_collide()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"), h.Dwg("B", 1, "M1"));
        h.Render(b);
        h.WaitLog("■ b.xbd: 2 文書");
        string Undo() => h.Cut.FindAll(".undobar .cnt")[0].TextContent;
        Task Name(int row, string v) => h.Type(() => h.Cut.FindAll("section.docs input.docname")[row], v);

        // Spaces around the unchanged name count as no edit, so the undo counter stays at 0.
        await Name(0, " A ");
        Assert.Equal("0", Undo());
        await Name(0, "xx");
        await Name(1, "yy");
        Assert.Equal("2", Undo());
        // {1=xx, 2=yy} → {1="xx,2=yy"}: joined with commas both would read "1=xx,2=yy".
        h.Ctx.JSInterop.Setup<string?>("navigator.clipboard.readText").SetResult("xx,2=yy\nB");
        // The two clipboard lines fill rows 0 and 1, and the whole paste becomes a single undo
        // step.
        await h.Click("文書名を貼り付け");
        h.WaitLog("文書名 2 件を貼り付けました");
        Assert.Equal(["xx,2=yy", "B"], h.Rows().Select(r => r[2]));
        Assert.Equal("3", Undo());
        await h.Click("↶");
        // One undo reverts the paste for both rows, while the binder itself still reports A and B.
        Assert.Equal(["xx", "yy"], h.Rows().Select(r => r[2]));
        Assert.Equal(["A", "B"], h.DocNames(b));
    }
}
