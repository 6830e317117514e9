using Microsoft.Win32;

namespace ZalsaVel.BizTalk
{
    static class BizTalkUtils
    {
        public static string GetCurrentBizTalkSqlServer()
        {
            // Any failure, including a missing key or value, falls back to the local default
            // server.
            string srv = ".";
            try
            {
                // Opened writable though only read, so a caller without write access to HKLM gets
                // the default.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(bizTalkAdminKey, true);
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
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(bizTalkAdminKey, true);
                db = rk.GetValue("MgmtDBName").ToString();
                rk.Close();
            }
            catch { }
            return db;
        }


        private static string bizTalkAdminKey = @"Software\Microsoft\BizTalk Server\3.0\Administration";

    }
}
