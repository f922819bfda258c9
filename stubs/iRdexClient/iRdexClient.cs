// 替代程序集（stand-in）：IRDex 客户端库 iRdexClient.dll 的小型替代品，只含 IrDexProxy 调用到的类型和成员。
// 它连接 ISMP 服务替代品（stubs/ISMPService）的 IRDex 端口，按一行一条命令的文本协议工作：
// 命令名后跟 Base64 编码、空格分隔的参数；应答为 OK/ERR/MSG/NONE/RESULT/ERROR 加 Base64 参数。
//   LOGIN uid 密码          -> OK | ERR 原因
//   SEND 收方uid 主题 xml    -> OK svrf | ERR 原因
//   RECV                    -> MSG id 发方uid 主题 xml | NONE
//   BR 贸易伙伴uid ...       -> RESULT | ERROR
//   QUIT
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Ninetowns.Bedrock;

namespace Ninetowns.Bedrock
{
    /// <summary>
    /// Connection.SynStart opens the TCP link, sends LOGIN through Call and, once accepted, hands
    /// messages waiting on the server to OnMessage handlers, with the first such receiver draining
    /// them all. Call Base64-encodes the arguments, writes one line, reads one reply line and
    /// decodes its fields, reading a closed stream as ERR. Senders, receivers and query sets reach
    /// the socket only through their Session's Connection, so they need SynStart first. Receive
    /// repeats RECV, sleeping 100 ms between tries, until a message arrives or the timeout passes;
    /// Fetch turns a MSG reply into an XMLMessage addressed to the logged-in UID.
    /// </summary>
    public delegate void TextHandler(object sender, string text);
    public delegate void ObjectHandler(object sender);
    public delegate void IQErrorHandler(object sender, string text);
    public delegate void ExceptionHandler(object sender, Exception ex);

    /// <summary>用户名[@域名]，只允许字母、数字、点、下划线和连字符。</summary>
    public class Uid
    {
        private readonly string text;

        public Uid(string uid)
        {
            string[] parts = (uid ?? "").Split('@');
            if (parts.Length > 2)
            {
                throw new ArgumentException("UID 格式错误：" + uid);
            }
            foreach (string part in parts)
            {
                if (part.Length < 1)
                {
                    throw new ArgumentException("UID 格式错误：" + uid);
                }
                foreach (char ch in part)
                {
                    if (!char.IsLetterOrDigit(ch) && ch != '.' && ch != '_' && ch != '-')
                    {
                        throw new ArgumentException("UID 格式错误：" + uid);
                    }
                }
            }
            text = uid;
            User = parts[0];
        }

