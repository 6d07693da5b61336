/*
 * Drives SyncPage through Harness to check the layer-change work list, the ad box and the update
 * banner. Feed answers HTTP on a free loopback port with a JSON body it counts requests for, and
 * UseFeed writes that URL into the settings file before the page renders, because the page reads
 * its settings when it starts. Restart disposes the rendered components and renders a new page
 * over the same settings folder, so a test can check what a later start reads back (ad-hidden.txt,
 * update-dismissed.txt, the saved feed). Opened lists the first argument of every recorded JS
 * "open" call.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using DwSyncCore;

namespace DwSyncUi.Tests;

// レイヤー一発整理で開く, the ad box and the update notice (issue 9).
public class ExtrasTests
{
    /// <summary>The ad feed, served by the test itself on 127.0.0.1.</summary>
    sealed class Feed : IDisposable
    {
        readonly HttpListener listener = new();
        public readonly string Url;
        /// <summary>
        /// Read again on every request, so a test may change it between fetches.
        /// </summary>
        public string Json;
        /// <summary>
        /// Incremented with Interlocked by the serve loop, which runs apart from the test's thread.
        /// </summary>
        public int Hits;

        public Feed(string json)
        {
            Json = json;
            Url = $"http://127.0.0.1:{FreePort()}/ads/feed.json";
            // The prefix is the URL's root, so every path on this port gets the same Json, not
            // only /ads/feed.json.
            listener.Prefixes.Add(new Uri(new Uri(Url), "/").ToString());
            listener.Start();
            // Not awaited: the loop runs until Dispose closes the listener and GetContextAsync
            // throws.
            _ = Serve();
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                try { c = await listener.GetContextAsync(); } catch { return; }
                Interlocked.Increment(ref Hits);
                var body = Encoding.UTF8.GetBytes(Json);
                c.Response.ContentType = "application/json";
                await c.Response.OutputStream.WriteAsync(body);
                c.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    /// <summary>
    /// Port 0 lets the system choose an unused port. After Stop nothing listens on it, which is why
    /// the failing-fetch test can use it as a refused address.
    /// </summary>
    static int FreePort()
    {
        var t = new TcpListener(IPAddress.Loopback, 0);
        t.Start();
        int port = ((IPEndPoint)t.LocalEndpoint).Port;
        t.Stop();
        return port;
    }

    static void UseFeed(Harness h, string url)
    {
        // Web defaults, as in Harness.WriteSettings, so the camel-case file reads back and is
        // written the same way.
        var s = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(h.SettingsFile), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        s.AdFeedUrl = url;
        h.WriteSettings(s);
    }

    /// <summary>The next start of the program: a fresh page with the same settings folder.</summary>
    static async Task Restart(Harness h)
    {
        await h.Ctx.DisposeComponentsAsync();
        h.Cut = h.Ctx.Render<SyncPage>();
    }

    static List<string?> Opened(Harness h) =>
        h.Ctx.JSInterop.Invocations.Where(i => i.Identifier == "open").Select(i => i.Arguments[0] as string).ToList();

    /// <summary>
    /// Harness points XDG_CONFIG_HOME at Dir/config, and the program's settings live in its DwSync
    /// folder.
    /// </summary>
    static string SettingsDir(Harness h) => Path.Combine(h.Dir, "config", "DwSync");

    [Fact]
    public async Task Layer_change_writes_the_work_list_and_starts_the_program_when_found()
    {
        using var h = new Harness();
        var a = h.Dwg("A", 1, "L1", "L2");
        var b = h.Binder(a, h.Dwg("B", 1, "M1"));
        h.Render(b);
        h.WaitLog("■ b.xbd: 2 文書");
        var list = b + ".lcwork.json";
        await h.Click("レイヤー一発整理で開く");
        // The first click creates the list with one item per drawing: 2 added.
        h.WaitLog($"作業リストを作りました: {list}（追加 2・削除 0・そのまま 0）");
        // Harness points ProgramFiles at an empty folder, so LayerChange.exe is not found and only
        // the list is written.
        h.WaitLog("レイヤー一発整理 (LayerChange.exe) が見つかりません。作業リストだけ書き出しました");
        var items = JsonDocument.Parse(File.ReadAllText(list)).RootElement;
        Assert.Equal(a, items[0].GetProperty("dwg").GetString());
        Assert.Equal(["L1", "L2"], items[0].GetProperty("layouts").EnumerateArray().Select(l => l.GetString()));
        Assert.Equal(2, items.GetArrayLength());

        // Drops document 2 (B) from the binder, and deleting A then makes the status show one
        // missing drawing.
        Assert.Equal(0, h.Tool("remove", b, "2"));
        File.Delete(a);
        // Points ProgramFiles at the repository's folder holding LayerChange/LayerChange.exe, so
        // the second click finds and starts it.
        Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Harness.Root, "stubs", "ProgramFiles"));
        await h.Click("状態を確認");
        h.WaitLog("■ b.xbd: 1 文書（変更 0・欠落 1）");
        await h.Click("レイヤー一発整理で開く");
        // The list is updated in place: B's item is removed, A's is kept.
        h.WaitLog($"作業リストを更新しました: {list}（追加 0・削除 1・そのまま 1）");
        h.WaitLog($"図面が見つかりません: {a}");
        h.WaitLog($"レイヤー一発整理を起動しました: {Path.Combine(Harness.Root, "stubs", "ProgramFiles", "LayerChange", "LayerChange.exe")}");
        Assert.Equal(1, JsonDocument.Parse(File.ReadAllText(list)).RootElement.GetArrayLength());
    }

    [Fact]
    public async Task The_ad_box_shows_the_feeds_first_ad_opens_its_link_and_hides_for_today()
    {
        using var h = new Harness();
        using var feed = new Feed(File.ReadAllText(Path.Combine(Harness.Root, "stubs", "ads", "feed.json")));
        UseFeed(h, feed.Url);
        h.Render();
        h.Wait(() => h.Cut.FindAll(".adbox").Count == 1, "ad box");
        Assert.Equal("図面管理の講習会 受付中", h.Cut.Find(".adbox").GetAttribute("title"));
        // The ad's relative video path is resolved against the feed URL.
        Assert.Equal(new Uri(new Uri(feed.Url), "ad.webm").ToString(), h.Cut.Find(".adbox video").GetAttribute("src"));
        await h.Tap(() => h.Cut.Find(".adbox"));
        Assert.Equal(["https://example.com/seminar"], Opened(h));

        await h.Tap(() => h.Cut.Find("button.adhide"));
        Assert.Empty(h.Cut.FindAll(".adbox"));
        // The hide button does not open the link.
        Assert.Single(Opened(h));
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), File.ReadAllText(Path.Combine(SettingsDir(h), "ad-hidden.txt")).Trim());

        await Restart(h);
        Assert.Empty(h.Cut.FindAll(".adbox"));
        // The second start, on the day of the hide, sends no request to the feed.
        Assert.Equal(1, feed.Hits);
    }

    [Fact]
    public async Task A_feed_that_cannot_be_fetched_shows_no_box_and_no_error()
    {
        using var h = new Harness();
        var b = h.Binder(h.Dwg("A", 1, "L1"));
        // Nothing listens on this port, so the fetch is refused.
        UseFeed(h, $"http://127.0.0.1:{FreePort()}/feed.json");
        h.Render(b);
        h.WaitLog("■ b.xbd: 1 文書");
        // Another run of the helper: the refused fetch that started with the first render is over by then.
        await h.Click("状態を確認");
        h.Wait(() => h.Log.Split('\n').Count(l => l.StartsWith("■ b.xbd")) == 2, "second status");
        Assert.Empty(h.Cut.FindAll(".adbox"));
        // The refused fetch leaves no error mark in the log and, below, saves no feed file.
        Assert.DoesNotContain("✘", h.Log);
        Assert.False(File.Exists(UpdateNotice.JsonPath));
    }

    [Fact]
    public async Task A_newer_version_in_the_feed_shows_on_the_next_start_until_dismissed()
    {
        using var h = new Harness();
        using var feed = new Feed("""
            {"ads":[{"video":"v.webm","caption":"c","link":"https://example.com/ad"}],
             "latest":{"dwsync":{"version":"9.0.0","url":"https://example.com/dwsync/9"}}}
            """);
        UseFeed(h, feed.Url);
        h.Render();
        // The newer version is not shown on the start that fetched it.
        Assert.DoesNotContain("新しい版", h.Cut.Markup);
        // The feed is saved before its ad shows.
        h.Wait(() => h.Cut.FindAll(".adbox").Count == 1, "ad box");
        Assert.True(File.Exists(UpdateNotice.JsonPath));

        await Restart(h);
        Assert.Contains(h.Cut.FindAll(".banner"), x => x.TextContent.Contains("新しい版 v9.0.0 が公開されています"));
        await h.Click("入手先を開く");
        Assert.Equal(["https://example.com/dwsync/9"], Opened(h));
        await h.Click("確認");
        Assert.DoesNotContain("新しい版", h.Cut.Markup);
        Assert.Equal("9.0.0", File.ReadAllText(Path.Combine(SettingsDir(h), "update-dismissed.txt")).Trim());

        // Once 9.0.0 is dismissed, the next start shows no banner.
        await Restart(h);
        Assert.DoesNotContain("新しい版", h.Cut.Markup);
    }
}
