/*
 * Wraps an IRDex messaging client in a single shared instance. connect builds a Connection and an
 * auto-acknowledging Session, hooks logging handlers for connection events, notifications and
 * incoming messages, and creates the BizRelation that SetTradePartner later submits. send builds
 * an XML message with fixed header fields and sends it synchronously, recv polls once for an XML
 * message, and Stop ends the current connection. Every other public call uses the conn, sess and
 * brset fields that connect sets, and all diagnostic output goes through DisplayInfo to
 * Logger.info.
 */
using System;
using System.IO;
using System.Xml;
using Ninetowns.Irdex.Client;
using System.Windows.Forms;
using Ninetowns.Bedrock;


namespace iQSAsst
{
    /// <summary>
    /// 国家IRDex签名服务代理
    /// </summary>
    public class IrDexProxy
    {
        //代理类实例
        static private IrDexProxy instance = null;

        //构造函数
        private IrDexProxy()
        {
        }

        //取得实例
        static public IrDexProxy GetInstance()
        {
            // The instance is created on the first call and the same object is returned
            // afterwards.
            if (instance == null)
            {
                instance = new IrDexProxy();
            }
            return instance;
        }

        //建立连接(国家存储服务器IP，端口，国家自己的ID，KEY文件密码，KEY序列号)
        private Connection conn=null;
        /// <summary>
        /// conn, sess and brset are assigned in connect and replaced by each later connect; britem
        /// holds the last item added by SetTradePartner.
        /// </summary>
        private Session sess=null;
        private BizRelation brset=null;
        private BRItem britem=null;

        /// <summary>
        /// The conn_ handlers only log; none of them changes state or retries.
        /// </summary>
        private void conn_OnAuthError(object sender, string text)
        {
            DisplayInfo("conn_OnAuthError");
        }

        private void conn_OnSocketError(object sender, Exception ex)
        {
            DisplayInfo("conn_OnSocketError" + ex.Message + "\r\n" + ex.StackTrace);
        }

        private void conn_OnConnected(object sender)
        {
            // This reads the conn field, so it reports the host of the connection that is current
            // when the event fires.
            DisplayInfo("conn_OnConnected " + conn.ServerHost);
        }

        private void conn_OnDisconnect(object sender)
        {
            DisplayInfo("conn_OnDisconnect");
        }

        private void conn_OnReadText(object sender, string txt)
        {
            DisplayInfo("conn_OnReadText " + txt);
        }

        private void conn_OnWriteText(object sender, string txt)
        {
            DisplayInfo("conn_OnWriteText " + txt);
        }

        private void nr_OnPresence(object sender, Notification notify)
        {
            Presence presence = notify as Presence;
            // Reason is trimmed and lower-cased, so " Online " matches "online"; reasons other
            // than online and offline are ignored.
            if (presence != null && presence.Reason != null)
            {
                if (presence.Reason.Trim().ToLower().Equals("online"))
                {
                    DisplayInfo("nr_OnPresence online.");
                }
                if (presence.Reason.Trim().ToLower().Equals("offline"))
                {
                    DisplayInfo("nr_OnPresence offline.");
                }
            }
        }

        private void nr_OnReceipt(object sender, Notification notify)
        {
            Receipt receipt = notify as Receipt;
            if (receipt == null) return;
            // Type true logs the receipt text, false logs the error text; both log the server
            // reference Svrf.
            if (receipt.Type)
            {
                DisplayInfo("\r\n\n" + DateTime.Now + " 收到" + receipt.From + " 的回执：\n" + receipt.receipt);
                DisplayInfo("\nsvrf=" + receipt.Svrf);
            }
            else
            {
                DisplayInfo("\r\n\n" + DateTime.Now + " 收到" + receipt.From + " 的回执：\n" + receipt.error);
                DisplayInfo("\nsvrf=" + receipt.Svrf);
            }
        }

        //收消息
        private bool rc_OnMessage(object sender, Ninetowns.Irdex.Client.Message msg)
        {
            // The three casts are tested independently, and each one that matches produces its own
            // output.
            TextMessage textmsg = msg as TextMessage;
            if (textmsg != null)
            {
                DisplayInfo(textmsg.GetText());
            }
            XMLMessage xmlmsg = msg as XMLMessage;
            if (xmlmsg != null)
            {
                XmlNode node = xmlmsg.GetXML();
                DisplayInfo(node.OuterXml);
            }
            BinaryMessage bmsg = msg as BinaryMessage;
            if (bmsg != null)
            {
                // Path.GetFileName drops any directory part of the message ID, so "in/a/doc.bin"
                // is saved as "doc.bin" in the working directory; names that are empty, "." or
                // ".." are rejected and logged instead.
                string fileName = Path.GetFileName(msg.ID);
                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                {
                    DisplayInfo("消息文件名无效：" + msg.ID);
                }
                else
                {
                    // File.Create replaces an existing file of the same name.
                    FileStream filestr = File.Create(fileName);
                    byte[] bytebuf = null;
                    // GetBinary fills bytebuf and returns the byte count, which limits how much is
                    // written.
                    int nsize = bmsg.GetBinary(ref bytebuf);
                    filestr.Write(bytebuf, 0, nsize);
                    filestr.Close();
                    DisplayInfo("消息已存为文件：" + fileName);
                }
            }

            DisplayInfo("\n---------------------------------------------------------\n");
            // Messages that are not auto-acknowledged trigger a Yes/No prompt, and a receipt is
            // sent through the current session only on Yes.
            if (msg.AcknowledgeMode != AcknowledgeMode.SESSION_AUTO_ACKNOWLEDGE)
            {
                DialogResult result = MessageBox.Show(null, "send receipt?", "message", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    MessageSender msgSender = sess.CreateMessageSender();
                    msgSender.SendReceipt(msg);
                }
            }
            // The handler returns true for every message, whatever its type.
            return true;
        }

