using System;

/// <summary>
/// dotnet run --project example [-- SCENE]: starts at Start, or at the scene named or numbered,
/// then reads commands from standard input until it ends.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Host.Start(args.Length > 0 ? args[0] : "Start");
        string line;
        while ((line = Console.ReadLine()) != null)
            Host.Run(line);
    }
}
