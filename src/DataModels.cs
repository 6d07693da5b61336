using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DwSyncUi;

// =======================
// JSON Models
// =======================

/// <summary>Keep 項目（状態・パス・時刻）。</summary>
public sealed record KeepState(
    string State,
    string KeepPath,
    string KeepTime);

/// <summary>
/// ページ単位のメタデータ 1 件。
/// FoundName/FoundScale/FoundNote は抽出した参考値。
/// </summary>
public sealed record MetaRow(
    int Page,
    int Doc,
    string Layout,
    string Dwg,
    bool Managed,
    string Name,
    string Scale,
    string Origin,
    string Group,
    string FoundName = "",
    string FoundScale = "",
    string FoundNote = "");

/// <summary>メタデータの全件。</summary>
public sealed record MetaList(
    List<MetaRow> Rows,
    string ProjectName = "",
    string ScaleFormat = "1:",
    string FoundProject = "");

/// <summary>ページから抽出したタイトルブロック値。</summary>
public sealed record TitleRow(
    int Page,
    string FoundName,
    string FoundScale,
    string Note,
    string FoundProject = "");

/// <summary>
/// メタデータの変更 1 件。JSON では camelCase のキー名を使う。
/// </summary>
public sealed record MetaChange(
    [property: JsonPropertyName("page")] int Page,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("scale")] string Scale,
    [property: JsonPropertyName("origin")] string Origin,
    [property: JsonPropertyName("group")] string? Group = null,
    [property: JsonPropertyName("foundName")] string? FoundName = null,
    [property: JsonPropertyName("foundScale")] string? FoundScale = null,
    [property: JsonPropertyName("foundNote")] string? FoundNote = null);
