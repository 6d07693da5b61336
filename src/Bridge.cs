/*
 * Declares immutable records for spec items, PgnConfig settings and per-page diff results; only
 * SpecItemJson has explicit JSON key names.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DwSyncUi;

/// <summary>
/// Attributes make System.Text.Json use the keys "dwg" and "layouts" instead of the property names.
/// </summary>
public sealed record SpecItemJson(
    [property: JsonPropertyName("dwg")] string Dwg,
    [property: JsonPropertyName("layouts")] IReadOnlyList<string> Layouts);

public sealed record PgnConfig(string Format, int StartPage, int StartNum, int SizePt, bool Bold, string Pos, string Font);

public sealed record DiffPage(string Layout, string Kind, string Old, string New,
                              string Diff, double ChangedPercent, bool Identical);

public sealed record DiffResult(int Doc, string Dwg, bool SamePaper,
                                List<DiffPage> Pages, string Evidence);