        public string User { get; private set; }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Ninetowns.Irdex.Client
{
    public delegate bool MessageListenerHandle(object sender, Message msg);
    public delegate void NotificationListenerHandle(object sender, Notification notify);

    public enum AcknowledgeMode
    {
        SESSION_AUTO_ACKNOWLEDGE,
        CLIENT_ACKNOWLEDGE
    }

    public enum QueryType
    {
        SET_VALUE,
        RESULT,
        ERROR
    }

    public enum BizMode
    {
        BIZ_FROM,
        BIZ_TO,
        BIZ_FROM_TO
    }

    public class Connection
    {
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;
        private readonly ArrayList sessions = new ArrayList();

        public string ServerName { get; set; }
        public string ServerHost { get; set; }
        public int Port { get; set; }
        public Uid UID { get; set; }
        public string Password { get; set; }
        public string KeySN { get; set; }
        public int AutoReconnectionTime { get; set; }

        public event TextHandler OnReadText;
        public event TextHandler OnWriteText;
        public event ObjectHandler OnConnected;
        public event ObjectHandler OnDisconnect;
        public event IQErrorHandler OnAuthError;
        public event ExceptionHandler OnSocketError;

        public Session CreateSession()
        {
            Session session = new Session(this);
            sessions.Add(session);
            return session;
        }

        /// <summary>连接并登录：0 为成功，1 为认证被拒绝，-1 为无法连接。</summary>
        public int SynStart()
        {
            try
            {
                client = new TcpClient(ServerHost, Port);
                NetworkStream stream = client.GetStream();
                reader = new StreamReader(stream, new UTF8Encoding(false));
                writer = new StreamWriter(stream, new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                client = null;
                if (OnSocketError != null) OnSocketError(this, ex);
                return -1;
            }
            string[] reply = Call("LOGIN", UID.ToString(), Password);
            if (reply[0] != "OK")
            {
                Close();
                if (OnAuthError != null) OnAuthError(this, reply.Length > 1 ? reply[1] : reply[0]);
                return 1;
            }
            if (OnConnected != null) OnConnected(this);
            // 登录时已在等候的消息交给已登记的 OnMessage 处理者
            foreach (Session session in sessions)
            {
                session.DeliverWaiting();
            }
            return 0;
        }

        public bool isConnected()
        {
            return client != null;
        }

        public void Stop()
        {
            Call("QUIT");
            Close();
            if (OnDisconnect != null) OnDisconnect(this);
        }

        private void Close()
        {
            client.Close();
            client = null;
        }

        internal string[] Call(string command, params string[] args)
        {
            StringBuilder line = new StringBuilder(command);
            foreach (string arg in args)
            {
                line.Append(' ').Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(arg ?? "")));
            }
            if (OnWriteText != null) OnWriteText(this, line.ToString());
            writer.WriteLine(line.ToString());
            writer.Flush();
            string answer = reader.ReadLine() ?? "ERR";
            if (OnReadText != null) OnReadText(this, answer);
            string[] reply = answer.Split(' ');
            for (int i = 1; i < reply.Length; i++)
            {
                reply[i] = Encoding.UTF8.GetString(Convert.FromBase64String(reply[i]));
            }
            return reply;
        }
    }

    public class Session
    {
        internal readonly Connection Conn;
        private readonly ArrayList receivers = new ArrayList();

        internal Session(Connection conn)
        {
            Conn = conn;
        }

        public AcknowledgeMode AcknowledgeMode { get; set; }

        public MessageReceiver CreateMessageReceiver()
        {
            MessageReceiver receiver = new MessageReceiver(this);
            receivers.Add(receiver);
            return receiver;
        }

        public NotificationReceiver CreateNotificationReceiver()
        {
            return new NotificationReceiver();
        }

        public MessageSender CreateMessageSender()
        {
            return new MessageSender(this);
        }

        public Message CreateXMLMessage()
        {
            XMLMessage msg = new XMLMessage();
            msg.AcknowledgeMode = AcknowledgeMode;
            return msg;
        }

        public QuerySet CreateQuerySet()
        {
            return new QuerySet(this);
        }

        internal void DeliverWaiting()
        {
            foreach (MessageReceiver receiver in receivers)
            {
                if (!receiver.HasHandler) continue;
                Message msg;
                while ((msg = receiver.Fetch()) != null)
                {
                    receiver.Dispatch(msg);
                }
            }
        }
    }

    public class Message
    {
        public Message()
        {
            ID = Guid.NewGuid().ToString("N");
        }

        public string ID { get; set; }
        public Uid To { get; set; }
        public Uid From { get; set; }
        public string Snrf { get; set; }
        public string Aprf { get; set; }
        public string Editype { get; set; }
        public string Type { get; set; }
        public string Encode { get; set; }
        public string Version { get; set; }
        public string Svender { get; set; }
        public string Appext1 { get; set; }
        public string Appext2 { get; set; }
        public string Subject { get; set; }
        public AcknowledgeMode AcknowledgeMode { get; set; }
        public int DeliveryMode { get; set; }
    }

    public class TextMessage : Message
    {
        private string text = "";

        public string GetText()
        {
            return text;
        }
    }

    public class XMLMessage : Message
    {
        private XmlDocument doc;

        public void SetXML(XmlDocument xml)
        {
            doc = xml;
        }

        public XmlNode GetXML()
        {
            return doc.DocumentElement;
        }
    }

    public class BinaryMessage : Message
    {
        private byte[] data = new byte[0];

