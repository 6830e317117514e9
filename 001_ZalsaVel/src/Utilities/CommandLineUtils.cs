/*
 * Parses command-line arguments. A positional value is the first argument not starting with - or
 * /. A switch value is whatever follows a case-insensitively matched prefix. A flag test needs an
 * exact case-insensitive match.
 */
using System;

namespace ZalsaVel.Utilities
{
    public static class CommandLineUtils
    {
        public static string GetDefault(string[] args, string defaultValue)
        {
            string ret = defaultValue;

            foreach (string arg in args)
            {
                if (!arg.StartsWith("-") && !arg.StartsWith("/"))
                {
                    ret = arg;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Stops at the first argument, in order, that starts with any given switch and returns the
        /// rest with its case kept; for example, "-SRV:host1" with "-srv:" gives "host1". Later
        /// repeats are ignored, and with no match the default is returned.
        /// </summary>
        public static string GetCommand(string[] args, string defaultValue, params string[] commandSwitches)
        {
            string ret = defaultValue;
            bool found = false;
            foreach (string arg in args)
            {
                foreach (string commandSwitch in commandSwitches)
                {
                    if (arg.ToUpper().StartsWith(commandSwitch.ToUpper()))
                    {
                        ret = arg.Substring(commandSwitch.Length);
                        found = true;
                        break;
                    }
                }
                if (found)
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Splits a comma-separated list such as "/?,-h" and passes the parts to the params
        /// overload.
        /// </summary>
        public static bool IsCommand(string[] args, string commandSwitch)
        {
            return IsCommand(args, commandSwitch.Split(','));
        }

        public static bool IsCommand(string[] args, params string[] commandSwitches)
        {
            foreach (string arg in args)
            {
                foreach (string commandSwitch in commandSwitches)
                {
                    if (arg.ToUpper() == commandSwitch.ToUpper())
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

}
