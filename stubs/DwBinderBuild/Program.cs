// Stand-in for the DwBinderBuild.exe helper program. In the real product DwBinderBuild.exe drives
// AutoCAD's accoreconsole and the DocuWorks printer to print drawings into DocuWorks binders.
// Here it works on stand-in files instead and does all the work itself:
//   - a drawing (.dwg) is a JSON file {"layouts":[{"name","paper","ctb","title":{...},"lines":[[x1,y1,x2,y2],...]}]}
//   - a binder (.xbd) is a JSON file {"version","docs":[...],"pageNum":...,"meta":...,"metaUndo":[...]}
// "Printing" copies a layout's paper and lines into a binder page (and passes an SVG through the
// DwPlotCapture watch folder, as the real capture would). No AutoCAD, DocuWorks or DwPlotCapture is run.
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

Console.OutputEncoding = new UTF8Encoding(false);
return App.Run(args);

// ---------------------------------------------------------------- stand-in file models

sealed class Drawing
{
    public List<Layout> Layouts { get; set; } = new();
    public Layout? Find(string name) => Layouts.FirstOrDefault(l => l.Name == name);
}

sealed class Layout
{
    public string Name { get; set; } = "";
    public string? Paper { get; set; }
    public string? Ctb { get; set; }
    public TitleBlock? Title { get; set; }
    public List<double[]> Lines { get; set; } = new();
}

sealed class TitleBlock
{
    public string? Name { get; set; }
    public string? Scale { get; set; }
    public string? Project { get; set; }
    public string? Note { get; set; }
}

sealed class Binder
{
    public int Version { get; set; } = 1;
    public List<Doc> Docs { get; set; } = new();
    public PageNum? PageNum { get; set; }
    public Meta Meta { get; set; } = new();
    public List<MetaUndo> MetaUndo { get; set; } = new();
}

sealed class Doc
{
    public string Dwg { get; set; } = "";
    public string DwgRel { get; set; } = "";
    public string PathMode { get; set; } = "abs";
    public string Name { get; set; } = "";
    public int Rotate { get; set; }
    public List<string> Excluded { get; set; } = new();
    public List<Page> Pages { get; set; } = new();
}

sealed class Page
{
    public string Layout { get; set; } = "";
    public string Paper { get; set; } = "";
    public List<double[]> Lines { get; set; } = new();
    public List<string> Notes { get; set; } = new();
}

sealed class PageNum
{
    public string Format { get; set; } = "#";
    public int StartPage { get; set; } = 1;
    public int StartNum { get; set; } = 1;
    public double SizePt { get; set; } = 7;
    public bool Bold { get; set; }
    public string Pos { get; set; } = "bc";
    public string Font { get; set; } = "ＭＳ ゴシック";
    public int PageCount { get; set; }
    public int? AlignPage { get; set; }
}

sealed class Meta
{
    public string ProjectName { get; set; } = "";
    public string ScaleFormat { get; set; } = "1:";
    public string FoundProject { get; set; } = "";
    public Dictionary<string, MetaPage> Pages { get; set; } = new();
}

sealed class MetaPage
{
    public string Name { get; set; } = "";
    public string Scale { get; set; } = "";
    public string Origin { get; set; } = "";
    public string Group { get; set; } = "";
    public string FoundName { get; set; } = "";
    public string FoundScale { get; set; } = "";
    public string FoundNote { get; set; } = "";
}

sealed class MetaUndo
{
    public string Label { get; set; } = "";
    public Meta Meta { get; set; } = new();
}

sealed class MetaChangeFile
{
    public List<MetaChangeItem> Changes { get; set; } = new();
    public string? Label { get; set; }
    public string? ProjectName { get; set; }
    public string? ScaleFormat { get; set; }
    public string? FoundProject { get; set; }
}

sealed class MetaChangeItem
{
    public int Page { get; set; }
    public string? Name { get; set; }
    public string? Scale { get; set; }
    public string? Origin { get; set; }
    public string? Group { get; set; }
    public string? FoundName { get; set; }
    public string? FoundScale { get; set; }
    public string? FoundNote { get; set; }
}

sealed class CaptureConfig
{
    public List<string>? WatchFolders { get; set; }
}

sealed class DiffPage
{
    public string Layout { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Old { get; set; } = "";
    public string New { get; set; } = "";
    public string Diff { get; set; } = "";
    public double ChangedPercent { get; set; }
    public bool Identical { get; set; }
    [JsonIgnore] public string PaperOld { get; set; } = "";
    [JsonIgnore] public string PaperNew { get; set; } = "";
    [JsonIgnore] public int Removed { get; set; }
    [JsonIgnore] public int Added { get; set; }
}

/// <summary>Writes a line segment [x1,y1,x2,y2] on one line, so binder files stay readable.</summary>
sealed class CompactLine : JsonConverter<double[]>
{
    public override double[] Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
    {
        if (r.TokenType != JsonTokenType.StartArray) throw new JsonException("線分は [x1,y1,x2,y2] で書いてください");
        var list = new List<double>();
        while (r.Read() && r.TokenType != JsonTokenType.EndArray) list.Add(r.GetDouble());
        return list.ToArray();
    }

    public override void Write(Utf8JsonWriter w, double[] v, JsonSerializerOptions o) =>
        w.WriteRawValue("[" + string.Join(",", v.Select(x => x.ToString("R", CultureInfo.InvariantCulture))) + "]");
}

sealed record PrintResult(int Code, string Reason, Drawing? Dw, List<Page> Pages);

/// <summary>An error that ends the command: printed as "✘ message", exit code Code.</summary>
sealed class Fail(int code, string message) : Exception(message)
{
    public int Code { get; } = code;
}

// ---------------------------------------------------------------- writing-command frame

/// <summary>Lock check, run file, backup, journal and keep copy for commands that write the binder.</summary>
sealed class Writer : IDisposable
{
    public readonly string Full, Dir;
    readonly bool backup;
    readonly string runFile;
    bool ownsRun;

    public static string Owner => $"{Environment.UserName}@{Environment.MachineName} (pid {Environment.ProcessId})";

