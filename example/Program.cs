using System;
using CvDotNetCoreStub;

// Reads one value of a registry key, as a caller of the library does.
class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: <key> <name> [default]");
            return 2;
        }
        CvRegistryKey key = CvRegistry.OpenKey(args[0]);
        if (key == null)
        {
            Console.WriteLine($"key {args[0]} not found");
            return 1;
        }
        using (key)
        {
            Console.WriteLine(key.GetValue(args[1], args.Length > 2 ? args[2] : null));
        }
        return 0;
    }
}
