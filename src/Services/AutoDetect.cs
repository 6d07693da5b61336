namespace DwSyncCore;

/// <summary>Finds the helper programs, AutoCAD and the DocuWorks folders where their installers put them.</summary>
public static class AutoDetect
{
    private static string? Env(string name, Environment.SpecialFolder fallback)
    {
        var v = Environment.GetEnvironmentVariable(name);
        if (string.IsNullOrEmpty(v)) v = Environment.GetFolderPath(fallback);
        return string.IsNullOrEmpty(v) ? null : v;
    }

    /// <summary>The app folder, then <c>folderName/</c> under each of its ancestors, then %ProgramFiles%/folderName.</summary>
    public static string? FindTool(string exeName, string folderName)
    {
        var candidates = new List<string> { Path.Combine(AppContext.BaseDirectory, exeName) };
        for (var d = Directory.GetParent(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)); d != null; d = d.Parent)
            candidates.Add(Path.Combine(d.FullName, folderName, exeName));
        if (Env("ProgramFiles", Environment.SpecialFolder.ProgramFiles) is { } pf)
            candidates.Add(Path.Combine(pf, folderName, exeName));
        return candidates.FirstOrDefault(File.Exists);
    }

    /// <summary>The newest %ProgramFiles%/Autodesk/AutoCAD */accoreconsole.exe.</summary>
    public static string? FindAccoreConsole()
    {
        var root = Env("ProgramFiles", Environment.SpecialFolder.ProgramFiles) is { } pf ? Path.Combine(pf, "Autodesk") : null;
        if (root == null || !Directory.Exists(root)) return null;
        return Directory.GetDirectories(root, "AutoCAD *").OrderByDescending(d => d, StringComparer.OrdinalIgnoreCase)
            .Select(d => Path.Combine(d, "accoreconsole.exe")).FirstOrDefault(File.Exists);
    }

    /// <summary>Plotters and Plot Styles under %APPDATA%/Autodesk/&lt;the AutoCAD folder of accore&gt;.</summary>
    public static (string? Plotters, string? Styles) FindPlotterFolders(string accore)
    {
        var version = string.IsNullOrEmpty(accore) ? null : Path.GetFileName(Path.GetDirectoryName(accore));
        var appData = Env("APPDATA", Environment.SpecialFolder.ApplicationData);
        if (version == null || appData == null) return (null, null);
        var root = Path.Combine(appData, "Autodesk", version);
        if (!Directory.Exists(root)) return (null, null);
        string? Find(string name) => Directory.EnumerateDirectories(root, name, SearchOption.AllDirectories).FirstOrDefault();
        return (Find("Plotters"), Find("Plot Styles"));
    }

    /// <summary>The subfolders of the user's Documents/DocuWorks/DWFolders.</summary>
    public static List<string> FindWatchFolders()
    {
        var profile = Env("USERPROFILE", Environment.SpecialFolder.UserProfile);
        var root = profile == null ? null : Path.Combine(profile, "Documents", "DocuWorks", "DWFolders");
        return root != null && Directory.Exists(root) ? Directory.GetDirectories(root).Order().ToList() : new();
    }
}