        /// <summary>
        /// Fills the same fixed header fields as send but with a fixed recipient; it returns false
        /// only when building that Uid throws.
        /// </summary>
        private bool checkMsgProperties(Connection conn, Ninetowns.Irdex.Client.Message msg)
        {
            try
            {
                msg.To = new Uid("test02");
            }
            catch
            {
                return false;
            }

            msg.From = conn.UID;
            msg.Snrf = msg.ID;
            msg.Aprf = "ES3000";
            msg.Editype = "xml";
            msg.Type = "";
            msg.Encode = "base64";
            msg.Version = "1.0";
            msg.Svender = "IRDEX";
            msg.Appext1 = "";
            msg.Appext2 = "";
            msg.Subject = "subject";

            return true;
        }

        //建立连接
        public int connect(string serverIP, string port,string UserID,string pwd,string key)
        {
            // Each call stops the previous connection, then builds a new Connection and Session
            // that replace the previous ones, so send, recv and SetTradePartner always use the
            // most recent connect.
            Stop();
            conn = new Connection();
            conn.ServerName=serverIP;
            conn.UID = new Uid(UserID);
            conn.Password=pwd;
            conn.AutoReconnectionTime = 5;

            sess = conn.CreateSession();
            sess.AcknowledgeMode = AcknowledgeMode.SESSION_AUTO_ACKNOWLEDGE;

            conn.OnReadText += new TextHandler(conn_OnReadText);
            conn.OnWriteText += new TextHandler(conn_OnWriteText);
            conn.OnDisconnect += new ObjectHandler(conn_OnDisconnect);
            conn.OnConnected += new ObjectHandler(conn_OnConnected);
            conn.OnAuthError += new IQErrorHandler(conn_OnAuthError);
            conn.OnSocketError += new ExceptionHandler(conn_OnSocketError);

            MessageReceiver rc = sess.CreateMessageReceiver();
            rc.OnMessage += new MessageListenerHandle(rc_OnMessage);

            NotificationReceiver nr = sess.CreateNotificationReceiver();
            nr.OnPresence += new NotificationListenerHandle(nr_OnPresence);
            nr.OnReceipt += new NotificationListenerHandle(nr_OnReceipt);

            brset = new BizRelation(sess);

            // UID and Password are set again and ServerHost and Port are added after the handlers
            // are wired; conn_OnConnected logs ServerHost.
            conn.UID = new Uid(UserID);
            conn.ServerHost = serverIP;
            conn.Password = pwd;
            // Parse runs outside the try, so a non-numeric port throws FormatException to the
            // caller before any connection attempt.
            conn.Port = Int32.Parse(port);
            conn.KeySN = key;

            DisplayInfo("正在连接");
            int nRet = -1;
            try
            {
                // SynStart returns 0 when connected; any other value is logged as an
                // authentication timeout and returned unchanged.
                nRet = conn.SynStart();

                if (nRet == 0)
                {
                    DisplayInfo(conn.UID + " 已连接到 " + conn.ServerHost);
                }
                else
                {
                    DisplayInfo(conn.UID + "____认证超时");
                }
            }
            catch (Exception e)
            {
                DisplayInfo(e.Message);

            }
            // Returns -1 when SynStart threw, otherwise its own result.
            return nRet;
        }

