using Microsoft.JSInterop;

namespace DwSyncUi.Services;

/// <summary>
/// The file dialogs of the Windows host, in the browser: window.prompt asks for a path (the title and
/// filter in its text), window.confirm asks Yes/No.
/// </summary>
public sealed class BrowserFilePicker(IJSRuntime js) : IFilePicker
{
    private async Task<string?> Ask(string message, string value = "")
    {
        var p = (await js.InvokeAsync<string?>("prompt", message, value))?.Trim().Trim('"');
        return string.IsNullOrEmpty(p) ? null : p;
    }

    public Task<string?> PickBinderAsync() => Ask("バインダーを開く — パスを入力してください\n(DocuWorks バインダー (*.xbd)|*.xbd)");

    public async Task<string[]> PickDwgsAsync() =>
        (await Ask("DWG を追加 — パスを入力してください（複数は ; で区切る）\n(AutoCAD 図面 (*.dwg)|*.dwg)"))?
            .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) ?? [];

    public Task<string?> PickFileAsync(string title, string filter) => Ask($"{title}\n({filter})");

    public Task<string?> PickSaveBinderAsync() => Ask("バインダーの保存先 — パスを入力してください\n(DocuWorks バインダー (*.xbd)|*.xbd)");

    public Task<string?> PickSaveEvidenceAsync(string defaultName) =>
        Ask("変更内容の保存先 — パスを入力してください\n(CSV (*.csv)|*.csv)", defaultName);

    public async Task<bool> ConfirmAsync(string message) => await js.InvokeAsync<bool>("confirm", message);
}

/// <summary>The browser's clipboard API.</summary>
public sealed class BrowserClipboard(IJSRuntime js) : IClipboard
{
    public async Task SetTextAsync(string text) => await js.InvokeVoidAsync("navigator.clipboard.writeText", text);

    public async Task<string?> GetTextAsync()
    {
        try { return await js.InvokeAsync<string?>("navigator.clipboard.readText"); }
        catch (JSException) { return null; }
    }
}
