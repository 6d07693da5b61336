global using Xunit;
global using Bunit;
using System.Text.Json;
using AngleSharp.Dom;
using DwSyncCore;
using Microsoft.AspNetCore.Components.Web;

// The tests set process-wide environment variables (settings folder, ProgramFiles…): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DwSyncUi.Tests;

/// <summary>
/// SyncPage with the program's own services (AddDwSync), the built DwBinderBuild stand-in, and the
/// settings folder, drawings and binders in a temporary folder. prompt / confirm / clipboard are
/// answered through bunit's JSInterop so the real BrowserFilePicker and BrowserClipboard run.
/// </summary>
public sealed class Harness : IDisposable
{
    public static readonly string Root = FindRoot();
    public static readonly string Stub = Path.Combine(Root, "stubs", "ProgramFiles", "DwBinderBuild", "DwBinderBuild.exe");
    public readonly string Dir = Directory.CreateTempSubdirectory("dwsync-test-").FullName;
    public readonly BunitContext Ctx = new();
    public IRenderedComponent<SyncPage> Cut = null!;
    public string Accore => Path.Combine(Dir, "accoreconsole.exe");
    public string Capture => Path.Combine(Dir, "capture", "DwPlotCapture.exe");
    public string SettingsFile => Path.Combine(Dir, "config", "DwSync", "settings.json");

    public Harness(bool watchFolder = true)
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
        foreach (var v in new[] { "ProgramFiles", "APPDATA", "USERPROFILE" })
            Environment.SetEnvironmentVariable(v, Path.Combine(Dir, "none"));
        File.WriteAllText(Accore, "");
        Directory.CreateDirectory(Path.GetDirectoryName(Capture)!);
        File.WriteAllText(Capture, "");
        var watch = Path.Combine(Dir, "watch");
        if (watchFolder) Directory.CreateDirectory(watch);
        File.WriteAllText(Path.Combine(Dir, "capture", "DwPlotCapture.json"), JsonSerializer.Serialize(new { watchFolders = new[] { watch } }));
        WriteSettings(new AppSettings { BinderBuildPath = Stub, AccoreConsole = Accore, CapturePath = Capture, WatchFolders = [watch] });
        Ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        Confirm(true);
    }

    public void WriteSettings(AppSettings s)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile)!);
        File.WriteAllText(SettingsFile, JsonSerializer.Serialize(s, new JsonSerializerOptions(JsonSerializerDefaults.Web)));
    }

    /// <summary>Renders the page as the program starts it, with these command-line arguments.</summary>
    public IRenderedComponent<SyncPage> Render(params string[] args)
    {
        Ctx.Services.AddDwSync(args);
        return Cut = Ctx.Render<SyncPage>();
    }

    /// <summary>A stand-in drawing whose layouts each get one line; lines differ by layout and by version.</summary>
    public string Dwg(string name, int version, params string[] layouts)
    {
        var path = Path.Combine(Dir, name + ".dwg");
        File.WriteAllText(path, JsonSerializer.Serialize(new
        {
            layouts = layouts.Select((l, i) => new
            {
                name = l, paper = "A3", ctb = "mono.ctb",
                title = new { name = l + "図", scale = "1:100", project = "P工事", note = "注" + l },
                lines = new[] { new[] { 10, 10, 100 + i, 20 + version } },
            }),
        }));
        return path;
    }

    /// <summary>Runs the stand-in helper as the page would, for setting up binders.</summary>
    public int Tool(params string[] args)
    {
        var psi = new System.Diagnostics.ProcessStartInfo(Stub) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var a in args.Concat(["--accore", Accore, "--capture", Capture])) psi.ArgumentList.Add(a);
        using var p = System.Diagnostics.Process.Start(psi)!;
        p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return p.ExitCode;
    }

    /// <summary>A binder of these drawings with all their layouts.</summary>
    public string Binder(params string[] dwgs)
    {
        var path = Path.Combine(Dir, "b.xbd");
        Assert.Equal(0, Tool(["create", path, .. dwgs.SelectMany(d => new[] { "--add", d, "" })]));
        return path;
    }

    public JsonElement OnDisk(string binder) => JsonDocument.Parse(File.ReadAllText(binder)).RootElement;

    public List<string> DocNames(string binder) =>
        OnDisk(binder).GetProperty("docs").EnumerateArray().Select(d => d.GetProperty("name").GetString()!).ToList();

    public void Prompt(string startsWith, string? answer) =>
        Ctx.JSInterop.Setup<string?>("prompt", i => ((string)i.Arguments[0]!).StartsWith(startsWith)).SetResult(answer);

    public void Confirm(bool yes) => Ctx.JSInterop.Setup<bool>("confirm", _ => true).SetResult(yes);

    public IElement Button(string text) =>
        Cut.FindAll("button").FirstOrDefault(b => b.TextContent.Trim().StartsWith(text))
        ?? throw new Xunit.Sdk.XunitException($"no button {text}");

    public Task Click(string text) => Tap(() => Button(text));

    public string Log => Cut.FindAll("section.log pre").FirstOrDefault()?.TextContent ?? "";

    public void Wait(Func<bool> done, string what) =>
        Cut.WaitForAssertion(() => Assert.True(done(), $"{what}\n--- log ---\n{Log}"), TimeSpan.FromSeconds(30));

    public void WaitLog(string text) => Wait(() => Log.Contains(text), $"log line: {text}");

    /// <summary>The document table's rows: [#, 並び, 文書名 (input value), 保存パス, DWG, レイアウト, 状態, …].</summary>
    public List<string[]> Rows() => Cut.FindAll("section.docs tbody tr:not(.rowwarn):not(.added)")
        .Select(r => r.Children.Select(c => c.QuerySelector("input,select")?.GetAttribute("value") ?? c.TextContent.Trim()).ToArray()).ToList();

    /// <summary>The document table's row element at this display position.</summary>
    public IElement Tr(int pos) => Cut.FindAll("section.docs tbody tr:not(.rowwarn):not(.added)")[pos];

    /// <summary>How many times the log holds this text.</summary>
    public int LogCount(string text) => Log.Split(text).Length - 1;

    /// <summary>DWG を追加… with these drawings; returns once the layouts panel is ready.</summary>
    public async Task Scan(params string[] dwgs)
    {
        Prompt("DWG を追加", string.Join(";", dwgs));
        await Click("DWG を追加");
        Wait(() => Cut.FindAll(".addpanel .docactions").Count == 1, "layouts scanned");
    }

    /// <summary>Turns this drawing into a named pipe that serves its JSON (see Pipe).</summary>
    public Pipe Pipe(string dwg) => new(dwg);

    /// <summary>Finds and clicks on the renderer's thread, so a render from a run still logging cannot come in between.</summary>
    public Task Tap(Func<IElement> find) => Cut.InvokeAsync(() => find().ClickAsync(new MouseEventArgs()));

    /// <summary>Changes a field's value on the renderer's thread (see Tap).</summary>
    public Task Type(Func<IElement> find, string value) => Cut.InvokeAsync(() => find().Change(value));

    public void Dispose()
    {
        Ctx.Dispose();
        try { Directory.Delete(Dir, true); } catch { }
    }

    // The repository root, two folders above this source file (the build may put the tests elsewhere).
    private static string FindRoot([System.Runtime.CompilerServices.CallerFilePath] string file = "") =>
        Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file)!, "..", ".."));
}

