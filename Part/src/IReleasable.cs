/// <summary>
/// Releasable resource interface
/// </summary>
internal interface IReleasable
{
    /// <summary>
    /// Typed enumerators carry this, so callers should call it when done walking.
    /// </summary>
    void Release();
}
