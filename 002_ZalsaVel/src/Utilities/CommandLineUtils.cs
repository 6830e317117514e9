/*
 * Reads values from a raw argument array: the first bare argument, the text after a prefix switch,
 * and whether an exact switch is present, comparing switches without regard to case.
 */
using System;

namespace ZalsaVel.Utilities
{
    public static class CommandLineUtils
    {
        public static string GetDefault(string[] args, string defaultValue)
        {
            string value = defaultValue;
            foreach (string arg in args)
            {
                // Arguments beginning with "/" or "-" are treated as switches and skipped; if no
                // other argument exists, the default is returned.
                if (!arg.StartsWith("/") && !arg.StartsWith("-"))
                {
                    value = arg;
                    break;
                }
            }
            return value;
        }

        public static string GetCommand(string[] args, string defaultValue, params string[] commandSwitches)
        {
            string value = defaultValue;
            bool found = false;
            foreach (string arg in args)
            {
                foreach (string commandSwitch in commandSwitches)
                {
                    // Prefix match, first hit wins. Example: "-S:db1" with switch "-s:" returns
                    // "db1"; a bare "-s:" returns an empty string, not the default.
                    if (arg.ToUpper().StartsWith(commandSwitch.ToUpper()))
                    {
                        value = arg.Substring(commandSwitch.Length);
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            return value;
        }

        public static bool IsCommand(string[] args, string commandSwitch)
        {
            // Accepts the switches as one comma-separated string, for example "/?,-h".
            return IsCommand(args, commandSwitch.Split(new char[] { ',' }));
        }

        public static bool IsCommand(string[] args, params string[] commandSwitches)
        {
            bool found = false;
            foreach (string arg in args)
            {
                foreach (string commandSwitch in commandSwitches)
                {
                    // Whole-argument equality, so "-hx" does not count as "-h".
                    if (arg.ToUpper() == commandSwitch.ToUpper())
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }
    }

}
