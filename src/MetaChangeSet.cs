using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DwSyncUi;

// A set of changes to the binder's page metadata, with an optional label
// and catalog fields. The wire form uses camelCase names rather than the C#
// names, which is what DwBinderBuild's meta-set reads.
public sealed record MetaChangeSet(
    [property:JsonPropertyName("changes")]      MetaChange[]? Changes,
    [property:JsonPropertyName("label")]        string? Label = null,
    [property:JsonPropertyName("projectName")]  string? ProjectName = null,
    [property:JsonPropertyName("scaleFormat")]  string? ScaleFormat = null,
    [property:JsonPropertyName("foundProject")] string? FoundProject = null);

// The catalog fields of a binder, bundled together; Any tells whether one of them is set.
public sealed record CatalogChange(string? ProjectName, string? ScaleFormat, string? FoundProject) {
    /// <summary>
    /// An empty string counts as set. Any is false only when all three are null, so a field set to
    /// "" still makes Any true.
    /// </summary>
    public bool Any => ProjectName is not null || ScaleFormat is not null || FoundProject is not null;
}
