/*
 * Drives the settings panel opened by the gear button against files the Harness lays out on disk.
 * The tests cover the environment check, browsing for a tool path and saving it, auto-detection
 * from redirected environment folders, the warning and confirmation for an unreadable settings
 * file, and the licence viewer. Each test uses a fresh Harness, and several confirm that the
 * settings file changes only when 保存 is pressed.
 */
using System.Text.Json;
using DwSyncCore;

namespace DwSyncUi.Tests;

// ⚙ 詳細設定, 環境チェック, 自動検出, 保存 / 読み直す, 使用許諾.
public class SettingsTests
{
    [Fact]
    public void Gear_opens_the_environment_check_from_the_files_on_disk_and_closes()
    {
        using var h = new Harness();
        h.Render();
        h.Cut.Find("button.gear").Click();
        var rows = h.Cut.FindAll(".envrow").Select(r => r.TextContent).ToList();
        // With the harness files, four checks are listed: the printer check fails while the
        // console and sync tool checks pass.
        Assert.Equal(4, rows.Count);
        Assert.Contains("✘", rows.Single(r => r.Contains("DocuWorks Printer")));
        Assert.Contains("✔", rows.Single(r => r.Contains("accoreconsole")));
        Assert.Contains("✔", rows.Single(r => r.Contains("同期ツール")));
        // Deleting the sync tool, then closing and reopening the panel, shows that each opening
        // checks the disk again.
        File.Delete(h.Capture);
        h.Cut.Find("button.gear").Click();
        h.Cut.Find("button.gear").Click();
        Assert.Contains("✘", h.Cut.FindAll(".envrow").Single(r => r.TextContent.Contains("同期ツール")).TextContent);
        h.Button("閉じる").Click();
        Assert.Empty(h.Cut.FindAll(".envrow"));
    }

    [Fact]
    public async Task Browse_fills_a_tool_path_that_only_Save_writes()
    {
        using var h = new Harness();
        h.Render();
        h.Cut.Find("button.gear").Click();
        var picked = Path.Combine(h.Dir, "other", "DwPlotCapture.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(picked)!);
        // Queues the path the file picker returns for this filter; the second 参照… button belongs
        // to the capture tool row, which is input 1.
        h.Prompt("ファイルを選択\n(DwPlotCapture.exe|DwPlotCapture.exe)", picked);
        await h.Cut.FindAll("button").Where(b => b.TextContent == "参照…").ElementAt(1).ClickAsync(new());
        Assert.Equal(picked, h.Cut.FindAll(".setrow input")[1].GetAttribute("value"));
        // Browsing only fills the field; the settings file is untouched until 保存.
        Assert.DoesNotContain("other", File.ReadAllText(h.SettingsFile));

        await h.Click("保存");
        Assert.Contains("other", File.ReadAllText(h.SettingsFile));
        // Saving also writes DwPlotCapture.json beside the picked program, and its first watch
        // folder lies under the harness watch directory.
        var cfg = Path.Combine(h.Dir, "other", "DwPlotCapture.json");
        Assert.Contains(Path.Combine(h.Dir, "watch"), JsonDocument.Parse(File.ReadAllText(cfg)).RootElement.GetProperty("watchFolders")[0].GetString());
        h.WaitLog($"設定を保存しました（{cfg}）");
        // A successful save closes the environment panel.
        Assert.Empty(h.Cut.FindAll(".envrow"));
    }

    [Fact]
    public void Auto_detect_fills_the_paths_from_folders_laid_out_like_the_real_ones()
    {
        using var h = new Harness();
        h.WriteSettings(new AppSettings());
        // Pointing these variables at the stub tree makes auto-detection search there.
        foreach (var (v, d) in new[] { ("ProgramFiles", "ProgramFiles"), ("APPDATA", "AppData"), ("USERPROFILE", "Profile") })
            Environment.SetEnvironmentVariable(v, Path.Combine(Harness.Root, "stubs", d));
        h.Render();
        h.Cut.Find("button.gear").Click();
        h.Button("自動検出").Click();
        var values = h.Cut.FindAll(".setrow input").Select(i => i.GetAttribute("value")).ToList();
        Assert.Equal(Harness.Stub, values[0]);
        // Inputs 1 to 4 hold the capture tool, console, plotter folder and plot style folder
        // paths.
        Assert.EndsWith("DwPlotCapture/DwPlotCapture.exe", values[1]);
        Assert.EndsWith("AutoCAD 2024/accoreconsole.exe", values[2]);
        Assert.EndsWith("/Plotters", values[3]);
        Assert.EndsWith("/Plot Styles", values[4]);
        Assert.EndsWith("個人フォルダ", h.Cut.Find("textarea").GetAttribute("value"));
        h.WaitLog("検出: DocuWorks 個人フォルダ配下 1 件を監視に追加");
        h.WaitLog("自動検出が完了しました");
        // Detection only fills the form and writes nothing to the settings file.
        Assert.DoesNotContain("Plotters", File.ReadAllText(h.SettingsFile));
    }

    [Fact]
    public async Task An_unreadable_settings_file_shows_its_error_and_Save_asks_first()
    {
        using var h = new Harness();
        var good = File.ReadAllText(h.SettingsFile);
        File.WriteAllText(h.SettingsFile, "{ broken");
        h.Render();
        h.Cut.Find("button.gear").Click();
        // Invalid JSON makes loading fail, and the panel shows the error together with the config
        // folder path.
        Assert.Contains("設定ファイルを読めません", h.Cut.Find(".settings .banner.warn").TextContent);
        Assert.Contains(Path.Combine(h.Dir, "config", "DwSync"), h.Cut.Find(".settings .banner.warn").TextContent);

        // Declining the confirmation cancels the save and leaves the broken file as it is.
        h.Confirm(false);
        await h.Click("保存");
        h.WaitLog("設定の保存を取りやめました");
        Assert.Equal("{ broken", File.ReadAllText(h.SettingsFile));

        File.WriteAllText(h.SettingsFile, good);
        // Reloading after the good file is restored clears the warning and fills the inputs again.
        h.Button("読み直す").Click();
        h.WaitLog("設定を読み直しました。");
        Assert.Empty(h.Cut.FindAll(".settings .banner.warn"));
        Assert.Equal(Harness.Stub, h.Cut.FindAll(".setrow input")[0].GetAttribute("value"));
    }

    [Fact]
    public void Show_license_finds_the_licence_beside_the_program()
    {
        using var h = new Harness();
        h.Render();
        h.Cut.Find("button.gear").Click();
        h.Button("使用許諾を表示").Click();
        // The licence file must sit in the application base directory, and the viewer must not log
        // that it is missing.
        Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "LICENSE.txt")));
        Assert.DoesNotContain("使用許諾のファイルが見つかりません", h.Log);
    }
}
