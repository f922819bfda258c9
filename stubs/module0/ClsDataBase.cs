// 替代程序集（stand-in）：申报系统的 COM 组件 module0.DataImpExp.dll 的替代品，只含 ClsDBConfig 调用的
// ClsDataBase.GetConnectString。它返回注册表 HKLM\SOFTWARE\Telnoto Corp.\iDecl 的 InstallDir 下
// 该模块 database.mdb 的 Jet 连接串。
using Microsoft.Win32;

namespace module0
{
    public class ClsDataBase
    {
        public static string GetConnectString(string module)
        {
            string installDir = "";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Telnoto Corp.\\iDecl"))
            {
                if (key != null)
                {
                    installDir = (string)key.GetValue("InstallDir", "");
                }
            }
            return "PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE=" + installDir.TrimEnd('\\') + "\\" + module
                + "\\database.mdb;Jet OLEDB:Database Password=;";
        }
    }
}
