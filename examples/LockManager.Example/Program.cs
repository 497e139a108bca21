using System;
using LockManager;

// Asks the licence server set by LOCKMANAGER_URL for this machine's record, then lists and deletes.
var lockManager = new ClassLock();
Console.WriteLine("Server: " + lockManager);

try
{
    UserIP user = lockManager.Load();
    Console.WriteLine("Load: " + user);
}
catch (Exception ex)
{
    Console.WriteLine("Load: " + ex.Message);
}

var me = new UserIP();
try
{
    var list = lockManager.List(ref me, "10.0.0.1", "10.0.0.255");
    Console.WriteLine($"List: {list.Count} entries {string.Join(", ", list)}");
    Console.WriteLine("Delete: " + lockManager.Delete(ref me));
}
catch (Exception ex)
{
    Console.WriteLine(ex.Message);
}
