// Console start: `dotnet run --project host -- [--scene NAME] [--editor] [--platform NAME] [--seed N] [--prefs DIR]`,
// then one command a line on standard input. The end of input (or a closed window) quits as `quit` does.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            HostOptions options;
            try { options = HostOptions.Parse(args); }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
            using var host = new GameHost(options, Print);
            // A closed terminal window ends the input, and the program quits, instead of being killed.
            using var hangUp = PosixSignalRegistration.Create(PosixSignal.SIGHUP, context => context.Cancel = true);
            string line;
            while (!host.Ended && (line = ReadLine()) != null)
                host.Execute(line);
            host.Quit();
            return 0;
        }

        /// <summary>A line of input, or null at its end or once the window is gone.</summary>
        static string ReadLine()
        {
            try { return Console.ReadLine(); }
            catch (IOException) { return null; }
        }

        static void Print(string line)
        {
            try { Console.WriteLine(line); }
            catch (IOException) { } // the window is gone; the game still quits properly
        }
    }
}
