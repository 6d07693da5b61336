/*
 * Builds the whole sync page as a Blazor render tree. Nearly every part is shown or hidden by a
 * component field: `busy`, `status`, `showSettings`, `scanBatch`, `diff`, `pendingAdds`, `log`,
 * `adUrl` and others. When `status` is null, the page offers to create a new binder from queued
 * DWGs. Once status is loaded, it shows the document table, the update actions and the
 * page-numbering controls. Event handlers such as `TrackList`, `RunUpdate` and `ShowPreview`
 * change those fields, and the page then renders again from the new state. While `busy` is true,
 * most controls are disabled so two operations cannot overlap.
 */
using DwSyncUi.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DwSyncUi;

public partial class SyncPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Rebuilds the markup from the current field values on every render. The integer given to each
    /// builder call is a sequence number that the renderer uses to match frames between renders.
    /// Each number stays tied to one position in this method, including inside loops and branches.
    /// Every `OpenElement` or `OpenComponent` must be balanced by a `CloseElement` or
    /// `CloseComponent` in the same branch, or the tree nesting shifts.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Outer wrapper for the main content. It is closed near the end of the method, just before
        // the optional ad box, so the ad box sits outside it.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "wrap");
        __builder.OpenElement(2, "header");
        __builder.AddMarkupContent(3, "<div><h1>複数DWG・Docu自動連係</h1>\r\n            <p class=\"sub\">DWG を更新したら、ボタン 1 つでバインダーを追従させます</p></div>\r\n        ");
        __builder.OpenElement(4, "button");
        __builder.AddAttribute(5, "class", "btn gear");
        __builder.AddAttribute(6, "title", "詳細設定");
        // The settings gear is disabled while an operation runs, so paths cannot change in the
        // middle of a job.
        __builder.AddAttribute(7, "disabled", busy);
        // Callbacks are created with `this` as the receiver, so the page re-renders after
        // `ToggleSettings` returns and the panel appears or disappears without an explicit refresh
        // call.
        __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSettings));
        __builder.AddMarkupContent(9, "⚙");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\r\n\r\n    ");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "undobar");
        // The mousedown default is prevented on the whole undo bar. Clicking undo or redo then
        // does not pull focus away from whatever element had it, such as the document table that
        // listens for keys.
        WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 13, "onmousedown", true);
        __builder.OpenElement(14, "button");
        __builder.AddAttribute(15, "class", "btn");
        // Undo is disabled when nothing is recorded or a job is running. The count badge below
        // shows how many steps `undoHistory` currently holds.
        __builder.AddAttribute(16, "disabled", busy || undoHistory.Count == 0);
        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoLast));
        // The tooltip comes from `UndoTitle`, so it can describe the step that would be undone
        // rather than a fixed text.
        __builder.AddAttribute(18, "title", UndoTitle);
        __builder.AddAttribute(19, "aria-label", "元に戻す");
        __builder.AddMarkupContent(20, "↶ ");
        __builder.OpenElement(21, "span");
        __builder.AddAttribute(22, "class", "cnt");
        __builder.AddContent(23, undoHistory.Count);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(24, "\r\n        ");
        __builder.OpenElement(25, "button");
        __builder.AddAttribute(26, "class", "btn");
        // Mirrors the undo button, using `RedoCount`. Both counts are read fresh on each render,
        // so they follow any change made through the history object.
        __builder.AddAttribute(27, "disabled", busy || undoHistory.RedoCount == 0);
        __builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RedoLast));
        __builder.AddAttribute(29, "title", RedoTitle);
        __builder.AddAttribute(30, "aria-label", "やり直し");
        __builder.AddMarkupContent(31, "↷ ");
        __builder.OpenElement(32, "span");
        __builder.AddAttribute(33, "class", "cnt");
        __builder.AddContent(34, undoHistory.RedoCount);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // The settings section is only in the tree while `showSettings` is true. Closing it
        // removes its inputs entirely instead of hiding them with CSS.
        if (showSettings)
        {
            __builder.OpenElement(35, "section");
            __builder.AddAttribute(36, "class", "settings");
            __builder.AddMarkupContent(37, "<h2>環境チェック</h2>\r\n            ");
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, "class", "envcheck");
            // `EnvChecks` yields one (label, ok, note) tuple per check. Each tuple becomes a row
            // with a tick or cross, the label and a dimmed note. An empty sequence leaves the
            // check area blank.
            foreach (var (label, ok, note) in EnvChecks())
            {
                __builder.OpenElement(40, "div");
                __builder.AddAttribute(41, "class", "envrow");
                __builder.OpenElement(42, "span");
                // The CSS class and the symbol both come from the same `ok` flag, so the colour
                // and the mark always agree.
                __builder.AddAttribute(43, "class", ok ? "ok" : "ng");
                __builder.AddContent(44, ok ? "✔" : "✘");
                __builder.CloseElement();
                __builder.AddMarkupContent(45, "\r\n                        ");
                __builder.OpenElement(46, "span");
                __builder.AddAttribute(47, "class", "envlabel");
                __builder.AddContent(48, label);
                __builder.CloseElement();
                __builder.AddMarkupContent(49, "\r\n                        ");
                __builder.OpenElement(50, "span");
                __builder.AddAttribute(51, "class", "dim");
                __builder.AddContent(52, note);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(53, "\r\n\r\n            ");
            __builder.AddMarkupContent(54, "<h2>詳細設定</h2>");
            // When the settings file failed to load, this warning explains that the fields below
            // are empty. Pressing save would overwrite the file with what is shown. It also shows
            // the settings folder and offers `ReloadSettings`.
            if (Config.LoadError != null)
            {
                __builder.OpenElement(55, "div");
                __builder.AddAttribute(56, "class", "banner warn");
                __builder.OpenElement(57, "div");
                __builder.OpenElement(58, "b");
                __builder.AddContent(59, Config.LoadError);
                __builder.CloseElement();
                __builder.AddMarkupContent(60, "<br>\r\n                        下の欄は空のまま表示されています。設定ファイルを直してから［読み直す］を押してください。<br>\r\n                        直さずに［保存］を押すと、いまの表示内容で");
                __builder.AddMarkupContent(61, "<b>上書き</b>されます\r\n                        （［自動検出］→［保存］で作り直すこともできます）。<br>\r\n                        ");
                __builder.OpenElement(62, "span");
                __builder.AddAttribute(63, "class", "dim");
                __builder.AddMarkupContent(64, "場所: ");
                // Shows `SettingsStore.SettingsDir` so the user can find the file that failed to
                // load.
                __builder.AddContent(65, SettingsStore.SettingsDir);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(66, "\r\n                    ");
                __builder.OpenElement(67, "button");
                __builder.AddAttribute(68, "class", "btn");
                __builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadSettings));
                __builder.AddMarkupContent(70, "読み直す");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(71, "div");
            __builder.AddAttribute(72, "class", "setrow");
            __builder.AddMarkupContent(73, "<label>DwBinderBuild.exe</label>\r\n                ");
            __builder.OpenElement(74, "input");
            // The text boxes show the current `Config` value. On change, the lambda writes
            // straight into `Config`, so an edit takes effect in memory before anyone presses
            // save.
            __builder.AddAttribute(75, "value", Config.BinderBuildPath);
            // A null change value becomes an empty string, so the path property is never set to
            // null from this input.
            __builder.AddAttribute(76, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Config.BinderBuildPath = e.Value?.ToString() ?? ""));
            __builder.CloseElement();
            __builder.AddMarkupContent(77, "\r\n                ");
            __builder.OpenElement(78, "button");
            __builder.AddAttribute(79, "class", "btn small");
            // `PickPath` receives a setter lambda and a file-dialog filter. The filter alternates
            // display text and pattern, separated by `|`. Here both halves are the exact
            // executable name, so only that file can be picked.
            __builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickPath(p => Config.BinderBuildPath = p, "DwBinderBuild.exe|DwBinderBuild.exe")));
            __builder.AddMarkupContent(81, "参照…");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(82, "\r\n            ");
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "setrow");
            __builder.AddMarkupContent(85, "<label>DwPlotCapture.exe</label>\r\n                ");
            __builder.OpenElement(86, "input");
            __builder.AddAttribute(87, "value", Config.CapturePath);
            // Same pattern as the binder tool path: blank or null input is stored as an empty
            // string.
            __builder.AddAttribute(88, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Config.CapturePath = e.Value?.ToString() ?? ""));
            __builder.CloseElement();
            __builder.AddMarkupContent(89, "\r\n                ");
            __builder.OpenElement(90, "button");
            __builder.AddAttribute(91, "class", "btn small");
            __builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickPath(p => Config.CapturePath = p, "DwPlotCapture.exe|DwPlotCapture.exe")));
            __builder.AddMarkupContent(93, "参照…");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(94, "\r\n            ");
            __builder.OpenElement(95, "div");
            __builder.AddAttribute(96, "class", "setrow");
            __builder.AddMarkupContent(97, "<label>accoreconsole.exe</label>\r\n                ");
            __builder.OpenElement(98, "input");
            __builder.AddAttribute(99, "value", Config.AccoreConsole);
            __builder.AddAttribute(100, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Config.AccoreConsole = e.Value?.ToString() ?? ""));
            __builder.CloseElement();
            __builder.AddMarkupContent(101, "\r\n                ");
            __builder.OpenElement(102, "button");
            __builder.AddAttribute(103, "class", "btn small");
            // This filter has two pairs, the exact executable name and then any `*.exe`. A console
            // executable with a different name can still be chosen.
            __builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickPath(p => Config.AccoreConsole = p, "accoreconsole.exe|accoreconsole.exe|実行ファイル (*.exe)|*.exe")));
            __builder.AddMarkupContent(105, "参照…");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(106, "\r\n            ");
            __builder.OpenElement(107, "div");
            __builder.AddAttribute(108, "class", "setrow");
            __builder.AddMarkupContent(109, "<label>AutoCAD の FILEDIA<br><span class=\"dim\">（バインダーを更新後に設定される AutoCAD の FILEDIA の値を指定してください。通常は 1。※自動検出対象外）</span></label>\r\n                ");
            __builder.OpenElement(110, "select");
            // The select shows `Config.RestoreFileDia`, which should match one of the two option
            // values, "1" or "0", for the right option to appear selected.
            __builder.AddAttribute(111, "value", Config.RestoreFileDia);
            // A null value falls back to "1", the option labelled as recommended, instead of to an
            // empty string as the path fields do.
            __builder.AddAttribute(112, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Config.RestoreFileDia = e.Value?.ToString() ?? "1"));
            __builder.OpenElement(113, "option");
            __builder.AddAttribute(114, "value", "1");
            __builder.AddMarkupContent(115, "1（推奨）");
            __builder.CloseElement();
            __builder.AddMarkupContent(116, "\r\n                    ");
            __builder.OpenElement(117, "option");
            __builder.AddAttribute(118, "value", "0");
            __builder.AddContent(119, "0");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(120, "\r\n            ");
            __builder.AddMarkupContent(121, "<p class=\"dim setnote\">※ 印刷が強制終了した場合、FILEDIA の値が 0 になる可能性があります。その場合は再度バインダーを更新するか、AutoCAD で 1 に変更してください。</p>\r\n            ");
            __builder.OpenElement(122, "div");
            __builder.AddAttribute(123, "class", "setrow");
            __builder.AddMarkupContent(124, "<label>プロッタ構成 (pc3)</label>\r\n                ");
            __builder.OpenElement(125, "input");
            // The two plot folder fields can only be typed in; unlike the executable paths, they
            // have no browse button.
            __builder.AddAttribute(126, "value", Config.PlottersFolder);
            __builder.AddAttribute(127, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Config.PlottersFolder = e.Value?.ToString() ?? ""));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(128, "\r\n            ");
            __builder.OpenElement(129, "div");
            __builder.AddAttribute(130, "class", "setrow");
            __builder.AddMarkupContent(131, "<label>印刷スタイル (ctb)</label>\r\n                ");
            __builder.OpenElement(132, "input");
            __builder.AddAttribute(133, "value", Config.PlotStylesFolder);
            __builder.AddAttribute(134, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Config.PlotStylesFolder = e.Value?.ToString() ?? ""));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(135, "\r\n            ");
            __builder.OpenElement(136, "div");
            __builder.AddAttribute(137, "class", "setrow tall");
            __builder.AddMarkupContent(138, "<label>監視フォルダ<br><span class=\"dim\">（1 行 1 件。DocuWorks側の設定で文書の保存先に設定しているフォルダ）</span></label>\r\n                ");
            __builder.OpenElement(139, "textarea");
            __builder.AddAttribute(140, "rows", "5");
            // The textarea shows the watch folders one per line. Only the joined text is
            // displayed; the list itself is replaced only when the text changes.
            __builder.AddAttribute(141, "value", string.Join("\n", Config.WatchFolders));
            // On change, CRLF is first turned into LF so Windows and browser line endings split
            // the same way. Each line is then trimmed and blank lines are dropped. For example,
            // "A\r\n\r\n  B " becomes the list [A, B]. Duplicate lines are kept.
            __builder.AddAttribute(142, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                e => Config.WatchFolders = (e.Value?.ToString() ?? "")
                                                .Replace("\r\n", "\n").Split('\n')
                                                .Select(x => x.Trim()).Where(x => x.Length > 0).ToList()));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(143, "\r\n            ");
            __builder.OpenElement(144, "div");
            __builder.AddAttribute(145, "class", "docactions");
            __builder.OpenElement(146, "button");
            __builder.AddAttribute(147, "class", "btn");
            // Auto-detect, save and show-license are plain callbacks. Auto-detect fills fields but
            // does not persist them by itself, which is why the load-error text suggests
            // auto-detect followed by save.
            __builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunAutoDetect));
            __builder.AddMarkupContent(149, "自動検出");
            __builder.CloseElement();
            __builder.AddMarkupContent(150, "\r\n                ");
            __builder.OpenElement(151, "button");
            __builder.AddAttribute(152, "class", "btn primary");
            __builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSettings));
            __builder.AddMarkupContent(154, "保存");
            __builder.CloseElement();
            __builder.AddMarkupContent(155, "\r\n                ");
            __builder.OpenElement(156, "button");
            __builder.AddAttribute(157, "class", "btn");
            __builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowLicense));
            __builder.AddMarkupContent(159, "使用許諾を表示");
            __builder.CloseElement();
            __builder.AddMarkupContent(160, "\r\n                ");
            __builder.OpenElement(161, "button");
            __builder.AddAttribute(162, "class", "btn");
            // Closing only hides the panel. Values typed into the fields above have already been
            // written into `Config` by their change handlers, and nothing here saves them to disk.
            __builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showSettings = false));
            __builder.AddMarkupContent(164, "閉じる");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(165, "\r\n            ");
            __builder.OpenElement(166, "p");
            __builder.AddAttribute(167, "class", "dim appinfo");
            __builder.AddMarkupContent(168, "バージョン ");
            // Shows the app version and the settings folder so a user can report both from one
            // place.
            __builder.AddContent(169, AppInfo.Version);
            __builder.AddMarkupContent(170, " ／ 設定の保存先: ");
            __builder.AddContent(171, SettingsStore.SettingsDir);
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The binder path picker is always shown. Its input commits to `binderPath` on change,
        // which fires on blur or Enter rather than on each keystroke.
        __builder.OpenElement(172, "section");
        __builder.AddAttribute(173, "class", "picker");
        __builder.OpenElement(174, "input");
        __builder.AddAttribute(175, "class", "path");
        __builder.AddAttribute(176, "value", binderPath);
        __builder.AddAttribute(177, "placeholder", "バインダー (.xbd) のパス");
        // A null value becomes an empty string. The status button below then stays disabled
        // because the path is whitespace.
        __builder.AddAttribute(178, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => binderPath = e.Value?.ToString() ?? ""));
        __builder.AddAttribute(179, "disabled", busy);
        __builder.CloseElement();
        __builder.AddMarkupContent(180, "\r\n        ");
        __builder.OpenElement(181, "button");
        __builder.AddAttribute(182, "class", "btn");
        __builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Browse));
        __builder.AddAttribute(184, "disabled", busy);
        __builder.AddMarkupContent(185, "参照…");
        __builder.CloseElement();
        __builder.AddMarkupContent(186, "\r\n        ");
        __builder.OpenElement(187, "button");
        __builder.AddAttribute(188, "class", "btn");
        // Calls `CheckStatus` with fixed arguments; other callers elsewhere may pass different
        // flags.
        __builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CheckStatus(false, true)));
        // Checking status needs a non-blank path and no running job.
        __builder.AddAttribute(190, "disabled", busy || string.IsNullOrWhiteSpace(binderPath));
        __builder.AddMarkupContent(191, "状態を確認");
        __builder.CloseElement();
        __builder.CloseElement();

        // Static caution banner, present whenever `noticeOn` is set.
        if (noticeOn)
        {
            __builder.AddMarkupContent(192, "<div class=\"banner\">\r\n            作業中は関係のない DocuWorks文章のエクスポートや移動操作は避けてください。\r\n            意図せずそれらの文章を取り込む可能性があります。\r\n        </div>");
        }
        // A non-null `updateVersion` means a newer version is known. The banner shows it with a
        // `v` prefix and offers to open the download link or dismiss the notice.
        if (updateVersion != null)
        {
            __builder.OpenElement(193, "div");
            __builder.AddAttribute(194, "class", "banner");
            __builder.OpenElement(195, "div");
            __builder.AddMarkupContent(196, "\r\n                新しい版 v");
            __builder.AddContent(197, updateVersion);
            __builder.AddMarkupContent(198, " が公開されています。入手先から上書きセットアップすると\r\n                入れ替わります（設定はそのまま引き継がれます）。\r\n            ");
            __builder.CloseElement();
            __builder.AddMarkupContent(199, "\r\n            ");
            __builder.OpenElement(200, "button");
            __builder.AddAttribute(201, "class", "btn");
            __builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenUpdateLink));
            __builder.AddMarkupContent(203, "入手先を開く");
            __builder.CloseElement();
            __builder.AddMarkupContent(204, "\r\n            ");
            __builder.OpenElement(205, "button");
            __builder.AddAttribute(206, "class", "btn");
            __builder.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissUpdate));
            __builder.AddMarkupContent(208, "確認");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // `applyStopped` holds the name of the item where applying pending edits failed. It is
        // shown inside the sentence, and the dismiss button clears the field to hide the banner.
        if (applyStopped != null)
        {
            __builder.OpenElement(209, "div");
            __builder.AddAttribute(210, "class", "banner warn");
            __builder.OpenElement(211, "div");
            __builder.AddMarkupContent(212, "<b>変更の適用が途中で止まりました。</b>\r\n                ");
            __builder.AddContent(213, applyStopped);
            __builder.AddMarkupContent(214, " で失敗しています。まだ適用していない指示は保留のまま残していますので、\r\n                原因を直してからもう一度「変更を適用して更新する」を押してください。\r\n            ");
            __builder.CloseElement();
            __builder.AddMarkupContent(215, "\r\n            ");
            __builder.OpenElement(216, "button");
            __builder.AddAttribute(217, "class", "btn");
            __builder.AddAttribute(218, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => applyStopped = null));
            __builder.AddMarkupContent(219, "確認");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Shown when a status reload failed, so the table below may be out of date. The user is
        // told to fix the cause and check status again.
        if (statusStale)
        {
            __builder.AddMarkupContent(220, "<div class=\"banner warn\"><div><b>バインダーの状態を読み直せませんでした。</b>\r\n                下の一覧は最新ではありません。原因（ファイルが読み取り専用・開かれている・\r\n                権限が無い など）を直してから「状態を確認」を押してください。\r\n            </div></div>");
        }
        // The null-conditional with `?? false` keeps this safe when no binder is loaded. Inside
        // the block `status` is known non-null, so `status.Locked` can be read directly.
        if (status?.PgnStale ?? false)
        {
            __builder.OpenElement(221, "div");
            __builder.AddAttribute(222, "class", "banner warn");
            __builder.AddMarkupContent(223, "<div>\r\n                下記の頁番号（予定）で振りなおします。\r\n                よろしければ右の「頁番号を振り直す」を押してください。\r\n            </div>\r\n            ");
            __builder.OpenElement(224, "button");
            __builder.AddAttribute(225, "class", "btn");
            // Renumbering is blocked while the binder file is locked, the same rule used by every
            // button that writes the binder.
            __builder.AddAttribute(226, "disabled", busy || status.Locked);
            __builder.AddAttribute(227, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunPageNum));
            __builder.AddMarkupContent(228, "頁番号を振り直す");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Tells the user to close the binder, naming only its file name from `status.Binder`.
        if (status?.Locked ?? false)
        {
            __builder.OpenElement(229, "div");
            __builder.AddAttribute(230, "class", "banner");
            __builder.AddMarkupContent(231, "\r\n            「");
            __builder.AddContent(232, Path.GetFileName(status.Binder));
            __builder.AddMarkupContent(233, "」を閉じてください（DocuWorks などで開かれています）。\r\n            閉じたら「状態を確認」を押してください。\r\n        ");
            __builder.CloseElement();
        }
        if (status?.Running ?? false)
        {
            __builder.OpenElement(234, "div");
            __builder.AddAttribute(235, "class", "banner warn");
            __builder.OpenElement(236, "div");
            __builder.AddMarkupContent(237, "<b>このバインダーは別の処理が更新中です。</b>\r\n                ");
            // When `RunningBy` is empty, no parenthesised name is added, so the sentence still
            // reads correctly.
            __builder.AddContent(238, status.RunningBy.Length > 0 ? "（" + status.RunningBy + "）" : "");
            __builder.AddMarkupContent(239, "\r\n                終わってから「状態を確認」を押してください。\r\n            ");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Warns that the previous update did not finish. The restore text and restore button only
        // appear when a backup exists.
        if (status?.Interrupted ?? false)
        {
            __builder.OpenElement(240, "div");
            __builder.AddAttribute(241, "class", "banner warn");
            __builder.OpenElement(242, "div");
            __builder.AddMarkupContent(243, "<b>前回の更新が完了していません。</b>\r\n                このバインダーは中身が壊れている可能性があります。\r\n");
            // `HasBackup` is checked twice: once for the sentence inside the inner div, and once
            // for the button placed after that div. The button therefore sits beside the text
            // block, not inside it.
            if (status.HasBackup)
            {
                __builder.AddMarkupContent(244, "「更新前に戻す」を押すと、");
                __builder.AddContent(245, status.BackupAt);
                __builder.AddMarkupContent(246, " の状態に戻せます\r\n                    （いまの状態は「.dbuk-old」を付けた名前で残します）。");
            }
            __builder.CloseElement();
            if (status.HasBackup)
            {
                __builder.OpenElement(247, "button");
                __builder.AddAttribute(248, "class", "btn");
                // Restoring is disabled while the binder is locked, because restoring replaces the
                // binder file.
                __builder.AddAttribute(249, "disabled", busy || status.Locked);
                __builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunRestore));
                __builder.AddMarkupContent(251, "更新前に戻す");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // Shown when `keepState` reports "replaced", meaning the binder may no longer be the one
        // last saved by the app. `status` must also be non-null because the buttons below read
        // `status.Locked`.
        if (keepState?.State == "replaced" && status != null)
        {
            __builder.OpenElement(252, "div");
            __builder.AddAttribute(253, "class", "banner warn");
            __builder.OpenElement(254, "div");
            __builder.AddMarkupContent(255, "<b>このバインダーは、アプリで最後に保存したものと別のバインダーに置き換わっている可能性があります。</b>\r\n                （控え: ");
            __builder.AddContent(256, keepState.KeepTime);
            __builder.AddMarkupContent(257, "）<br>\r\n                別のバインダーで上書きしてしまった場合は［控えから戻す］で戻せます（今のものは別の名前で残します）。\r\n                わざと置き換えたのなら［今のものを正とする］を押してください。\r\n            ");
            __builder.CloseElement();
            __builder.AddMarkupContent(258, "\r\n            ");
            __builder.OpenElement(259, "button");
            __builder.AddAttribute(260, "class", "btn");
            __builder.AddAttribute(261, "disabled", busy);
            // Comparing with the kept copy is only blocked by `busy`. Restoring from the copy and
            // accepting the current file also require the binder not to be locked.
            __builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CompareWithKeep));
            __builder.AddMarkupContent(263, "控えと比べる");
            __builder.CloseElement();
            __builder.AddMarkupContent(264, "\r\n            ");
            __builder.OpenElement(265, "button");
            __builder.AddAttribute(266, "class", "btn");
            __builder.AddAttribute(267, "disabled", busy || status.Locked);
            __builder.AddAttribute(268, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RestoreFromKeep));
            __builder.AddMarkupContent(269, "控えから戻す");
            __builder.CloseElement();
            __builder.AddMarkupContent(270, "\r\n            ");
            __builder.OpenElement(271, "button");
            __builder.AddAttribute(272, "class", "btn");
            __builder.AddAttribute(273, "disabled", busy || status.Locked);
            __builder.AddAttribute(274, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcceptCurrent));
            __builder.AddMarkupContent(275, "今のものを正とする");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // When `AccoreMissing` is true, this banner explains that changed drawings cannot be
        // printed. Its button opens the settings panel by setting `showSettings` directly.
        if (AccoreMissing)
        {
            __builder.OpenElement(276, "div");
            __builder.AddAttribute(277, "class", "banner");
            __builder.AddMarkupContent(278, "<div><b>accoreconsole.exe が見つかりません。</b>\r\n                図面を変更しても印刷できないため、バインダーを追従させられません。\r\n            </div>\r\n            ");
            __builder.OpenElement(279, "button");
            __builder.AddAttribute(280, "class", "btn");
            __builder.AddAttribute(281, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => showSettings = true));
            __builder.AddMarkupContent(282, "⚙ を開く");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // With no status loaded, the page offers to build a new binder from queued DWGs instead of
        // showing the document table.
        if (status == null)
        {
            __builder.OpenElement(283, "section");
            __builder.AddAttribute(284, "class", "docs");
            __builder.AddMarkupContent(285, "<h2 class=\"sechead\">新しいバインダーを作る</h2>");
            if (pendingAdds.Count > 0)
            {
                __builder.OpenElement(286, "table");
                __builder.AddMarkupContent(287, "<thead><tr><th>#</th><th>DWG</th><th>レイアウト</th><th></th></tr></thead>\r\n                    ");
                __builder.OpenElement(288, "tbody");
                // `i` is incremented before it is displayed, so queued rows are numbered from 1.
                // For example, three queued DWGs show 1, 2, 3.
                var i = 0;
                foreach (var a in pendingAdds)
                {
                    i++;
                    __builder.OpenElement(289, "tr");
                    __builder.AddAttribute(290, "class", "added");
                    __builder.OpenElement(291, "td");
                    __builder.AddContent(292, i);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(293, "\r\n                                ");
                    __builder.OpenElement(294, "td");
                    __builder.AddAttribute(295, "title", a.Dwg);
                    // The cell shows only the file name, and its tooltip holds the full DWG path.
                    __builder.AddContent(296, Path.GetFileName(a.Dwg));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(297, "\r\n                                ");
                    __builder.OpenElement(298, "td");
                    __builder.AddAttribute(299, "class", "layouts");
                    // Shows the layout count followed by the names in parentheses, such as "2
                    // 件（A1, A2）".
                    __builder.AddContent(300, a.Layouts.Count);
                    __builder.AddMarkupContent(301, " 件（");
                    __builder.AddContent(302, string.Join(", ", a.Layouts));
                    __builder.AddMarkupContent(303, "）");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(304, "\r\n                                ");
                    __builder.OpenElement(305, "td");
                    __builder.OpenElement(306, "button");
                    __builder.AddAttribute(307, "class", "btn small");
                    __builder.AddAttribute(308, "disabled", busy);
                    // Removal runs later in the click handler, not during this loop, so removing
                    // from `pendingAdds` does not change the list while it is being enumerated.
                    // The foreach variable `a` is fresh on each pass, so each button removes its
                    // own row.
                    __builder.AddAttribute(309, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("追加予定の取り消し", () => pendingAdds.Remove(a))));
                    __builder.AddMarkupContent(310, "取消");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                // Help text shown only while nothing is queued, pointing to "DWG を追加" and to the
                // browse button for existing binders.
                __builder.AddMarkupContent(311, "<p class=\"dim\">DWG を追加して「バインダー作成」を押すと、新しいバインダーが自動生成されます。\r\n                    既存のバインダーは上の「参照…」から開いてください。</p>");
            }
            __builder.OpenElement(312, "div");
            __builder.AddAttribute(313, "class", "docactions");
            __builder.OpenElement(314, "button");
            __builder.AddAttribute(315, "class", "btn");
            __builder.AddAttribute(316, "disabled", busy);
            __builder.AddAttribute(317, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginAddDwg));
            __builder.AddMarkupContent(318, "DWG を追加…");
            __builder.CloseElement();
            __builder.AddMarkupContent(319, "\r\n                ");
            __builder.OpenElement(320, "button");
            __builder.AddAttribute(321, "class", "btn primary");
            // Creating needs at least one queued DWG and no running job.
            __builder.AddAttribute(322, "disabled", busy || pendingAdds.Count == 0);
            __builder.AddAttribute(323, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewBinder));
            // String concatenation binds tighter than the conditional operator, so the count
            // suffix only attaches to the idle label. With three queued entries and `busy` false,
            // the text is "バインダー作成（3 図面）". While busy it is just "実行中…".
            __builder.AddContent(324, busy ? "実行中…" : "バインダー作成" + (pendingAdds.Count > 0 ? $"（{pendingAdds.Count} 図面）" : ""));
            __builder.CloseElement();
            if (busy)
            {
                __builder.AddMarkupContent(325, "<span class=\"spinner\"></span>");
                // The cancel button exists only while a job is running and `cancelFile` is set.
                // `canceling` disables it and changes its label, so a second request cannot be
                // sent.
                if (cancelFile != null)
                {
                    __builder.OpenElement(326, "button");
                    __builder.AddAttribute(327, "class", "btn");
                    __builder.AddAttribute(328, "disabled", canceling);
                    __builder.AddAttribute(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCancel));
                    __builder.AddAttribute(330, "title", "いま印刷中の図面を止めて終わります。そこまでの図面でバインダーを作ります");
                    __builder.AddContent(331, canceling ? "キャンセル中…" : "キャンセル");
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The layout chooser is shown while a batch scan is active or waiting for the user's
        // choices. `scanBatch` pairs each DWG path with its scanned layouts.
        if (scanBatch != null)
        {
            __builder.OpenElement(332, "section");
            __builder.AddAttribute(333, "class", "addpanel");
            __builder.AddMarkupContent(334, "<h2>追加する DWG のレイアウトを選択</h2>");
            foreach (var (dwg, list) in scanBatch)
            {
                __builder.OpenElement(335, "h3");
                __builder.AddAttribute(336, "class", "dwghead");
                __builder.AddContent(337, Path.GetFileName(dwg));
                __builder.CloseElement();
                __builder.AddMarkupContent(338, "\r\n                ");
                __builder.OpenElement(339, "div");
                __builder.AddAttribute(340, "class", "layoutlist");
                // One checkbox per layout. The tab, name, paper and pen table are shown beside it,
                // and a missing pen table shows "なし".
                foreach (var L in list)
                {
                    // The layout name is copied into a local so each checkbox handler keeps the
                    // name from its own row.
                    var name = L.Name;
                    __builder.OpenElement(341, "label");
                    __builder.OpenElement(342, "input");
                    __builder.AddAttribute(343, "type", "checkbox");
                    // Checked only when `batchSelected` has a set for this DWG and that set
                    // contains the layout name. A DWG with no entry shows all boxes unchecked.
                    __builder.AddAttribute(344, "checked", batchSelected.TryGetValue(dwg, out var hs) && hs.Contains(name));
                    // The checkbox change value is cast to bool, which is the value Blazor
                    // delivers for checkbox change events.
                    __builder.AddAttribute(345, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ToggleLayout(dwg, name, (bool)e.Value)));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(346, "\r\n                            [");
                    __builder.AddContent(347, L.Tab);
                    __builder.AddContent(348, "] ");
                    __builder.AddContent(349, name);
                    __builder.AddMarkupContent(350, "\r\n                            ");
                    __builder.OpenElement(351, "span");
                    __builder.AddAttribute(352, "class", "dim");
                    __builder.AddMarkupContent(353, "用紙=");
                    __builder.AddContent(354, L.Paper);
                    __builder.AddMarkupContent(355, " / ペン=");
                    __builder.AddContent(356, string.IsNullOrEmpty(L.Ctb) ? "なし" : L.Ctb);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // During the scan, the count of finished DWGs comes from `scanBatch.Count` against
            // `scanTotal`. For example, 2 of 5 scanned shows "2 / 5" and no confirm button yet.
            if (scanBusy)
            {
                __builder.OpenElement(357, "p");
                __builder.AddMarkupContent(358, "レイアウトを走査しています…（");
                __builder.AddContent(359, scanBatch.Count);
                __builder.AddContent(360, " / ");
                __builder.AddContent(361, scanTotal);
                __builder.AddMarkupContent(362, " 件完了）<span class=\"spinner\"></span>");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(363, "div");
                __builder.AddAttribute(364, "class", "docactions");
                __builder.OpenElement(365, "button");
                __builder.AddAttribute(366, "class", "btn primary");
                // Confirming is disabled until at least one layout is ticked across all DWGs. The
                // button text repeats the same `TotalSelected` count.
                __builder.AddAttribute(367, "disabled", TotalSelected == 0);
                // `ConfirmAdd` runs inside `TrackList` under the label "DWG の追加". Cancel uses
                // `CancelAdd` directly, without that wrapper.
                __builder.AddAttribute(368, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("DWG の追加", ConfirmAdd)));
                __builder.AddMarkupContent(369, "\r\n                        選択した ");
                __builder.AddContent(370, TotalSelected);
                __builder.AddMarkupContent(371, " 件を追加予定に入れる\r\n                    ");
                __builder.CloseElement();
                __builder.AddMarkupContent(372, "\r\n                    ");
                __builder.OpenElement(373, "button");
                __builder.AddAttribute(374, "class", "btn");
                __builder.AddAttribute(375, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAdd));
                __builder.AddMarkupContent(376, "キャンセル");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // The preview panel only renders when a diff with at least one page is loaded.
        if (diff != null && diff.Pages.Count > 0)
        {
            // The page index is capped at the last page. If `diffPage` is 4 and there are 3 pages,
            // page index 2 is shown.
            var page = diff.Pages[Math.Min(diffPage, diff.Pages.Count - 1)];
            // `single` is a page with one image. `both` is a page with an old and a new image plus
            // a non-empty diff image. Other kinds are neither.
            var single = page.Kind == "single";
            var both = page.Kind == "both" && page.Diff.Length > 0;
            // Overlay view is used only when the user chose it and the page actually has a diff
            // image. Otherwise side-by-side is drawn even if `diffOverlay` is true.
            var overlay = diffOverlay && both;
            __builder.OpenElement(377, "section");
            __builder.AddAttribute(378, "class", "diffpanel");
            __builder.OpenElement(379, "div");
            __builder.AddAttribute(380, "class", "diffbar");
            __builder.OpenElement(381, "h2");
            __builder.AddContent(382, diffTitle);
            __builder.AddMarkupContent(383, " — ");
            // `diffHeading` overrides the default heading. Without it, single pages read "内容の確認"
            // and others "変更内容の確認".
            __builder.AddContent(384, diffHeading ?? (single ? "内容の確認" : "変更内容の確認"));
            __builder.CloseElement();
            __builder.AddMarkupContent(385, "\r\n                <span class=\"grow\"></span>");
            // Saving the comparison as a document is offered only when `diff.Evidence` is
            // non-empty.
            if (diff.Evidence.Length > 0)
            {
                __builder.OpenElement(386, "button");
                __builder.AddAttribute(387, "class", "btn");
                __builder.AddAttribute(388, "disabled", busy);
                __builder.AddAttribute(389, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEvidence));
                __builder.AddAttribute(390, "title", "重ね合わせをレイアウトごとに 1 ページずつ入れた DocuWorks 文書として保存します");
                __builder.AddMarkupContent(391, "\r\n                        変更内容を保存…\r\n                    ");
                __builder.CloseElement();
            }
            __builder.OpenElement(392, "button");
            __builder.AddAttribute(393, "class", "btn");
            __builder.AddAttribute(394, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDiff));
            __builder.AddMarkupContent(395, "閉じる");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(396, "\r\n\r\n            ");
            __builder.OpenElement(397, "div");
            __builder.AddAttribute(398, "class", "diffbar");
            // The previous neighbour document is looked up only on the first page, and the next
            // one only on the last page. On other pages both are null and the arrows simply move
            // between pages.
            var prevDoc = diffPage == 0 ? NeighborDoc(-1) : null;
            var nextDoc = diffPage >= diff.Pages.Count - 1 ? NeighborDoc(1) : null;
            __builder.OpenElement(399, "button");
            __builder.AddAttribute(400, "class", "btn small navbtn");
            // `&&` binds tighter than `||`, so the button is disabled when busy, or when on page 0
            // with no previous document. On page 0 with a previous document it stays enabled and
            // its label changes to "前の文書へ".
            __builder.AddAttribute(401, "disabled", busy || diffPage == 0 && prevDoc == null);
            __builder.AddAttribute(402, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoPage(-1)));
            // The tooltip names the neighbour through `PendingName`, so an unsaved rename shows up
            // here too.
            __builder.AddAttribute(403, "title", prevDoc != null ? "前の文書「" + PendingName(prevDoc) + "」へ" : "前のページ");
            __builder.AddContent(404, prevDoc != null ? "◀ 前の文書へ" : "◀ 前");
            __builder.CloseElement();
            __builder.AddMarkupContent(405, "\r\n                ");
            __builder.OpenElement(406, "span");
            __builder.AddAttribute(407, "class", "diffpos navpos");
            __builder.AddAttribute(408, "title", page.Layout);
            __builder.OpenElement(409, "span");
            __builder.AddAttribute(410, "class", "pg");
            // Shows the position as 1-based, for example "2 / 5", followed by an ideographic space
            // and the layout name.
            __builder.AddContent(411, diffPage + 1);
            __builder.AddContent(412, " / ");
            __builder.AddContent(413, diff.Pages.Count);
            __builder.CloseElement();
            __builder.AddMarkupContent(414, "\u3000");
            __builder.AddContent(415, page.Layout);
            __builder.CloseElement();
            __builder.AddMarkupContent(416, "\r\n                ");
            __builder.OpenElement(417, "button");
            __builder.AddAttribute(418, "class", "btn small navbtn");
            // Mirrors the previous-page rule at the other end: disabled on the last page only when
            // there is no next document.
            __builder.AddAttribute(419, "disabled", busy || diffPage >= diff.Pages.Count - 1 && nextDoc == null);
            __builder.AddAttribute(420, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoPage(1)));
            __builder.AddAttribute(421, "title", nextDoc != null ? "次の文書「" + PendingName(nextDoc) + "」へ" : "次のページ");
            __builder.AddContent(422, nextDoc != null ? "次の文書へ ▶" : "次 ▶");
            __builder.CloseElement();
            // The view-mode toggle is hidden for single-image pages. The overlay choice is
            // disabled when the page has no diff image.
            if (!single)
            {
                __builder.AddMarkupContent(423, "<span class=\"sep\">|</span>\r\n                    ");
                __builder.OpenElement(424, "button");
                // The active mode gets the `primary` class. Because it follows `overlay` rather
                // than `diffOverlay`, a page without a diff image highlights side-by-side.
                __builder.AddAttribute(425, "class", "btn small " + (overlay ? "primary" : ""));
                __builder.AddAttribute(426, "disabled", !both);
                __builder.AddAttribute(427, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetOverlay(true)));
                __builder.AddMarkupContent(428, "重ね合わせ");
                __builder.CloseElement();
                __builder.AddMarkupContent(429, "\r\n                    ");
                __builder.OpenElement(430, "button");
                __builder.AddAttribute(431, "class", "btn small " + (overlay ? "" : "primary"));
                __builder.AddAttribute(432, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetOverlay(false)));
                __builder.AddMarkupContent(433, "左右に並べる");
                __builder.CloseElement();
            }
            __builder.AddMarkupContent(434, "<span class=\"sep\">|</span>\r\n                ");
            __builder.OpenElement(435, "button");
            __builder.AddAttribute(436, "class", "btn small");
            // Zoom steps index `ZoomLevels`. Zoom out is disabled at step 0 and zoom in at the
            // last index, so `Zoom` is never offered a step out of range from these buttons.
            __builder.AddAttribute(437, "disabled", zoomStep == 0);
            __builder.AddAttribute(438, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Zoom(-1)));
            __builder.AddAttribute(439, "title", "縮小");
            __builder.AddMarkupContent(440, "－");
            __builder.CloseElement();
            __builder.AddMarkupContent(441, "\r\n                ");
            __builder.OpenElement(442, "span");
            __builder.AddAttribute(443, "class", "diffpos");
            // The level is shown as a whole percent, truncated by the int cast. For example, a
            // level of 1.5 shows 150.
            __builder.AddContent(444, (int)(ZoomLevels[zoomStep] * 100));
            __builder.AddContent(445, "%");
            __builder.CloseElement();
            __builder.AddMarkupContent(446, "\r\n                ");
            __builder.OpenElement(447, "button");
            __builder.AddAttribute(448, "class", "btn small");
            __builder.AddAttribute(449, "disabled", zoomStep == ZoomLevels.Length - 1);
            __builder.AddAttribute(450, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Zoom(1)));
            __builder.AddAttribute(451, "title", "拡大");
            __builder.AddMarkupContent(452, "＋");
            __builder.CloseElement();
            __builder.AddMarkupContent(453, "\r\n                ");
            __builder.OpenElement(454, "button");
            __builder.AddAttribute(455, "class", "btn small");
            __builder.AddAttribute(456, "disabled", zoomStep == 0);
            // "全体表示" jumps straight back to step 0, the first level in `ZoomLevels`.
            __builder.AddAttribute(457, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => zoomStep = 0));
            __builder.AddMarkupContent(458, "全体表示");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(459, "\r\n\r\n            ");
            __builder.OpenElement(460, "p");
            __builder.AddAttribute(461, "class", "difflegend");
            // The colour legend only appears for pages that have a diff image. `DiffNote(page)` is
            // shown for every page.
            if (both)
            {
                __builder.AddMarkupContent(462, "<span class=\"lg both\"></span>");
                __builder.AddMarkupContent(463, "<span>同一オブジェクト</span>\r\n                    <span class=\"lg del\"></span>");
                __builder.AddMarkupContent(464, "<span>削除オブジェクト</span>\r\n                    <span class=\"lg add\"></span>");
                __builder.AddMarkupContent(465, "<span>追加オブジェクト</span>");
            }
            __builder.OpenElement(466, "span");
            __builder.AddAttribute(467, "class", "diffnote");
            __builder.AddContent(468, DiffNote(page));
            __builder.CloseElement();
            __builder.CloseElement();
            // Captions are only shown in side-by-side mode, and each one only when its image is
            // present. The red and blue hints are added only when the page has both images.
            if (!overlay)
            {
                __builder.OpenElement(469, "div");
                __builder.AddAttribute(470, "class", "diffcaps");
                if (page.Old.Length > 0)
                {
                    __builder.OpenElement(471, "span");
                    __builder.AddContent(472, diffOldCaption);
                    __builder.AddContent(473, both ? "（赤＝削除オブジェクト）" : "");
                    __builder.CloseElement();
                }
                if (page.New.Length > 0)
                {
                    __builder.OpenElement(474, "span");
                    __builder.AddContent(475, diffNewCaption);
                    __builder.AddContent(476, both ? "（青＝追加オブジェクト）" : "");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(477, "div");
            __builder.AddAttribute(478, "class", "diffarea");
            // The `data-vresize` key and the grip element after this area are markup hooks for
            // height resizing. Nothing in this method reads them.
            __builder.AddAttribute(479, "data-vresize", "preview");
            if (overlay)
            {
                __builder.OpenElement(480, "div");
                __builder.AddAttribute(481, "class", "diffview");
                // The zoom is passed as the CSS custom property `--zoom`, so the stylesheet does
                // the scaling and the image source does not change.
                __builder.AddAttribute(482, "style", "--zoom:" + ZoomCss);
                __builder.OpenElement(483, "div");
                __builder.AddAttribute(484, "class", "diffstage");
                __builder.OpenElement(485, "img");
                // Overlay mode shows only the diff image. Side-by-side shows up to two images,
                // skipping any that are empty.
                __builder.AddAttribute(486, "src", DiffImg(page.Diff));
                __builder.AddAttribute(487, "alt", "重ね合わせ");
                __builder.AddAttribute(488, "draggable", "false");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(489, "div");
                __builder.AddAttribute(490, "class", "diffpanes");
                __builder.AddAttribute(491, "style", "--zoom:" + ZoomCss);
                if (page.Old.Length > 0)
                {
                    __builder.OpenElement(492, "div");
                    __builder.AddAttribute(493, "class", "diffview");
                    __builder.OpenElement(494, "div");
                    __builder.AddAttribute(495, "class", "diffstage");
                    __builder.OpenElement(496, "img");
                    __builder.AddAttribute(497, "src", DiffImg(page.Old));
                    __builder.AddAttribute(498, "alt", diffOldCaption);
                    __builder.AddAttribute(499, "draggable", "false");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                if (page.New.Length > 0)
                {
                    __builder.OpenElement(500, "div");
                    __builder.AddAttribute(501, "class", "diffview");
                    __builder.OpenElement(502, "div");
                    __builder.AddAttribute(503, "class", "diffstage");
                    __builder.OpenElement(504, "img");
                    __builder.AddAttribute(505, "src", DiffImg(page.New));
                    __builder.AddAttribute(506, "alt", diffNewCaption);
                    __builder.AddAttribute(507, "draggable", "false");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(508, "\r\n            <div class=\"vgrip\" role=\"separator\" aria-orientation=\"horizontal\" aria-label=\"高さを変えるつまみ\" title=\"上下にドラッグすると高さを変えられます（ダブルクリックで元の高さ）\"></div>");
            __builder.CloseElement();
        }

        // The metadata panel needs a loaded status. Its parameters give it the binder path, status
        // and busy flag, plus callbacks into this page.
        if (metaShown && status != null)
        {
            __builder.OpenComponent<MetaPanel>(509);
            __builder.AddComponentParameter(510, "BinderPath", RuntimeHelpers.TypeCheck<string>(binderPath));
            __builder.AddComponentParameter(511, "Status", RuntimeHelpers.TypeCheck<BinderStatus>(status));
            __builder.AddComponentParameter(512, "Busy", RuntimeHelpers.TypeCheck<bool>(busy));
            // These callbacks are plain delegates, not `EventCallback`. The panel calling them
            // does not by itself make this page re-render; the handlers must request that
            // themselves if the view should change.
            __builder.AddComponentParameter(513, "SetBusy", new Action<bool>(SetBusyFromPanel));
            __builder.AddComponentParameter(514, "AddLine", new Action<string>(AddLine));
            __builder.AddComponentParameter(515, "PendingName", new Func<DocRow, string>(PendingName));
            __builder.AddComponentParameter(516, "OnClose", new Action(CloseMetaByUser));
            // Two undo hooks are passed: one for steps given as undo/redo functions, and one for
            // saved metadata changes together with the panel's state.
            __builder.AddComponentParameter(517, "PushUndo", new Action<string, Func<Task<bool>>, Func<Task<bool>>>(PushMetaStep));
            __builder.AddComponentParameter(518, "PushSavedUndo", new Action<string, List<MetaChange>, CatalogChange, MetaPanel.PanelState>(PushMetaSavedStep));
            __builder.AddComponentParameter(519, "OnCatalog", new Func<Task>(MakeCatalog));
            // Keeps a reference to the panel instance in `metaPanel`, so other page code can reach
            // it.
            __builder.AddComponentReferenceCapture(520, value => metaPanel = (MetaPanel)value);
            __builder.CloseComponent();
        }

        // Main view for a loaded binder: the document table, its actions, update controls and page
        // numbering.
        if (status != null)
        {
            __builder.OpenElement(521, "section");
            __builder.AddAttribute(522, "class", "docs");
            // `tabindex` 0 makes the section focusable, so `OnDocsKeyDown` can receive keys while
            // the user is on the table.
            __builder.AddAttribute(523, "tabindex", "0");
            __builder.AddAttribute(524, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnDocsKeyDown));
            // The path-mode chooser applies to the `selected` rows. Each of the three modes,
            // "rel", "same" and "abs", goes through `ApplyPathMode` inside `TrackList` under the
            // same label.
            if (pathPanel)
            {
                __builder.OpenElement(525, "div");
                __builder.AddAttribute(526, "class", "pathpanel");
                __builder.OpenElement(527, "div");
                __builder.AddAttribute(528, "class", "pathhead");
                __builder.AddMarkupContent(529, "\r\n                        選んだ ");
                __builder.AddContent(530, selected.Count);
                __builder.AddMarkupContent(531, " 件の図面を、どう探しますか？\r\n                        ");
                __builder.OpenElement(532, "button");
                __builder.AddAttribute(533, "class", "btn small");
                __builder.AddAttribute(534, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => pathPanel = false));
                __builder.AddMarkupContent(535, "閉じる");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(536, "\r\n                    ");
                __builder.OpenElement(537, "div");
                __builder.AddAttribute(538, "class", "pathopts");
                __builder.OpenElement(539, "button");
                __builder.AddAttribute(540, "class", "btn");
                __builder.AddAttribute(541, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("保存パスの変更", () => ApplyPathMode("rel"))));
                __builder.AddAttribute(542, "title", "一式をフォルダごとコピーして使うときはこれ");
                __builder.AddMarkupContent(543, "バインダーからの相対パス");
                __builder.CloseElement();
                __builder.AddMarkupContent(544, "\r\n                        ");
                __builder.OpenElement(545, "button");
                __builder.AddAttribute(546, "class", "btn");
                __builder.AddAttribute(547, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("保存パスの変更", () => ApplyPathMode("same"))));
                __builder.AddAttribute(548, "title", "図面をバインダーと同じフォルダに置いている場合");
                __builder.AddMarkupContent(549, "バインダーと同一フォルダ");
                __builder.CloseElement();
                __builder.AddMarkupContent(550, "\r\n                        ");
                __builder.OpenElement(551, "button");
                __builder.AddAttribute(552, "class", "btn");
                __builder.AddAttribute(553, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("保存パスの変更", () => ApplyPathMode("abs"))));
                __builder.AddAttribute(554, "title", "決まった場所の図面を見続けます（今までどおり）");
                __builder.AddMarkupContent(555, "絶対パス");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(556, "\r\n                    ");
                // Explains that only the lookup method changes, not the files themselves, and that
                // lookup falls back to the absolute path.
                __builder.AddMarkupContent(557, "<p class=\"pathnote\">\r\n                        図面ファイルは動かしません。探し方を変えるだけです。\r\n                        その探し方で見つからないときは、絶対パスで探し直します。\r\n                    </p>");
                __builder.CloseElement();
            }
            __builder.OpenElement(558, "div");
            __builder.AddAttribute(559, "class", "docscroll");
            __builder.AddAttribute(560, "data-vresize", "docs");
            __builder.OpenElement(561, "table");
            __builder.AddAttribute(562, "data-resize-key", "docs");
            __builder.OpenElement(563, "thead");
            __builder.OpenElement(564, "tr");
            __builder.AddMarkupContent(565, "<th>#</th>");
            __builder.AddMarkupContent(566, "<th title=\"行をつかんで動かすこともできます\">並び</th>");
            __builder.AddMarkupContent(567, "<th>文書名</th>\r\n                        ");
            __builder.OpenElement(568, "th");
            __builder.AddAttribute(569, "class", "pathhead2");
            __builder.AddMarkupContent(570, "保存パス管理<br>\r\n                            ");
            __builder.OpenElement(571, "button");
            __builder.AddAttribute(572, "class", "btn tiny");
            __builder.AddAttribute(573, "disabled", busy);
            __builder.AddAttribute(574, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPathPanel));
            __builder.AddAttribute(575, "title", "行を選んでから押してください（Ctrl・Shift・Ctrl+A で複数選べます）");
            __builder.AddMarkupContent(576, "変更");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(577, "\r\n                        ");
            __builder.AddMarkupContent(578, "<th>DWG</th>");
            __builder.AddMarkupContent(579, "<th>レイアウト</th>");
            __builder.AddMarkupContent(580, "<th>状態</th>");
            __builder.AddMarkupContent(581, "<th>プレビュー</th>");
            __builder.AddMarkupContent(582, "<th>頁番号</th>");
            __builder.AddMarkupContent(583, "<th>回転</th><th></th>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(584, "\r\n                ");
            __builder.OpenElement(585, "tbody");
            // `OrderedDocs` gives the display order, which may differ from `d.Index`. Row numbers,
            // move buttons and drag targets use the display slot `pos`, while selection, removal
            // and renames use `d.Index`.
            var viewDocs = OrderedDocs();
            for (var slot = 0; slot < viewDocs.Count; slot++)
            {
                var d = viewDocs[slot];
                // The slot is copied into `pos` because a `for` loop variable is shared across
                // iterations. Without the copy, every row's lambdas would see the final slot value
                // when clicked.
                var pos = slot;
                // Removal marks and selection are looked up by document index, so they stay with
                // the document after the rows are reordered.
                var removing = pendingRemoves.Contains(d.Index);
                var isSel = selected.Contains(d.Index);
                __builder.OpenElement(586, "tr");
                __builder.AddAttribute(587, "class", RowClass(removing, isSel, pos));
                __builder.AddAttribute(588, "draggable", "true");
                // Clicking a row passes the mouse event to `ClickRow`, so modifier keys can be
                // checked there for multi-select.
                __builder.AddAttribute(589, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => ClickRow(e, pos)));
                __builder.AddAttribute(590, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => BeginDrag(pos)));
                __builder.AddAttribute(591, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => dragOver = pos));
                // The dragover default is prevented because browsers only allow a drop on an
                // element that cancels dragover. Without it, `ondrop` would never fire.
                WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 592, "ondragover", true);
                __builder.AddAttribute(593, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, EndDrag));
                // A drop reorders to this row's slot through `TrackList` under "並べ替え", the same
                // label the arrow buttons use.
                __builder.AddAttribute(594, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => TrackList("並べ替え", () => DropRow(pos))));
                // Keys each row by document index, so the renderer moves existing row elements on
                // reorder. Inputs and selects stay with their document instead of being reused for
                // a different one.
                __builder.SetKey(d.Index);
                __builder.OpenElement(595, "td");
                __builder.AddContent(596, pos + 1);
                __builder.CloseElement();
                __builder.AddMarkupContent(597, "\r\n                            ");
                __builder.OpenElement(598, "td");
                __builder.AddAttribute(599, "class", "movecell");
                // Click propagation is stopped in cells that hold controls. Pressing a button
                // there does not also run the row's `ClickRow` and change the selection.
                WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 600, "onclick", true);
                __builder.OpenElement(601, "button");
                __builder.AddAttribute(602, "class", "btn tiny");
                __builder.AddAttribute(603, "title", "上へ");
                // `CanMove` decides whether the row can move one step up or down. For example, it
                // typically rules out moving the first row up.
                __builder.AddAttribute(604, "disabled", busy || !CanMove(pos, -1));
                __builder.AddAttribute(605, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("並べ替え", () => MoveRow(pos, -1))));
                __builder.AddMarkupContent(606, "▲");
                __builder.CloseElement();
                __builder.AddMarkupContent(607, "\r\n                                ");
                __builder.OpenElement(608, "button");
                __builder.AddAttribute(609, "class", "btn tiny");
                __builder.AddAttribute(610, "title", "下へ");
                __builder.AddAttribute(611, "disabled", busy || !CanMove(pos, 1));
                __builder.AddAttribute(612, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("並べ替え", () => MoveRow(pos, 1))));
                __builder.AddMarkupContent(613, "▼");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(614, "\r\n                            ");
                __builder.OpenElement(615, "td");
                WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 616, "onclick", true);
                WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 617, "onkeydown", true);
                __builder.OpenElement(618, "input");
                // The name box gets the `edited` class when a rename is pending for this document.
                // It shows `PendingName`, the pending name if one exists.
                __builder.AddAttribute(619, "class", "docname " + (pendingRenames.ContainsKey(d.Index) ? "edited" : ""));
                __builder.AddAttribute(620, "draggable", "false");
                __builder.AddAttribute(621, "value", PendingName(d));
                // Names cannot be edited on rows marked for removal.
                __builder.AddAttribute(622, "disabled", busy || removing);
                // A null value becomes an empty string. `SetName` runs inside `TrackList` and
                // receives the document, so short names can be caught there.
                __builder.AddAttribute(623, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => TrackList("文書名の変更", () => SetName(d, e.Value?.ToString() ?? ""))));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(624, "\r\n                            ");
                __builder.OpenElement(625, "td");
                // Class, tooltip and short label of the path cell all come from helper methods
                // given the document.
                __builder.AddAttribute(626, "class", "pathcell " + PathCellClass(d));
                __builder.AddAttribute(627, "title", PathTitle(d));
                __builder.OpenElement(628, "span");
                __builder.AddAttribute(629, "class", "pathmode");
                __builder.AddContent(630, PathModeShort(d));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(631, "\r\n                            ");
                __builder.OpenElement(632, "td");
                __builder.AddAttribute(633, "title", d.Dwg);
                // A document with an empty DWG path is shown as manually added, with no file name.
                __builder.AddContent(634, d.Dwg.Length == 0 ? "（手動追加）" : Path.GetFileName(d.Dwg));
                __builder.CloseElement();
                __builder.AddMarkupContent(635, "\r\n                            ");
                __builder.OpenElement(636, "td");
                __builder.AddAttribute(637, "class", "layouts");
                __builder.AddAttribute(638, "title", string.Join(", ", d.Layouts));
                __builder.AddContent(639, d.Layouts.Count);
                __builder.AddMarkupContent(640, " 件");
                __builder.CloseElement();
                __builder.AddMarkupContent(641, "\r\n                            ");
                __builder.OpenElement(642, "td");
                __builder.OpenElement(643, "span");
                // The state text itself is the badge label. `BadgeClass` turns it into a CSS
                // class, reused on the preview button.
                __builder.AddAttribute(644, "class", "badge " + BadgeClass(d.State));
                __builder.AddContent(645, d.State);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(646, "\r\n                            ");
                __builder.OpenElement(647, "td");
                __builder.AddAttribute(648, "class", "previewcell");
                WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 649, "onclick", true);
                __builder.OpenElement(650, "button");
                __builder.AddAttribute(651, "class", "btn small badgebtn " + BadgeClass(d.State));
                // Previews are disabled while another process is updating the binder, as well as
                // while this page is busy.
                __builder.AddAttribute(652, "disabled", busy || status.Running);
                __builder.AddAttribute(653, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowPreview(d)));
                // For rows in state "変更", the button text and tooltip say a comparison will
                // reprint the drawing and take time. Other states show the stored content right
                // away.
                __builder.AddAttribute(654, "title", d.State == "変更"
                    ? "いま入っている図と、図面を印刷し直した図を見比べます（印刷し直すため時間がかかります）"
                    : "いまバインダーに入っている中身を表示します（印刷しないのですぐ出ます）");
                __builder.AddContent(655, d.State == "変更" ? "変更内容確認" : "内容確認");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(656, "\r\n                            ");
                __builder.OpenElement(657, "td");
                __builder.AddAttribute(658, "class", "pagerange " + (status.PgnStale ? "stale" : ""));
                // While `pendingOrder` is non-null, page ranges are replaced by a dash. Otherwise
                // `PageRange` is shown, with "（予定）" added when numbering is stale.
                __builder.AddContent(659, pendingOrder == null ? PageRange(d) + (status.PgnStale ? "（予定）" : "") : "—");
                __builder.CloseElement();
                __builder.AddMarkupContent(660, "\r\n                            ");
                __builder.OpenElement(661, "td");
                WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 662, "onclick", true);
                WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 663, "onkeydown", true);
                __builder.OpenElement(664, "select");
                // Shows `PendingRotate(d)`, so a rotation that is not yet applied is displayed
                // instead of the stored one.
                __builder.AddAttribute(665, "value", PendingRotate(d));
                __builder.AddAttribute(666, "disabled", busy || removing);
                // The select only offers "0", "90", "180" and "270", so `int.Parse` receives one
                // of those. `SetRotateTargets` gets the degrees together with the clicked row's
                // document.
                __builder.AddAttribute(667, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => TrackList("回転", () => SetRotateTargets(d, int.Parse((string)e.Value)))));
                __builder.OpenElement(668, "option");
                __builder.AddAttribute(669, "value", "0");
                __builder.AddMarkupContent(670, "0°");
                __builder.CloseElement();
                __builder.AddMarkupContent(671, "\r\n                                    ");
                __builder.OpenElement(672, "option");
                __builder.AddAttribute(673, "value", "90");
                __builder.AddMarkupContent(674, "90°");
                __builder.CloseElement();
                __builder.AddMarkupContent(675, "\r\n                                    ");
                __builder.OpenElement(676, "option");
                __builder.AddAttribute(677, "value", "180");
                __builder.AddMarkupContent(678, "180°");
                __builder.CloseElement();
                __builder.AddMarkupContent(679, "\r\n                                    ");
                __builder.OpenElement(680, "option");
                __builder.AddAttribute(681, "value", "270");
                __builder.AddMarkupContent(682, "270°");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(683, "\r\n                            ");
                __builder.OpenElement(684, "td");
                __builder.AddAttribute(685, "class", "rowactions");
                WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 686, "onclick", true);
                __builder.OpenElement(687, "button");
                __builder.AddAttribute(688, "class", "btn small");
                __builder.AddAttribute(689, "disabled", busy);
                // The same button marks or unmarks removal through `ToggleRemoveTargets(d.Index)`.
                // Its label flips between "削除" and "取消" based on `pendingRemoves`.
                __builder.AddAttribute(690, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("削除の印", () => ToggleRemoveTargets(d.Index))));
                __builder.AddContent(691, removing ? "取消" : "削除");
                __builder.CloseElement();
                // Only rows in state "欠落" get a button to choose a new source drawing with
                // `RelinkDoc`.
                if (d.State == "欠落")
                {
                    __builder.OpenElement(692, "button");
                    __builder.AddAttribute(693, "class", "btn small");
                    __builder.AddAttribute(694, "disabled", busy);
                    __builder.AddAttribute(695, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RelinkDoc(d)));
                    __builder.AddAttribute(696, "title", "この文書の元になった図面を選び直します（注釈・頁番号はそのまま）");
                    __builder.AddMarkupContent(697, "\r\n                                        図面を選び直す\r\n                                    ");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                // An extra warning row follows a document whose new name was rejected as too
                // short.
                if (shortNames.Contains(d.Index))
                {
                    __builder.OpenElement(698, "tr");
                    __builder.AddAttribute(699, "class", "rowwarn");
                    __builder.OpenElement(700, "td");
                    // `colspan` 11 matches the header's cells: #, order, name, path, DWG, layouts,
                    // state, preview, page, rotation and the action column.
                    __builder.AddAttribute(701, "colspan", "11");
                    __builder.OpenElement(702, "div");
                    __builder.AddAttribute(703, "class", "warnbody");
                    __builder.OpenElement(704, "span");
                    __builder.AddAttribute(705, "class", "warntext");
                    __builder.AddMarkupContent(706, "文書名は ");
                    // The minimum length 2 is written as content here. Changing the rule elsewhere
                    // requires changing this text too.
                    __builder.AddContent(707, 2);
                    __builder.AddMarkupContent(708, " 文字以上にしてください（DocuWorks の制限です）。\r\n                                            この行の名前は変更していません。");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // A layout warning for this document adds a row showing `note.Text`. If
                // `note.CanIgnore` is set, an ignore-and-update button is also shown, with
                // `note.Loss` as its tooltip.
                if (layoutWarnings.TryGetValue(d.Index, out var note))
                {
                    __builder.OpenElement(709, "tr");
                    __builder.AddAttribute(710, "class", "rowwarn");
                    __builder.OpenElement(711, "td");
                    __builder.AddAttribute(712, "colspan", "11");
                    __builder.OpenElement(713, "div");
                    __builder.AddAttribute(714, "class", "warnbody");
                    __builder.OpenElement(715, "span");
                    __builder.AddAttribute(716, "class", "warntext");
                    __builder.AddContent(717, note.Text);
                    __builder.CloseElement();
                    if (note.CanIgnore)
                    {
                        __builder.OpenElement(718, "span");
                        __builder.AddAttribute(719, "class", "warnbtns");
                        __builder.OpenElement(720, "button");
                        __builder.AddAttribute(721, "class", "btn small");
                        // Ignoring writes the binder, so it is also blocked while the file is
                        // locked or another process is updating it.
                        __builder.AddAttribute(722, "disabled", busy || status.Locked || status.Running);
                        __builder.AddAttribute(723, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => IgnoreAndUpdate(d, note)));
                        __builder.AddAttribute(724, "title", note.Loss);
                        __builder.AddMarkupContent(725, "無視して更新");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            // Queued DWGs are listed after the existing documents with a "＋" marker and a
            // relative-path label. These rows have no position, move buttons or preview.
            foreach (var a in pendingAdds)
            {
                __builder.OpenElement(726, "tr");
                __builder.AddAttribute(727, "class", "added");
                // The fixed cells here plus the following ones add up to the same 11 columns as a
                // document row: three leading cells, path, DWG, layouts, badge, three blanks and
                // the cancel cell.
                __builder.AddMarkupContent(728, "<td>＋</td>\r\n                            <td></td>\r\n                            <td></td>\r\n                            ");
                __builder.AddMarkupContent(729, "<td class=\"pathcell\"><span class=\"pathmode\">相対パス</span></td>\r\n                            ");
                __builder.OpenElement(730, "td");
                __builder.AddAttribute(731, "title", a.Dwg);
                __builder.AddContent(732, Path.GetFileName(a.Dwg));
                __builder.CloseElement();
                __builder.AddMarkupContent(733, "\r\n                            ");
                __builder.OpenElement(734, "td");
                __builder.AddAttribute(735, "class", "layouts");
                __builder.AddContent(736, a.Layouts.Count);
                __builder.AddMarkupContent(737, " 件（");
                __builder.AddContent(738, string.Join(", ", a.Layouts));
                __builder.AddMarkupContent(739, "）");
                __builder.CloseElement();
                __builder.AddMarkupContent(740, "\r\n                            ");
                __builder.AddMarkupContent(741, "<td><span class=\"badge changed\">追加予定</span></td>\r\n                            <td></td>\r\n                            <td></td>\r\n                            <td></td>\r\n                            ");
                __builder.OpenElement(742, "td");
                __builder.OpenElement(743, "button");
                __builder.AddAttribute(744, "class", "btn small");
                __builder.AddAttribute(745, "disabled", busy);
                __builder.AddAttribute(746, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("追加予定の取り消し", () => pendingAdds.Remove(a))));
                __builder.AddMarkupContent(747, "取消");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(748, "\r\n            <div class=\"vgrip\" role=\"separator\" aria-orientation=\"horizontal\" aria-label=\"高さを変えるつまみ\" title=\"上下にドラッグすると高さを変えられます（ダブルクリックで元の高さ）\"></div>\r\n            ");
            __builder.OpenElement(749, "div");
            __builder.AddAttribute(750, "class", "docactions");
            __builder.OpenElement(751, "button");
            __builder.AddAttribute(752, "class", "btn");
            __builder.AddAttribute(753, "disabled", busy);
            __builder.AddAttribute(754, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BeginAddDwg));
            __builder.AddMarkupContent(755, "DWG を追加…");
            __builder.CloseElement();
            __builder.AddMarkupContent(756, "\r\n                ");
            __builder.OpenElement(757, "button");
            __builder.AddAttribute(758, "class", "btn");
            __builder.AddAttribute(759, "disabled", busy);
            // Copying names is synchronous, but pasting goes through `TrackListAsync` because
            // `PasteNames` is awaited.
            __builder.AddAttribute(760, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyNames));
            __builder.AddAttribute(761, "title", "文書名を上から順にコピーします（Excel の列に貼り付けできます）");
            __builder.AddMarkupContent(762, "文書名をコピー");
            __builder.CloseElement();
            __builder.AddMarkupContent(763, "\r\n                ");
            __builder.OpenElement(764, "button");
            __builder.AddAttribute(765, "class", "btn");
            __builder.AddAttribute(766, "disabled", busy);
            __builder.AddAttribute(767, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackListAsync("文書名の貼り付け", PasteNames)));
            __builder.AddAttribute(768, "title", "Excel でコピーした列を上から順に文書名へ流し込みます");
            __builder.AddMarkupContent(769, "文書名を貼り付け");
            __builder.CloseElement();
            __builder.AddMarkupContent(770, "\r\n                ");
            __builder.OpenElement(771, "button");
            __builder.AddAttribute(772, "class", "btn");
            __builder.AddAttribute(773, "disabled", busy);
            // Opening the metadata editor and the layer tool are only blocked by `busy`. Neither
            // requires the binder to be unlocked.
            __builder.AddAttribute(774, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenMeta));
            __builder.AddAttribute(775, "title", "目録に載せる図面名・縮尺・業務名を入れます（DWG の表題欄から取得もできます）。ここから EXCEL に出力します");
            __builder.AddMarkupContent(776, "目録編集");
            __builder.CloseElement();
            __builder.AddMarkupContent(777, "\r\n                ");
            __builder.OpenElement(778, "button");
            __builder.AddAttribute(779, "class", "btn");
            __builder.AddAttribute(780, "disabled", busy);
            __builder.AddAttribute(781, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenInLayerChange));
            __builder.AddAttribute(782, "title", "バインダーの DWG をレイヤー一発整理に並べて開きます（変換はレイヤー一発整理の画面で実行します）");
            __builder.AddMarkupContent(783, "レイヤー一発整理で開く");
            __builder.CloseElement();
            // Shown only while edits are queued. It gives the count from `PendingCount` and a
            // discard button that runs `DiscardPending` inside `TrackList`.
            if (HasPending)
            {
                __builder.OpenElement(784, "span");
                __builder.AddAttribute(785, "class", "pending");
                __builder.AddMarkupContent(786, "保留中の変更 ");
                __builder.AddContent(787, PendingCount);
                __builder.AddMarkupContent(788, " 件（「更新する」で反映）");
                __builder.CloseElement();
                __builder.AddMarkupContent(789, "\r\n                    ");
                __builder.OpenElement(790, "button");
                __builder.AddAttribute(791, "class", "btn");
                __builder.AddAttribute(792, "disabled", busy);
                __builder.AddAttribute(793, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TrackList("保留中の変更を破棄", DiscardPending)));
                __builder.AddMarkupContent(794, "破棄");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(795, "section");
            __builder.AddAttribute(796, "class", "actions");
            __builder.OpenElement(797, "button");
            __builder.AddAttribute(798, "class", "btn primary");
            // The lambda calls `RunUpdate` without arguments. The retry button below makes the
            // same call.
            __builder.AddAttribute(799, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunUpdate()));
            // Update is disabled when busy, locked or running. It is also disabled when nothing is
            // pending, force is off, and either no document is in state "変更" or every changed one
            // was skipped. For example, with two changed documents both skipped and force off, it
            // stays disabled until force is ticked.
            __builder.AddAttribute(800, "disabled", busy || status.Locked || status.Running || (!HasPending && !force && (!status.Docs.Any(d => d.State == "変更") || AllChangedSkipped)));
            // The label says "apply changes and update" only when edits are pending.
            __builder.AddContent(801, busy ? "実行中…" : HasPending ? "変更を適用して更新する" : "更新する");
            __builder.CloseElement();
            // Offered only when some documents were skipped, so they can all be updated at once
            // while accepting the losses.
            if (SkippedDocs.Count > 0)
            {
                __builder.OpenElement(802, "button");
                __builder.AddAttribute(803, "class", "btn warnact");
                __builder.AddAttribute(804, "disabled", busy || status.Locked || status.Running);
                __builder.AddAttribute(805, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IgnoreAllAndUpdate));
                __builder.AddAttribute(806, "title", "見送った文書を、無くなるものを承知のうえで差し替えます");
                __builder.AddMarkupContent(807, "\r\n                    レイアウト変更の注意を全て無視して更新\r\n                ");
                __builder.CloseElement();
            }
            __builder.OpenElement(808, "label");
            __builder.AddAttribute(809, "class", "force");
            __builder.OpenElement(810, "input");
            __builder.AddAttribute(811, "type", "checkbox");
            __builder.AddAttribute(812, "disabled", busy);
            // The force checkbox shows `force` and writes the new bool back on change. The
            // updates-attribute call tells the renderer that this event changes `checked`, keeping
            // the box and the field in step.
            __builder.AddAttribute(813, "checked", BindConverter.FormatValue(force));
            __builder.AddAttribute(814, "onchange", EventCallback.Factory.CreateBinder(this, value => force = value, force));
            __builder.SetUpdatesAttributeName("checked");
            __builder.CloseElement();
            __builder.AddMarkupContent(815, "\r\n                変更がなくても全文書を再作成する\r\n            ");
            __builder.CloseElement();
            // Uses the same conditions as the idle-disabled case of the update button. The note
            // explains why the button is disabled when every changed document was skipped.
            if (!busy && !HasPending && !force && AllChangedSkipped)
            {
                __builder.AddMarkupContent(816, "<span class=\"skipnote\">変更のある文書はすべて見送られています。無視して更新するか、図面のレイアウト名を戻してください。</span>");
            }
            // The failure controls appear only after a failed update and only when no job is
            // running.
            if (updateFailed && !busy)
            {
                // Retry and skip-failed are both hidden when `RetryUseless` is true, leaving only
                // dismiss.
                if (!RetryUseless)
                {
                    __builder.OpenElement(817, "button");
                    __builder.AddAttribute(818, "class", "btn retry");
                    __builder.AddAttribute(819, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunUpdate()));
                    __builder.AddAttribute(820, "disabled", status.Locked);
                    __builder.AddAttribute(821, "title", "失敗した図面だけをもう一度印刷して差し替えます");
                    __builder.AddMarkupContent(822, "リトライ");
                    __builder.CloseElement();
                }
                if (failedDocs.Count > 0 && !RetryUseless)
                {
                    __builder.OpenElement(823, "button");
                    __builder.AddAttribute(824, "class", "btn");
                    __builder.AddAttribute(825, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SkipFailedAndUpdate));
                    __builder.AddAttribute(826, "disabled", status.Locked);
                    __builder.AddAttribute(827, "title", "失敗した図面を飛ばして、残りを更新します（飛ばした図面は「変更」のまま残ります）");
                    // With one failed document, the label names its DWG file. With more, it shows
                    // the count, for example "失敗した 3 図面を飛ばす". `failedDocs[0]` is only read when
                    // the count is exactly 1.
                    __builder.AddContent(828, failedDocs.Count == 1 ? "この図面を飛ばす（" + Path.GetFileName(failedDocs[0].Dwg) + "）" : $"失敗した {failedDocs.Count} 図面を飛ばす");
                    __builder.CloseElement();
                }
                __builder.OpenElement(829, "button");
                __builder.AddAttribute(830, "class", "btn");
                __builder.AddAttribute(831, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissFailure));
                __builder.AddAttribute(832, "title", "何もせずに閉じます");
                __builder.AddMarkupContent(833, "キャンセル");
                __builder.CloseElement();
            }
            if (busy)
            {
                __builder.AddMarkupContent(834, "<span class=\"spinner\"></span>");
                // The same cancel pattern as in the create section, with a tooltip saying that
                // finished drawings are kept.
                if (cancelFile != null)
                {
                    __builder.OpenElement(835, "button");
                    __builder.AddAttribute(836, "class", "btn");
                    __builder.AddAttribute(837, "disabled", canceling);
                    __builder.AddAttribute(838, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCancel));
                    __builder.AddAttribute(839, "title", "いま印刷中の図面を止めて終わります。DocuWorks化できた図面はそのまま入ります");
                    __builder.AddContent(840, canceling ? "キャンセル中…" : "キャンセル");
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();

            // Settings for sequential page numbering: start page, start number, font, size, bold
            // and position. They feed `RunPageNum`, `RemovePageNum` and `RunPgnAlign`.
            __builder.OpenElement(841, "section");
            __builder.AddAttribute(842, "class", "pgn");
            __builder.AddMarkupContent(843, "<h2>通し頁振り</h2>\r\n            ");
            __builder.OpenElement(844, "div");
            __builder.AddAttribute(845, "class", "pgnrow");
            __builder.OpenElement(846, "label");
            __builder.AddMarkupContent(847, "開始頁 ");
            __builder.OpenElement(848, "input");
            __builder.AddAttribute(849, "class", "num");
            __builder.AddAttribute(850, "type", "number");
            __builder.AddAttribute(851, "min", "1");
            __builder.AddAttribute(852, "disabled", busy);
            // Numbers are formatted and parsed with the invariant culture, so the browser's number
            // text maps to the fields the same way on any system locale.
            __builder.AddAttribute(853, "value", BindConverter.FormatValue(pgnStartPage, CultureInfo.InvariantCulture));
            // The `min` attribute only shapes the browser control. Nothing here clamps the number
            // written into `pgnStartPage`.
            __builder.AddAttribute(854, "onchange", EventCallback.Factory.CreateBinder(this, value => pgnStartPage = value, pgnStartPage, CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(855, "\r\n                ");
            __builder.OpenElement(856, "label");
            __builder.AddMarkupContent(857, "開始番号 ");
            __builder.OpenElement(858, "input");
            __builder.AddAttribute(859, "class", "num");
            __builder.AddAttribute(860, "type", "number");
            __builder.AddAttribute(861, "min", "1");
            __builder.AddAttribute(862, "disabled", busy);
            __builder.AddAttribute(863, "value", BindConverter.FormatValue(pgnStartNum, CultureInfo.InvariantCulture));
            __builder.AddAttribute(864, "onchange", EventCallback.Factory.CreateBinder(this, value => pgnStartNum = value, pgnStartNum, CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(865, "\r\n                ");
            __builder.OpenElement(866, "label");
            __builder.AddMarkupContent(867, "フォント\r\n                    ");
            __builder.OpenElement(868, "select");
            __builder.AddAttribute(869, "disabled", busy);
            // The font options have no value attribute, so each option's text is its value and
            // `pgnFont` receives the font name as shown.
            __builder.AddAttribute(870, "value", BindConverter.FormatValue(pgnFont));
            __builder.AddAttribute(871, "onchange", EventCallback.Factory.CreateBinder(this, value => pgnFont = value, pgnFont));
            __builder.SetUpdatesAttributeName("value");
            __builder.OpenElement(872, "option");
            __builder.AddMarkupContent(873, "ＭＳ ゴシック");
            __builder.CloseElement();
            __builder.AddMarkupContent(874, "\r\n                        ");
            __builder.OpenElement(875, "option");
            __builder.AddMarkupContent(876, "ＭＳ 明朝");
            __builder.CloseElement();
            __builder.AddMarkupContent(877, "\r\n                        ");
            __builder.OpenElement(878, "option");
            __builder.AddMarkupContent(879, "メイリオ");
            __builder.CloseElement();
            __builder.AddMarkupContent(880, "\r\n                        ");
            __builder.OpenElement(881, "option");
            __builder.AddMarkupContent(882, "游ゴシック");
            __builder.CloseElement();
            __builder.AddMarkupContent(883, "\r\n                        ");
            __builder.OpenElement(884, "option");
            __builder.AddMarkupContent(885, "BIZ UDゴシック");
            __builder.CloseElement();
            __builder.AddMarkupContent(886, "\r\n                        ");
            __builder.OpenElement(887, "option");
            __builder.AddContent(888, "Arial");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(889, "\r\n                ");
            __builder.OpenElement(890, "label");
            __builder.AddMarkupContent(891, "サイズ(pt) ");
            __builder.OpenElement(892, "input");
            __builder.AddAttribute(893, "class", "num");
            __builder.AddAttribute(894, "type", "number");
            __builder.AddAttribute(895, "min", "6");
            __builder.AddAttribute(896, "max", "72");
            __builder.AddAttribute(897, "disabled", busy);
            __builder.AddAttribute(898, "value", BindConverter.FormatValue(pgnSize, CultureInfo.InvariantCulture));
            // Size is limited to 6–72 only by the browser control's attributes. The binder stores
            // whatever integer is parsed.
            __builder.AddAttribute(899, "onchange", EventCallback.Factory.CreateBinder(this, value => pgnSize = value, pgnSize, CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(900, "\r\n                ");
            __builder.OpenElement(901, "label");
            __builder.OpenElement(902, "input");
            __builder.AddAttribute(903, "type", "checkbox");
            __builder.AddAttribute(904, "disabled", busy);
            __builder.AddAttribute(905, "checked", BindConverter.FormatValue(pgnBold));
            __builder.AddAttribute(906, "onchange", EventCallback.Factory.CreateBinder(this, value => pgnBold = value, pgnBold));
            __builder.SetUpdatesAttributeName("checked");
            __builder.CloseElement();
            __builder.AddMarkupContent(907, " 太字");
            __builder.CloseElement();
            __builder.AddMarkupContent(908, "\r\n                ");
            __builder.OpenElement(909, "label");
            __builder.AddMarkupContent(910, "位置\r\n                    ");
            __builder.OpenElement(911, "select");
            __builder.AddAttribute(912, "disabled", busy);
            // Position values are the short codes "bc", "br" and "tr"; `pgnPos` should hold one of
            // them for the select to show a matching option.
            __builder.AddAttribute(913, "value", BindConverter.FormatValue(pgnPos));
            __builder.AddAttribute(914, "onchange", EventCallback.Factory.CreateBinder(this, value => pgnPos = value, pgnPos));
            __builder.SetUpdatesAttributeName("value");
            __builder.OpenElement(915, "option");
            __builder.AddAttribute(916, "value", "bc");
            __builder.AddMarkupContent(917, "下中央");
            __builder.CloseElement();
            __builder.AddMarkupContent(918, "\r\n                        ");
            __builder.OpenElement(919, "option");
            __builder.AddAttribute(920, "value", "br");
            __builder.AddMarkupContent(921, "下右");
            __builder.CloseElement();
            __builder.AddMarkupContent(922, "\r\n                        ");
            __builder.OpenElement(923, "option");
            __builder.AddAttribute(924, "value", "tr");
            __builder.AddMarkupContent(925, "上右");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(926, "\r\n                ");
            __builder.OpenElement(927, "button");
            __builder.AddAttribute(928, "class", "btn primary");
            // Numbering, removing numbers and realigning all write the binder, so all three are
            // blocked while the file is locked.
            __builder.AddAttribute(929, "disabled", busy || status.Locked);
            __builder.AddAttribute(930, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunPageNum));
            __builder.AddMarkupContent(931, "頁を振る");
            __builder.CloseElement();
            __builder.AddMarkupContent(932, "\r\n                ");
            __builder.OpenElement(933, "button");
            __builder.AddAttribute(934, "class", "btn");
            __builder.AddAttribute(935, "disabled", busy || status.Locked);
            __builder.AddAttribute(936, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemovePageNum));
            __builder.AddMarkupContent(937, "番号を消す");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(938, "\r\n            ");
            __builder.OpenElement(939, "div");
            __builder.AddAttribute(940, "class", "pgnrow");
            __builder.OpenElement(941, "label");
            __builder.OpenElement(942, "input");
            __builder.AddAttribute(943, "class", "num");
            __builder.AddAttribute(944, "type", "number");
            __builder.AddAttribute(945, "min", "1");
            __builder.AddAttribute(946, "disabled", busy);
            // `pgnAlignPage` names the page whose number position, adjusted by hand, is copied to
            // all pages by `RunPgnAlign`.
            __builder.AddAttribute(947, "value", BindConverter.FormatValue(pgnAlignPage, CultureInfo.InvariantCulture));
            __builder.AddAttribute(948, "onchange", EventCallback.Factory.CreateBinder(this, value => pgnAlignPage = value, pgnAlignPage, CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.AddMarkupContent(949, " 頁の位置に合わせて");
            __builder.CloseElement();
            __builder.AddMarkupContent(950, "\r\n                ");
            __builder.OpenElement(951, "button");
            __builder.AddAttribute(952, "class", "btn");
            __builder.AddAttribute(953, "disabled", busy || status.Locked);
            __builder.AddAttribute(954, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunPgnAlign));
            __builder.AddMarkupContent(955, "位置を一括変更");
            __builder.CloseElement();
            __builder.AddMarkupContent(956, "\r\n                ");
            __builder.AddMarkupContent(957, "<span class=\"dim\">DocuWorks で位置を調整した頁を基準に、全頁の頁番号を同じ場所へ揃えます。振り直しても調整した位置は保たれます。</span>");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // This restore row and the restore button in the interrupted banner never appear together.
        // Here the row needs a backup and no interrupted update, so a restore button shows in only
        // one place.
        if ((status?.HasBackup ?? false) && !status.Interrupted)
        {
            __builder.OpenElement(958, "p");
            __builder.AddAttribute(959, "class", "undorow");
            __builder.OpenElement(960, "button");
            __builder.AddAttribute(961, "class", "btn small");
            __builder.AddAttribute(962, "disabled", busy || status.Locked);
            __builder.AddAttribute(963, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunRestore));
            __builder.AddMarkupContent(964, "更新前に戻す");
            __builder.CloseElement();
            __builder.AddMarkupContent(965, "\r\n            ");
            __builder.OpenElement(966, "span");
            __builder.AddAttribute(967, "class", "dim");
            // Shows when the backup was taken, so the user knows which state the restore returns
            // to.
            __builder.AddContent(968, status.BackupAt);
            __builder.AddMarkupContent(969, " の控えに戻します。更新の結果がおかしかったときに使ってください。");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // The log panel exists only once there is at least one line. Lines are joined with LF into
        // one preformatted block.
        if (log.Count > 0)
        {
            __builder.OpenElement(970, "section");
            __builder.AddAttribute(971, "class", "log");
            __builder.AddAttribute(972, "data-vresize", "log");
            __builder.OpenElement(973, "pre");
            // Captures the `pre` element into `logPre` on each render, so other page code can
            // target the log element.
            __builder.AddElementReferenceCapture(974, value => logPre = value);
            __builder.AddContent(975, string.Join("\n", log));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(976, "\r\n        <div class=\"vgrip\" role=\"separator\" aria-orientation=\"horizontal\" aria-label=\"高さを変えるつまみ\" title=\"上下にドラッグすると高さを変えられます（ダブルクリックで元の高さ）\"></div>");
        }
        // Closes the wrapper opened at the top of the method. Everything after this is outside it.
        __builder.CloseElement();

        // The ad box renders only when `adUrl` is set. Its tooltip is `adCaption`, and clicks on
        // it go to `OpenAdLink`.
        if (adUrl != null)
        {
            __builder.OpenElement(977, "div");
            __builder.AddAttribute(978, "class", "adbox");
            __builder.AddAttribute(979, "title", adCaption);
            // A null style value drops the attribute entirely, so the pointer cursor appears only
            // when a click URL exists.
            __builder.AddAttribute(980, "style", adClickUrl == null ? null : "cursor:pointer");
            __builder.AddAttribute(981, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAdLink));
            __builder.OpenElement(982, "video");
            __builder.AddAttribute(983, "src", adUrl);
            // Attributes added without a value render as boolean attributes. Muted autoplay is
            // what browsers generally allow to start without user interaction, and looping and
            // inline playback keep it in place.
            __builder.AddAttribute(984, "autoplay");
            __builder.AddAttribute(985, "muted");
            __builder.AddAttribute(986, "loop");
            __builder.AddAttribute(987, "playsinline");
            __builder.AddAttribute(988, "preload", "auto");
            __builder.CloseElement();
            __builder.AddMarkupContent(989, "\r\n        ");
            __builder.OpenElement(990, "button");
            __builder.AddAttribute(991, "class", "adhide");
            __builder.AddAttribute(992, "title", "今日は表示しない");
            // The hide button stops click propagation. Hiding the ad for today does not also
            // trigger the container's `OpenAdLink`.
            __builder.AddAttribute(993, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideAdToday));
            WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__builder, 994, "onclick", true);
            __builder.AddMarkupContent(995, "×");
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
