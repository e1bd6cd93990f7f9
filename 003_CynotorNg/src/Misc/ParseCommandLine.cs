using System;

namespace Cynotor.Ng
{
    /// <summary>
    /// Reads named parameters from the program's command line, e.g. "startapp -n 2".
    /// </summary>
    public class ParseCommandLine
    {
        /// <summary>
        /// Returns the argument after -Name or /Name (case-insensitive), or DefaultValue when the
        /// parameter is missing or has no value.
        /// </summary>
        public string GetParam(string Name, string DefaultValue)
        {
            string[] args = Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], "-" + Name, StringComparison.OrdinalIgnoreCase) || string.Equals(args[i], "/" + Name, StringComparison.OrdinalIgnoreCase))
                    return args[i + 1];
            }
            return DefaultValue;
        }
    }
}
