/*
 * Holds one shared, lazily created set of process-wide values: the assembly version, fixed
 * settings, and mutable fields that other code fills in and reads back.
 */
using System;
using System.Reflection;

namespace iQSAsst
{
    /// <summary>
    /// 系统信息（单例）：程序版本、加密种子、平台地址，以及登录后由服务端返回的企业和 IRDex 参数
    /// </summary>
    public class SystemInfo
    {
        static private SystemInfo instance = null;

        /// <summary>
        /// Read from the running assembly once, when the single instance is constructed.
        /// </summary>
        public string SoftVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public string SEEDKEY = "iQSAsst";
        public string iQSVersion = "";
        public string HOME_PAGE = "http://ismp.declaration.example/ismp";
        public string EnterpriseID = "";
        public string SendType = "";
        public string iRdexIp = "";
        public string iRdexName = "";
        public string iRdexPort = "";
        public string iRdexSendUID = "";
        public string iRdexSendPWD = "";
        public string iRdexRecvUID = "";
        public string EntCode = "";
        public string UserCode = "";
        public string PassWD = "";
        public string RegisterNo = "";

        /// <summary>
        /// Private so that getInstance is the only way to obtain the object.
        /// </summary>
        private SystemInfo()
        {
        }

        //取得实例
        static public SystemInfo getInstance()
        {
            if (instance == null)
            {
                // 先保存实例再读版本号：读取出错时 Logger 也会取实例
                instance = new SystemInfo();
                // iQSVersion is read only on the first call; later calls return the same object
                // without reading it again.
                instance.iQSVersion = ClsDBConfig.getiQSVersion();
            }
            return instance;
        }
    }
}
