/*
 * Carries a receive port's name and its tracking flags to clear and set, and looks up the default
 * server and management database names in the local machine's registry, keeping fixed fallbacks
 * when a lookup fails.
 */
using System.Collections.Generic;
using Microsoft.BizTalk.ExplorerOM;

namespace ZalsaVel.BizTalk
{
    public class ReceivePort
    {
        public string Name { get; set; }
        public List<TrackingTypes> AddOptions { get { return addOptions; } }
        public List<TrackingTypes> RemoveOptions { get { return removeOptions; } }
        private List<TrackingTypes> addOptions = new List<TrackingTypes>();
        private List<TrackingTypes> removeOptions = new List<TrackingTypes>();
    }

    static class BizTalkUtils
    {
        // Uses registry to locate current BizTalk sqlserver
        public static string GetCurrentBizTalkSqlServer()
        {
            // Kept when the lookup fails: a missing key gives a null key and a missing value gives
            // null, and either null throws below and is swallowed.
            string sqlServer = ".";
            try
            {
                using Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(bizTalkAdminKey, false);
                sqlServer = rk.GetValue("MgmtDBServer").ToString();
                rk.Close();
            }
            catch
            {
                // just eat exception
            }
            return sqlServer;
        }

        // Uses registry to find current management database
        public static string GetCurrentBizTalkMgmtDb()
        {
            // Same fallback pattern: this default name survives any registry failure.
            string mgmtDb = "BizTalkMgmtDb";
            try
            {
                using Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(bizTalkAdminKey, false);
                mgmtDb = rk.GetValue("MgmtDBName").ToString();
                rk.Close();
            }
            catch
            {
                // just eat exception
            }
            return mgmtDb;

        }

        static string bizTalkAdminKey = @"Software\Microsoft\BizTalk Server\3.0\Administration";
    }
}
