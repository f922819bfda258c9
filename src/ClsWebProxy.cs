using System.Net;

namespace iQSAsst
{
    /// <summary>
    /// 按 iQSAsst.config 中的代理设置生成访问 Web 服务的代理服务器
    /// </summary>
    public class ClsWebProxy
    {
        public static WebProxy myProxy = null;

        //WSProxyUsed 为 "True" 时生成 myProxy 并返回 true
        public static bool UseWebProxy()
        {
            ClsAppSetting setting = new ClsAppSetting();
            if (!setting.ReadAppSetting("WSProxyUsed").Equals("True"))
            {
                return false;
            }
            string user = setting.ReadAppSetting("WSProxyUser");
            string domain = setting.ReadAppSetting("WSProxyDomain");
            myProxy = new WebProxy(setting.ReadAppSetting("WSProxyHost"), commFunction.intParse(setting.ReadAppSetting("WSProxyPort"), 80));
            if (user.Length > 0)
            {
                if (domain.Length > 0)
                {
                    myProxy.Credentials = new NetworkCredential(user, setting.ReadAppSetting("WSProxyPass"), domain);
                }
                else
                {
                    myProxy.Credentials = new NetworkCredential(user, setting.ReadAppSetting("WSProxyPass"));
                }
            }
            return true;
        }
    }
}
