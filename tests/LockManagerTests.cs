/*
 * Runs ClassLock against a local HttpListener and checks which request methods each operation
 * sends, and how it handles the empty "[]" answer. Also round-trips ClassLock's escaping,
 * splitting, serializing and date and number parsing. The constructor finds a free port and sets
 * LOCKMANAGER_URL before any test creates a ClassLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LockManager;
using Xunit;

/// <summary>
/// Points ClassLock at a listener on this machine that, like the licence server stand-in, answers
/// every request with "[]" and keeps each request's method.
/// </summary>
public class LockManagerTests : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly List<string> methods = new List<string>();

    public LockManagerTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        // Port 0 lets the system choose a free port, which is read and released so the listener
        // can use it.
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        string url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(url);
        listener.Start();
        // ClassLock takes the server address from this variable, which is process-wide.
        Environment.SetEnvironmentVariable("LOCKMANAGER_URL", url);
        Task.Run(Answer);
    }

    private async Task Answer()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, which ends the loop.
            try { context = await listener.GetContextAsync(); } catch { return; }
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            // The method is the fourth piece after splitting at quote marks, the value of the
            // first field: a body starting {"method":"load" gives load. The lock matters because
            // this runs on a background task.
            lock (methods) methods.Add(body.Split('"')[3]);
            byte[] answer = Encoding.UTF8.GetBytes("[]");
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();

    [Fact]
    public void LoadIsRefusedWhenSavingTheNewRecordFails()
    {
        // Load sends load, gets no record, tries to save a new one and throws when that also gets
        // "[]".
        var exception = Assert.Throws<Exception>(() => new ClassLock().Load());

        Assert.Equal("Check Connection", exception.Message);
        Assert.Equal(new[] { "load", "save" }, methods);
    }

    [Fact]
    public void DeleteIsRefused()
    {
        var user = new UserIP();

        // Delete reports false for the "[]" answer.
        Assert.False(new ClassLock().Delete(ref user));
        Assert.Equal(new[] { "delete" }, methods);
    }

    [Fact]
    public void ListIsEmpty()
    {
        var user = new UserIP();

        Assert.Empty(new ClassLock().List(ref user, "10.0.0.1", "10.0.0.255"));
        Assert.Equal(new[] { "list" }, methods);
    }

    [Fact]
    public void EscapeEscapesEachSpecialCharacter()
    {
        // Each of CR, LF, backslash, tab, quote, slash, form feed and backspace gains a leading
        // backslash, with the control characters written as letters.
        Assert.Equal("a\\r\\n\\\\\\t\\\"\\/\\f\\b", new ClassLock().Escape("a\r\n\\\t\"/\f\b"));
    }

    [Fact]
    public void JSONSplitToListSplitsAtTheCommas()
    {
        Assert.Equal(new[] { "\"IP\":\"10.0.0.1\"", "\"Country\":\"CZ\"" }, new ClassLock().JSONSplitToList("\"IP\":\"10.0.0.1\",\"Country\":\"CZ\""));
    }

    [Fact]
    public void SerializedUserIsReadBack()
    {
        var lockManager = new ClassLock();
        var user = new UserIP
        {
            method = "save", IP = "10.0.0.7", Country = "CZ", AccessTime = new DateTime(2024, 5, 6, 7, 8, 9),
            ExpireTime = new DateTime(2025, 1, 2, 3, 4, 5), Version = "1.2", User = "jan", Company = "firma",
            Sign = "AB/CD", NumberOfUse = 42
        };

        // Every field, including the slash in Sign, must survive serializing and parsing back.
        UserIP back = lockManager.ParseUserIP(lockManager.SerializeUserIP(ref user));

        Assert.Equal(user.ToString(), back.ToString());
        Assert.Equal((user.method, user.Country, user.AccessTime, user.Version, user.Sign), (back.method, back.Country, back.AccessTime, back.Version, back.Sign));
    }

    [Fact]
    public void ParseDateReadsAGoodDateAndGivesTheDefaultForABadOne()
    {
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), UserIP.ParseDate("2024-05-06 07:08:09"));
        // A date not in year-month-day time form gives the default DateTime instead of throwing.
        Assert.Equal(new DateTime(), UserIP.ParseDate("06.05.2024"));
    }

    [Fact]
    public void ParseIntReadsAGoodNumberAndGivesZeroForABadOne()
    {
        Assert.Equal(42, UserIP.ParseInt("42"));
        // A string that isn't a number gives 0 instead of throwing.
        Assert.Equal(0, UserIP.ParseInt("x42"));
    }
}
