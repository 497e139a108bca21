using System;
using GPRSNorm;

// Usage: <capture.pcap> [--replace] [--modify] [--port N] [--timeout MS] [--in-place]
// The result goes to __<name> beside the input, or in place of the input with --in-place.
if (args.Length == 0)
{
    Console.WriteLine("Usage: <capture.pcap> [--replace] [--modify] [--port N] [--timeout MS] [--in-place]");
    return 1;
}

bool replace = false, modify = false, duplicate = true;
int port = -1;
uint timeout = Norm.IP_TIMEOUT;
for (int i = 1; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--replace": replace = true; break;
        case "--modify": modify = true; break;
        case "--in-place": duplicate = false; break;
        case "--port": port = int.Parse(args[++i]); break;
        case "--timeout": timeout = uint.Parse(args[++i]); break;
        default: Console.WriteLine("Unknown option: " + args[i]); return 1;
    }
}

Norm.State state = new Norm().ParseCommunicationArchive(timeout, replace, port, args[0], modify, duplicate);
Console.WriteLine(state);
return state == Norm.State.OK ? 0 : (int)state;
