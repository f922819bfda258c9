/*
 * Reads compose-batch records and their detail rows from an Access or SQL Server database over OLE
 * DB, and turns them into a display list and an XML message string. SearchComposeBatchList runs
 * two queries on one connection: it first lists the matching batches, then fills each batch's
 * comma-joined product and country text with one query per batch. OutputXMLString calls
 * GetComposeBatchInfo once per requested batch on a connection it opens, closes that connection,
 * and then builds the XML document. GetComposeBatchInfo picks its columns and a merge pass from
 * the ProductionName setting and the software version. DoArrayListXM sums decrypted quantity
 * fields of rows that share a key, and DoArrayListGZ sums them as plain numbers.
 */
using System;
using System.Collections;
using System.Text;

namespace iQSAsst
{
    public class ClsiQS
    {
        /// <summary>
        /// 消息版本
        /// </summary>
        private string MESVER = "1.0";

        public ClsiQS()
        {
        }
        /// <summary>
        /// Returns one string[7] per batch of type 1 or 2 whose ComposeTime lies between BeginTime
        /// and the day after EndTime, optionally narrowed to batch ids that start with
        /// ComposeBatchID. The slots are: 0 enterprise code, 1 batch id, 2 compose time, 3 type
        /// label, 4 enterprise name, 5 comma-joined product names, 6 comma-joined country names.
        /// Returns null when the connection string or BeginTime is empty.
        /// </summary>
        public ArrayList SearchComposeBatchList(string DBConnectString, string ComposeBatchID,
                        string BeginTime, string EndTime)
        {

            if (DBConnectString == null || DBConnectString.Length < 1)
            {
                return null;
            }
            if (BeginTime == null || BeginTime.Length < 1)
            {
                return null;
            }

            ArrayList paramList = null;

            string[] arrParam = null;
            string strSQL1 = "";
            string strSQL2 = "";

            StringBuilder strSql = new StringBuilder(500);

            System.Data.OleDb.OleDbCommand dbCmd = null;
            System.Data.OleDb.OleDbConnection dbConn = null;
            System.Data.OleDb.OleDbDataReader dbReader = null;

            string strDBType = "";
            string strTemp = "PROVIDER";

            // EndTime is moved one day forward and rendered as a short date in the current
            // culture. A batch composed at any time on the end day therefore still satisfies
            // ComposeTime <= ?. EndTime must parse as a date, and this step runs before the try
            // block, so a bad value throws to the caller.
            DateTime tempDate = Convert.ToDateTime(EndTime);
            tempDate = tempDate.AddDays(1);
            EndTime = tempDate.ToShortDateString();

            // The database kind is read from the upper-cased connection string: the text after
            // 'PROVIDER' plus one character (the '='), up to the next ';'. A Jet OLE DB provider
            // value selects the Access SQL dialect, and any other provider is treated as SQL
            // Server. If the provider value is not followed by ';', Substring throws here, outside
            // the try block.
            strDBType = DBConnectString.ToUpper().Trim();
            strDBType = strDBType.Substring(strDBType.IndexOf(strTemp) + strTemp.Length + 1);
            strDBType = strDBType.Substring(0, strDBType.IndexOf(";"));
            if (strDBType.StartsWith("MICROSOFT.JET.OLEDB"))
            {
                strDBType = "ACCESS";
            }
            else
            {
                strDBType = "SQLSERVER";
            }

            #region "//查询组批信息的SQL语句"

            strSql.Remove(0, strSql.Length);
            strSql.Append("SELECT A.EnterpriseCode, A.ComposeBatchID,");
            strSql.Append(" A.ComposeTime, A.ComposeBatchType, B.CorpChnName");
            strSql.Append(" FROM T_P_ComposeBatch AS A");
            strSql.Append(" LEFT OUTER JOIN T_Base_Enterprise AS B ON A.EnterpriseCode = B.EnterpriseCode");
            //1=新组批, 2=重新组批, 3=补填组批

            strSql.Append(" WHERE (A.ComposeBatchType = 1 OR A.ComposeBatchType = 2)");
            // Both date bounds are passed as text. The Access form converts them with CDATE, while
            // the SQL Server form leaves the server to convert the string to the column type.
            if (strDBType.Equals("ACCESS"))
            {
                strSql.Append(" AND (A.ComposeTime >= CDATE(?)");
                strSql.Append(" and  A.ComposeTime <= CDATE(?))");
            }
            else
            {
                strSql.Append(" AND (A.ComposeTime >= ?");
                strSql.Append(" AND A.ComposeTime <= ?)");
            }
            // The batch-id filter is a prefix match, because the parameter gets a trailing '%':
            // 'B01' also matches 'B0123'. The clause is added only for a non-empty id, and its
            // parameter is added under the same test, so placeholders and parameters stay aligned.
            if (ComposeBatchID != null && ComposeBatchID.Length > 0)
            {
                strSql.Append(" AND (A.ComposeBatchID LIKE ?)");
            }

            strSql.Append(" ORDER BY A.ComposeTime, A.EnterpriseCode, A.ComposeBatchID");

            strSQL1 = strSql.ToString();
            #endregion

            #region "//查询目的国家代码、名称以及货物编码、名称的SQL语句"
            // Fetches every detail row of one batch with its product name and destination country.
            // All joins are outer joins, so a row with a missing lookup still appears with empty
            // name columns, which the reading loop replaces with the raw ids.
            strSql.Remove(0, strSql.Length);
            strSql.Append("SELECT A.ProductBatchID, A.EntProductId, B.CountryID, C.ProductName, D.CountryName");
            // Jet SQL needs each extra join wrapped in parentheses, so the Access branch nests the
            // same joins that the SQL Server branch writes flat.
            if (strDBType.Equals("ACCESS"))
            {
                strSql.Append(" FROM ((T_P_ComposeBatchDetail A LEFT OUTER JOIN");
                strSql.Append(" (T_P_ProductBatch B LEFT OUTER JOIN T_Base_Country D ON B.CountryID = D.CountryID)");
                strSql.Append(" ON A.EnterpriseCode = B.EnterpriseCode AND A.ProductBatchID = B.ProductBatchID)");
                strSql.Append(" LEFT OUTER JOIN T_Base_EntProduct C ON A.EnterpriseCode = C.EnterpriseCode AND A.EntProductId = C.EntProductId)");
            }
            else
            {
                strSql.Append(" FROM T_P_ComposeBatchDetail A LEFT OUTER JOIN");
                strSql.Append(" (T_P_ProductBatch B LEFT OUTER JOIN T_Base_Country D ON B.CountryID = D.CountryID)");
                strSql.Append(" ON A.EnterpriseCode = B.EnterpriseCode AND A.ProductBatchID = B.ProductBatchID");
                strSql.Append(" LEFT OUTER JOIN T_Base_EntProduct C ON A.EnterpriseCode = C.EnterpriseCode AND A.EntProductId = C.EntProductId");
            }
            strSql.Append(" WHERE (A.EnterpriseCode = ?) AND (A.ComposeBatchID = ?)");

            strSQL2 = strSql.ToString();
            #endregion

            try
            {
                // The list is created before the connection opens, so a failure to open returns an
                // empty list rather than null.
                paramList = new ArrayList();
                dbConn = new System.Data.OleDb.OleDbConnection();
                dbConn.ConnectionString = DBConnectString;
                dbConn.Open();
                dbCmd = new System.Data.OleDb.OleDbCommand();
                dbCmd.Connection = dbConn;
                dbCmd.CommandText = strSQL1;
                // OLE DB binds parameters by position to the '?' marks, not by name. BeginTime,
                // EndTime and then the batch id must therefore be added in the order their
                // placeholders appear.
                dbCmd.Parameters.Add("BeginTime", System.Data.OleDb.OleDbType.VarWChar).Value = BeginTime;
                dbCmd.Parameters.Add("EndTime", System.Data.OleDb.OleDbType.VarWChar).Value = EndTime;
                if (ComposeBatchID != null && ComposeBatchID.Length > 0)
                {
                    dbCmd.Parameters.Add("ComposeBatchID", System.Data.OleDb.OleDbType.VarWChar).Value = ComposeBatchID + "%";
                }

                //创建结果集
                dbReader = dbCmd.ExecuteReader();
                while (dbReader.Read())
                {
                    // Slots 5 and 6 start empty and are filled by the second query below.
                    arrParam = new string[7];	//生成实例
                    arrParam[0] = commFunction.getDbString(dbReader, 0);
                    arrParam[1] = commFunction.getDbString(dbReader, 1);
                    arrParam[2] = commFunction.getDbString(dbReader, 2);
                    arrParam[3] = commFunction.getDbString(dbReader, 3);
                    // The stored type code is replaced by its display label; any code other than
                    // 1, 2 or 3 stays as the raw text.
                    switch (arrParam[3])
                    {
                        case "1":
                            arrParam[3] = "新组批";
                            break;
                        case "2":
                            arrParam[3] = "重新组批";
                            break;
                        case "3":
                            arrParam[3] = "补填组批";
                            break;
                    }
                    arrParam[4] = commFunction.getDbString(dbReader, 4);
                    // When the outer join finds no enterprise name, the enterprise code stands in
                    // for it.
                    if (arrParam[4].Length < 1)
                    {
                        arrParam[4] = arrParam[0];
                    }
                    arrParam[5] = "";
                    arrParam[6] = "";
                    paramList.Add(arrParam);
                }
                // The reader is closed before the same command and connection run the next query.
                dbReader.Close();

                //查询货物的目的国家和报检货物名称
                dbCmd.CommandText = strSQL2;
                // The first query's parameters are cleared and two positional ones are added once;
                // only their values change per batch.
                dbCmd.Parameters.Clear();
                dbCmd.Parameters.Add("1", System.Data.OleDb.OleDbType.VarChar);
                dbCmd.Parameters.Add("2", System.Data.OleDb.OleDbType.VarChar);
                for (int i = 0; i < paramList.Count; i++)
                {
                    arrParam = (string[])paramList[i];
                    // Values follow the WHERE clause order: enterprise code from slot 0 first,
                    // then batch id from slot 1.
                    dbCmd.Parameters[0].Value = arrParam[0];
                    dbCmd.Parameters[1].Value = arrParam[1];

                    dbReader = dbCmd.ExecuteReader();
                    while (dbReader.Read())
                    {
                        // Column 3 is the product name; column 1, the enterprise product id, is
                        // used when the name is empty.
                        strTemp = commFunction.getDbString(dbReader, 3);
                        if (strTemp.Length < 1)
                        {
                            strTemp = commFunction.getDbString(dbReader, 1);
                        }
                        // Duplicates are skipped by wrapping both the list and the candidate in
                        // commas. With slot 5 = 'A,B', candidate 'B' is found as ',B,' inside
                        // ',A,B,' and is not added, while 'C' turns the list into 'A,B,C'.
                        if (strTemp.Length > 0 && ("," + arrParam[5] + ",").IndexOf("," + strTemp + ",") < 0)
                        {
                            if (arrParam[5].Length < 1)
                            {
                                arrParam[5] = strTemp;
                            }
                            else
                            {
                                arrParam[5] = arrParam[5] + "," + strTemp;
                            }
                        }

                        // The same de-duplication builds slot 6 from the country name in column 4,
                        // falling back to the country id in column 2.
                        strTemp = commFunction.getDbString(dbReader, 4);
                        if (strTemp.Length < 1)
                        {
                            strTemp = commFunction.getDbString(dbReader, 2);
                        }
                        if (strTemp.Length > 0 && ("," + arrParam[6] + ",").IndexOf("," + strTemp + ",") < 0)
                        {
                            if (arrParam[6].Length < 1)
                            {
                                arrParam[6] = strTemp;
                            }
                            else
                            {
                                arrParam[6] = arrParam[6] + "," + strTemp;
                            }
                        }
                    }
                    // Closed on every pass so the next batch's ExecuteReader can run on the same
                    // command.
                    dbReader.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged and the list is still returned, so rows read before the
                // failure come back with slots 5 and 6 filled only as far as processing got.
                Logger.error(ex);
            }
            finally
            {
                try
                {
                    // The reader is closed only if it is still open, and a failure while closing
                    // is swallowed so that the connection close below still runs.
                    if (dbReader != null && !dbReader.IsClosed)
                    {
                        dbReader.Close();
                    }
                }
                catch { }
                dbConn.Close();
            }

            return paramList;
        }

        /// <summary>
        /// Builds the XML message for the batches in BulkParam, where each entry is a string[] of
        /// batch number, producer code, producer name and summary. All detail lists are read first
        /// on one connection, and the document is then assembled without further database access.
        /// Returns OuterXml, or an empty string if anything throws.
        /// </summary>
        public string OutputXMLString(string DBConnectString, string SenderCode, string ReceiverCode,
            string RegisterNo, ArrayList BulkParam)
        {
            string strResult = "";

            ArrayList paramList = null;
            ArrayList BulkParamList = null;

            string[] arrParam = null;

            System.Xml.XmlDocument xmldocument = null;
            System.Xml.XmlElement element = null;
            System.Xml.XmlElement element1 = null;
            System.Xml.XmlElement element2 = null;
            System.Xml.XmlElement element3 = null;
            System.Xml.XmlElement element4 = null;
            System.Xml.XmlElement element5 = null;
            System.Xml.XmlDeclaration declare = null;

            System.Data.OleDb.OleDbConnection dbConn = null;

            try
            {
                dbConn = new System.Data.OleDb.OleDbConnection();
                dbConn.ConnectionString = DBConnectString;
                dbConn.Open();

                BulkParamList = new ArrayList();
                for (int i = 0; i < BulkParam.Count; i++)
                {
                    arrParam = (string[])BulkParam[i];
                    // GetComposeBatchInfo takes the batch id before the enterprise code, matching
                    // entry slots 0 and 1. A null result is still added, so BulkParamList stays
                    // index-aligned with BulkParam for the second loop.
                    paramList = GetComposeBatchInfo(dbConn, arrParam[0], arrParam[1]);
                    BulkParamList.Add(paramList);
                }
                // Closed as soon as every detail list is read; the finally block calls Close
                // again, which OleDbConnection permits on a closed connection.
                dbConn.Close();

                xmldocument = new System.Xml.XmlDocument();
                xmldocument.PreserveWhitespace = true;
                element = xmldocument.CreateElement("TORRALIXS");
                xmldocument.AppendChild(element);
                // The declaration, with GB2312 encoding and standalone 'no', is inserted before
                // the root so that it comes first in OuterXml.
                declare = xmldocument.CreateXmlDeclaration("1.0", "GB2312", "no");
                xmldocument.InsertBefore(declare, element);

                // MES_HEAD carries the sender and receiver codes, an empty APRF, the client
                // software version, the MESVER field and RegisterNo as VERIFYKEY.
                element1 = commFunction.addChildElement(xmldocument, element, "MES_HEAD", "");
                commFunction.addChildElement(xmldocument, element1, "SENDER_CODE", SenderCode);
                commFunction.addChildElement(xmldocument, element1, "RECEIVER_CODE", ReceiverCode);
                commFunction.addChildElement(xmldocument, element1, "APRF", "");
                commFunction.addChildElement(xmldocument, element1, "CLIENTVER", SystemInfo.getInstance().SoftVersion);
                commFunction.addChildElement(xmldocument, element1, "MESVER", MESVER);
                commFunction.addChildElement(xmldocument, element1, "VERIFYKEY", RegisterNo);

                element2 = commFunction.addChildElement(xmldocument, element, "MES_BODY", "");
                for (int i = 0; i < BulkParam.Count; i++)
                {
                    // A batch whose lookup returned null or no rows gets no BULK_LIST element, so
                    // MES_BODY can end up empty.
                    if (BulkParamList[i] != null && ((ArrayList)BulkParamList[i]).Count > 0)
                    {
                        arrParam = (string[])BulkParam[i];
                        paramList = (ArrayList)BulkParamList[i];

                        element1 = commFunction.addChildElement(xmldocument, element2, "BULK_LIST", "");
                        commFunction.addChildElement(xmldocument, element1, "BULK_NO", arrParam[0]);
                        commFunction.addChildElement(xmldocument, element1, "PRODUCER_CODE", arrParam[1]);
                        commFunction.addChildElement(xmldocument, element1, "PRODUCER_NAME", arrParam[2]);
                        commFunction.addChildElement(xmldocument, element1, "SUMMARY", arrParam[3]);

                        // NT_BULK values (batch id, registration code, enterprise code, batch
                        // type) come from the first detail row only, while the BULK_LIST fields
                        // above come from the caller's entry.
                        arrParam = (string[])paramList[0];
                        element3 = commFunction.addChildElement(xmldocument, element1, "TORRALIX_BULK", "");

                        element1 = commFunction.addChildElement(xmldocument, element3, "NT_BULK", "");
                        commFunction.addChildElement(xmldocument, element1, "BULK_NO", arrParam[0]);
                        commFunction.addChildElement(xmldocument, element1, "REG_NO", arrParam[1]);
                        commFunction.addChildElement(xmldocument, element1, "EnterpriseCode", arrParam[2]);
                        commFunction.addChildElement(xmldocument, element1, "ComposeBatchType", arrParam[3]);
                        commFunction.addChildElement(xmldocument, element1, "ORI_AREA_CODE", "");

                        element4 = commFunction.addChildElement(xmldocument, element1, "BULK_GOODS_DESC", "");

                        for (int i1 = 0; i1 < paramList.Count; i1++)
                        {
                            // Each detail row becomes one BULK_GOODS_RECORD. Element order differs
                            // from slot order: slot 7 (HS code) is written after slots 8 to 10.
                            arrParam = (string[])paramList[i1];

                            element5 = commFunction.addChildElement(xmldocument, element4, "BULK_GOODS_RECORD", "");
                            commFunction.addChildElement(xmldocument, element5, "SERIAL_NO", arrParam[4]);
                            commFunction.addChildElement(xmldocument, element5, "CountryID", arrParam[5]);
                            commFunction.addChildElement(xmldocument, element5, "CIQ_CODE", arrParam[6]);
                            commFunction.addChildElement(xmldocument, element5, "GOODS_CN", arrParam[8]);
                            commFunction.addChildElement(xmldocument, element5, "GOODS_MODEL", arrParam[9]);
                            commFunction.addChildElement(xmldocument, element5, "GOODS_SPEC", arrParam[10]);
                            commFunction.addChildElement(xmldocument, element5, "ProductHSCode", arrParam[7]);
                            commFunction.addChildElement(xmldocument, element5, "QUANTITY", arrParam[11]);
                            commFunction.addChildElement(xmldocument, element5, "QUANTITY_UNIT_CODE", arrParam[12]);
                            commFunction.addChildElement(xmldocument, element5, "AmountUnitName", arrParam[13]);
                            commFunction.addChildElement(xmldocument, element5, "WEIGHT", arrParam[14]);
                            commFunction.addChildElement(xmldocument, element5, "WEIGHT_UNIT_CODE", arrParam[15]);
                            commFunction.addChildElement(xmldocument, element5, "WeightUnitName", arrParam[16]);
                            commFunction.addChildElement(xmldocument, element5, "STD_QUANTITY", arrParam[17]);
                            commFunction.addChildElement(xmldocument, element5, "STD_QUANTITY_UNIT", arrParam[18]);
                            commFunction.addChildElement(xmldocument, element5, "CIQNumberUnitName", arrParam[19]);
                            commFunction.addChildElement(xmldocument, element5, "STD_WEIGHT", arrParam[20]);
                            commFunction.addChildElement(xmldocument, element5, "STD_WEIGHT_UNIT", arrParam[21]);
                            commFunction.addChildElement(xmldocument, element5, "CIQWeightUnitName", arrParam[22]);
                            commFunction.addChildElement(xmldocument, element5, "iSec", arrParam[23]);
                            commFunction.addChildElement(xmldocument, element5, "MODELNAME", arrParam[24]);
                        }
                    }
                }

                // The result is assigned only after the whole document is built, so partial XML is
                // never returned.
                strResult = xmldocument.OuterXml;
            }
            catch (Exception excpErr)
            {
                // Only the message and stack trace are logged, and the empty initial result is
                // returned.
                Logger.error(excpErr.Message + "\r\n" + excpErr.StackTrace);
            }
            finally
            {
                dbConn.Close();
            }

            return strResult;
        }
        /// <summary>
        /// Reads the detail rows of one batch, one string[25] per row, on an open connection that
        /// the caller owns, then optionally merges rows. Returns null when the connection is null
        /// or either key is empty. The column in slot 4, the sort order and the merge pass all hang
        /// on the same ProductionName and version tests, so they must change together.
        /// </summary>
        private ArrayList GetComposeBatchInfo(System.Data.OleDb.OleDbConnection dbConn,
            string ComposeBatchID, string EnterpriseCode)
        {
            if (dbConn == null)
            {
                return null;
            }
            if (EnterpriseCode == null || EnterpriseCode.Length < 1)
            {
                return null;
            }
            if (ComposeBatchID == null || ComposeBatchID.Length < 1)
            {
                return null;
            }

            string[] arrParam = null;
            ArrayList paramList = new ArrayList();

            StringBuilder strSql = new StringBuilder(500);

            //根据不同版本控制输出参数
            string strProductionName = new ClsAppSetting().ReadAppSetting("ProductionName");
            // An empty version string passes every version test below, so it selects ComposeNO and
            // the two extra columns.
            string strVersion = SystemInfo.getInstance().iQSVersion;

            System.Data.OleDb.OleDbCommand dbCmd = null;
            System.Data.OleDb.OleDbDataReader dbReader = null;

            string strDBType = "";
            string strTemp = "PROVIDER";

            strDBType = dbConn.ConnectionString.ToUpper().Trim();
            strDBType = strDBType.Substring(strDBType.IndexOf(strTemp) + strTemp.Length + 1);
            strDBType = strDBType.Substring(0, strDBType.IndexOf(";"));
            if (strDBType.StartsWith("MICROSOFT.JET.OLEDB"))
            {
                strDBType = "ACCESS";
            }
            else
            {
                strDBType = "SQLSERVER";
            }

            #region "产生SQL语句"
            strSql.Append("SELECT A.ComposeBatchID, C.RegistrationCode, A.EnterpriseCode, B.ComposeBatchType,");
            // Slot 4 is ComposeNO when the setting is empty or the first name and the version
            // meets the higher threshold, and also for the second name; otherwise it is
            // ProductBatchID. The merge functions group on slot 4, so this choice decides which
            // rows count as one goods line.
            if (strProductionName.Equals("") || strProductionName.Equals("iQS"))
            {
                if (strVersion.Length < 1 || commFunction.compareVersion(strVersion, "3.0.1066.0030") >= 0)
                {
                    strSql.Append(" A.ComposeNO,");
                }
                else
                {
                    strSql.Append(" A.ProductBatchID,");
                }
            }
            else if (strProductionName.Equals("iEQM"))
            {
                strSql.Append(" A.ComposeNO,");
            }
            else
            {
                strSql.Append(" A.ProductBatchID,");
            }
            // Column order here is slot order in the reading loop: 5 country, 6 CIQ code, 7 HS
            // code, 8 goods name, 9 model, 10 specification, 11-13 quantity with unit code and
            // name, 14-16 weight likewise, 17-19 standard quantity, 20-22 standard weight.
            strSql.Append(" D.CountryID, E.ProductCiqCode, E.ProductHSCode, A.DeclareGoodsName,");
            strSql.Append(" E.ProductModel, E.Specification, A.DeclareQuantity,");
            strSql.Append(" A.DeclareQuantityUnitCode, A.DeclareQuantityUnitName,");
            strSql.Append(" A.DeclareWeight, A.DeclareWeightUnitCode, A.DeclareWeightUnitName,");
            strSql.Append(" A.HSQuantity, E.HSUnitQuantityID, E.HSUnitQuantityName,");
            strSql.Append(" A.HSWeight, E.HSUnitWeightID, E.HSUnitWeightName");
            // Columns 23 and 24 are selected only under the lower threshold test. The reading loop
            // repeats exactly this test before reading them, so the two must stay identical or the
            // reads would run past the selected columns.
            if (strProductionName.Equals("") || strProductionName.Equals("iQS"))
            {
                if ((strVersion.Length < 1 || commFunction.compareVersion(strVersion, "3.0.1066.0012") >= 0))
                {
                    strSql.Append(", A.iSec, A.ModelName");
                }
            }
            // The Access branch nests the joins in parentheses as Jet SQL requires; the SQL Server
            // branch writes the same joins flat.
            if (strDBType.Equals("ACCESS"))
            {
                strSql.Append(" FROM (((T_P_ComposeBatchDetail A");
                strSql.Append(" LEFT OUTER JOIN T_P_ComposeBatch B ON A.EnterpriseCode = B.EnterpriseCode AND A.ComposeBatchID = B.ComposeBatchID)");
                strSql.Append(" LEFT OUTER JOIN T_Base_Enterprise C ON A.EnterpriseCode = C.EnterpriseCode)");
                strSql.Append(" LEFT OUTER JOIN T_P_ProductBatch D ON A.EnterpriseCode = D.EnterpriseCode AND A.ProductBatchID = D.ProductBatchID)");
            }
            else
            {
                strSql.Append(" FROM T_P_ComposeBatchDetail A");
                strSql.Append(" LEFT OUTER JOIN T_P_ComposeBatch B ON A.EnterpriseCode = B.EnterpriseCode AND A.ComposeBatchID = B.ComposeBatchID");
                strSql.Append(" LEFT OUTER JOIN T_Base_Enterprise C ON A.EnterpriseCode = C.EnterpriseCode");
                strSql.Append(" LEFT OUTER JOIN T_P_ProductBatch D ON A.EnterpriseCode = D.EnterpriseCode AND A.ProductBatchID = D.ProductBatchID");
            }
            strSql.Append(" LEFT OUTER JOIN T_Base_EntProduct E ON A.EnterpriseCode = E.EnterpriseCode AND A.EntProductId = E.EntProductId");
            strSql.Append(" WHERE (A.EnterpriseCode = ?) AND (A.ComposeBatchID = ?)");
            // Sorting keeps one batch's rows together in slot-4 order, and the merge functions
            // emit groups in order of first appearance, so their output keeps this order.
            strSql.Append(" ORDER BY A.EnterpriseCode, A.ComposeBatchID,");
            if (strProductionName.Equals("") || strProductionName.Equals("iQS"))
            {
                if (strVersion.Length < 1 || commFunction.compareVersion(strVersion, "3.0.1066.0030") >= 0)
                {
                    strSql.Append(" A.ComposeNO");
                }
                else
                {
                    strSql.Append(" A.ProductBatchID");
                }
            }
            else if (strProductionName.Equals("iEQM"))
            {
                strSql.Append(" A.ComposeNO");
            }
            else
            {
                strSql.Append(" A.ProductBatchID");
            }
            #endregion

            try
            {
                dbCmd = new System.Data.OleDb.OleDbCommand();
                dbCmd.Connection = dbConn;
                dbCmd.CommandText = strSql.ToString();
                // Positional parameters: enterprise code first, batch id second, matching the
                // WHERE clause.
                dbCmd.Parameters.Add("1", System.Data.OleDb.OleDbType.VarWChar).Value = EnterpriseCode;
                dbCmd.Parameters.Add("2", System.Data.OleDb.OleDbType.VarWChar).Value = ComposeBatchID;
                dbReader = dbCmd.ExecuteReader();
                while (dbReader.Read())
                {
                    arrParam = new string[25];
                    arrParam[0] = commFunction.getDbString(dbReader, 0);
                    arrParam[1] = commFunction.getDbString(dbReader, 1);
                    arrParam[2] = commFunction.getDbString(dbReader, 2);
                    arrParam[3] = commFunction.getDbString(dbReader, 3);
                    arrParam[4] = commFunction.getDbString(dbReader, 4);
                    arrParam[5] = commFunction.getDbString(dbReader, 5);
                    arrParam[6] = commFunction.getDbString(dbReader, 6);
                    arrParam[7] = commFunction.getDbString(dbReader, 7);
                    arrParam[8] = commFunction.getDbString(dbReader, 8);
                    arrParam[9] = commFunction.getDbString(dbReader, 9);
                    arrParam[10] = commFunction.getDbString(dbReader, 10);
                    arrParam[11] = commFunction.getDbString(dbReader, 11);
                    arrParam[12] = commFunction.getDbString(dbReader, 12);
                    arrParam[13] = commFunction.getDbString(dbReader, 13);
                    arrParam[14] = commFunction.getDbString(dbReader, 14);
                    arrParam[15] = commFunction.getDbString(dbReader, 15);
                    arrParam[16] = commFunction.getDbString(dbReader, 16);
                    arrParam[17] = commFunction.getDbString(dbReader, 17);
                    arrParam[18] = commFunction.getDbString(dbReader, 18);
                    arrParam[19] = commFunction.getDbString(dbReader, 19);
                    arrParam[20] = commFunction.getDbString(dbReader, 20);
                    arrParam[21] = commFunction.getDbString(dbReader, 21);
                    arrParam[22] = commFunction.getDbString(dbReader, 22);
                    // When columns 23 and 24 were not selected, slot 23 is '-1' and slot 24 is
                    // empty, so the XML writer finds all 25 slots filled.
                    if (strProductionName.Equals("") || strProductionName.Equals("iQS"))
                    {
                        if ((strVersion.Length < 1 || commFunction.compareVersion(strVersion, "3.0.1066.0012") >= 0))
                        {
                            arrParam[23] = commFunction.getDbString(dbReader, 23);
                            arrParam[24] = commFunction.getDbString(dbReader, 24);
                        }
                        else
                        {
                            arrParam[23] = "-1";
                            arrParam[24] = "";
                        }
                    }
                    else
                    {
                        arrParam[23] = "-1";
                        arrParam[24] = "";
                    }
                    paramList.Add(arrParam);
                }
            }
            catch (Exception excpErr)
            {
                Logger.error(excpErr.Message + "\r\n" + excpErr.StackTrace);
            }
            finally
            {
                // Only the reader is closed; the connection belongs to the caller and stays open
                // for the next batch.
                try
                {
                    if (dbReader != null)
                    {
                        dbReader.Close();
                    }
                }
                catch { }
            }

            // The merge choice mirrors the slot-4 choice. Under the first setting, rows keyed by
            // ComposeNO are decrypted and summed; under the second setting, they are summed as
            // plain numbers. Rows keyed by ProductBatchID are returned unmerged. After a read
            // error, the partial list takes the same path.
            if (strProductionName.Equals("") || strProductionName.Equals("iQS"))
            {
                if (strVersion.Length < 1 || commFunction.compareVersion(strVersion, "3.0.1066.0030") >= 0)
                {
                    return DoArrayListXM(paramList);
                }
                else
                {
                    return paramList;
                }
            }
            else if (strProductionName.Equals("iEQM"))
            {
                return DoArrayListGZ(paramList);
            }
            else
            {
                return paramList;
            }
        }
        /// <summary>
        /// Collapses rows that share enterprise code (slot 2), batch id (slot 0) and slot 4 into
        /// one row. That row's slots 11, 14, 17 and 20 hold the sums of the decrypted values,
        /// written back as plain number text. The list passed in is emptied. Example: rows (N1, 2),
        /// (N2, 5), (N1, 3) give (N1, 5) and (N2, 5), in first-appearance order.
        /// </summary>
        private ArrayList DoArrayListXM(ArrayList BulkParam)
        {
            double decTempQuantity = 0;
            double decTempWeight = 0;
            double decTempStdQuantity = 0;
            double decTempStdWeight = 0;

            string[] tmpArray = null;
            string[] cArray = null;
            ArrayList params1 = new ArrayList();

            ClsDES objDES = new ClsDES();
            string strKeySerial = "KEY_HERE";
            string strKeyIV = "IV__HERE";
            string strResult = "";

            try
            {
                while (BulkParam.Count > 0)
                {
                    strResult = "";
                    // The first remaining row is copied into a new array, so the sums can be
                    // written without touching the input row object.
                    cArray = new string[25];
                    ((string[])BulkParam[0]).CopyTo(cArray, 0);

                    // Each quantity field is decrypted with the fixed key and IV and then parsed.
                    // Decode yields '0' for text that is not Base64 and an empty string when
                    // decryption fails.
                    strResult = objDES.DESMethod(strKeySerial, strKeyIV, cArray[20], "DECRYPT");
                    decTempStdWeight = commFunction.doubleParse(strResult, 0);
                    strResult = objDES.DESMethod(strKeySerial, strKeyIV, cArray[17], "DECRYPT");
                    decTempStdQuantity = commFunction.doubleParse(strResult, 0);
                    strResult = objDES.DESMethod(strKeySerial, strKeyIV, cArray[14], "DECRYPT");
                    decTempWeight = commFunction.doubleParse(strResult, 0);
                    strResult = objDES.DESMethod(strKeySerial, strKeyIV, cArray[11], "DECRYPT");
                    decTempQuantity = commFunction.doubleParse(strResult, 0);

                    // Scanning from the end down to index 1 lets RemoveAt(i) drop a matched row
                    // without shifting rows not yet visited. Index 0 is the row being accumulated
                    // and is removed after the loop.
                    for (int i = BulkParam.Count - 1; i > 0; i--)
                    {
                        tmpArray = ((string[])BulkParam[i]);
                        strResult = "";
                        if (tmpArray[2].Equals(cArray[2]) && tmpArray[0].Equals(cArray[0])
                            && tmpArray[4].Equals(cArray[4]))
                        {
                            strResult = objDES.DESMethod(strKeySerial, strKeyIV, tmpArray[20], "DECRYPT");
                            decTempStdWeight += commFunction.doubleParse(strResult, 0);
                            strResult = objDES.DESMethod(strKeySerial, strKeyIV, tmpArray[17], "DECRYPT");
                            decTempStdQuantity += commFunction.doubleParse(strResult, 0);
                            strResult = objDES.DESMethod(strKeySerial, strKeyIV, tmpArray[14], "DECRYPT");
                            decTempWeight += commFunction.doubleParse(strResult, 0);
                            strResult = objDES.DESMethod(strKeySerial, strKeyIV, tmpArray[11], "DECRYPT");
                            decTempQuantity += commFunction.doubleParse(strResult, 0);
                            BulkParam.RemoveAt(i);
                        }
                    }
                    // Slot 23 is set to '-1' on every merged row, whatever iSec value the first
                    // row carried.
                    cArray[23] = "-1";
                    cArray[20] = decTempStdWeight.ToString();
                    cArray[17] = decTempStdQuantity.ToString();
                    cArray[14] = decTempWeight.ToString();
                    cArray[11] = decTempQuantity.ToString();
                    // Removing index 0 on each pass shrinks the list, so the outer loop ends once
                    // every row is consumed.
                    BulkParam.RemoveAt(0);
                    params1.Add(cArray);
                }
            }
            catch (Exception excpErr)
            {
                // On an error, the rows merged so far are returned and the rest of the input is
                // dropped.
                Logger.error(excpErr.Message + "\r\n" + excpErr.StackTrace);
            }

            return params1;
        }
        /// <summary>
        /// Uses the same grouping, summing and emptying of the input as DoArrayListXM, but parses
        /// slots 11, 14, 17 and 20 directly as numbers with no decryption.
        /// </summary>
        private ArrayList DoArrayListGZ(ArrayList BulkParam)
        {
            double decTempQuantity = 0;
            double decTempWeight = 0;
            double decTempStdQuantity = 0;
            double decTempStdWeight = 0;

            string[] tmpArray = null;
            string[] cArray = null;
            ArrayList params1 = new ArrayList();
            try
            {
                while (BulkParam.Count > 0)
                {
                    cArray = new string[25];
                    ((string[])BulkParam[0]).CopyTo(cArray, 0);

                    decTempStdWeight = commFunction.doubleParse(cArray[20], 0);
                    decTempStdQuantity = commFunction.doubleParse(cArray[17], 0);
                    decTempWeight = commFunction.doubleParse(cArray[14], 0);
                    decTempQuantity = commFunction.doubleParse(cArray[11], 0);

                    // Scans from the end down to index 1, so removing a matched row leaves the
                    // unvisited indices unchanged.
                    for (int i = BulkParam.Count - 1; i > 0; i--)
                    {
                        tmpArray = ((string[])BulkParam[i]);
                        if (tmpArray[2].Equals(cArray[2]) && tmpArray[0].Equals(cArray[0])
                            && tmpArray[4].Equals(cArray[4]))
                        {
                            decTempStdWeight += commFunction.doubleParse(tmpArray[20], 0);
                            decTempStdQuantity += commFunction.doubleParse(tmpArray[17], 0);
                            decTempWeight += commFunction.doubleParse(tmpArray[14], 0);
                            decTempQuantity += commFunction.doubleParse(tmpArray[11], 0);
                            BulkParam.RemoveAt(i);
                        }
                    }
                    // As in the decrypting merge, slot 23 becomes '-1' and the four sums replace
                    // the original text.
                    cArray[23] = "-1";
                    cArray[20] = decTempStdWeight.ToString();
                    cArray[17] = decTempStdQuantity.ToString();
                    cArray[14] = decTempWeight.ToString();
                    cArray[11] = decTempQuantity.ToString();
                    BulkParam.RemoveAt(0);
                    params1.Add(cArray);
                }
            }
            catch (Exception excpErr)
            {
                Logger.error(excpErr.Message + "\r\n" + excpErr.StackTrace);
            }

            return params1;
        }

    }
}
