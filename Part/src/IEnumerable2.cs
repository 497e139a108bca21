/// <summary>
/// Untyped enumerable interface
/// </summary>
internal interface IEnumerable2
{
    /// <summary>
    /// Gives an untyped enumerator, which has no Release member.
    /// </summary>
    IEnumerator GetEnumerator2();
}
