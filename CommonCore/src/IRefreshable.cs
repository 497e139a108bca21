/// <summary>
/// Single-method contract letting callers ask an implementing object to refresh itself.
/// </summary>
internal interface IRefreshable
{
    void Refresh();
}
