using System.Text.Json;

namespace DwSyncUi;

// The ad scan already fetches the `latest` section. When its dwsync entry names
// a newer version than the one running, this keeps the link as a small JSON file
// in the settings directory so the next launch can show it without waiting on
// the network. The link is only ever shown, never fetched, so it can not download
// or run anything on its own.
public static class UpdateNotice {
    public static string JsonPath => Path.Combine(SettingsStore.SettingsDir, "update.json");

    // Keeps only an entry that is genuinely newer and carries a URL Ads itself would
    // have accepted for display. Anything else deletes the file instead, so the next
    // launch shows no link at all.
    internal static void Save(AdPayload ad) {
        // Failures to write or delete the file are ignored, which leaves whatever state the file
        // is in.
        try {
            LatestEntry? u = null;
            ad.Latest?.TryGetValue("dwsync", out u);
            if (u != null && Ads.AllowedClickUrl(u.Url) != null && IsNewer(u.Version)) {
                Directory.CreateDirectory(SettingsStore.SettingsDir);
                File.WriteAllBytes(JsonPath, JsonSerializer.SerializeToUtf8Bytes(u, AdJson.Default.LatestEntry));
            } else if (File.Exists(JsonPath)) File.Delete(JsonPath);
        } catch { }
    }

    // Returns the stored version and link while it is still newer than this build,
    // its URL is still accepted and the user has not dismissed that version. Every
    // failure looks the same: no link.
    public static (string Version, string Url)? TryGet() {
        try {
            if (!File.Exists(JsonPath)) return null;
            var u = JsonSerializer.Deserialize(File.ReadAllBytes(JsonPath), AdJson.Default.LatestEntry);
            // Checked again on read, since this build may have reached the stored version after
            // the file was written.
            if (u?.Version is null || !IsNewer(u.Version)) return null;
            var url = Ads.AllowedClickUrl(u.Url);
            if (url is null) return null;
            // The match is exact and ordinal, so dismissing "1.2" still shows "1.2.0".
            if (string.Equals(SettingsStore.GetUpdateDismissedVersion(), u.Version, StringComparison.Ordinal))
                return null;
            return (u.Version, url);
        } catch { return null; }
    }

    /// <summary>
    /// Versions compare by number, so "1.10" is newer than "1.9". A lone "2" does not parse and is
    /// never newer. If AppInfo.Version does not parse, nothing is newer.
    /// </summary>
    private static bool IsNewer(string v)
        => Version.TryParse(v, out var theirs) && Version.TryParse(AppInfo.Version, out var ours) && theirs > ours;
}
