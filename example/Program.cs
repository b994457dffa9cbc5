// The example does the game's part: it starts the four parts on a world in DATA_FOLDER and carries out one typed line at a time.
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.Host;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- DATA_FOLDER [--client]");
    return 1;
}
GameHost host = new GameHost(args[0], args.Contains("--client") ? EnumAppSide.Client : EnumAppSide.Server);
host.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    try
    {
        host.Execute(line);
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
host.Stop();
return 0;
