// The host's typed commands (see README): each line is one command; `#` starts a comment.
using System;
using System.Globalization;

namespace Host
{
    public sealed partial class GameHost
    {
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Execute(string line)
        {
            int hash = line.IndexOf('#');
            if (hash >= 0) line = line.Substring(0, hash);
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || Ended) return;
            try
            {
                switch (words[0])
                {
                    case "step": Step(words.Length > 1 ? int.Parse(words[1]) : 1); break;
                    case "wait": Wait(Number(words[1])); break;
                    case "quit": Quit(); break;
                    default: _output("unknown command: " + words[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                _output("bad command: " + line.Trim() + " (" + e.Message + ")");
            }
        }
    }
}
