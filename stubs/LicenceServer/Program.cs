// Stand-in for the licence server, which is not ours. It listens on http://127.0.0.1:<port>/,
// prints each request's body and answers every request with "[]": it always refuses and never
// says OK.
using System;
using System.IO;
using System.Net;
using System.Text;

int port = args.Length > 0 ? int.Parse(args[0]) : 8085;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Licence server stand-in on http://127.0.0.1:{port}/");

while (true)
{
    HttpListenerContext context = listener.GetContext();
    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
    {
        Console.WriteLine(reader.ReadToEnd());
    }
    byte[] answer = Encoding.UTF8.GetBytes("[]");
    context.Response.ContentLength64 = answer.Length;
    context.Response.OutputStream.Write(answer, 0, answer.Length);
    context.Response.Close();
}
