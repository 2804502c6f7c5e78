// Stand-in for the real Happy Client setup, a Windows installer that can't run here.
// It prints the arguments it was started with and ends with the exit code in HAPPY_SETUP_EXIT (0 when unset).
using System;

internal static class HappyClientSetup
{
    private static int Main(string[] args)
    {
        Console.WriteLine("Happy-Client-Setup " + string.Join(" ", args));
        var code = Environment.GetEnvironmentVariable("HAPPY_SETUP_EXIT");
        return string.IsNullOrEmpty(code) ? 0 : int.Parse(code);
    }
}
