/*
 * Shared setup for the test classes. It starts a server once on a free loopback port, points the
 * program's proxy settings at it, offers OLE DB helpers for the iqs_test tables, and drives
 * FrmMain screens by control name. State lives in static fields and in the program's own settings
 * and database, which is why parallel test runs are switched off for the assembly. The AutoClose
 * timer fills Messages and closes each message box the program opens, so a click handler that
 * shows one can return and the test reads the text afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using ISMPService;
using iQSAsst.QueryService;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace iQSAsst.Tests
{
    /// <summary>
    /// 测试环境：进程内的 ISMP 服务替代品（程序经自己的代理设置连到它）、MariaDB 测试库 iqs_test，
    /// 以及自动关闭并记下消息框的计时器。
    /// </summary>
    static class TestEnv
    {
        public const string DbConn = "Provider=SQLOLEDB;data source=localhost;database=iqs_test;user id=iqs;password=iqs";
        /// <summary>
        /// Static initializers run in order, and StartServer assigns Port as a side effect; Port
        /// has no initializer of its own that could overwrite it afterwards.
        /// </summary>
        public static readonly IsmpServer Server = StartServer();
        public static int Port;
        /// <summary>
        /// Each AutoClose clears it, so its indexes count from the latest ShowMain or AutoClose.
        /// </summary>
        public static readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Appended to NewEnterprise codes so that two codes made in the same second still differ.
        /// </summary>
        static int counter;

        static IsmpServer StartServer()
        {
            IsmpServer server = new IsmpServer();
            Port = FreePort();
            server.IrdexPort = FreePort();
            server.Start(Port);
            return server;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped at once, so the
            // port is free but nothing listens on it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>把程序的代理设置指向服务替代品</summary>
        public static void UseProxy()
        {
            ClsAppSetting setting = new ClsAppSetting();
            setting.SaveAppSetting("WSProxyUsed", "True");
            setting.SaveAppSetting("WSProxyHost", "localhost");
            setting.SaveAppSetting("WSProxyPort", Port.ToString());
        }

        public static ISMPServiceService Service()
        {
            // The settings are saved before ClsWebProxy.UseWebProxy runs, and the service then
            // uses myProxy, so its calls go to localhost:Port.
            UseProxy();
            ISMPServiceService service = new ISMPServiceService();
            ClsWebProxy.UseWebProxy();
            service.Proxy = ClsWebProxy.myProxy;
            return service;
        }

        /// <summary>注册一个新企业及其用户，返回企业代码</summary>
        public static string NewEnterprise(string name)
        {
            // E plus the time and the counter, e.g. E1430051 at 14:30:05 with counter 1.
            string code = "E" + DateTime.Now.ToString("HHmmss") + (++counter);
            // Each enterprise gets user "user" with password "pass", which the job tests log in
            // with.
            Service().registerUser(new string[] { code, name, "user", "pass", "", "" });
            return code;
        }

        public static void RemoveDatFiles()
        {
            // Removing these files next to the program leaves no saved connection, and the config
            // test then reads "" from getConnectString(0).
            foreach (string file in Directory.GetFiles(Application.StartupPath, "IwgcX*.dat"))
            {
                File.Delete(file);
            }
        }

        static OleDbCommand Command(string sql, object[] values)
        {
            // Each command opens its own connection, which Sql and Rows close through
            // cmd.Connection.
            OleDbConnection conn = new OleDbConnection();
            conn.ConnectionString = DbConn;
            conn.Open();
            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            foreach (object value in values)
            {
                // OLE DB parameters are positional ? marks, so the shared name "p" does not matter
                // but the order of values does.
                cmd.Parameters.AddWithValue("p", value);
            }
            return cmd;
        }

        public static void Sql(string sql, params object[] values)
        {
            OleDbCommand cmd = Command(sql, values);
            cmd.ExecuteNonQuery();
            cmd.Connection.Close();
        }

        public static List<string[]> Rows(string sql, int columns, params object[] values)
        {
            List<string[]> rows = new List<string[]>();
            OleDbCommand cmd = Command(sql, values);
            OleDbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Only the first `columns` columns are read, each turned into a string by
                // commFunction.getDbString.
                string[] row = new string[columns];
                for (int i = 0; i < columns; i++)
                {
                    row[i] = commFunction.getDbString(reader, i);
                }
                rows.Add(row);
            }
            reader.Close();
            cmd.Connection.Close();
            return rows;
        }

        public static string Des(string value)
        {
            // InsertBatch encrypts its detail values with this fixed key and IV.
            return new ClsDES().DESMethod("KEY_HERE", "IV__HERE", value, "ENCRYPT");
        }

        public static void ClearTables()
        {
            foreach (string table in new string[] { "T_Base_Enterprise", "T_Base_Country", "T_Base_EntProduct", "T_P_ProductBatch",
                "T_P_ComposeBatch", "T_P_ComposeBatchDetail", "Ciq_Out_Apl_Bulk_Goods" })
            {
                Sql("DELETE FROM " + table);
            }
            // InsertBatch's product batch refers to country code USA, which searches and XML read
            // back as 美国 and USA.
            Sql("INSERT INTO T_Base_Country VALUES ('USA', '美国')");
        }

        /// <summary>企业 ent 的组批 batchId：一种货物的两条明细（数量 10、毛重 100.5，DES 加密）</summary>
        public static void InsertBatch(string ent, string entName, string batchId, string composeTime)
        {
            // INSERT IGNORE keeps the first enterprise, product and product batch rows when
            // several batches are inserted for one enterprise; the compose batch row uses a plain
            // insert.
            Sql("INSERT IGNORE INTO T_Base_Enterprise VALUES (?, ?, ?)", ent, entName, "R" + ent);
            Sql("INSERT IGNORE INTO T_Base_EntProduct VALUES (?, 'P1', '钢管', '7304100000', '73041000', 'A型', '10mm', '035', '千克', '035', '千克')", ent);
            Sql("INSERT IGNORE INTO T_P_ProductBatch VALUES (?, 'PB1', 'USA')", ent);
            Sql("INSERT INTO T_P_ComposeBatch VALUES (?, ?, ?, 1)", ent, batchId, composeTime);
            for (int i = 0; i < 2; i++)
            {
                // The two later encrypted values are 0 and 50 per row, so the standard weight sums
                // to 50+50=100 alongside quantity 20 and weight 201.
                Sql("INSERT INTO T_P_ComposeBatchDetail VALUES (?, ?, 'PB1', 'P1', '1', '无缝钢管', ?, '007', '个', ?, '035', '千克', ?, ?, 0, '')",
                    ent, batchId, Des("10"), Des("100.5"), Des("0"), Des("50"));
            }
        }

        /// <summary>显示主窗口，并开始自动关闭消息框</summary>
        public static FrmMain ShowMain()
        {
            FrmMain form = new FrmMain();
            Timer timer = AutoClose();
            // The timer lives as long as the form and is disposed with it.
            form.Disposed += delegate { timer.Dispose(); };
            form.Show();
            // Lets the form finish loading and show its first screen before the test looks for
            // controls.
            Application.DoEvents();
            return form;
        }

        /// <summary>每 50 毫秒关闭打开的消息框，并把其文字记入 Messages</summary>
        public static Timer AutoClose()
        {
            Messages.Clear();
            Timer timer = new Timer();
            timer.Interval = 50;
            // MessageBox runs its own message loop, so this tick still fires while a box is open
            // and the click that showed it is blocked.
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms)
                {
                    if (box.GetType().Name == "MessageBoxForm")
                    {
                        // The box is recognised by its form type name, and its text is read from
                        // the private field msgbox_text through reflection.
                        Messages.Add((string)box.GetType().GetField("msgbox_text",
                            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
                        box.Close();
                        // Closing a box changes Application.OpenForms, so the loop stops after one
                        // box and the next box is handled on a later tick.
                        break;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            // Searches all descendants; a missing name throws, because element 0 of an empty array
            // is taken.
            return (T)root.Controls.Find(name, true)[0];
        }

        public static void Click(Control root, string name)
        {
            Find<Button>(root, name).PerformClick();
            // Processes pending messages so the screen the click switched to is in place before
            // the next lookup.
            Application.DoEvents();
        }

        public static Control Screen(FrmMain form)
        {
            // The current screen is taken to be the last control in pictureBox1's collection.
            return form.pictureBox1.Controls[form.pictureBox1.Controls.Count - 1];
        }

        /// <summary>在登录界面选择任务、填写登录信息并确定</summary>
        public static void Login(FrmMain form, int task, string ent, string user, string password)
        {
            // Points the proxy settings at Server before each login, in case a test changed them.
            UseProxy();
            Control login = Screen(form);
            // Task n is chosen by the radio button named radioButton plus n.
            Find<RadioButton>(login, "radioButton" + task).Checked = true;
            Find<TextBox>(login, "tbx_ENT_CODE").Text = ent;
            Find<TextBox>(login, "tbx_USER_CODE").Text = user;
            Find<TextBox>(login, "tbx_PASSWD").Text = password;
            Click(login, "btnOk");
        }
    }
}
