namespace DwSyncUi;

// Result of updating the LayerChange work list: the file it was written
// to, whether the list was created, how many entries were added, removed and
// kept, and which entries are missing.
public sealed record LcWorkResult(string Path, bool Created, int Added, int Removed, int Kept,
                                  List<string> Missing);