    public Writer(string path, bool backup, bool mustExist = true)
    {
        Full = Path.GetFullPath(path);
        Dir = Path.GetDirectoryName(Full)!;
        this.backup = backup;
        if (File.Exists(Full)) App.CheckLock(Full);
        else if (mustExist) throw new Fail(1, $"バインダーを開けません: {path} (ファイルがありません)");
        runFile = Full + ".run";
        try
        {
            Directory.CreateDirectory(Dir);
            using var fs = new FileStream(runFile, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
            fs.Write(Encoding.UTF8.GetBytes(Owner));
            ownsRun = true;
        }
        catch (IOException) when (File.Exists(runFile))
        {
            throw new Fail(1, $"別の処理が更新中です: {App.ReadShared(runFile).Trim()}");
        }
    }

    public Binder Load() => App.ReadBinder(Full);

    public void Save(Binder b)
    {
        var bak = Full + ".dbuk";
        if (backup && File.Exists(Full) && !(App.Has("--keep-bak") && File.Exists(bak)))
            File.Copy(Full, bak, true);
        var json = JsonSerializer.Serialize(b, App.Jf);
        WriteWithJournal(() => File.WriteAllText(Full, json, App.Utf8));
    }

    public void WriteWithJournal(Action write)
    {
        var journal = Full + ".journal";
        File.WriteAllText(journal, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {Owner}", App.Utf8);
        write();
        File.Delete(journal);
        File.Copy(Full, Full + ".dwkeep", true);
    }

    public void Dispose()
    {
        if (!ownsRun) return;
        try { File.Delete(runFile); } catch { /* best effort */ }
    }
}

// ---------------------------------------------------------------- the program

static class App
{
    public static readonly JsonSerializerOptions Jf = new(JsonSerializerDefaults.Web)
    { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, WriteIndented = true, Converters = { new CompactLine() } };
    static readonly JsonSerializerOptions Jo = new(JsonSerializerDefaults.Web)
    { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public static readonly UTF8Encoding Utf8 = new(false);
    static readonly UTF8Encoding Utf8Bom = new(true);
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static readonly HashSet<string> QueryCmds = new()
    { "status", "keep-state", "layouts", "preview", "keep-compare", "meta", "titles", "meta-set", "catalog" };
    static readonly HashSet<string> OneValue = new()
    {
        "--accore", "--capture", "--filedia", "--plotters", "--styles", "--cancel", "--docs", "--exclude",
        "--format", "--start-page", "--start-num", "--size", "--bold", "--pos", "--font",
    };

    static string Cmd = "";
    static bool IsQuery;
    static readonly List<string> Pos = new();
    static readonly Dictionary<string, List<string>> Opts = new();
    static readonly HashSet<string> Flags = new();
    static readonly List<(string Dwg, string Layouts)> Adds = new();

    public static int Run(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("✘ コマンドがありません。使い方: DwBinderBuild.exe <command> <args…> --accore <path> --capture <path> --filedia <0|1>");
            return 1;
        }
        Cmd = args[0].Trim().ToLowerInvariant();
        IsQuery = QueryCmds.Contains(Cmd);
        try
        {
            ParseArgs(args.AsSpan(1).ToArray());
            return Dispatch();
        }
        catch (Fail f)
        {
            Log("✘ " + OneLine(f.Message));
            return f.Code;
        }
        catch (Exception e)
        {
            Log($"✘ 処理に失敗しました: {OneLine(e.Message)}");
            return 1;
        }
    }

    static int Dispatch() => Cmd switch
    {
        "status" => Status(),
        "keep-state" => KeepState(),
        "layouts" => LayoutsCmd(),
        "create" => Create(),
        "update" => Update(),
        "update-doc" => UpdateDocCmd(),
        "restore" => Restore(),
        "pagenum" => PageNumCmd(),
        "pagenum-remove" => Edit(true, b => { b.PageNum = null; return "頁番号を外しました"; }),
        "pgn-align" => PgnAlign(),
        "relink" => Relink(),
        "rename" => Rename(),
        "rotate" => RotateCmd(),
        "remove" => Remove(),
        "add" => AddCmd(),
        "order" => Order(),
        "pathmode" => PathModeCmd(),
        "preview" => Preview(),
        "keep-compare" => KeepCompare(),
        "keep-restore" => KeepRestore(),
        "keep-accept" => KeepAccept(),
        "meta" => MetaCmd(),
        "titles" => Titles(),
        "meta-set" => MetaSet(),
        "meta-undo" => MetaUndoCmd(),
        "catalog" => Catalog(),
        _ => Unknown(),
    };

    static int Unknown()
    {
        Console.Error.WriteLine($"✘ 不明なコマンドです: {Cmd}");
        return 1;
    }

    // ------------------------------------------------------------ arguments and output

    static void ParseArgs(string[] a)
    {
        for (int i = 0; i < a.Length; i++)
        {
            var s = a[i];
            if (s == "--add")
            {
                if (i + 2 >= a.Length) throw new Fail(1, "--add には図面とレイアウトの2つの値が必要です");
                Adds.Add((a[i + 1], a[i + 2]));
                i += 2;
            }
            else if (OneValue.Contains(s))
            {
                if (i + 1 >= a.Length) throw new Fail(1, $"{s} の値がありません");
                if (!Opts.TryGetValue(s, out var list)) Opts[s] = list = new();
                list.Add(a[++i]);
            }
            else if (s.StartsWith("--", StringComparison.Ordinal) && s.Length > 2) Flags.Add(s);
            else Pos.Add(s);
        }
    }

    public static bool Has(string flag) => Flags.Contains(flag);
    static string? Opt(string name) => Opts.TryGetValue(name, out var l) && l.Count > 0 ? l[^1] : null;
    static List<string> OptAll(string name) => Opts.TryGetValue(name, out var l) ? l : new();
    static string P(int i, string what) => i < Pos.Count ? Pos[i] : throw new Fail(1, $"引数が足りません: {what}");

    static void Log(string s) => (IsQuery ? Console.Error : Console.Out).WriteLine(s);
    static void Out(object o) => Console.Out.WriteLine(JsonSerializer.Serialize(o, Jo));
    static string OneLine(string s) => s.Replace("\r", " ").Replace("\n", " ");
    static string Stamp(DateTime t) => t.ToString("yyyy'/'MM'/'dd HH':'mm", Inv);
    static string F(double v) => v.ToString("0.###", Inv);

    static int IntOpt(string name, int def)
    {
        var v = Opt(name);
        if (v == null) return def;
        return int.TryParse(v, NumberStyles.Integer, Inv, out var n) ? n : throw new Fail(1, $"{name} の値が正しくありません: {v}");
    }

    static List<int> NumList(string s) => s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(x => int.TryParse(x, NumberStyles.Integer, Inv, out var n) ? n : throw new Fail(1, $"文書{x} がありません")).ToList();

    static List<string> SplitLayouts(string s) =>
        s.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    // ------------------------------------------------------------ files

    public static string ReadShared(string path)
    {
        try
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var sr = new StreamReader(fs, Encoding.UTF8);
            return sr.ReadToEnd();
        }
        catch (Exception) { return "?"; }
    }

    public static void CheckLock(string path)
    {
        try { using var fs = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None); }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        { throw new Fail(1, $"バインダーを開けません: {path} ({e.Message})"); }
        catch (IOException) { throw new Fail(1, $"バインダーが開かれています: {Path.GetFileName(path)}"); }
        catch (UnauthorizedAccessException e) { throw new Fail(1, $"バインダーを開けません: {path} ({e.Message})"); }
    }