        public int GetBinary(ref byte[] buffer)
        {
            buffer = data;
            return data.Length;
        }
    }

    public class MessageSender
    {
        private readonly Session sess;

        public MessageSender(Session sess)
        {
            this.sess = sess;
        }

        /// <summary>同步发送，返回服务器的参考号（SVRF）。</summary>
        public string Send(Message msg)
        {
            string[] reply = sess.Conn.Call("SEND", msg.To.ToString(), msg.Subject, ((XMLMessage)msg).GetXML().OuterXml);
            if (reply[0] != "OK")
            {
                throw new Exception(reply.Length > 1 ? reply[1] : reply[0]);
            }
            return reply[1];
        }

        // 本替代品不转发回执
        public void SendReceipt(Message msg)
        {
        }
    }

    public class MessageReceiver
    {
        private readonly Session sess;

        internal MessageReceiver(Session sess)
        {
            this.sess = sess;
        }

        public event MessageListenerHandle OnMessage;

        internal bool HasHandler
        {
            get { return OnMessage != null; }
        }

        internal void Dispatch(Message msg)
        {
            OnMessage(this, msg);
        }

        /// <summary>在 timeout 毫秒内取登录 UID 的下一条消息，没有则返回 null。</summary>
        public Message Receive(int timeout)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            Message msg = Fetch();
            while (msg == null && DateTime.Now < end)
            {
                Thread.Sleep(100);
                msg = Fetch();
            }
            return msg;
        }

        internal Message Fetch()
        {
            string[] reply = sess.Conn.Call("RECV");
            if (reply[0] != "MSG")
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(reply[4]);
            XMLMessage msg = new XMLMessage();
            msg.ID = reply[1];
            msg.From = new Uid(reply[2]);
            msg.To = sess.Conn.UID;
            msg.Subject = reply[3];
            msg.AcknowledgeMode = sess.AcknowledgeMode;
            msg.SetXML(doc);
            return msg;
        }
    }

    public class Notification
    {
    }

    public class Presence : Notification
    {
        public string Reason { get; set; }
    }

    public class Receipt : Notification
    {
        public bool Type { get; set; }
        public string From { get; set; }
        public string receipt { get; set; }
        public string error { get; set; }
        public string Svrf { get; set; }
    }

    public class NotificationReceiver
    {
        public event NotificationListenerHandle OnPresence;
        public event NotificationListenerHandle OnReceipt;
    }

    public class BRAprf
    {
        public string Aprf { get; set; }
        public BizMode BizMode { get; set; }
    }

    public class BRItem
    {
        internal readonly ArrayList Aprfs = new ArrayList();

        public Uid TradePartner { get; set; }
        public string TradePartnerName { get; set; }

        public BRAprf AddItem()
        {
            BRAprf aprf = new BRAprf();
            Aprfs.Add(aprf);
            return aprf;
        }
    }

    public class BizRelation
    {
        internal readonly ArrayList Items = new ArrayList();
        public QueryType type;

        public BizRelation(Session sess)
        {
        }

        public BRItem AddItem()
        {
            BRItem item = new BRItem();
            Items.Add(item);
            return item;
        }
    }

    public class QuerySet
    {
        private readonly Session sess;

        internal QuerySet(Session sess)
        {
            this.sess = sess;
        }

        /// <summary>把贸易关系发给服务器，返回 type 为 RESULT 或 ERROR 的 BizRelation。</summary>
        public object Query(object query, QueryType type, int timeout)
        {
            ArrayList partners = new ArrayList();
            foreach (BRItem item in ((BizRelation)query).Items)
            {
                partners.Add(item.TradePartner.ToString());
            }
            string[] reply = sess.Conn.Call("BR", (string[])partners.ToArray(typeof(string)));
            BizRelation result = new BizRelation(sess);
            result.type = reply[0] == "RESULT" ? QueryType.RESULT : QueryType.ERROR;
            return result;
        }
    }
}

namespace RDEX.iRdexClient
{
    /// <summary>ClsDBConfig 引用此命名空间，但未使用其中的成员。</summary>
    public class ClientInfo
    {
    }
}
