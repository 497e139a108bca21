/// <summary>
/// Typed enumerator interface
/// </summary>
internal interface IEnumerator2<T> : IEnumerator, IReleasable
{
    /// <summary>
    /// Hides the untyped GetCurrentObject; callers holding the typed interface get T, while calls
    /// through IEnumerator still return object.
    /// </summary>
    new T GetCurrentObject();
}
