/*
 * Drives FrmMain through its four login tasks and the jobs behind them: login with remembered
 * settings, refusal of empty fields and wrong passwords, registration and password change,
 * database configuration, the proxy dialog, sending a batch over the web service or iRdex, and
 * receiving batches into the local tables. Tests open the main window through TestEnv.ShowMain, or
 * start AutoClose directly for the proxy dialog, so Messages[n] is the n-th message box shown
 * since then. Screens are reached through TestEnv.Screen and filled by control name. Buttons are
 * pressed with Click, so the form's own handlers run. Results are then read from Server, from the
 * stored app settings and from the iqs_test rows.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using ISMPService;
using Xunit;
using static iQSAsst.Tests.TestEnv;

namespace iQSAsst.Tests
{
    /// <summary>各任务经 FrmMain 中的界面完成的作业</summary>
    public class JobTests
    {
        [Fact]
        public void LoginFillsSystemInfoSavesSettingsAndSwitchesToTask()
        {
            // Registers a fresh enterprise on Server with user "user" and password "pass", so the
            // login below can succeed.
            string ent = NewEnterprise("登录企业");
            // Set before the form is built; the later checks of Task, ENT_CODE and the second
            // window's prefilled fields rely on the login being remembered.
            new ClsAppSetting().SaveAppSetting("SaveLogin", "True");
            using (FrmMain form = ShowMain())
            {
                // Task 2 leads to the receive screen, so UCReceive must be the current screen
                // afterwards.
                Login(form, 2, ent, "user", "pass");
                Assert.IsType<UCReceive>(Screen(form));
                // Only the prefix is compared; the session value after "=" is left unchecked.
                Assert.StartsWith("http://ismp.declaration.example/ismp/login.do?iqsasstsession=", (string)form.linkLabel1.Links[0].LinkData);
            }
            // SystemInfo is a single process-wide instance, so the values set during login can
            // still be read after the form is disposed.
            SystemInfo info = SystemInfo.getInstance();
            Assert.Equal(ent, info.EnterpriseID);
            Assert.Equal("W", info.SendType);
            // The sending UID is the enterprise code plus "@irdex", e.g. E1430051 gives
            // E1430051@irdex; the receiving UID is fixed.
            Assert.Equal(ent + "@irdex", info.iRdexSendUID);
            Assert.Equal("ismp@irdex", info.iRdexRecvUID);
            ClsAppSetting setting = new ClsAppSetting();
            Assert.Equal("2", setting.ReadAppSetting("Task"));
            // ENT_CODE is stored RC4-encrypted with SystemInfo.SEEDKEY, so it is decrypted before
            // the comparison.
            Assert.Equal(ent, new RC4().decrypt(setting.ReadAppSetting("ENT_CODE"), info.SEEDKEY));

            // 下次启动时显示保存的任务和登录信息
            using (FrmMain form = ShowMain())
            {
                // A new FrmMain reads the stored Task, so the radio button for task 2 is already
                // checked.
                Assert.True(Find<RadioButton>(Screen(form), "radioButton2").Checked);
                Assert.Equal(ent, Find<TextBox>(Screen(form), "tbx_ENT_CODE").Text);
                Assert.Equal("user", Find<TextBox>(Screen(form), "tbx_USER_CODE").Text);
            }
        }

        [Fact]
        public void LoginRefusesEmptyFieldsAndWrongPasswordButNotConfigTasks()
        {
            string ent = NewEnterprise("登录企业");
            using (FrmMain form = ShowMain())
            {
                // With every field empty, all three prompts arrive in one box joined by CRLF
                // rather than one box per field.
                Login(form, 1, "", "", "");
                Assert.Equal("请输入报检单位注册号或组织机构代码！\r\n请输入登录用户名！\r\n请输入登录密码！", Messages[0]);
                // Messages[1]: the wrong password is refused and the form stays on the login
                // screen.
                Login(form, 1, ent, "user", "wrong");
                Assert.Equal("用户名或密码错误！", Messages[1]);
                Assert.IsType<UCLogin>(Screen(form));
                // Tasks 3 and 4 open their screens with empty fields, so they need no credentials.
                Login(form, 3, "", "", "");
                Assert.IsType<UCRegister>(Screen(form));
                // Cancel goes back to the login screen; the next Login call needs it there to find
                // radioButton4.
                Click(Screen(form), "btnCancel");
                Login(form, 4, "", "", "");
                Assert.IsType<UCConfig>(Screen(form));
            }
        }

        [Fact]
        public void RegisterThenSignInAndChangePassword()
        {
            // The time down to milliseconds, e.g. R143005123, gives each run an enterprise that is
            // not yet registered.
            string ent = "R" + DateTime.Now.ToString("HHmmssfff");
            using (FrmMain form = ShowMain())
            {
                Login(form, 3, "", "", "");
                Control screen = Screen(form);
                Find<TextBox>(screen, "tbxEntCode").Text = ent;
                Find<TextBox>(screen, "tbxEntName").Text = "新注册企业";
                Find<TextBox>(screen, "tbxUserCode").Text = "wang";
                Find<TextBox>(screen, "tbxPassword").Text = "secret";
                Find<TextBox>(screen, "tbxPassword2").Text = "other";
                // The mismatched confirmation is refused before anything reaches the service, so
                // Server.Users gets no "ent/user" key.
                Click(screen, "btnOk");
                Assert.Equal("两次输入的密码不一致！", Messages[0]);
                Assert.False(Server.Users.ContainsKey(ent + "/wang"));

                Find<TextBox>(screen, "tbxPassword2").Text = "secret";
                Click(screen, "btnOk");
                Assert.Equal("用户注册成功！", Messages[1]);
                // A first element of "0" from verifyLogUser means a valid login, which confirms
                // that the account exists on the server.
                Assert.Equal("0", Service().verifyLogUser(new string[] { "1", ent, "wang", "secret", "", "" })[0]);
                // Pressing OK again with the same fields tries a second registration, and it is
                // refused by user name.
                Click(screen, "btnOk");
                Assert.Equal("用户 wang 已经注册！", Messages[2]);

                // Change mode reuses tbxPassword and tbxPassword2 for the new password and reads
                // the current one from tbxOldPassword.
                Find<RadioButton>(screen, "rbChange").Checked = true;
                Find<TextBox>(screen, "tbxOldPassword").Text = "bad";
                Find<TextBox>(screen, "tbxPassword").Text = "newpw";
                Find<TextBox>(screen, "tbxPassword2").Text = "newpw";
                Click(screen, "btnOk");
                Assert.Equal("用户名或原密码错误！", Messages[3]);
                Find<TextBox>(screen, "tbxOldPassword").Text = "secret";
                Click(screen, "btnOk");
                Assert.Equal("用户密码更改成功！", Messages[4]);
            }
            // After the change, the old password no longer logs in and the new one does.
            Assert.NotEqual("0", Service().verifyLogUser(new string[] { "1", ent, "wang", "secret", "", "" })[0]);
            Assert.Equal("0", Service().verifyLogUser(new string[] { "1", ent, "wang", "newpw", "", "" })[0]);
        }

        [Fact]
        public void ConfigTestsAndSavesTheConnectionAndTheProxyBox()
        {
            // With no IwgcX*.dat files there is no saved connection, so getConnectString(0) gives
            // "" until a save succeeds.
            RemoveDatFiles();
            new ClsAppSetting().SaveAppSetting("WSProxyUsed", "False");
            using (FrmMain form = ShowMain())
            {
                Login(form, 4, "", "", "");
                Control screen = Screen(form);
                // Index 0 is stored as ProductionName "iQS", as the check after the form closes
                // shows.
                Find<ComboBox>(screen, "cbxProductionName").SelectedIndex = 0;
                Find<ComboBox>(screen, "cbxConnectType").SelectedIndex = 0;
                Find<TextBox>(screen, "tbxServer").Text = "localhost";
                Find<TextBox>(screen, "tbxDatabase").Text = "iqs_test";
                Find<TextBox>(screen, "tbxUser").Text = "iqs";
                Find<TextBox>(screen, "tbxPassword").Text = "wrong";
                Click(screen, "btnSave");
                Assert.Equal("无法连接数据库，请检查配置参数！", Messages[0]);
                // A failed connection test stores nothing, and slot 0 is still empty.
                Assert.Equal("", new ClsDBConfig().getConnectString(0));

                Find<TextBox>(screen, "tbxPassword").Text = "iqs";
                Click(screen, "btnSave");
                Assert.Equal("数据库连接配置已保存！", Messages[1]);
                // Ticked after the save, without pressing Save again; the checks after the form
                // closes read WSProxyUsed as "True".
                Find<CheckBox>(screen, "cbxProxyUsed").Checked = true;
            }
            // The stored string equals TestEnv.DbConn, the SQLOLEDB form of the server, database,
            // user and password entered above.
            Assert.Equal(DbConn, new ClsDBConfig().getConnectString(0));
            Assert.Equal("iQS", new ClsAppSetting().ReadAppSetting("ProductionName"));
            Assert.Equal("True", new ClsAppSetting().ReadAppSetting("WSProxyUsed"));
        }

        [Fact]
        public void ProxyDialogSavesOnlyAfterTheServiceAnswers()
        {
            ClsAppSetting setting = new ClsAppSetting();
            // A known starting value shows that the failed attempts below leave the stored host
            // alone.
            setting.SaveAppSetting("WSProxyHost", "old");
            // There is no FrmMain here, so the message-closing timer is started directly and
            // disposed by the using block.
            using (Timer timer = AutoClose())
            using (FrmProxyConfig dialog = new FrmProxyConfig())
            {
                dialog.Show();
                // A host name containing a space cannot resolve, so the check fails even with the
                // server's real port.
                Find<TextBox>(dialog, "tbx_Host").Text = "bad host";
                Find<TextBox>(dialog, "tbx_Port").Text = Port.ToString();
                Click(dialog, "btnSave");
                Assert.Equal("代理服务器配置错误，请重新配置！", Messages[0]);
                Find<TextBox>(dialog, "tbx_Host").Text = "localhost";
                // FreePort returns a port whose listener is already stopped, so nothing answers
                // there and the check fails.
                Find<TextBox>(dialog, "tbx_Port").Text = FreePort().ToString();
                Find<TextBox>(dialog, "tbx_User").Text = "proxyuser";
                Click(dialog, "btnSave");
                Assert.Equal("代理服务器配置错误，请重新配置！", Messages[1]);
                // Both failures left WSProxyHost at "old", so the settings are written only after
                // a successful check.
                Assert.Equal("old", setting.ReadAppSetting("WSProxyHost"));

                Find<TextBox>(dialog, "tbx_Port").Text = Port.ToString();
                Click(dialog, "btnSave");
                // Host, port and user are stored only now, as the checks after the dialog closes
                // confirm.
                Assert.Equal("代理服务器配置成功！", Messages[2]);
            }
            Assert.Equal("localhost", setting.ReadAppSetting("WSProxyHost"));
            Assert.Equal(Port.ToString(), setting.ReadAppSetting("WSProxyPort"));
            Assert.Equal("proxyuser", setting.ReadAppSetting("WSProxyUser"));
        }

        /// <summary>发送企业登录任务 1，查询并把组批发给接收企业；返回接收企业代码</summary>
        static string SendBatch(string batchId)
        {
            // Starts from empty tables and no saved connection, then saves the source database
            // through writeIwgcX1 for the query on the send screen.
            ClearTables();
            RemoveDatFiles();
            new ClsAppSetting().SaveAppSetting("ProductionName", "iQS");
            new ClsDBConfig().writeIwgcX1("", "localhost", "iqs", "iqs", "iqs_test");
            // The batch is dated today because the query runs with the screen's own date range and
            // must list it.
            InsertBatch("3700000001", "生产企业", batchId, DateTime.Today.ToString("yyyy-MM-dd"));
            string sender = NewEnterprise("发送企业");
            string receiver = NewEnterprise("货代公司");
            using (FrmMain form = ShowMain())
            {
                Login(form, 1, sender, "user", "pass");
                Control screen = Screen(form);
                Click(screen, "btnQuery");
                ListView list = Find<ListView>(screen, "listView1");
                // Columns 0, 1 and 3 to 6 hold the enterprise code, batch id, status, producer,
                // goods and country; column 2 is not compared.
                Assert.Equal(new string[] { "3700000001", batchId, "新组批", "生产企业", "钢管", "美国" },
                    new string[] { list.Items[0].SubItems[0].Text, list.Items[0].SubItems[1].Text, list.Items[0].SubItems[3].Text,
                        list.Items[0].SubItems[4].Text, list.Items[0].SubItems[5].Text, list.Items[0].SubItems[6].Text });
                // Sending with no batch checked is refused before any receiver is used.
                Click(screen, "btnSend");
                Assert.Equal("请选择要发送的组批！", Messages[0]);
                list.Items[0].Checked = true;
                ComboBox receivers = Find<ComboBox>(screen, "cbxReceiver");
                // The receivers are NameCodePair items, and the one whose Id equals the receiver's
                // code is selected.
                foreach (NameCodePair pair in receivers.Items)
                {
                    if (pair.Id == receiver) receivers.SelectedItem = pair;
                }
                Click(screen, "btnSend");
                Assert.Equal("组批信息发送成功！", Messages[1]);
            }
            return receiver;
        }

        static void AssertFileHolds(string receiver, string batchId)
        {
            // The last file on Server addressed to the receiver is checked; if there is none, file
            // stays null and the next line throws.
            TransFile file = null;
            foreach (TransFile f in Server.Files)
            {
                if (f.Receiver == receiver) file = f;
            }
            Assert.Equal(batchId, file.BatchId);
            Assert.Equal("生产企业", file.Producer);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(file.Xml);
            // InsertBatch writes two identical detail rows, but the file holds a single merged
            // goods record.
            Assert.Equal(1, doc.GetElementsByTagName("BULK_GOODS_RECORD").Count);
            ClsDES des = new ClsDES();
            // The values are DES-encrypted with the key and IV carried in the same file: two rows
            // of 10 sum to 20, and two of 100.5 sum to 201.
            Assert.Equal("20", des.DESMethod(file.DESKey, file.DESIv, doc.GetElementsByTagName("QUANTITY")[0].InnerText, "DECRYPT"));
            Assert.Equal("201", des.DESMethod(file.DESKey, file.DESIv, doc.GetElementsByTagName("WEIGHT")[0].InnerText, "DECRYPT"));
        }

        [Fact]
        public void SendByWebServiceGivesTheReceiverATransferFile()
        {
            string receiver = SendBatch("ZPW001");
            AssertFileHolds(receiver, "ZPW001");
        }

        [Fact]
        public void SendByIrDexGivesTheReceiverATransferFile()
        {
            // Changes the server's send type for this test only; finally restores W, which the
            // other tests expect.
            Server.SendType = "I";
            try
            {
                string receiver = SendBatch("ZPI001");
                AssertFileHolds(receiver, "ZPI001");
            }
            finally
            {
                Server.SendType = "W";
            }
        }

        [Fact]
        public void ReceiveListsDownloadsStoresAndConfirms()
        {
            ClearTables();
            RemoveDatFiles();
            new ClsAppSetting().SaveAppSetting("ProductionName", "iQS");
            string sender = NewEnterprise("发送企业");
            string receiver = NewEnterprise("货代公司");
            InsertBatch("3700000001", "生产企业", "ZPR001", "2026-12-01");
            InsertBatch("3700000001", "生产企业", "ZPR002", "2026-12-01");
            // Each entry is the batch id, the enterprise code, the producer and a fourth field,
            // which is left empty here.
            System.Collections.ArrayList bulk = new System.Collections.ArrayList();
            bulk.Add(new string[] { "ZPR001", "3700000001", "生产企业", "" });
            bulk.Add(new string[] { "ZPR002", "3700000001", "生产企业", "" });
            // Builds the transfer XML from iqs_test and posts it to Server as the sender, so two
            // batches are waiting for the receiver.
            string xml = new ClsiQS().OutputXMLString(DbConn, sender, receiver, "", bulk);
            Service().receiveXml(new string[] { sender, "user", "pass" }, new string[] { xml });
            // Saves the target database for received batches, which RuleTests reads back as slot 2
            // of getConnectString.
            new ClsDBConfig().writeIwgcX4("", "localhost", "iqs", "iqs", "iqs_test");

            using (FrmMain form = ShowMain())
            {
                Login(form, 2, receiver, "user", "pass");
                Control screen = Screen(form);
                ListView list = Find<ListView>(screen, "listView2");
                // Both pending batches are listed, with columns for batch id, producer and sender
                // name.
                Assert.Equal(2, list.Items.Count);
                Assert.Equal(new string[] { "ZPR001", "生产企业", "发送企业" },
                    new string[] { list.Items[0].SubItems[0].Text, list.Items[0].SubItems[1].Text, list.Items[0].SubItems[2].Text });
                foreach (ListViewItem item in list.Items) item.Checked = true;
                Click(screen, "btnReceive");
                Assert.Equal("组批数据下载成功！", Messages[0]);
                // Batches that were stored and confirmed leave the pending list.
                Assert.Empty(list.Items);

                ComboBox range = Find<ComboBox>(screen, "cbx_packets_download");
                // Index 1 queries batches that were already downloaded, and that query requires a
                // batch id.
                range.SelectedIndex = 1;
                Click(screen, "btnQuery");
                Assert.Equal("查询已下载组批必须输入组批号！", Messages[1]);
                Find<TextBox>(screen, "tbxComposeBatchID").Text = "ZPR002";
                Click(screen, "btnQuery");
                // Only the downloaded batch ZPR002 matches the id.
                Assert.Single(list.Items);
            }
            // The stored values are decrypted and summed: quantity 10+10=20, weight
            // 100.5+100.5=201, Quantity_Sta 50+50=100 from the standard weight, and RegNo is "R"
            // plus the enterprise code, as InsertBatch wrote it.
            Assert.Equal(new string[] { "ZPR001", "R3700000001", "1", "无缝钢管", "73041000", "20", "007", "201", "035", "100" },
                Rows("SELECT BulkNo, RegNo, Serial, CnName, HsCode, Quantity, QuantityUnitCode, Weight, WeightUnitCode, Quantity_Sta" +
                " FROM Ciq_Out_Apl_Bulk_Goods ORDER BY BulkNo", 10)[0]);
            // One row is stored for each downloaded batch.
            Assert.Equal(2, Rows("SELECT BulkNo FROM Ciq_Out_Apl_Bulk_Goods", 1).Count);
        }

        [Fact]
        public void ReceiveLeavesAFileUnconfirmedWhenTheDatabaseRefusesIt()
        {
            ClearTables();
            RemoveDatFiles();
            string sender = NewEnterprise("发送企业");
            string receiver = NewEnterprise("货代公司");
            // 商品名称超出 CnName 的长度，数据库拒绝写入
            Server.Accept(sender, "<TORRALIXS><MES_HEAD><RECEIVER_CODE>" + receiver + "</RECEIVER_CODE></MES_HEAD><MES_BODY><BULK_LIST>"
                + "<BULK_NO>ZPX001</BULK_NO><TORRALIX_BULK><NT_BULK><BULK_NO>ZPX001</BULK_NO><BULK_GOODS_DESC><BULK_GOODS_RECORD>"
                + "<SERIAL_NO>1</SERIAL_NO><GOODS_CN>" + new string('长', 200) + "</GOODS_CN><QUANTITY>1</QUANTITY>"
                + "</BULK_GOODS_RECORD></BULK_GOODS_DESC></NT_BULK></TORRALIX_BULK></BULK_LIST></MES_BODY></TORRALIXS>");
            // Saves the target database, as in the successful receive test.
            new ClsDBConfig().writeIwgcX4("", "localhost", "iqs", "iqs", "iqs_test");
            using (FrmMain form = ShowMain())
            {
                Login(form, 2, receiver, "user", "pass");
                ListView list = Find<ListView>(Screen(form), "listView2");
                list.Items[0].Checked = true;
                Click(Screen(form), "btnReceive");
                // The refused insert makes the whole download fail.
                Assert.Equal("组批数据下载失败！", Messages[0]);
                // The batch stays in the pending list, so it was not confirmed, and no row of it
                // remains in the table.
                Assert.Single(list.Items);
            }
            Assert.Empty(Rows("SELECT BulkNo FROM Ciq_Out_Apl_Bulk_Goods", 1));
        }
    }
}
