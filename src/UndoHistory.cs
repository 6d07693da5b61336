namespace DwSyncUi;

// Edit history shared by all components. Each step records the component it
// belongs to, so one component's steps can be dropped together, and the latest
// edit always ends up on top. Steps live only in memory.
internal sealed class UndoHistory {
    public sealed record Step(string Label, string Owner,
                               Func<Task<bool>> Undo, Func<Task<bool>> Redo);

    private readonly List<Step> undo = new(), redo = new();
    private const int Max = 100;

    public int Count => undo.Count;
    public int RedoCount => redo.Count;
    public string NextLabel => undo.Count > 0 ? undo[^1].Label : "";
    public string NextRedoLabel => redo.Count > 0 ? redo[^1].Label : "";

    // A fresh edit invalidates everything that could be redone.
    public void Push(Step step) { redo.Clear(); Add(undo, step); }

    public async Task<Step?> UndoAsync() {
        if (undo.Count == 0) return null;
        var s = undo[^1];
        // The step is taken off before the await, so a second call during that await gets the next
        // step instead.
        undo.RemoveAt(undo.Count - 1);
        var ok = false;
        // If undo returns false or throws, the step goes back on top of the undo list so it can be
        // tried again. An exception still propagates after that.
        try { ok = await s.Undo(); } finally { Add(ok ? redo : undo, s); }
        return s;
    }

    public async Task<Step?> RedoAsync() {
        if (redo.Count == 0) return null;
        var s = redo[^1];
        redo.RemoveAt(redo.Count - 1);
        var ok = false;
        try { ok = await s.Redo(); } finally { Add(ok ? undo : redo, s); }
        return s;
    }

    public void Clear() { undo.Clear(); redo.Clear(); }

    // Forget one component's steps.
    public void RemoveOwner(string owner) {
        undo.RemoveAll(s => s.Owner == owner);
        redo.RemoveAll(s => s.Owner == owner);
    }

    private static void Add(List<Step> list, Step s) {
        list.Add(s);
        // Each list holds at most Max steps. A 101st step pushes out the oldest one.
        if (list.Count > Max) list.RemoveAt(0);
    }
}
