/// <summary>
/// Typed enumerable interface
/// </summary>
internal interface IEnumerable<T> : IEnumerable2
{
    /// <summary>
    /// Separate from GetEnumerator2 so one collection can offer both typed and untyped walking
    /// without a name clash.
    /// </summary>
    IEnumerator2<T> GetEnumerator();
}
