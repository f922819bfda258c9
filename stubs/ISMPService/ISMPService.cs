// 替代品（stand-in）：ISMP 申报平台 Web 服务及其后面的 IRDex 交换服务器的小型替代品。
// 用法：mono ISMPService.exe 端口 [--send-type W|I] [--irdex-host 主机] [--irdex-port 端口] [--irdex-name 域名]
//       [--irdex-recv 平台接收UID]
// 它在本机“端口”上用 HttpListener（前缀 http://+:端口/）回答 SOAP RPC 调用；程序经自己的代理设置
// （WSProxyUsed/Host/Port）把请求发到这里。数据只保存在内存中。
//
// 各操作的参数和返回（数组参数按下标列出）：
//   registerUser([企业代码, 企业名称, 用户名, 密码, 硬件信息, 软件版本]) -> "0" 成功，否则为原因
//   changePassword([企业代码, 用户名, 原密码, 新密码]) -> "0" 成功，否则为原因
//   verifyLogUser([任务, 企业代码, 用户名, 密码, 硬件信息, 软件版本])
//       -> ["0", "EnterpriseID|SendType|iRdexIp|iRdexName|iRdexPort|iRdexSendUID|iRdexSendPWD|iRdexRecvUID|公告"]
//       或 ["1", 原因]；EnterpriseID 即企业代码，SendType 为 W（Web 服务）或其他（IRDex）
//   searchZcEntInfo([企业代码, 用户名, 密码], 发送企业ID) -> ["企业代码|企业名称", ...]，为其他已注册企业
//   receiveXml([企业代码, 用户名, 密码], [ClsiQS.OutputXMLString 生成的 XML])
//       -> ["0", 说明] 或 ["1", 原因]；每个 BULK_LIST 成为接收企业（RECEIVER_CODE）的一个传输文件
//   searchTransFile([企业ID, "0000" 未下载 | "1000" 已下载, 组批号前缀])
//       -> ["生产企业名称|组批号|发送企业名称|流水号", ...]
//   downTransFile([流水号]) -> ["确认号|DES密钥|DES向量|TORRALIX_BULK XML"]，数量和重量用该密钥 DES 加密
//   account([确认号]) -> "0" 确认下载成功，否则为原因
//   testcommunicate(参数) -> 原样返回参数
// IRDex 端口（默认为 端口+1）使用 stubs/iRdexClient 的文本协议：登录用 verifyLogUser 发给企业的
// UID（企业代码@域名）和密码；发往平台接收 UID（默认 ismp@域名）的 XML 消息按 receiveXml 处理，
// 发往其他 UID 的消息等候该 UID 的 RECV。
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace ISMPService
{
    /// <summary>
    /// Start opens an HttpListener and a TcpListener, served on background threads. HandleSoap
    /// takes the first Body element as the call, resolves href references into strings or string
    /// arrays, runs Dispatch under lock (this) and wraps the result in an encoded response, or in a
    /// Fault on any exception. TCP sessions take the same lock, so the tables, Files and queues
    /// change under one caller at a time. Accept serves receiveXml and a SEND to RecvUser: each
    /// BULK_LIST becomes a TransFile numbered Files.Count + 1 in eight digits (first "00000001"),
    /// its quantities and weights DES-encrypted under a random eight-character key and IV.
    /// </summary>
    public class TransFile
    {
        public string FlowNo;
        public string ConfirmId;
        public string Receiver;
        public string BatchId;
        public string Producer;
        public string Sender;
        public string DESKey;
        public string DESIv;
        public string Xml;
        public bool Confirmed;
    }

    public class IsmpServer
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string ResponseNs = "http://203.0.113.10/ismp/services/ISMPService";
        public string RecvUser = "ismp";

        public string SendType = "W";
        public string IrdexHost = "localhost";
        public string IrdexName = "irdex";
        public int IrdexPort;

        // 企业代码 -> 名称；企业代码 + "/" + 用户名 -> 密码；企业代码 -> IRDex 密码
        public readonly Hashtable Enterprises = new Hashtable();
        public readonly Hashtable Users = new Hashtable();
        public readonly Hashtable IrdexPasswords = new Hashtable();
        public readonly ArrayList Files = new ArrayList();
        // 企业代码 -> 等候的 IRDex 消息（string[] {id, 发方, 主题, xml}）
        readonly Hashtable queues = new Hashtable();
        readonly Random random = new Random();
        HttpListener http;
        TcpListener irdex;

        public static void Main(string[] args)
        {
            IsmpServer server = new IsmpServer();
            int port = int.Parse(args[0]);
            server.IrdexPort = port + 1;
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--send-type") server.SendType = args[i + 1];
                if (args[i] == "--irdex-host") server.IrdexHost = args[i + 1];
                if (args[i] == "--irdex-port") server.IrdexPort = int.Parse(args[i + 1]);
                if (args[i] == "--irdex-name") server.IrdexName = args[i + 1];
                if (args[i] == "--irdex-recv") server.RecvUser = args[i + 1];
            }
            server.Start(port);
            Console.WriteLine("ISMP 服务替代品在端口 " + port + " 监听，IRDex 端口 " + server.IrdexPort);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            http = new HttpListener();
            http.Prefixes.Add("http://+:" + port + "/");
            http.Start();
            irdex = new TcpListener(IPAddress.Any, IrdexPort);
            irdex.Start();
            new Thread(HttpLoop) { IsBackground = true }.Start();
            new Thread(IrdexLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            http.Close();
            irdex.Stop();
        }

        void HttpLoop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = http.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(HandleSoap, ctx);
            }
        }

        void HandleSoap(object state)
        {
            HttpListenerContext ctx = (HttpListenerContext)state;
            string reply;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                XmlElement body = (XmlElement)doc.GetElementsByTagName("Body", SoapNs)[0];
                XmlElement call = FirstElement(body);
                ArrayList args = new ArrayList();
                foreach (XmlNode node in call.ChildNodes)
                {
                    if (node is XmlElement) args.Add(ReadArg(body, (XmlElement)node));
                }
                object result;
                lock (this)
                {
                    result = Dispatch(call.LocalName, args);
                }
                reply = Envelope(call.LocalName, result);
                ctx.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soapenv:Envelope xmlns:soapenv=\"" + SoapNs
                    + "\"><soapenv:Body><soapenv:Fault><faultcode>soapenv:Server</faultcode><faultstring>"
                    + Escape(ex.Message) + "</faultstring></soapenv:Fault></soapenv:Body></soapenv:Envelope>";
                ctx.Response.StatusCode = 500;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        static XmlElement FirstElement(XmlNode parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement) return (XmlElement)node;
            }
            return null;
        }

        // 参数可能是 href="#idN" 引用 Body 中的 soapenc:Array；数组取其各子元素的文本
        static object ReadArg(XmlElement body, XmlElement arg)
        {
            string href = arg.GetAttribute("href");
            if (href.StartsWith("#"))
            {
                foreach (XmlNode node in body.ChildNodes)
                {
                    if (node is XmlElement && ((XmlElement)node).GetAttribute("id") == href.Substring(1))
                    {
                        arg = (XmlElement)node;
                    }
                }
            }
            if (FirstElement(arg) == null && arg.GetAttribute("arrayType", "http://schemas.xmlsoap.org/soap/encoding/") == "")
            {
                return arg.InnerText;
            }
            ArrayList items = new ArrayList();
            foreach (XmlNode node in arg.ChildNodes)
            {
                if (node is XmlElement) items.Add(node.InnerText);
            }
            return (string[])items.ToArray(typeof(string));
        }

        static string Escape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }

        static string Envelope(string op, object result)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append("<soapenv:Envelope xmlns:soapenv=\"" + SoapNs + "\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
            sb.Append(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\">");
            sb.Append("<soapenv:Body soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">");
            sb.Append("<ns1:" + op + "Response xmlns:ns1=\"" + ResponseNs + "\">");
            string[] list = result as string[];
            if (list != null)
            {
                sb.Append("<" + op + "Return xsi:type=\"soapenc:Array\" soapenc:arrayType=\"xsd:string[" + list.Length + "]\">");
                foreach (string item in list)
                {
                    sb.Append("<item xsi:type=\"xsd:string\">" + Escape(item) + "</item>");
                }
            }
            else
            {
                sb.Append("<" + op + "Return xsi:type=\"xsd:string\">" + Escape((string)result));
            }
            sb.Append("</" + op + "Return></ns1:" + op + "Response></soapenv:Body></soapenv:Envelope>");
            return sb.ToString();
        }

        static string Arg(string[] args, int index)
        {
            return args != null && index < args.Length && args[index] != null ? args[index].Trim() : "";
        }

        bool SignedIn(string[] login)
        {
            string password = (string)Users[Arg(login, 0) + "/" + Arg(login, 1)];
            return password != null && password == Arg(login, 2);
        }

        object Dispatch(string op, ArrayList args)
        {
            string[] a = args.Count > 0 ? args[0] as string[] : null;
            switch (op)
            {
                case "registerUser":
                    return Register(a);
                case "changePassword":
                    if (!SignedIn(a)) return "用户名或原密码错误！";
                    if (Arg(a, 3).Length < 1) return "新密码不能为空！";
                    Users[Arg(a, 0) + "/" + Arg(a, 1)] = Arg(a, 3);
                    return "0";
                case "verifyLogUser":
                    return VerifyLogUser(a);
                case "searchZcEntInfo":
                    return SearchZcEntInfo(a, (string)args[1]);
                case "receiveXml":
                    if (!SignedIn(a)) return new string[] { "1", "用户未登录或密码错误！" };
                    string error = Accept(Arg(a, 0), Arg((string[])args[1], 0));
                    return error == null ? new string[] { "0", "组批信息已接收" } : new string[] { "1", error };
                case "searchTransFile":
                    return SearchTransFile(a);
                case "downTransFile":
                    return DownTransFile(a);
                case "account":
                    foreach (TransFile file in Files)
                    {
                        if (file.ConfirmId == Arg(a, 0))
                        {
                            file.Confirmed = true;
                            return "0";
                        }
                    }
                    return "确认号不存在！";
                case "testcommunicate":
                    return a;
            }
            throw new Exception("未知操作：" + op);
        }

        string Register(string[] a)
        {
            string entCode = Arg(a, 0);
            string user = Arg(a, 2);
            if (entCode.Length < 1 || Arg(a, 1).Length < 1 || user.Length < 1 || Arg(a, 3).Length < 1)
            {
                return "企业代码、企业名称、用户名和密码都不能为空！";
            }
            if (Users.ContainsKey(entCode + "/" + user))
            {
                return "用户 " + user + " 已经注册！";
            }
            if (!Enterprises.ContainsKey(entCode))
            {
                Enterprises[entCode] = Arg(a, 1);
                IrdexPasswords[entCode] = RandomText(8);
            }
            Users[entCode + "/" + user] = Arg(a, 3);
            return "0";
        }

        string[] VerifyLogUser(string[] a)
        {
            string entCode = Arg(a, 1);
            if (!SignedIn(new string[] { entCode, Arg(a, 2), Arg(a, 3) }))
            {
                return new string[] { "1", "用户名或密码错误！" };
            }
            return new string[] { "0", string.Join("|", new string[] {
                entCode, SendType, IrdexHost, IrdexName, IrdexPort.ToString(),
                entCode, (string)IrdexPasswords[entCode], RecvUser, "" }) };
        }

        string[] SearchZcEntInfo(string[] login, string entId)
        {
            ArrayList rows = new ArrayList();
            if (SignedIn(login))
            {
                foreach (DictionaryEntry ent in Enterprises)
                {
                    if (!ent.Key.Equals(entId)) rows.Add(ent.Key + "|" + ent.Value);
                }
            }
            return (string[])rows.ToArray(typeof(string));
        }

        /// <summary>把发送企业的组批报文拆成接收企业的传输文件；返回 null 为成功，否则为原因。</summary>
        public string Accept(string sender, string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException ex)
            {
                return "报文格式错误：" + ex.Message;
            }
            string receiver = Text(doc.DocumentElement, "RECEIVER_CODE");
            if (!Enterprises.ContainsKey(receiver))
            {
                return "接收企业 " + receiver + " 不存在！";
            }
            XmlNodeList lists = doc.GetElementsByTagName("BULK_LIST");
            if (lists.Count < 1)
            {
                return "报文中没有组批信息！";
            }
            foreach (XmlElement list in lists)
            {
                TransFile file = new TransFile();
                file.FlowNo = (Files.Count + 1).ToString("D8");
                file.ConfirmId = "C" + file.FlowNo;
                file.Receiver = receiver;
                file.BatchId = Text(list, "BULK_NO");
                file.Producer = Text(list, "PRODUCER_NAME");
                file.Sender = (string)Enterprises[sender];
                file.DESKey = RandomText(8);
                file.DESIv = RandomText(8);
                XmlElement bulk = (XmlElement)list.GetElementsByTagName("TORRALIX_BULK")[0];
                foreach (string name in new string[] { "QUANTITY", "WEIGHT", "STD_QUANTITY", "STD_WEIGHT" })
                {
                    foreach (XmlElement value in bulk.GetElementsByTagName(name))
                    {
                        value.InnerText = DesEncrypt(file.DESKey, file.DESIv, value.InnerText);
                    }
                }
                file.Xml = bulk.OuterXml;
                Files.Add(file);
            }
            return null;
        }

        static string Text(XmlElement parent, string name)
        {
            XmlNodeList list = parent.GetElementsByTagName(name);
            return list.Count > 0 ? list[0].InnerText.Trim() : "";
        }

        string RandomText(int length)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            char[] text = new char[length];
            for (int i = 0; i < length; i++) text[i] = chars[random.Next(chars.Length)];
            return new string(text);
        }

        static string DesEncrypt(string key, string iv, string data)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] input = Encoding.UTF8.GetBytes(data);
            byte[] output = des.CreateEncryptor(Encoding.ASCII.GetBytes(key), Encoding.ASCII.GetBytes(iv))
                .TransformFinalBlock(input, 0, input.Length);
            return Convert.ToBase64String(output);
        }

        string[] SearchTransFile(string[] a)
        {
            ArrayList rows = new ArrayList();
            foreach (TransFile file in Files)
            {
                if (file.Receiver == Arg(a, 0) && file.Confirmed == (Arg(a, 1) == "1000")
                    && file.BatchId.StartsWith(Arg(a, 2)))
                {
                    rows.Add(file.Producer + "|" + file.BatchId + "|" + file.Sender + "|" + file.FlowNo);
                }
            }
            return (string[])rows.ToArray(typeof(string));
        }

        string[] DownTransFile(string[] a)
        {
            foreach (TransFile file in Files)
            {
                if (file.FlowNo == Arg(a, 0))
                {
                    return new string[] { file.ConfirmId + "|" + file.DESKey + "|" + file.DESIv + "|" + file.Xml };
                }
            }
            return new string[0];
        }

        void IrdexLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = irdex.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(IrdexSession) { IsBackground = true }.Start(client);
            }
        }

        static string UserOf(string uid)
        {
            return uid.Split('@')[0];
        }

        void IrdexSession(object state)
        {
            TcpClient client = (TcpClient)state;
            StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
            StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false));
            string user = null;
            string line;
            try
            {
                while ((line = reader.ReadLine()) != null)
                {
                    string[] parts = line.Split(' ');
                    for (int i = 1; i < parts.Length; i++)
                    {
                        parts[i] = Encoding.UTF8.GetString(Convert.FromBase64String(parts[i]));
                    }
                    if (parts[0] == "QUIT")
                    {
                        writer.WriteLine("OK");
                        writer.Flush();
                        break;
                    }
                    string[] reply;
                    lock (this)
                    {
                        if (parts[0] == "LOGIN")
                        {
                            string candidate = UserOf(parts[1]);
                            bool ok = Enterprises.ContainsKey(candidate) && parts[2] == (string)IrdexPasswords[candidate];
                            user = ok ? candidate : null;
                            reply = ok ? new string[] { "OK" } : new string[] { "ERR", "认证失败" };
                        }
                        else if (user == null)
                        {
                            reply = new string[] { "ERR", "未登录" };
                        }
                        else
                        {
                            reply = IrdexCommand(user, parts);
                        }
                    }
                    StringBuilder sb = new StringBuilder(reply[0]);
                    for (int i = 1; i < reply.Length; i++)
                    {
                        sb.Append(' ').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(reply[i])));
                    }
                    writer.WriteLine(sb.ToString());
                    writer.Flush();
                }
            }
            catch (Exception)
            {
            }
            client.Close();
        }

        string[] IrdexCommand(string user, string[] parts)
        {
            if (parts[0] == "SEND")
            {
                string to = UserOf(parts[1]);
                string svrf = "S" + RandomText(10);
                if (to == RecvUser)
                {
                    string error = Accept(user, parts[3]);
                    return error == null ? new string[] { "OK", svrf } : new string[] { "ERR", error };
                }
                if (!Enterprises.ContainsKey(to))
                {
                    return new string[] { "ERR", "接收方 " + parts[1] + " 不存在" };
                }
                if (queues[to] == null) queues[to] = new Queue();
                ((Queue)queues[to]).Enqueue(new string[] { svrf, user + "@" + IrdexName, parts[2], parts[3] });
                return new string[] { "OK", svrf };
            }
            if (parts[0] == "RECV")
            {
                Queue queue = (Queue)queues[user];
                if (queue == null || queue.Count < 1) return new string[] { "NONE" };
                string[] msg = (string[])queue.Dequeue();
                return new string[] { "MSG", msg[0], msg[1], msg[2], msg[3] };
            }
            if (parts[0] == "BR")
            {
                for (int i = 1; i < parts.Length; i++)
                {
                    string partner = UserOf(parts[i]);
                    if (partner != RecvUser && !Enterprises.ContainsKey(partner)) return new string[] { "ERROR" };
                }
                return new string[] { "RESULT" };
            }
            return new string[] { "ERR", "未知命令" };
        }
    }
}
