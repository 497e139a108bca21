/// <summary>
/// Untyped enumerator interface
/// </summary>
internal interface IEnumerator
{
    /// <summary>
    /// Returns false once no items remain.
    /// </summary>
    bool MoveNext();

    object GetCurrentObject();

    void Reset();
}
