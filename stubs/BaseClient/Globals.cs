// Stand-ins for the maker's client framework: the user's permission tables (GetBaseData), the shared formats and
// settings (PubString, PubVar, PublicClass), the constants that the fee jobs compare with (Info) and the AES string
// decoder (AES), which decodes nothing.
using System;
using System.Data;
using System.IO;

namespace BaseClient
{
    public static class GetBaseData
    {
        public static DataTable UserCs = new DataTable();
        public static DataTable UserWhs = new DataTable();
        public static DataTable UserPort = new DataTable();
        public static DataTable UserStoretype = new DataTable();
    }

    public static class PubString
    {
        public static string sqlDateYMD = "yyyy-MM-dd";
        public static string sqlDate = "yyyy-MM-dd HH:mm:ss";
        public static string infoini = "Info";
        public static string inisetion10 = "Setion10";
        public static string decimalFormat = "0.00";
    }

    public static class PubVar
    {
        public static string VarStoreBillno = "";
        public static string VarOperationMode = "";
        public static int VarDecimals = 2;
    }

    public static class PublicClass
    {
        /// <summary>The export folder from the settings file, ending in a separator.</summary>
        public static string GetDefaultDir()
        {
            string dir = BaseOp.ReadIniData("Path", "DefaultDir", "");
            return dir == "" ? "" : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
        }
    }
}

namespace BaseClient.Data.BaseAccess.CallService
{
    public static class Info
    {
        public const string y = "Y";
        public const string n = "N";
        public const string s_False = "0";
        public const string s_Retail = "Retail";
        public const string s_Pgtype = "2";
        public const string s_ZTAddNew = "ZTAddNew";
        public const string s_Biilinged = "1";
        public const string s_StoreFillIn = "SELECT COUNT(*) FROM T_OM_STORE WHERE STORE_ID=";
    }
}

namespace BaseClient.Data.DataAccess
{
    // Stand-in for the framework's AES string decoder. The files hide some of their SQL with it; that text is not
    // decoded here, so every call stops with NotSupportedException.
    public static class AES
    {
        public static string AESDecrypt(string text)
        {
            throw new NotSupportedException("AES stand-in: the hidden text is not decoded.");
        }
    }
}