/// <summary>
/// A drawing made a named pipe (mkfifo) that hands Json to every reader. The stand-in helper reads a
/// drawing only when it checks or prints it, so a test can hold one read open (the helper waits in it),
/// act meanwhile, and let it go on: no sleeps, no timing. After each read the next writer waits until
/// inotify reports the reader closed, so a reader never gets the text twice.
/// </summary>
public sealed class Pipe : IDisposable
{
    private readonly string path;
    private readonly Task loop;
    private readonly int inotify;
    private readonly TaskCompletionSource opened = new(TaskCreationOptions.RunContinuationsAsynchronously), release = new();
    private volatile bool stop;
    private int reads, holdAt = -1, closes;
    public volatile string Json;

    public Pipe(string dwg)
    {
        path = dwg;
        Json = File.ReadAllText(dwg);
        File.Delete(dwg);
        using (var p = System.Diagnostics.Process.Start("mkfifo", [dwg])) p.WaitForExit();
        inotify = inotify_init();
        if (inotify < 0 || inotify_add_watch(inotify, dwg, InClose) < 0) throw new IOException("inotify");
        loop = Task.Factory.StartNew(Serve, TaskCreationOptions.LongRunning);
    }

    /// <summary>Holds the n-th read from now: the task ends when the helper has opened it, which then waits for Release.</summary>
    public Task Hold(int n)
    {
        Volatile.Write(ref holdAt, Volatile.Read(ref reads) + n);
        return opened.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    public void Release() => release.TrySetResult();

    private void Serve()
    {
        var buf = new byte[4096];
        while (!stop)
        {
            try
            {
                // Opening for writing returns when a reader opens the pipe.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    if (stop) return;
                    if (Interlocked.Increment(ref reads) == Volatile.Read(ref holdAt)) { opened.TrySetResult(); release.Task.Wait(); }
                    fs.Write(System.Text.Encoding.UTF8.GetBytes(Json));
                }
                // Wait for the reader to close (IN_CLOSE_NOWRITE; our own closes are IN_CLOSE_WRITE).
                while (closes == 0 && !stop)
                    for (int n = (int)read(inotify, buf, buf.Length), i = 0; i + 16 <= n; i += 16 + BitConverter.ToInt32(buf, i + 12))
                        if ((BitConverter.ToUInt32(buf, i + 4) & InCloseNoWrite) != 0) closes++;
                closes--;
            }
            catch (IOException) { } // the reader went away
        }
    }

    public void Dispose()
    {
        stop = true;
        release.TrySetResult();
        // On Linux opening a pipe for reading and writing does not wait; it lets a waiting writer's open
        // return and wakes the inotify read.
        while (!loop.Wait(100))
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite)) { }
        close(inotify);
    }

    private const uint InCloseNoWrite = 0x10, InClose = 0x18;
    [System.Runtime.InteropServices.DllImport("libc")] private static extern int inotify_init();
    [System.Runtime.InteropServices.DllImport("libc")] private static extern int inotify_add_watch(int fd, string path, uint mask);
    [System.Runtime.InteropServices.DllImport("libc")] private static extern nint read(int fd, byte[] buf, nint count);
    [System.Runtime.InteropServices.DllImport("libc")] private static extern int close(int fd);
}
