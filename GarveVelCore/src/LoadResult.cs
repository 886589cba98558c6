namespace GarveVel.Core;

/// <summary>
/// Outcome of reading a persisted settings/state file, for callers and logs.
/// </summary>
public enum LoadResult
{
    /// <summary>
    /// Only Loaded means the file's contents were used; the other values tell why defaults apply.
    /// </summary>
    Loaded,
    Missing,
    Unreadable,
    Corrupt,
}
