/// <summary>
/// Contract for a source that reports availability, returns untyped data, and resets.
/// </summary>
internal interface IDataSource
{
    bool IsAvailable();
    object GetData();        
    void Reset();
}
