namespace DwSyncUi;

/// <summary>
/// Copy-to-clipboard that works inside the WebView2 (where the browser
/// Clipboard API isn't always allowed).
/// </summary>
public interface IClipboard
{
    Task SetTextAsync(string text);
    /// <summary>
    /// Null means the clipboard gave no text to read back.
    /// </summary>
    Task<string?> GetTextAsync();
}
