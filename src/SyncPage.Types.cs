/*
 * Immutable records that carry a binder's status, its document rows and its layout rows for the
 * sync page.
 */
using Microsoft.AspNetCore.Components;
using System.Text.Json;

namespace DwSyncUi;

/// <summary>
/// PathMode defaults to "abs", the value of PathModes.Abs, and DwgRel is empty unless set.
/// </summary>
public sealed record DocRow(
    int Index,
    string Dwg,
    int Pages,
    string State,
    string Name,
    int FirstPage,
    List<string> Layouts,
    int Rotate,
    string PathMode = "abs",
    string DwgRel = "",
    bool CanRel = false,
    bool InBinderFolder = false);

public sealed record BinderStatus(
    string Binder,
    bool Locked,
    List<DocRow> Docs,
    PgnConfig PageNum,
    bool Interrupted,
    bool HasBackup,
    string BackupAt,
    bool PgnStale,
    bool Running,
    string RunningBy);

public sealed record LayoutRow(string Name, int Tab, string Paper, string Ctb);