        //发消息
        public int send(string partner, string subject, string xmlstr)
        {
            // Returns -1 with no live connection and -2 for null XML, before any message is built.
            if (conn == null || !conn.isConnected())
            {
                DisplayInfo("\r\n\n没有和服务器建立可用的连接");
                return -1;
            }
            if (xmlstr == null)
            {
                return -2;
            }

            //内容整理
            Ninetowns.Irdex.Client.MessageSender sender = new MessageSender(sess);
            Ninetowns.Irdex.Client.Message msg = sess.CreateXMLMessage();

            XmlDocument doc = new XmlDocument();
            // With XmlResolver null, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            // LoadXml is outside the try, so malformed XML throws XmlException to the caller; only
            // a failure in SetXML is caught and logged.
            doc.LoadXml(xmlstr);
            try
            {
                ((XMLMessage)msg).SetXML(doc);
            }
            catch
            {
                DisplayInfo("发送内容类型错误");
            }

            msg.To = new Uid(partner);
            msg.From = conn.UID;
            // The sender reference is set to the message's own ID.
            msg.Snrf = msg.ID;
            msg.Aprf = "ES3000";
            msg.Editype = "xml";
            msg.Type = "";
            msg.Encode = "base64";
            msg.Version = "1.0";
            msg.Svender = "IRDEX";
            msg.Appext1 = "";
            msg.Appext2 = "";
            msg.Subject = subject;
            msg.AcknowledgeMode = AcknowledgeMode.SESSION_AUTO_ACKNOWLEDGE;
            bool is_persistent = false;//是否在做持久化传送，目前代码中未使用
            if (is_persistent)
            {
                msg.DeliveryMode = 1;
            }
            else
            {
                msg.DeliveryMode = 2;
            }
            bool issyn = true;
            if (issyn)
            {
                syn_SendCmd_Send(sender, msg);
            }
            else
            {
                asyn_SendCmd_Send(sender, msg);
            }

            // Returns 0 whenever the message was handed to the send step, even if Send then threw,
            // because that exception is caught and only logged.
            return 0;
        }

        private void syn_SendCmd_Send(MessageSender sender, Ninetowns.Irdex.Client.Message msg)
        {
            try
            {
                string svrf;
                // Send returns the server reference string, which is logged.
                svrf = sender.Send(msg);
                DisplayInfo("\r\n\n正确同步发送：SVRF=" + svrf);
            }
            catch (Exception e)
            {
                DisplayInfo("\r\n消息发送错误：" + e.Message);
            }
        }

        private void asyn_SendCmd_Send(MessageSender sender, Ninetowns.Irdex.Client.Message msg)
        {
            DisplayInfo("None asyn send function");
        }

        private void DisplayInfo(string info)
        {
            Logger.info("IrDexProxy: " + info);
        }

        //收消息（同步）
        public string recv()
        {
            // A new receiver is created on each call, and it waits once with a limit of 1000; recv
            // needs a prior connect because sess is used directly.
            MessageReceiver receiver = sess.CreateMessageReceiver();
            Ninetowns.Irdex.Client.Message msg = receiver.Receive(1000);
            if (msg != null)
            {
                DisplayInfo("接收成功" + msg.From.User);
                XMLMessage xmlmsg = msg as XMLMessage;
                if (xmlmsg == null)
                {
                    // A non-XML message and no message both return "", so the caller cannot tell
                    // them apart.
                    return "";      // 不是 XML 消息
                }
                string xml = xmlmsg.GetXML().OuterXml;
                return xml;
            }
            DisplayInfo("无消息");
            return "";
        }

        //设置贸易关系
        public int SetTradePartner(string partnerUID, string partnername, string ARPF, string mode)
        {
            // Result codes: 0 success, -1 server error, -3 no result or an unhandled result type,
            // -4 invalid partner UID, -5 query exception.
            int nRet = -3;
            britem = null;
            // brset is the object created in connect, so connect must have run; items are added to
            // that same object on every call until the next connect.
            britem = brset.AddItem();
            try
            {
                britem.TradePartner = new Uid(partnerUID);
            }
            catch (Exception e)
            {
                DisplayInfo(e.Message + "\r\n" + e.StackTrace);
                nRet = -4;
                return nRet;
            }
            britem.TradePartnerName = partnername;
            BRAprf braprf = britem.AddItem();
            braprf.Aprf = ARPF;
            // Only "from" and "to" are matched exactly and case-sensitively; any other string,
            // including "From", selects BIZ_FROM_TO. A null mode throws here.
            if (mode.Equals("from"))
            {
                braprf.BizMode = BizMode.BIZ_FROM;
            }
            else if (mode.Equals("to"))
            {
                braprf.BizMode = BizMode.BIZ_TO;
            }
            else
            {
                braprf.BizMode = BizMode.BIZ_FROM_TO;
                mode = "both";
            }

            BizRelation result = new BizRelation(sess);
            brset.type = QueryType.SET_VALUE;
            QuerySet querySet = sess.CreateQuerySet();
            try
            {
                // Submits the whole relation set as a SET_VALUE query with a limit of 10000.
                result = (BizRelation)querySet.Query(brset, QueryType.SET_VALUE, 10000);
            }
            catch (Exception e)
            {
                DisplayInfo(e.Message + "\r\n" + e.StackTrace);
                nRet = -5;
                return nRet;
            }
            if (result == null)
            {
                DisplayInfo("贸易关系设置失败");
                return nRet;
            }
            // Result types other than RESULT and ERROR leave nRet at -3.
            switch (result.type)
            {
                case QueryType.RESULT:
                    nRet = 0;
                    DisplayInfo("贸易关系设置成功");
                    break;
                case QueryType.ERROR:
                    nRet = -1;
                    DisplayInfo("贸易关系设置失败");
                    break;
            }
            return nRet;
        }

        public void Stop()
        {
            // Stop is called only on a live connection; with no connection, or one already down,
            // nothing happens.
            if (conn != null && conn.isConnected())
            {
                conn.Stop();
            }
        }
    }
}
