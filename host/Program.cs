// Console start: `dotnet run --project host -- [--scene NAME] [--editor] [--platform NAME] [--seed N] [--prefs DIR]`,
// then one command a line on standard input.
using System;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using var host = new GameHost(HostOptions.Parse(args), Console.WriteLine);
            string line;
            while (!host.Ended && (line = Console.ReadLine()) != null)
                host.Execute(line);
            return 0;
        }
    }
}
