/*
 * Holds the command line as names and values: "/NAME" gives NAME with no value, "/NAME=value"
 * gives NAME with that value. Names compare without regard to case, and a later argument of the
 * same name replaces an earlier one.
 */
namespace Microsoft.Test.CommandLineParsing
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A dictionary of the arguments given on the command line, keyed by argument name.
    /// </summary>
    public class CommandLineDictionary : Dictionary<string, string>
    {
        private CommandLineDictionary()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Reads each argument, with or without its leading '/', as a name optionally followed by
        /// '=' and a value.
        /// </summary>
        public static CommandLineDictionary FromArguments(string[] args)
        {
            CommandLineDictionary dictionary = new CommandLineDictionary();
            foreach (string arg in args)
            {
                string text = arg.StartsWith("/", StringComparison.Ordinal) ? arg.Substring(1) : arg;
                int split = text.IndexOf('=');
                if (split < 0)
                {
                    dictionary[text] = null;
                }
                else
                {
                    dictionary[text.Substring(0, split)] = text.Substring(split + 1);
                }
            }

            return dictionary;
        }
    }
}