    static bool IsLocked(string path)
    {
        try { using var fs = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None); return false; }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException) { return false; }
        catch (IOException) { return true; }
        catch (UnauthorizedAccessException) { return false; }
    }

    public static Binder ReadBinder(string path)
    {
        try
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var sr = new StreamReader(fs, Encoding.UTF8);
            var b = JsonSerializer.Deserialize<Binder>(sr.ReadToEnd(), Jf) ?? throw new InvalidDataException("中身が空です");
            b.Docs ??= new();
            b.Meta ??= new();
            b.Meta.Pages ??= new();
            b.Meta.ScaleFormat ??= "1:";
            b.Meta.ProjectName ??= "";
            b.Meta.FoundProject ??= "";
            b.MetaUndo ??= new();
            foreach (var d in b.Docs)
            {
                d.Excluded ??= new();
                d.Pages ??= new();
                d.PathMode ??= "abs";
                d.Dwg ??= "";
                d.DwgRel ??= "";
                d.Name ??= "";
                foreach (var p in d.Pages) { p.Lines ??= new(); p.Notes ??= new(); p.Paper ??= ""; p.Layout ??= ""; }
            }
            return b;
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException or InvalidDataException or NotSupportedException)
        {
            throw new Fail(1, $"バインダーを開けません: {path} ({OneLine(e.Message)})");
        }
    }

    static string BinderPath(int i = 0)
    {
        var full = Path.GetFullPath(P(i, "バインダー"));
        if (!File.Exists(full)) throw new Fail(1, $"バインダーを開けません: {full} (ファイルがありません)");
        return full;
    }

    static Drawing? LoadDwg(string path, out string why)
    {
        why = "";
        try
        {
            var dw = JsonSerializer.Deserialize<Drawing>(File.ReadAllText(path), Jf);
            if (dw == null) { why = "中身が空です"; return null; }
            dw.Layouts ??= new();
            foreach (var l in dw.Layouts) { l.Lines ??= new(); l.Name ??= ""; }
            return dw;
        }
        catch (Exception e) { why = OneLine(e.Message); return null; }
    }

    static string Rel(string dir, string dwg)
    {
        try { return dwg == "" ? "" : Path.GetRelativePath(dir, dwg); } catch { return ""; }
    }

    static bool SameDir(string? a, string b) =>
        a != null && string.Equals(Path.TrimEndingDirectorySeparator(a), Path.TrimEndingDirectorySeparator(b),
            OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

    /// <summary>Where the document's drawing is, following its path mode, falling back to the absolute path.</summary>
    static string? Locate(Doc d, string dir)
    {
        string? p = null;
        try
        {
            p = d.PathMode switch
            {
                "rel" => d.DwgRel == "" ? null : Path.GetFullPath(Path.Combine(dir, d.DwgRel)),
                "same" => Path.Combine(dir, Path.GetFileName(d.Dwg)),
                _ => d.Dwg,
            };
        }
        catch { p = null; }
        if (!string.IsNullOrEmpty(p) && File.Exists(p)) return p;
        return d.Dwg != "" && File.Exists(d.Dwg) ? d.Dwg : null;
    }

    static string LineKey(double[] l)
    {
        if (l.Length < 4) return string.Join(",", l.Select(F));
        double x1 = l[0], y1 = l[1], x2 = l[2], y2 = l[3];
        if (x1 > x2 || (x1 == x2 && y1 > y2)) (x1, y1, x2, y2) = (x2, y2, x1, y1);
        return $"{F(x1)},{F(y1)},{F(x2)},{F(y2)}";
    }

    static bool SameLines(List<double[]> a, List<double[]> b) =>
        a.Count == b.Count && a.Select(LineKey).Order(StringComparer.Ordinal)
            .SequenceEqual(b.Select(LineKey).Order(StringComparer.Ordinal));

    static string State(Doc d, string dir)
    {
        var p = Locate(d, dir);
        if (p == null) return "欠落";
        var dw = LoadDwg(p, out _);
        if (dw == null) return "変更";
        foreach (var pg in d.Pages)
        {
            var l = dw.Find(pg.Layout);
            if (l == null || (l.Paper ?? "") != pg.Paper || !SameLines(l.Lines, pg.Lines)) return "変更";
        }
        foreach (var l in dw.Layouts)
            if (!d.Pages.Any(p2 => p2.Layout == l.Name) && !d.Excluded.Contains(l.Name)) return "変更";
        return "最新";
    }

    static int TotalPages(Binder b) => b.Docs.Sum(d => d.Pages.Count);

    static IEnumerable<(int No, int DocNo, Doc D, Page Pg)> AllPages(Binder b)
    {
        int no = 0;
        for (int i = 0; i < b.Docs.Count; i++)
            foreach (var pg in b.Docs[i].Pages) yield return (++no, i + 1, b.Docs[i], pg);
    }

    static int? PageNumber(Binder b, int page) =>
        b.PageNum is { } pn && page >= pn.StartPage ? pn.StartNum + page - pn.StartPage : null;

    static (int N, Doc D) DocArg(Binder b, string s)
    {
        if (int.TryParse(s, NumberStyles.Integer, Inv, out var n) && n >= 1 && n <= b.Docs.Count) return (n, b.Docs[n - 1]);
        throw new Fail(1, $"文書{s} がありません");
    }

    static T Clone<T>(T v) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(v, Jo), Jo)!;

    static (double W, double H) PaperSize(string? paper) => (paper ?? "").Trim().ToUpperInvariant() switch
    {
        "A4" => (297, 210),
        "A3" => (420, 297),
        "A2" => (594, 420),
        "A1" => (841, 594),
        "A0" => (1189, 841),
        _ => (420, 297),
    };

    static string SafeName(string s)
    {
        var bad = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToHashSet();
        return new string(s.Select(c => bad.Contains(c) ? '_' : c).ToArray());
    }

    static string Csv(params object?[] fields) => string.Join(",", fields.Select(f =>
    {
        var s = Convert.ToString(f, Inv) ?? "";
        return s.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
    }));

    // ------------------------------------------------------------ printing (stand-in)

    static void CheckAccore()
    {
        var a = Opt("--accore");
        if (string.IsNullOrEmpty(a) || !File.Exists(a)) throw new Fail(1, $"accoreconsole が見つかりません: {a}");
    }

    static bool Cancelled() => Opt("--cancel") is { Length: > 0 } c && File.Exists(c);

    /// <summary>First existing watch folder of DwPlotCapture.json next to the --capture program.</summary>
    static string? WatchFolder(out string why)
    {
        why = "";
        var cap = Opt("--capture");
        if (string.IsNullOrEmpty(cap)) { why = "--capture が指定されていません"; return null; }
        var cfg = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(cap)) ?? ".", "DwPlotCapture.json");
        if (!File.Exists(cfg)) { why = $"DwPlotCapture の設定がありません: {cfg}"; return null; }
        try
        {
            var c = JsonSerializer.Deserialize<CaptureConfig>(File.ReadAllText(cfg), Jf);
            var w = c?.WatchFolders?.FirstOrDefault(f => !string.IsNullOrWhiteSpace(f) && Directory.Exists(f));
            if (w == null) why = $"DwPlotCapture の監視フォルダーがありません: {cfg}";
            return w;
        }
        catch (Exception e) { why = $"DwPlotCapture の設定を読めません: {OneLine(e.Message)}"; return null; }
    }

    static PrintResult Print(string dwgPath, List<string>? layouts)
    {
        var dw = LoadDwg(dwgPath, out var why);
        if (dw == null) return new(1, $"図面を読めません ({why})", null, new());
        var names = layouts is { Count: > 0 } ? layouts : dw.Layouts.Select(l => l.Name).ToList();
        var sel = new List<Layout>();
        foreach (var n in names)
            sel.Add(dw.Find(n) ?? throw new PrintFailed(1, $"レイアウトがありません: {n}", dw));
        var watch = WatchFolder(out why);
        if (watch == null) return new(4, why, dw, new());
        var pages = new List<Page>();
        foreach (var l in sel)
        {
            var page = new Page { Layout = l.Name, Paper = l.Paper ?? "", Lines = l.Lines.Select(x => x.ToArray()).ToList() };
            var f = Path.Combine(watch, SafeName($"{Path.GetFileName(dwgPath)}_{l.Name}.svg"));
            try
            {
                File.WriteAllText(f, PageSvg(page), Utf8);
                if (File.ReadAllText(f).Length == 0) throw new IOException("出力が空です");
                File.Delete(f);
            }
            catch (Exception e) { return new(4, $"出力を回収できません: {OneLine(e.Message)}", dw, new()); }
            pages.Add(page);
        }
        return new(0, "", dw, pages);
    }

    sealed class PrintFailed(int code, string reason, Drawing dw) : Exception(reason)
    {
        public PrintResult Result => new(code, Message, dw, new());
    }

    static PrintResult TryPrint(string dwgPath, List<string>? layouts)
    {
        try { return Print(dwgPath, layouts); } catch (PrintFailed p) { return p.Result; }
    }

    static void PrintFailLine(int n, int code, string dwg, string reason)
    {
        Log($"✘ 文書{n} を更新できませんでした (code={code}): {dwg}");
        if (reason != "") Log($"  理由: {reason}");
    }

    // ------------------------------------------------------------ SVG and diff

    static string Svg(string paper, IEnumerable<(double[] L, string Color, double Width)> lines, IEnumerable<string> notes)
    {
        var (w, h) = PaperSize(paper);
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{F(w)}mm\" height=\"{F(h)}mm\" viewBox=\"0 0 {F(w)} {F(h)}\">\n");
        sb.Append($"<rect x=\"0\" y=\"0\" width=\"{F(w)}\" height=\"{F(h)}\" fill=\"white\" stroke=\"#999\" stroke-width=\"0.5\"/>\n");
        foreach (var (l, c, sw) in lines)
            if (l.Length >= 4)
                sb.Append($"<line x1=\"{F(l[0])}\" y1=\"{F(h - l[1])}\" x2=\"{F(l[2])}\" y2=\"{F(h - l[3])}\" stroke=\"{c}\" stroke-width=\"{F(sw)}\" stroke-linecap=\"round\"/>\n");
        int i = 0;
        foreach (var n in notes)
            sb.Append($"<text x=\"8\" y=\"{F(14 + 7 * i++)}\" font-size=\"5\" fill=\"#d06000\">{System.Security.SecurityElement.Escape(n)}</text>\n");
        sb.Append("</svg>\n");
        return sb.ToString();
    }

    static string PageSvg(Page p) => Svg(p.Paper, p.Lines.Select(l => (l, "black", 0.5)), p.Notes);

    static string NewTempFolder(string kind)
    {
        var dir = Path.Combine(Path.GetTempPath(), "DwBinderBuild",
            $"{kind}-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..8]}");
        Directory.CreateDirectory(dir);
        return dir;
    }

    sealed class Differ(string folder)
    {
        int seq;
        public readonly List<DiffPage> Pages = new();

        string Write(string name, string svg)
        {
            var f = Path.Combine(folder, name);
            File.WriteAllText(f, svg, Utf8);
            return f;
        }

        public void Single(string label, Page p) => Pages.Add(new DiffPage
        {
            Layout = label, Kind = "single", Old = Write($"{++seq:D3}_page.svg", PageSvg(p)),
            ChangedPercent = 0, Identical = true, PaperOld = p.Paper, PaperNew = p.Paper,
        });

        public void Add(string label, Page? o, Page? n)
        {
            seq++;
            var dp = new DiffPage
            {
                Layout = label, Kind = o != null && n != null ? "both" : o != null ? "old" : "new",
                PaperOld = o?.Paper ?? "", PaperNew = n?.Paper ?? "",
            };
            if (o != null && n == null) dp.Old = Write($"{seq:D3}_old.svg", PageSvg(o));
            if (n != null && o == null) dp.New = Write($"{seq:D3}_new.svg", PageSvg(n));
            if (o != null && n != null)
            {
                var ok = o.Lines.GroupBy(LineKey).ToDictionary(g => g.Key, g => g.First());
                var nk = n.Lines.GroupBy(LineKey).ToDictionary(g => g.Key, g => g.First());
                // Side by side: removed lines red on the old page, added lines blue on the new one.
                dp.Old = Write($"{seq:D3}_old.svg", Svg(o.Paper, o.Lines.Select(l => nk.ContainsKey(LineKey(l)) ? (l, "black", 0.5) : (l, "red", 0.9)), o.Notes));
                dp.New = Write($"{seq:D3}_new.svg", Svg(n.Paper, n.Lines.Select(l => ok.ContainsKey(LineKey(l)) ? (l, "black", 0.5) : (l, "blue", 0.9)), n.Notes));
                var overlay = new List<(double[], string, double)>();
                foreach (var (k, l) in ok) overlay.Add((l, nk.ContainsKey(k) ? "#888888" : "red", nk.ContainsKey(k) ? 0.5 : 0.9));
                foreach (var (k, l) in nk) if (!ok.ContainsKey(k)) overlay.Add((l, "blue", 0.9));
                dp.Removed = ok.Keys.Count(k => !nk.ContainsKey(k));
                dp.Added = nk.Keys.Count(k => !ok.ContainsKey(k));
                int union = ok.Count + dp.Added;
                var (ow, oh) = PaperSize(o.Paper);
                var (nw, nh) = PaperSize(n.Paper);
                dp.Diff = Write($"{seq:D3}_diff.svg", Svg(ow * oh > nw * nh ? o.Paper : n.Paper, overlay, n.Notes));
                dp.ChangedPercent = union == 0 ? 0 : Math.Round(100.0 * (dp.Removed + dp.Added) / union, 1);
                dp.Identical = dp.Removed + dp.Added == 0 && o.Paper == n.Paper;
            }
            else
            {
                dp.ChangedPercent = 100;
                dp.Removed = o?.Lines.Select(LineKey).Distinct().Count() ?? 0;
                dp.Added = n?.Lines.Select(LineKey).Distinct().Count() ?? 0;
            }
            Pages.Add(dp);
        }

        public string Evidence()
        {
            var sb = new StringBuilder();
            sb.Append(Csv("レイアウト", "種別", "用紙(旧)", "用紙(新)", "削除", "追加", "変化率(%)")).Append("\r\n");
            foreach (var p in Pages)
            {
                var kind = p.Kind switch { "both" => "両方", "old" => "旧のみ", "new" => "新のみ", _ => p.Kind };
                sb.Append(Csv(p.Layout, kind, p.PaperOld, p.PaperNew, p.Removed, p.Added, p.ChangedPercent.ToString("0.0", Inv))).Append("\r\n");
            }
            var f = Path.Combine(folder, "evidence.csv");
            File.WriteAllText(f, sb.ToString(), Utf8Bom);
            return f;
        }
    }

    // ------------------------------------------------------------ query commands

    static int Status()
    {
        var full = BinderPath();
        var dir = Path.GetDirectoryName(full)!;
        bool locked = IsLocked(full);
        Binder? b;
        try { b = ReadBinder(full); }
        catch (Fail) when (locked) { b = null; }
        var docs = new List<object>();
        int first = 1;
        if (b != null)
            for (int i = 0; i < b.Docs.Count; i++)
            {
                var d = b.Docs[i];
                var rel = Rel(dir, d.Dwg);
                docs.Add(new
                {
                    index = i + 1, dwg = d.Dwg, pages = d.Pages.Count, state = State(d, dir), name = d.Name,
                    firstPage = first, layouts = d.Pages.Select(p => p.Layout).ToList(), rotate = d.Rotate,
                    pathMode = d.PathMode, dwgRel = d.DwgRel, canRel = rel != "" && !Path.IsPathRooted(rel),
                    inBinderFolder = d.Dwg != "" && SameDir(Path.GetDirectoryName(d.Dwg), dir),
                });
                first += d.Pages.Count;
            }
        var pn = b?.PageNum;
        var bak = full + ".dbuk";
        var run = full + ".run";
        Out(new
        {
            binder = full,
            locked,
            docs,
            pageNum = new
            {
                format = pn?.Format ?? "", startPage = pn?.StartPage ?? 1, startNum = pn?.StartNum ?? 1,
                sizePt = pn?.SizePt ?? 7, bold = pn?.Bold ?? false, pos = pn?.Pos ?? "bc", font = pn?.Font ?? "ＭＳ ゴシック",
            },
            interrupted = File.Exists(full + ".journal"),
            hasBackup = File.Exists(bak),
            backupAt = File.Exists(bak) ? Stamp(File.GetLastWriteTime(bak)) : "",
            pgnStale = pn != null && b != null && TotalPages(b) != pn.PageCount,
            running = File.Exists(run),
            runningBy = File.Exists(run) ? ReadShared(run).Trim() : "",
        });
        return 0;
    }

    static int KeepState()
    {
        var full = BinderPath();
        var keep = full + ".dwkeep";
        string state = "none";
        if (File.Exists(keep))
        {
            byte[] cur;
            try { cur = File.ReadAllBytes(full); }
            catch (Exception e) { throw new Fail(1, $"バインダーを開けません: {full} ({OneLine(e.Message)})"); }
            state = cur.AsSpan().SequenceEqual(File.ReadAllBytes(keep)) ? "same" : "replaced";
        }
        Out(new { state, keepPath = keep, keepTime = File.Exists(keep) ? Stamp(File.GetLastWriteTime(keep)) : "" });
        return 0;
    }

    static int LayoutsCmd()
    {
        var path = Path.GetFullPath(P(0, "図面"));
        var dw = LoadDwg(path, out var why) ?? throw new Fail(1, $"図面を読めません: {path} ({why})");
        Out(dw.Layouts.Select((l, i) => new { name = l.Name, tab = i + 1, paper = l.Paper ?? "", ctb = l.Ctb ?? "" }).ToList());
        return 0;
    }

    static int Preview()
    {
        var full = BinderPath();
        var dir = Path.GetDirectoryName(full)!;
        var b = ReadBinder(full);
        var (n, d) = DocArg(b, P(1, "文書番号"));
        var state = State(d, dir);
        var differ = new Differ(NewTempFolder($"preview{n}"));
        if (state != "変更")
        {
            foreach (var p in d.Pages) differ.Single(p.Layout, p);
            Out(new { doc = n, dwg = d.Dwg, samePaper = true, pages = differ.Pages, evidence = "" });
            return 0;
        }
        CheckAccore();
        var path = Locate(d, dir)!;
        var dw = LoadDwg(path, out var why) ?? throw new Fail(1, $"図面を読めません: {path} ({why})");
        foreach (var l in dw.Layouts)
        {
            var old = d.Pages.FirstOrDefault(p => p.Layout == l.Name);
            if (old == null && d.Excluded.Contains(l.Name)) continue;
            differ.Add(l.Name, old, new Page { Layout = l.Name, Paper = l.Paper ?? "", Lines = l.Lines });
        }
        foreach (var p in d.Pages.Where(p => dw.Find(p.Layout) == null)) differ.Add(p.Layout, p, null);
        Out(new
        {
            doc = n, dwg = d.Dwg, samePaper = differ.Pages.Where(p => p.Kind == "both").All(p => p.PaperOld == p.PaperNew),
            pages = differ.Pages, evidence = differ.Evidence(),
        });
        return 0;
    }

    static int KeepCompare()
    {
        var full = BinderPath();
        var keep = full + ".dwkeep";
        if (!File.Exists(keep)) throw new Fail(1, $"保管コピー (.dwkeep) がありません: {keep}");
        var oldB = ReadBinder(keep);
        var newB = ReadBinder(full);
        var differ = new Differ(NewTempFolder("keep"));
        var cmp = StringComparer.OrdinalIgnoreCase;
        string Label(Doc d, string layout) => $"{(d.Name == "" ? Path.GetFileNameWithoutExtension(d.Dwg) : d.Name)} / {layout}";
        foreach (var nd in newB.Docs)
        {
            var od = oldB.Docs.FirstOrDefault(o => cmp.Equals(o.Dwg, nd.Dwg));
            foreach (var np in nd.Pages) differ.Add(Label(nd, np.Layout), od?.Pages.FirstOrDefault(p => p.Layout == np.Layout), np);
            if (od != null)
                foreach (var op in od.Pages.Where(op => !nd.Pages.Any(p => p.Layout == op.Layout))) differ.Add(Label(od, op.Layout), op, null);
        }
        foreach (var od in oldB.Docs.Where(o => !newB.Docs.Any(nd => cmp.Equals(o.Dwg, nd.Dwg))))
            foreach (var op in od.Pages) differ.Add(Label(od, op.Layout), op, null);
        Out(new
        {
            doc = 0, dwg = "", samePaper = differ.Pages.Where(p => p.Kind == "both").All(p => p.PaperOld == p.PaperNew),
            pages = differ.Pages, evidence = differ.Evidence(),
        });
        return 0;
    }

    static object MetaList(Binder b) => new
    {
        rows = AllPages(b).Select(x =>
        {
            b.Meta.Pages.TryGetValue(x.No.ToString(Inv), out var m);
            return new
            {
                page = x.No, doc = x.DocNo, layout = x.Pg.Layout, dwg = x.D.Dwg, managed = m != null && !string.IsNullOrEmpty(m.Origin),
                name = m?.Name ?? "", scale = m?.Scale ?? "", origin = m?.Origin ?? "", group = m?.Group ?? "",
                foundName = m?.FoundName ?? "", foundScale = m?.FoundScale ?? "", foundNote = m?.FoundNote ?? "",
            };
        }).ToList(),
        projectName = b.Meta.ProjectName,
        scaleFormat = b.Meta.ScaleFormat,
        foundProject = b.Meta.FoundProject,
    };

    static int MetaCmd()
    {
        Out(MetaList(ReadBinder(BinderPath())));
        return 0;
    }

    static int Titles()
    {
        var full = BinderPath();
        var dir = Path.GetDirectoryName(full)!;
        var b = ReadBinder(full);
        var cache = new Dictionary<string, Drawing?>();
        var list = new List<object>();
        foreach (var (no, _, d, pg) in AllPages(b))
        {
            var path = Locate(d, dir);
            if (path == null) continue;
            if (!cache.TryGetValue(path, out var dw)) cache[path] = dw = LoadDwg(path, out _);
            var l = dw?.Find(pg.Layout);
            if (l == null) continue;
            var t = l.Title;
            list.Add(new { page = no, foundName = t?.Name ?? "", foundScale = t?.Scale ?? "", note = t?.Note ?? "", foundProject = t?.Project ?? "" });
        }
        Out(list);
        return 0;
    }

    static int Catalog()
    {
        var full = BinderPath();
        var b = ReadBinder(full);
        var csv = Path.Combine(Path.GetDirectoryName(full)!, Path.GetFileNameWithoutExtension(full) + "_目録.csv");
        var sb = new StringBuilder();
        sb.Append(Csv("業務名", b.Meta.ProjectName)).Append("\r\n");
        sb.Append(Csv("No", "図面名", "縮尺", "区分", "頁")).Append("\r\n");
        foreach (var (no, _, _, pg) in AllPages(b))
        {
            b.Meta.Pages.TryGetValue(no.ToString(Inv), out var m);
            var name = string.IsNullOrEmpty(m?.Name) ? pg.Layout : m.Name;
            var scale = m?.Scale ?? "";
            if (Regex.IsMatch(scale, @"^\d+(\.\d+)?$")) scale = b.Meta.ScaleFormat + scale;
            // 頁: the printed page number when the binder is numbered (blank before the start page), else the page index
        var pageCol = b.PageNum == null ? no.ToString(Inv) : PageNumber(b, no)?.ToString(Inv) ?? "";
        sb.Append(Csv(no, name, scale, m?.Group ?? "", pageCol)).Append("\r\n");
        }
        try { File.WriteAllText(csv, sb.ToString(), Utf8Bom); }
        catch (Exception e) { throw new Fail(1, $"目録を書けません: {csv} ({OneLine(e.Message)})"); }
        Console.Out.WriteLine(csv);
        return 0;
    }

    // ------------------------------------------------------------ printing commands

    static int Create()
    {
        if (Adds.Count == 0) throw new Fail(1, "--add で図面を指定してください");
        using var w = new Writer(P(0, "バインダー"), backup: false, mustExist: false);
        return AddDocs(w, new Binder(), Adds);
    }

    static int AddCmd()
    {
        using var w = new Writer(P(0, "バインダー"), backup: true);
        var b = w.Load();
        var items = Adds.Count > 0 ? Adds : new List<(string, string)> { (P(1, "図面"), Pos.Count > 2 ? Pos[2] : "") };
        return AddDocs(w, b, items);
    }

    static int AddDocs(Writer w, Binder b, List<(string Dwg, string Layouts)> items)
    {
        CheckAccore();
        for (int k = 0; k < items.Count; k++)
        {
            if (Cancelled())
            {
                if (k > 0) w.Save(b);
                Log($"■ キャンセル: {k} / {items.Count}");
                return k > 0 ? 3 : 5;
            }
            int n = b.Docs.Count + 1;
            var dwg = Path.GetFullPath(items[k].Dwg);
            Log($"文書{n}: {Path.GetFileName(dwg)} を印刷しています…");
            var r = TryPrint(dwg, SplitLayouts(items[k].Layouts));
            if (r.Code != 0) { PrintFailLine(n, r.Code, dwg, r.Reason); return 2; }
            b.Docs.Add(new Doc
            {
                Dwg = dwg, DwgRel = Rel(w.Dir, dwg), PathMode = "abs", Name = Path.GetFileNameWithoutExtension(dwg),
                Excluded = r.Dw!.Layouts.Select(l => l.Name).Where(x => !r.Pages.Any(p => p.Layout == x)).ToList(),
                Pages = r.Pages,
            });
            Log($"✔ 文書{n} を印刷しました（{r.Pages.Count} 頁）");
        }
        w.Save(b);
        Log($"✔ バインダーを書き出しました: {w.Full}（{b.Docs.Count} 文書・{TotalPages(b)} 頁）");
        return 0;
    }

    /// <summary>Reprint one document. 0 updated, 1 skipped (layouts gone, no --allow-shrink), 2 failed.</summary>
    static int UpdateOne(Binder b, int n, bool allowShrink, string dir)
    {
        var d = b.Docs[n - 1];
        Log($"文書{n}: {Path.GetFileName(d.Dwg)} を印刷しています…");
        var path = Locate(d, dir);
        if (path == null) { PrintFailLine(n, 1, d.Dwg, "図面が見つかりません"); return 2; }
        var dw = LoadDwg(path, out var why);
        if (dw == null) { PrintFailLine(n, 1, d.Dwg, $"図面を読めません ({why})"); return 2; }
        var newList = dw.Layouts.Select(l => l.Name)
            .Where(x => d.Pages.Any(p => p.Layout == x) || !d.Excluded.Contains(x)).Distinct().ToList();
        var gone = d.Pages.Where(p => dw.Find(p.Layout) == null).ToList();
        if (gone.Count > 0 && !allowShrink)
        {
            foreach (var g in gone)
                Log(g.Notes.Count > 0 ? $"✘ 文書{n} 行き場のない注釈があります: {g.Layout}" : $"✘ 文書{n} レイアウトが見つかりません: {g.Layout}");
            return 1;
        }
        foreach (var g in gone)
        {
            Log($"⚠ 文書{n} レイアウトを落として更新します: {g.Layout}");
            if (g.Notes.Count > 0) Log($"⚠ 文書{n} 注釈を引き継ぎませんでした: {g.Layout}");
        }
        if (newList.Count == 0) { PrintFailLine(n, 1, d.Dwg, "印刷するレイアウトがありません"); return 2; }
        var r = TryPrint(path, newList);
        if (r.Code != 0) { PrintFailLine(n, r.Code, d.Dwg, r.Reason); return 2; }
        foreach (var np in r.Pages)
            if (d.Pages.FirstOrDefault(p => p.Layout == np.Layout) is { } op) np.Notes = op.Notes.ToList();
        d.Pages = r.Pages;
        d.Excluded = dw.Layouts.Select(l => l.Name).Where(x => !newList.Contains(x)).Distinct().ToList();
        Log($"✔ 文書{n} を更新しました（{r.Pages.Count} 頁）");
        return 0;
    }

    static int Update()
    {
        using var w = new Writer(P(0, "バインダー"), backup: true);
        var b = w.Load();
        bool force = Has("--force"), shrink = Has("--allow-shrink");
        var excl = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var e in OptAll("--exclude")) { excl.Add(e); try { excl.Add(Path.GetFullPath(e)); } catch { } }
        var cand = Opt("--docs") is { } ds ? NumList(ds) : Enumerable.Range(1, b.Docs.Count).ToList();
        foreach (var c in cand) DocArg(b, c.ToString(Inv));
        var todo = new List<int>();
        foreach (var n in cand.Distinct())
        {
            var d = b.Docs[n - 1];
            var st = State(d, w.Dir);
            if (st == "欠落" || (!force && st != "変更")) continue;
            var loc = Locate(d, w.Dir);
            if (excl.Contains(d.Dwg) || (loc != null && excl.Contains(loc))) { Log($"― 文書{n} は飛ばしました: {d.Dwg}"); continue; }
            todo.Add(n);
        }
        if (todo.Count == 0) { Log("✔ 更新が必要な文書はありません"); return 0; }
        CheckAccore();
        int failed = 0, skipped = 0, updated = 0;
        for (int k = 0; k < todo.Count; k++)
        {
            if (Cancelled())
            {
                if (updated > 0) w.Save(b);
                Log($"■ キャンセル: {k} / {todo.Count}");
                return 3;
            }
            switch (UpdateOne(b, todo[k], shrink, w.Dir))
            {
                case 0: updated++; break;
                case 1: skipped++; break;
                default: failed++; break;
            }
        }
        if (updated > 0) w.Save(b);
        return failed > 0 ? 2 : skipped > 0 ? 3 : 0;
    }

    static int UpdateDocCmd()
    {
        using var w = new Writer(P(0, "バインダー"), backup: true);
        var b = w.Load();
        var (n, _) = DocArg(b, P(1, "文書番号"));
        CheckAccore();
        if (UpdateOne(b, n, true, w.Dir) != 0) return 2;
        w.Save(b);
        return 0;
    }

    // ------------------------------------------------------------ other writing commands

    static int Edit(bool backup, Func<Binder, string> change)
    {
        using var w = new Writer(P(0, "バインダー"), backup);
        var b = w.Load();
        var msg = change(b);
        w.Save(b);
        Log(msg.StartsWith("頁番号を振りました", StringComparison.Ordinal) ? msg : "✔ " + msg);
        return 0;
    }

    static int Restore()
    {
        using var w = new Writer(P(0, "バインダー"), backup: false, mustExist: false);
        var bak = w.Full + ".dbuk";
        if (!File.Exists(bak)) throw new Fail(1, "控え (.dbuk) がありません");
        var at = Stamp(File.GetLastWriteTime(bak));
        if (File.Exists(w.Full)) File.Move(w.Full, w.Full + ".dbuk-old", true);
        File.Copy(bak, w.Full, true);
        File.Delete(w.Full + ".journal");
        File.Copy(w.Full, w.Full + ".dwkeep", true);
        Log($"✔ 控えから戻しました: {Path.GetFileName(w.Full)}（{at} の控え）");
        return 0;
    }

    static int PageNumCmd() => Edit(true, b =>
    {
        var old = b.PageNum;
        var bold = Opt("--bold");
        var pos = Opt("--pos") ?? old?.Pos ?? "bc";
        if (pos is not ("bc" or "br" or "tr")) throw new Fail(1, $"--pos の値が正しくありません: {pos}");
        var size = old?.SizePt ?? 7;
        if (Opt("--size") is { } ss && (!double.TryParse(ss, NumberStyles.Float, Inv, out size) || size <= 0))
            throw new Fail(1, $"--size の値が正しくありません: {ss}");
        var pn = new PageNum
        {
            Format = Opt("--format") ?? old?.Format ?? "#",
            StartPage = IntOpt("--start-page", old?.StartPage ?? 1),
            StartNum = IntOpt("--start-num", old?.StartNum ?? 1),
            SizePt = size,
            Bold = bold == null ? old?.Bold ?? false : bold.Equals("true", StringComparison.OrdinalIgnoreCase) || bold == "1",
            Pos = pos,
            Font = Opt("--font") ?? old?.Font ?? "ＭＳ ゴシック",
            PageCount = TotalPages(b),
            AlignPage = old?.AlignPage,
        };
        if (pn.StartPage < 1) throw new Fail(1, $"--start-page の値が正しくありません: {pn.StartPage}");
        b.PageNum = pn;
        var last = pn.StartNum + Math.Max(0, pn.PageCount - pn.StartPage);
        return $"頁番号を振りました: {pn.StartNum}〜{last}";
    });

    static int PgnAlign() => Edit(true, b =>
    {
        var s = P(1, "頁");
        if (b.PageNum == null) throw new Fail(1, "頁番号が振られていません");
        var total = TotalPages(b);
        if (!int.TryParse(s, NumberStyles.Integer, Inv, out var page) || page < 1 || page > total)
            throw new Fail(1, $"頁 {s} は範囲外です（1〜{total}）");
        b.PageNum.AlignPage = page;
        return $"頁番号の位置合わせを {page} 頁に設定しました";
    });

    static int Relink() => Edit(true, b =>
    {
        var (n, d) = DocArg(b, P(1, "文書番号"));
        var dwg = Path.GetFullPath(P(2, "図面"));
        if (!File.Exists(dwg)) throw new Fail(1, $"図面がありません: {dwg}");
        d.Dwg = dwg;
        d.DwgRel = Rel(Path.GetDirectoryName(Path.GetFullPath(Pos[0]))!, dwg);
        return $"文書{n} の図面を付け替えました: {dwg}";
    });

    static int Rename() => Edit(true, b =>
    {
        var (n, d) = DocArg(b, P(1, "文書番号"));
        var name = P(2, "名前").Trim();
        if (name.Length < 2) throw new Fail(1, $"名前が短すぎます（2文字以上）: {name}");
        d.Name = name;
        return $"文書{n} の名前を変更しました: {name}";
    });

    static int RotateCmd() => Edit(true, b =>
    {
        var (n, d) = DocArg(b, P(1, "文書番号"));
        var s = P(2, "角度");
        if (!int.TryParse(s, NumberStyles.Integer, Inv, out var deg) || deg is not (0 or 90 or 180 or 270))
            throw new Fail(1, $"回転の角度が正しくありません: {s}（0/90/180/270）");
        d.Rotate = deg;
        return $"文書{n} を {deg}° 回転にしました";
    });

    static int Remove() => Edit(true, b =>
    {
        var (n, d) = DocArg(b, P(1, "文書番号"));
        b.Docs.RemoveAt(n - 1);
        return $"文書{n} を削除しました: {d.Name}";
    });

    static int Order() => Edit(true, b =>
    {
        var s = P(1, "順序");
        List<int> order;
        try { order = NumList(s); } catch (Fail) { throw new Fail(1, $"順序が正しくありません: {s}"); }
        if (order.Count != b.Docs.Count || !order.Order().SequenceEqual(Enumerable.Range(1, b.Docs.Count)))
            throw new Fail(1, $"順序が正しくありません: {s}（1〜{b.Docs.Count} を1回ずつ）");
        b.Docs = order.Select(i => b.Docs[i - 1]).ToList();
        return $"文書の順序を変更しました: {string.Join(",", order)}";
    });

    static int PathModeCmd() => Edit(true, b =>
    {
        var mode = P(1, "パスの種類").ToLowerInvariant();
        if (mode is not ("abs" or "rel" or "same")) throw new Fail(1, $"パスの種類が正しくありません: {mode}（abs/rel/same）");
        var dir = Path.GetDirectoryName(Path.GetFullPath(Pos[0]))!;
        var nums = Pos.Count > 2 ? NumList(Pos[2]) : Enumerable.Range(1, b.Docs.Count).ToList();
        var docs = nums.Select(x => DocArg(b, x.ToString(Inv))).ToList();
        foreach (var (n, d) in docs)
        {
            d.DwgRel = Rel(dir, d.Dwg);
            if (mode == "rel" && (d.DwgRel == "" || Path.IsPathRooted(d.DwgRel)))
                throw new Fail(1, $"文書{n} は相対パスにできません: {d.Dwg}");
            d.PathMode = mode;
        }
        return $"パスの種類を {mode} にしました: 文書{string.Join(",", nums)}";
    });

    static int KeepRestore()
    {
        using var w = new Writer(P(0, "バインダー"), backup: false);
        var keep = w.Full + ".dwkeep";
        if (!File.Exists(keep)) throw new Fail(1, $"保管コピー (.dwkeep) がありません: {keep}");
        var replaced = $"{w.Full}.replaced-{DateTime.Now:yyyyMMddHHmmss}.xbd";
        File.Copy(w.Full, replaced, true);
        w.WriteWithJournal(() => File.Copy(keep, w.Full, true));
        Log($"✔ 保管コピーに戻しました。差し替えられていた版: {replaced}");
        return 0;
    }

    static int KeepAccept()
    {
        var full = BinderPath();
        File.Copy(full, full + ".dwkeep", true);
        Log($"✔ 今のバインダーを保管コピーにしました: {full}.dwkeep");
        return 0;
    }

    static int MetaSet()
    {
        using var w = new Writer(P(0, "バインダー"), backup: false);
        var b = w.Load();
        var file = P(1, "変更ファイル");
        MetaChangeFile ms;
        try { ms = JsonSerializer.Deserialize<MetaChangeFile>(File.ReadAllText(file), Jf) ?? throw new InvalidDataException("中身が空です"); }
        catch (Exception e) { throw new Fail(1, $"変更ファイルを読めません: {file} ({OneLine(e.Message)})"); }
        ms.Changes ??= new();
        var total = TotalPages(b);
        foreach (var c in ms.Changes)
            if (c.Page < 1 || c.Page > total) throw new Fail(1, $"頁 {c.Page} がありません（1〜{total}）");
        if (Has("--record"))
        {
            b.MetaUndo.Add(new MetaUndo { Label = ms.Label ?? "図面名・縮尺の変更", Meta = Clone(b.Meta) });
            while (b.MetaUndo.Count > 20) b.MetaUndo.RemoveAt(0);
        }
        foreach (var c in ms.Changes)
        {
            var key = c.Page.ToString(Inv);
            var m = b.Meta.Pages.TryGetValue(key, out var cur) ? cur : new MetaPage();
            m.Name = c.Name ?? "";
            m.Scale = c.Scale ?? "";
            m.Origin = c.Origin ?? "";
            m.Group = c.Group ?? m.Group;
            m.FoundName = c.FoundName ?? m.FoundName;
            m.FoundScale = c.FoundScale ?? m.FoundScale;
            m.FoundNote = c.FoundNote ?? m.FoundNote;
            b.Meta.Pages[key] = m;
        }
        b.Meta.ProjectName = ms.ProjectName ?? b.Meta.ProjectName;
        b.Meta.ScaleFormat = ms.ScaleFormat ?? b.Meta.ScaleFormat;
        b.Meta.FoundProject = ms.FoundProject ?? b.Meta.FoundProject;
        w.Save(b);
        Log($"meta-set: {ms.Changes.Count} 頁を書き込みました");
        Out(MetaList(b));
        return 0;
    }

    static int MetaUndoCmd() => Edit(false, b =>
    {
        if (b.MetaUndo.Count == 0) throw new Fail(1, "元に戻せる変更がありません");
        var u = b.MetaUndo[^1];
        b.MetaUndo.RemoveAt(b.MetaUndo.Count - 1);
        b.Meta = u.Meta ?? new Meta();
        b.Meta.Pages ??= new();
        return $"図面名・縮尺を元に戻しました: {u.Label}";
    });
}
