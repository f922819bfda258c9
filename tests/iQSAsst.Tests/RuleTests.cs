/*
 * Checks the rules the jobs depend on by calling the program's classes directly instead of through
 * FrmMain. These rules are RC4 round trips and the default stored user, batch search and the
 * summed transfer XML, how BtoBi stores received goods records, how connection details are read
 * from DatabaseSetup.ini, and receiving over iRdex through IrDexProxy. The table checks start from
 * ClearTables and use the TestEnv helpers on iqs_test.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Ninetowns.Bedrock;
using Ninetowns.Irdex.Client;
using Xunit;
using static iQSAsst.Tests.TestEnv;

namespace iQSAsst.Tests
{
    /// <summary>各作业所依赖的规则</summary>
    public class RuleTests
    {
        [Fact]
        public void Rc4RoundTripsAndDecodesTheDefaultUser()
        {
            RC4 rc4 = new RC4();
            string key = SystemInfo.getInstance().SEEDKEY;
            string encrypted = rc4.encrypt("报检企业 3700000001", key);
            Assert.NotEqual("报检企业 3700000001", encrypted);
            Assert.Equal("报检企业 3700000001", rc4.decrypt(encrypted, key));

            // Without the config file, USER_CODE falls back to a default value that decrypts to
            // admin with SEEDKEY.
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "iQSAsst.config");
            Assert.Equal("admin", rc4.decrypt(new ClsAppSetting().ReadAppSetting("USER_CODE"), key));
        }

        /// <summary>
        /// Runs the same checks with the SQLOLEDB string and with a Jet-style string, and both must
        /// give the same search result and XML.
        /// </summary>
        [Theory]
        [InlineData(TestEnv.DbConn)]
        [InlineData("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE=C:\\iQS\\data\\iqs_test.mdb;Jet OLEDB:Database Password=;")]
        public void SearchesBatchesAndWritesTheirSummedXml(string connection)
        {
            ClearTables();
            new ClsAppSetting().SaveAppSetting("ProductionName", "iQS");
            InsertBatch("3700000001", "生产企业", "ZP001", "2026-12-01 09:30:00");
            InsertBatch("3700000001", "生产企业", "XX001", "2026-12-02");
            InsertBatch("3700000001", "生产企业", "ZP002", "2026-11-30");
            // ZP002 has the prefix and falls inside the date range, so only its type 3 can keep it
            // out of the search.
            Sql("UPDATE T_P_ComposeBatch SET ComposeBatchType = 3 WHERE ComposeBatchID = 'ZP002'");

            // Only ZP001 matches, because XX001 lacks the prefix and ZP002 is type 3; ZP001 at
            // 09:30 on the end date still counts, so the end date covers its whole day.
            ArrayList found = new ClsiQS().SearchComposeBatchList(connection, "ZP", "2026/11/1", "2026/12/1");
            Assert.Single(found);
            Assert.Equal("ZP001", ((string[])found[0])[1]);
            // Element 6 is the country name joined from T_Base_Country through the code USA.
            Assert.Equal("美国", ((string[])found[0])[6]);

            ArrayList bulk = new ArrayList();
            // ZP404 has no detail rows, so it adds no goods record.
            bulk.Add(new string[] { "ZP404", "3700000001", "生产企业", "没有明细的组批" });
            bulk.Add(new string[] { "ZP001", "3700000001", "生产企业", "钢管" });
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(new ClsiQS().OutputXMLString(connection, "S1", "R1", "HW", bulk));
            Assert.Equal("R1", doc.GetElementsByTagName("RECEIVER_CODE")[0].InnerText);
            XmlElement record = (XmlElement)doc.GetElementsByTagName("BULK_GOODS_RECORD").Item(0);
            // ZP001's two detail rows merge into one record: quantity 20, weight 201, standard
            // weight 50+50=100, and the country code.
            Assert.Equal(1, doc.GetElementsByTagName("BULK_GOODS_RECORD").Count);
            Assert.Equal("20", commFunction.getNodeValue(record, "QUANTITY"));
            Assert.Equal("201", commFunction.getNodeValue(record, "WEIGHT"));
            Assert.Equal("100", commFunction.getNodeValue(record, "STD_WEIGHT"));
            Assert.Equal("USA", commFunction.getNodeValue(record, "CountryID"));
        }

        [Fact]
        public void BtoBiClearsUnitsTakesStdWeightAndDecodesQuantities()
        {
            ClearTables();
            ClsDES des = new ClsDES();
            // The placeholders are {0} serial, {1} quantity, {2} weight, {3} standard quantity and
            // {4} standard weight; unit 000 and standard unit <无单位> are fixed.
            string goods = "<BULK_GOODS_RECORD><SERIAL_NO>{0}</SERIAL_NO><GOODS_CN>钢管</GOODS_CN><QUANTITY>{1}</QUANTITY>"
                + "<QUANTITY_UNIT_CODE>000</QUANTITY_UNIT_CODE><WEIGHT>{2}</WEIGHT><WEIGHT_UNIT_CODE>035</WEIGHT_UNIT_CODE>"
                + "<STD_QUANTITY>{3}</STD_QUANTITY><STD_QUANTITY_UNIT>&lt;无单位&gt;</STD_QUANTITY_UNIT><STD_WEIGHT>{4}</STD_WEIGHT>"
                + "<STD_WEIGHT_UNIT>035</STD_WEIGHT_UNIT></BULK_GOODS_RECORD>";
            // Record 2's quantity is DES-encrypted with K1234567 and I1234567, so it reads as 7
            // only when they are passed.
            string xml = "<TORRALIX_BULK><NT_BULK><BULK_NO>ZP9</BULK_NO><REG_NO>R1</REG_NO><ComposeBatchType>1</ComposeBatchType>"
                + "<BULK_GOODS_DESC>\r\n  " + string.Format(goods, "1", "5", "60", "0", "55") + "\r\n  " + string.Format(goods, "2",
                    des.DESMethod("K1234567", "I1234567", "7", "ENCRYPT"), "70", "3", "9") + "</BULK_GOODS_DESC></NT_BULK></TORRALIX_BULK>";

            BtoBi plain = new BtoBi();
            plain.SetStrConn = DbConn;
            plain.SetStrXmlMessage = xml;
            // An empty key and IV store the values as given, and "" means success. Record 1 gets
            // quantity 5, unit 000 stored as empty, Quantity_Sta 55 from STD_WEIGHT with its unit
            // 035, and BulkType 0.
            Assert.Equal("", plain.SaveXmlMessageToData("", ""));
            Assert.Equal(new string[] { "5", "", "55", "035", "0" }, Rows("SELECT Quantity, QuantityUnitCode, Quantity_Sta,"
                + " QuantityUnitCode_Sta, BulkType FROM Ciq_Out_Apl_Bulk_Goods WHERE Serial = '1'", 5)[0]);
            // Record 2, whose standard quantity is 3, is stored without a standard unit code.
            Assert.Equal("", Rows("SELECT QuantityUnitCode_Sta FROM Ciq_Out_Apl_Bulk_Goods WHERE Serial = '2'", 1)[0][0]);

            BtoBi encoded = new BtoBi();
            encoded.SetStrConn = DbConn;
            encoded.SetStrXmlMessage = xml;
            Assert.Equal("", encoded.SaveXmlMessageToData("K1234567", "I1234567"));
            // With the key, record 2's quantity decrypts to 7. The table still holds two rows, so
            // the second save replaced the first save's rows instead of adding to them.
            Assert.Equal(new string[] { "7", "2" }, Rows("SELECT Quantity, (SELECT COUNT(*) FROM Ciq_Out_Apl_Bulk_Goods)"
                + " FROM Ciq_Out_Apl_Bulk_Goods WHERE Serial = '2'", 2)[0]);

            // Without SetStrConn the call returns an error text instead of throwing.
            Assert.Equal("数据库连接串必须提供!", new BtoBi().SaveXmlMessageToData("", ""));
        }

        [Fact]
        public void WriteIwgcX4ReadsTheServerFromDatabaseSetupIni()
        {
            RemoveDatFiles();
            string folder = Path.Combine(Path.GetTempPath(), "iqs" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The serverName in [Other] comes first, so the values must be taken from [DbInfo];
            // spaces around = in that section are accepted.
            File.WriteAllText(Path.Combine(folder, "DatabaseSetup.ini"),
                "[Other]\r\nserverName=nowhere\r\n[DbInfo]\r\nserverName = localhost\r\ndatabaseName=iqs_test\r\nuserName=iqs\r\npassWord=iqs\r\n");
            // writeIwgcX4 returns the built string and stores it as slot 2.
            Assert.Equal(DbConn, new ClsDBConfig().writeIwgcX4(folder, "", "", "", ""));
            Assert.Equal(DbConn, new ClsDBConfig().getConnectString(2));
            // A folder without the ini file gives an empty string.
            Assert.Equal("", new ClsDBConfig().writeIwgcX4(folder + "/missing", "", "", "", ""));
        }

        [Fact]
        public void IrDexRecvReturnsAMessageSentToTheSignedInUid()
        {
            string sender = NewEnterprise("发送企业");
            string receiver = NewEnterprise("接收企业");
            string port = Server.IrdexPort.ToString();
            IrDexProxy proxy = IrDexProxy.GetInstance();
            // A wrong password gives a non-zero code; the receiver's real password comes from
            // Server.IrdexPasswords.
            Assert.NotEqual(0, proxy.connect("localhost", port, receiver + "@irdex", "wrong", ""));
            Assert.Equal(0, proxy.connect("localhost", port, receiver + "@irdex", (string)Server.IrdexPasswords[receiver], ""));
            // An invalid UID is refused with -4.
            Assert.Equal(-4, proxy.SetTradePartner("bad uid", "", "ES3000", "to"));

            // A second connection logs in as the sender and sends one XML message to the
            // receiver's UID.
            Connection other = new Connection();
            other.ServerHost = "localhost";
            other.Port = Server.IrdexPort;
            other.UID = new Uid(sender + "@irdex");
            other.Password = (string)Server.IrdexPasswords[sender];
            Assert.Equal(0, other.SynStart());
            Session session = other.CreateSession();
            Message msg = session.CreateXMLMessage();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<NOTE>组批已发出</NOTE>");
            ((XMLMessage)msg).SetXML(doc);
            msg.To = new Uid(receiver + "@irdex");
            new MessageSender(session).Send(msg);
            other.Stop();

            // recv returns the message's XML text, then "" once nothing is waiting.
            Assert.Equal("<NOTE>组批已发出</NOTE>", proxy.recv());
            Assert.Equal("", proxy.recv());
            proxy.Stop();
        }
    }
}
