/*
 * Builds the WebProxy that web service calls go through, using the proxy entries in the
 * application settings. UseWebProxy stores a fresh proxy in the shared static myProxy only when
 * proxy use is on. When it is off, myProxy keeps whatever it held before.
 */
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
            // This is an exact, case-sensitive match. The check box saves bool.ToString output
            // ("True" or "False"), so anything else, including an empty entry, means no proxy.
            if (!setting.ReadAppSetting("WSProxyUsed").Equals("True"))
            {
                return false;
            }
            myProxy = CreateProxy(setting.ReadAppSetting("WSProxyHost"), setting.ReadAppSetting("WSProxyPort"),
                setting.ReadAppSetting("WSProxyUser"), setting.ReadAppSetting("WSProxyPass"), setting.ReadAppSetting("WSProxyDomain"));
            return true;
        }

        //生成代理服务器：给出用户名时才附加身份凭据，域名非空时一并传入
        public static WebProxy CreateProxy(string host, string port, string user, string pass, string domain)
        {
            WebProxy proxy = new WebProxy(host, commFunction.intParse(port, 80));
            // An empty user name skips credentials entirely, so a password or domain given without
            // a user is ignored.
            if (user.Length > 0)
            {
                if (domain.Length > 0)
                {
                    proxy.Credentials = new NetworkCredential(user, pass, domain);
                }
                else
                {
                    proxy.Credentials = new NetworkCredential(user, pass);
                }
            }
            return proxy;
        }
    }
}
