/*
 * Holds the sync page's state. It tracks pending edits to the document list, selection and drag
 * positions, failed and skipped documents, skip notes, diff preview captions, and page-numbering
 * settings. ListSnapshot captures one set of pending edits together with an optional order. Its
 * Key turns that set into a single string, so equal snapshots produce equal keys.
 */
using Microsoft.AspNetCore.Components;

namespace DwSyncUi;

public partial class SyncPage : ComponentBase, IDisposable
{
    // 段階拡大の倍率
    private static readonly double[] ZoomLevels = { 1.0, 1.5, 2.0, 3.0, 4.0, 6.0, 8.0 };

    private string diffOldCaption = "現バインダープレビュー";
    private string diffNewCaption = "現DWGプレビュー";

    // 更新に失敗した文書
    private readonly List<FailedDoc> failedDocs = new();
    /// <summary>
    /// Compared case-insensitively, so paths that differ only in letter case count as one entry.
    /// </summary>
    private readonly HashSet<string> skippedDwgs = new(StringComparer.OrdinalIgnoreCase);
    private readonly UndoHistory undoHistory = new();
    private string binderPathValue = "";

    // 操作の記録
    private readonly List<string> log = new();
    // 文書ごとの見送り・欠落の案内
    private readonly Dictionary<int, SkipNote> layoutWarnings = new();

    /// <summary>
    /// Each pattern captures a document number and a name, and Note has one {0} placeholder. The
    /// two ✘ entries have a Loss text and CanIgnore true. The two ⚠ entries have an empty Loss and
    /// CanIgnore false.
    /// </summary>
    private static readonly (string Pattern, string Note, string Loss, bool CanIgnore)[] SkipNotices = {
        // 見送る
        (@"✘ 文書(\d+) レイアウトが見つかりません: (.+)$", "レイアウト {0} が図面に見つかりません（名前の変更・削除の可能性）。ページが減るため更新を見送りました。",
            "図面から無くなったレイアウトのページと、そのページに付いていた注釈（付箋・メモなど）は無くなります。残るレイアウトの注釈はそのまま引き継ぎます。", true),
        (@"✘ 文書(\d+) 行き場のない注釈があります: (.+)$", "{0} に対応するページが図面にありません。引き継ぐと無関係なページに重なるため更新を見送りました。図面のレイアウト名を戻すか、注釈を移してからやり直してください。",
            "行き場のない注釈（付箋・メモなど）は引き継がず、無くなります。対応するページがある注釈はそのまま引き継ぎます。", true),
        // 落として更新した
        (@"⚠ 文書(\d+) レイアウトを落として更新します: (.+)$", "レイアウト {0} は図面から無くなっていたため、そのページを落として更新しました。元に戻すには［更新前に戻す］をお使いください。", "", false),
        (@"⚠ 文書(\d+) 注釈を引き継ぎませんでした: (.+)$", "{0} は対応するページが無いため、引き継がずに更新しました（その注釈は無くなりました）。元に戻すには［更新前に戻す］をお使いください。", "", false),
    };
    private bool noticeOn = true;

    private readonly List<PendingAdd> pendingAdds = new();
    private readonly HashSet<int> pendingRemoves = new();
    private readonly Dictionary<int, int> pendingRotates = new();
    private readonly Dictionary<int, string> pendingRenames = new();
    private readonly Dictionary<int, string> pendingPathModes = new();
    /// <summary>
    /// Both start at -1, meaning no position yet.
    /// </summary>
    private int dragFrom = -1;
    private int dragOver = -1;
    private bool diffOverlay = true;
    private string diffToken = "";
    private string diffTitle = "";
    /// <summary>
    /// Keys are matched case-insensitively, as in skippedDwgs.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> batchSelected = new(StringComparer.OrdinalIgnoreCase);

    // ページ振りの開始位置
    private int pgnStartPage = 1, pgnStartNum = 1;
    private int pgnSize = 7;
    private string pgnPos = "bc";
    private string pgnFont = "ＭＳ ゴシック";
    private int pgnAlignPage = 1;

    private readonly HashSet<int> shortNames = new();
    private readonly HashSet<int> selected = new();
    private int anchorPos = -1;

    private sealed record FailedDoc(int Index, int Code, string Dwg);

    private sealed record ListSnapshot(List<PendingAdd> Adds, HashSet<int> Removes,
        Dictionary<int, int> Rotates, Dictionary<int, string> Renames, Dictionary<int, string> PathModes, List<int>? Order, HashSet<int> ShortNames)
    {
        /// <summary>
        /// Removes, rotates, renames, path modes and short names are sorted by index, so insertion
        /// order doesn't change the key. Adds and Order keep their own order. Renames are joined
        /// with \x01 instead of a comma, since names may contain commas. A null Order writes "-",
        /// which keeps it apart from an empty list. Example: Removes {3,1} and Rotates {2:90} give
        /// "#1,3#2=90".
        /// </summary>
        public string Key => string.Join("|", Adds.Select(a => $"{a.Dwg}:{string.Join(",", a.Layouts)}")) +
            "#" + string.Join(",", Removes.Order()) +
            "#" + string.Join(",", Rotates.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}={kv.Value}")) +
            "#" + string.Join("\x01", Renames.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}={kv.Value}")) +
            "#" + string.Join(",", PathModes.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}={kv.Value}")) +
            "#" + (Order == null ? "-" : string.Join(",", Order)) +
            "#" + string.Join(",", ShortNames.Order());
    }

    private sealed record PendingAdd(string Dwg, List<string> Layouts);

    private sealed record SkipNote(string Text, string Loss, bool CanIgnore);
}
