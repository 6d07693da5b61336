global using Xunit;
global using Bunit;
using System.Text.Json;
using AngleSharp.Dom;
using Bunit;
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

    public Task Click(string text) => Button(text).ClickAsync(new MouseEventArgs());

    public string Log => Cut.FindAll("section.log pre").FirstOrDefault()?.TextContent ?? "";

    public void Wait(Func<bool> done, string what) =>
        Cut.WaitForAssertion(() => Assert.True(done(), $"{what}\n--- log ---\n{Log}"), TimeSpan.FromSeconds(30));

    public void WaitLog(string text) => Wait(() => Log.Contains(text), $"log line: {text}");

    /// <summary>The document table's rows: [#, 並び, 文書名 (input value), 保存パス, DWG, レイアウト, 状態, …].</summary>
    public List<string[]> Rows() => Cut.FindAll("section.docs tbody tr:not(.rowwarn):not(.added)")
        .Select(r => r.Children.Select(c => c.QuerySelector("input")?.GetAttribute("value") ?? c.TextContent.Trim()).ToArray()).ToList();

    public void Dispose()
    {
        Ctx.Dispose();
        try { Directory.Delete(Dir, true); } catch { }
    }

    private static string FindRoot()
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "DwSync.slnx"))) return d.FullName;
        throw new InvalidOperationException("DwSync.slnx not found");
    }
}
