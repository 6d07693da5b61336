using System.Text.Json.Serialization;

namespace DwSyncUi;

public sealed record AdItem(string? Video, string? Caption, string? Link);
public sealed record LatestEntry(string? Version, string? Url);
/// <summary>The ad feed: the ads to show and, per product, its latest published version.</summary>
public sealed record AdPayload(List<AdItem>? Ads, Dictionary<string, LatestEntry>? Latest);

[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(AdPayload))]
[JsonSerializable(typeof(LatestEntry))]
public partial class AdJson : JsonSerializerContext { }

public static class Ads
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    // Any failure (network, status, JSON) reads as no feed.
    public static async Task<AdPayload?> FetchAsync(string feedUrl)
    {
        try
        {
            using var s = await Http.GetStreamAsync(feedUrl);
            return await System.Text.Json.JsonSerializer.DeserializeAsync(s, AdJson.Default.AdPayload);
        }
        catch { return null; }
    }

    /// <summary>Only absolute https links are ever shown or opened.</summary>
    public static string? AllowedClickUrl(string? url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var u) && u.Scheme == Uri.UriSchemeHttps ? url : null;
}
