/*
 * Reads the BizTalk management database server and database name from the local machine registry,
 * falling back to "." and "BizTalkMgmtDb" when the lookup fails.
 */
using Microsoft.Win32;

namespace ZalsaVel.BizTalk
{
    static class BizTalkUtils
    {
        public static string GetCurrentBizTalkSqlServer()
        {
            string srv = ".";
            try
            {
                using RegistryKey rk = Registry.LocalMachine.OpenSubKey(bizTalkAdminKey, false);
                srv = rk.GetValue("MgmtDBServer").ToString();
                rk.Close();
            }
            catch { }
            return srv;
        }

        public static string GetCurrentBizTalkMgmtDb()
        {
            string db = "BizTalkMgmtDb";
            try
            {
                using RegistryKey rk = Registry.LocalMachine.OpenSubKey(bizTalkAdminKey, false);
                db = rk.GetValue("MgmtDBName").ToString();
                rk.Close();
            }
            catch { }
            return db;
        }


        private static string bizTalkAdminKey = @"Software\Microsoft\BizTalk Server\3.0\Administration";

    }
}
