/*
 * Receives a bulk-cargo manifest as an XML string, parses its goods records and writes them to a
 * database through OLE DB. A caller sets the connection string and message through the write-only
 * properties and then calls SaveXmlMessageToData, which passes the message to PaseMessage.
 * PaseMessage builds one BulkMessage for each child of the first TORRALIX_BULK element, collects
 * that manifest's GoodMessage records and hands them to SaveDB. SaveDB deletes and then inserts
 * each row inside one transaction per manifest. Errors come back as strings, where empty means
 * success, and the latest one is also kept in strError for GetErrorMessage.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data.OleDb;

namespace iQSAsst
{
	/// <summary>
	/// B类企业散货舱单接收组件，解析舱单报文，并存入中间数据库。
	/// </summary>
	public class BtoBi
	{
		/// <summary>
		/// Connection string used by SaveDB; while it is empty, both SaveXmlMessageToData and
		/// SaveDB return an error without touching the database.
		/// </summary>
		private string strConn="";
		/// <summary>
		/// Pending message text; it is cleared only after a save returns no error, so a failed
		/// message stays set and a second call retries it.
		/// </summary>
		private string strXmlMessage="";
		/// <summary>
		/// Latest error text: reset at the start of each save, then set from any exception caught
		/// in PaseMessage or SaveDB, and finally replaced by the save's overall result.
		/// </summary>
		private string strError="";

		public string SetStrConn
		{
			set
			{
				this.strConn=value;
			}
		}

		public string SetStrXmlMessage
		{
			set
			{
				this.strXmlMessage=value;
			}
		}

		public string GetErrorMessage
		{
			get
			{
				return strError;
			}
		}


		/// <summary>
		/// 构造函数
		/// </summary>
		public BtoBi()
		{
			strConn="";
			strXmlMessage="";
			strError="";
		}

		/// <summary>
		/// 保存舱单报文数据到数据库
		/// </summary>
		/// <param name="DESKey">DES密钥</param>
		/// <param name="DESIv">DES向量</param>
		/// <returns>错误消息，为""则无错误</returns>
		public string SaveXmlMessageToData(string DESKey,string DESIv)
		{
			// Cleared first so GetErrorMessage does not report an error left over from an earlier
			// call.
			strError="";

			if(strConn.Equals(""))
			{
				strError="数据库连接串必须提供!";
				return strError;
			}

			if(strXmlMessage.Equals(""))
			{
				strError="数据报文体必须提供!";
				return strError;
			}
			// The trim means a whitespace-only result still counts as success and clears the
			// pending message.
			strError = PaseMessage(strXmlMessage, DESKey, DESIv);
			if (strError.Trim().Equals(""))
				strXmlMessage = "";
			return strError;
		}

		/// <summary>
		/// 解析报文接口
		/// </summary>
		/// <param name="message">报文内容</param>
		/// <returns>错误消息，为""则无错误</returns>
		private string PaseMessage(string message,string DESKey,string DESIv)
		{
			string errorMessage="";
            System.Collections.ArrayList arrayList = null;
            System.Xml.XmlDocument doc = null;
			System.Xml.XmlNodeList xmlNodeList=null;
			System.Xml.XmlNodeList xmlNodeChildList=null;
			System.Xml.XmlNodeList xmlSubNodeList=null;
			System.Xml.XmlNodeList xmlSubNodeChildList=null;

			System.Xml.XmlNode xmlNode=null;
            System.Xml.XmlElement xmlEleNode = null;
			BulkMessage bulkMesg=null;
			GoodMessage goodMesg=null;
			int iBulkCount=0;
			int iRecordCount=0;
			int iChildCount=0;
			string nodevalue="";
			string nodename="";

    		try
			{
				doc = new System.Xml.XmlDocument();
				doc.XmlResolver=null;	// 不解析报文中的外部实体
				doc.PreserveWhitespace=true;
				// PreserveWhitespace keeps whitespace text nodes, so every ChildNodes list below
				// can contain them alongside elements.
				doc.LoadXml(message);

				// Only the first TORRALIX_BULK element is read; if none exists, Item(0) returns
				// null and the resulting exception is caught below and returned as the error.
				xmlNodeList = doc.GetElementsByTagName("TORRALIX_BULK");
				xmlNodeChildList = xmlNodeList.Item(0).ChildNodes;
				iBulkCount = xmlNodeChildList.Count;
				arrayList = new ArrayList();

				// Every child of TORRALIX_BULK counts as one manifest, whitespace nodes included;
				// such a node yields no goods, so SaveDB runs with an empty list.
				for (int i=0;i<iBulkCount;i++)
				{
					bulkMesg = new BulkMessage();
					xmlSubNodeList=xmlNodeChildList.Item(i).ChildNodes;
					iRecordCount=xmlSubNodeList.Count;
					// One list is reused for all manifests; clearing it here keeps goods from an
					// earlier manifest from being saved again under the next one.
					arrayList.Clear();
					for (int j=0;j<iRecordCount;j++)
					{
						xmlNode = xmlSubNodeList.Item(j);
						nodevalue=xmlNode.InnerText;
						// Upper-casing makes these top-level matches case-insensitive; nodes with
						// any other name, such as whitespace nodes, match no branch and are
						// ignored.
						nodename=xmlNode.Name.ToUpper();
						if (nodename.Equals("BULK_NO"))
						{
							bulkMesg.BULK_NO=nodevalue;
						}
						else if (nodename.Equals("ENTERPRISECODE"))
						{
							bulkMesg.EnterpriseCode=nodevalue;
						}
						else if (nodename.Equals("REG_NO"))
						{
							bulkMesg.REG_NO=nodevalue;
						}
						else if (nodename.Equals("COMPOSEBATCHTYPE"))
						{
							// The element's content is not read: its presence alone sets the type
							// to "0", and without it BULK_TYPE stays empty.
							bulkMesg.BULK_TYPE="0";
						}
						else if (nodename.Equals("BULK_GOODS_DESC"))
						{
							xmlSubNodeChildList=xmlNode.ChildNodes;
							iChildCount=xmlSubNodeChildList.Count;
							for (int m=0;m<iChildCount;m++)
							{
								// Only element children become goods records; whitespace between
								// records is skipped.
								if (!(xmlSubNodeChildList.Item(m) is System.Xml.XmlElement))
									continue;	// 跳过货物记录之间的空白
								goodMesg=new GoodMessage();
								// This back-reference is how SaveDB gets the manifest number,
								// registration number, enterprise code and type for every goods
								// row.
								goodMesg.bulkMessage=bulkMesg;
                                xmlEleNode = (System.Xml.XmlElement)xmlSubNodeChildList.Item(m);
                                goodMesg.SERIAL_NO = commFunction.getNodeValue(xmlEleNode, "SERIAL_NO");
                                goodMesg.CIQ_CODE = commFunction.getNodeValue(xmlEleNode, "CIQ_CODE");
                                goodMesg.ORI_AREA_CODE = commFunction.getNodeValue(xmlEleNode, "CountryID");//原产国
                                goodMesg.HS_CODE = commFunction.getNodeValue(xmlEleNode, "ProductHSCode");
                                goodMesg.GOODS_CN  = commFunction.getNodeValue(xmlEleNode, "GOODS_CN");
                                goodMesg.GOODS_MODEL  = commFunction.getNodeValue(xmlEleNode, "GOODS_SPEC");
                     
                                ClsDES des = new ClsDES();
                                string nquantity = commFunction.getNodeValue(xmlEleNode, "QUANTITY");
                                string nweight = commFunction.getNodeValue(xmlEleNode, "WEIGHT");
                                string nstdquantity = commFunction.getNodeValue(xmlEleNode, "STD_QUANTITY");
                                // Quantity, weight and second quantity are decrypted only when
                                // both key and IV are non-blank after trimming; otherwise the
                                // element text is stored as it is.
                                if (DESKey.Trim() != "" && DESIv.Trim() != "")
                                {
                                    goodMesg.QUANTITY = des.DESMethod(DESKey.Trim(), DESIv, nquantity, "DECRYPT");
                                    goodMesg.WEIGHT = des.DESMethod(DESKey, DESIv, nweight, "DECRYPT");
                                    goodMesg.STD_QUANTITY = des.DESMethod(DESKey, DESIv, nstdquantity, "DECRYPT");
                                }
                                else
                                {
                                    goodMesg.QUANTITY = commFunction.getNodeValue(xmlEleNode, "QUANTITY");
                                    goodMesg.WEIGHT = commFunction.getNodeValue(xmlEleNode, "WEIGHT");
                                    goodMesg.STD_QUANTITY = commFunction.getNodeValue(xmlEleNode, "STD_QUANTITY");
                                }
                                goodMesg.QUANTITY_UNIT_CODE  = commFunction.getNodeValue(xmlEleNode, "QUANTITY_UNIT_CODE");
                                goodMesg.WEIGHT_UNIT_CODE = commFunction.getNodeValue(xmlEleNode, "WEIGHT_UNIT_CODE");
                                goodMesg.STD_UNIT = commFunction.getNodeValue(xmlEleNode, "STD_QUANTITY_UNIT");
                                goodMesg.MODEL = commFunction.getNodeValue(xmlEleNode, "MODELNAME");
								// When the second quantity is exactly "0" after trimming, it and
								// its unit are replaced by STD_WEIGHT and STD_WEIGHT_UNIT, with
								// decryption under the same rule. Example: STD_QUANTITY "0" and
								// STD_WEIGHT "12.5" store 12.5 with the weight unit.
								if (goodMesg.STD_QUANTITY.Trim().Equals("0"))
								{
                                    string stdweight = commFunction.getNodeValue(xmlEleNode, "STD_WEIGHT");
                                    if (DESKey.Trim() != "" && DESIv.Trim() != "")
                                    {
                                        goodMesg.STD_QUANTITY = des.DESMethod(DESKey, DESIv, stdweight, "DECRYPT");
                                    }
                                    else
                                    {
                                        goodMesg.STD_QUANTITY = commFunction.getNodeValue(xmlEleNode, "STD_WEIGHT");
                                    }
									goodMesg.STD_UNIT=commFunction.getNodeValue(xmlEleNode,"STD_WEIGHT_UNIT");
								}
								// A unit code of "000" is stored as empty, and so is a second unit
								// of "<无单位>".
								if (goodMesg.QUANTITY_UNIT_CODE.Trim().Equals("000"))
									goodMesg.QUANTITY_UNIT_CODE="";
								if (goodMesg.WEIGHT_UNIT_CODE.Trim().Equals("000"))
									goodMesg.WEIGHT_UNIT_CODE="";
								if (goodMesg.STD_UNIT.Trim().Equals("<无单位>"))
									goodMesg.STD_UNIT="";
								arrayList.Add(goodMesg);
							}
						}
					}
					// Each manifest is saved as soon as it is parsed; the first error stops the
					// loop, but manifests already committed stay in the database.
					errorMessage=SaveDB(arrayList);
					if (errorMessage.Trim().Length>0)
						break;
				}
			}
			catch (Exception ex)
			{
                // Parse failures and other unexpected failures are logged and stored in strError,
                // and their message is appended to any error text already held.
                Logger.error(ex.Message + "\r\n" + ex.StackTrace);
				this.strError=ex.Message;
				errorMessage=errorMessage+ex.Message;
			}

			return errorMessage;
		}

		/// <summary>
		/// 添加命令参数
		/// </summary>
		private static void AddParam(System.Data.OleDb.OleDbCommand cmd, string value)
		{
			// Parameters are named @p0, @p1 and so on from the current count, but OLE DB binds
			// them by position to the ? marks, so the call order must match the placeholder order.
			// Null values are sent as empty strings.
			cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, value ?? "");
		}

		/// <summary>
		/// 保存舱单报文数据到数据表 Ciq_Out_Apl_Bulk_Goods
		/// </summary>
		/// <param name="arrayList">数据结构</param>
		/// <returns>错误消息，为""则无错误</returns>
        public string SaveDB(System.Collections.ArrayList arrayList)
		{
            System.Data.OleDb.OleDbConnection conn = null;
            System.Data.OleDb.OleDbTransaction cmdTransaction = null;
            System.Data.OleDb.OleDbCommand cmdExecute = null;

			string errorMessage="";
			System.Text.StringBuilder sbSQL=new System.Text.StringBuilder(1000);
			

			if (strConn.Equals(""))
			{				
				errorMessage+="数据连接字符串为空！";
				return errorMessage;
			}

			try
			{
				#region 执行数据保存
				// One connection and one transaction cover the whole list, so either every goods
				// row of this manifest is written or, on any exception, none is.
				conn=new OleDbConnection();
				conn.ConnectionString = strConn;
				conn.Open();					

				cmdTransaction=conn.BeginTransaction();
				cmdExecute=new System.Data.OleDb.OleDbCommand();
				cmdExecute.Connection =conn;
				cmdExecute.Transaction = cmdTransaction;				

				foreach (GoodMessage tmp in arrayList)
				{
					// Deleting any row with the same manifest number, registration number and
					// serial first lets a resent message replace its earlier rows instead of
					// adding duplicates.
					sbSQL.Remove(0,sbSQL.Length);
					sbSQL.Append("delete from Ciq_Out_Apl_Bulk_Goods where BulkNo=?");
					sbSQL.Append(" and RegNo=?");
					sbSQL.Append(" and Serial=?");
					cmdExecute.CommandText=sbSQL.ToString();
					cmdExecute.Parameters.Clear();
					AddParam(cmdExecute, tmp.bulkMessage.BULK_NO);
					AddParam(cmdExecute, tmp.bulkMessage.REG_NO);
					AddParam(cmdExecute, tmp.SERIAL_NO);
					cmdExecute.ExecuteNonQuery();

					sbSQL.Remove(0,sbSQL.Length);
					sbSQL.Append("INSERT INTO Ciq_Out_Apl_Bulk_Goods (");
					sbSQL.Append(" BulkNo, EnterpriseCode, RegNo, Serial, BulkType, CnName,");
					sbSQL.Append(" CnName_Sta, EnName, EnName_Sta, Model, HsCode, CiqType,");
					sbSQL.Append(" ManuPlaceCode, ManuPlace, Weight, WeightUnitCode, WeightUnit,");
					sbSQL.Append(" Weight_Sta, WeightUnitCode_Sta, WeightUnit_Sta, Quantity,");
					sbSQL.Append(" QuantityUnitCode, QuantityUnit, Quantity_Sta, QuantityUnitCode_Sta,");
					sbSQL.Append(" QuantityUnit_Sta, Amount, MoneyUnitCode, MoneyUnit, PackQuantity,");
					sbSQL.Append(" PackUnitCode, PackUnit, Price, Waste_Flag, PurposeCode,");
					sbSQL.Append(" PurposeName, ManuCode, ManuName, CHECKUP_TYPE_CODE,");
					sbSQL.Append(" CHECKUP_TYPE_NAME, INSP_MODE_CODE, INSP_MODE_NAME, CHECKUP_WORK_CODE,");
					sbSQL.Append(" CHECKUP_WORK_NAME, CONDITION_FLAG_CODE, CONDITION_FLAG_NAME, CIQ_Code)");
					// Each ? takes the next AddParam value in order, 27 placeholders against 27
					// calls below; the '' literals fill name and checkup columns that the message
					// does not supply.
					sbSQL.Append(" VALUES (?,?,?,?,?,?,'',?,'',?,?,'',?,'',");
					sbSQL.Append("?,?,'',?,?,'',?,?,'',?,?,'',");
					sbSQL.Append("?,?,'',?,?,'',?,?,?,'',?,");
					sbSQL.Append("'','','','','','','','','',?)");
					cmdExecute.CommandText=sbSQL.ToString();
					cmdExecute.Parameters.Clear();
					AddParam(cmdExecute, tmp.bulkMessage.BULK_NO);
					AddParam(cmdExecute, tmp.bulkMessage.EnterpriseCode);
					AddParam(cmdExecute, tmp.bulkMessage.REG_NO);
					AddParam(cmdExecute, tmp.SERIAL_NO);
					AddParam(cmdExecute, tmp.bulkMessage.BULK_TYPE);
					AddParam(cmdExecute, tmp.GOODS_CN);
					AddParam(cmdExecute, tmp.GOODS_EN);
					AddParam(cmdExecute, tmp.MODEL);
					AddParam(cmdExecute, tmp.HS_CODE);
					// Country of origin goes into ManuPlaceCode.
					AddParam(cmdExecute, tmp.ORI_AREA_CODE);
					AddParam(cmdExecute, tmp.WEIGHT);
					AddParam(cmdExecute, tmp.WEIGHT_UNIT_CODE);
					// The second quantity and its unit fill the Weight_Sta pair here and, two
					// parameters later, the Quantity_Sta pair as well.
					AddParam(cmdExecute, tmp.STD_QUANTITY);
					AddParam(cmdExecute, tmp.STD_UNIT);
					AddParam(cmdExecute, tmp.QUANTITY);
					AddParam(cmdExecute, tmp.QUANTITY_UNIT_CODE);
					AddParam(cmdExecute, tmp.STD_QUANTITY);
					AddParam(cmdExecute, tmp.STD_UNIT);
					AddParam(cmdExecute, tmp.AMOUNT);
					AddParam(cmdExecute, tmp.MONEY_UNIT);
					AddParam(cmdExecute, tmp.PACK_QUAN);
					AddParam(cmdExecute, tmp.PACK_KIND);
					AddParam(cmdExecute, tmp.PRICE);
					AddParam(cmdExecute, tmp.WASTE_FLAG);
					AddParam(cmdExecute, tmp.PURPOSE_CODE);
					// PROD_REG_NO fills ManuCode.
					AddParam(cmdExecute, tmp.PROD_REG_NO);
					AddParam(cmdExecute, tmp.CIQ_CODE);
					cmdExecute.ExecuteNonQuery();
				}

				// The commit is reached only after every delete and insert in the list has
				// succeeded.
				cmdTransaction.Commit();
				#endregion
			}
			catch(Exception ex)
			{
				this.strError=ex.Message;
				errorMessage+=ex.Message;
				try
				{
					// A failure of the rollback itself is swallowed, so the original exception
					// message is the one returned and logged.
					cmdTransaction.Rollback();
				}
				catch
				{}

				Logger.error(ex.Message + "\r\n" + ex.StackTrace);
			}
			finally
			{
				conn.Close();
			}
			return errorMessage;
		}
	}
}
