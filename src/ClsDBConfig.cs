/*
 * Resolves OLE DB connection strings for several services and keeps them in encrypted .dat files
 * in the startup folder. getConnectString picks a file by its sign argument, and the read methods
 * decrypt it with rc4 and the SystemInfo seed key. For signs 0 and 1, when nothing usable is
 * stored, a write method finds the install folder through the registry, builds a string, proves it
 * by opening an OleDbConnection, and then writes it encrypted. The X1, X4 and X5 files hold an XML
 * document of server, user, password and per-service database names, while X2 and X3 hold the
 * encrypted connection string itself. Each write method first calls LoadFiles so that supporting
 * files missing from the startup folder are copied in from the search folder, and most failures
 * are caught and logged and turn into an empty return value.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Data;
using RDEX.iRdexClient;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using module0;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace iQSAsst
{
	public class ClsDBConfig
	{
        /// <summary>
        /// Win32 INI reader: copies the value of key under [section] in filePath into retVal, or
        /// def when the key or file is absent; size caps how much fits, so the 255-character
        /// buffers used below truncate longer values.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);     

		public ClsDBConfig()
		{
		}
		/// <summary>
		/// Returns the connection string for the service chosen by sign. Sign 0 tries the X1 XML
		/// file, then the X2 file, and then rebuilds X2 from the registry install folder. Sign 1
		/// tries X3 and rebuilds it the same way. Signs 2 and 3 only read X4 and X5, because their
		/// writers need server and credentials from a caller. Any other sign, or every step coming
		/// up empty, gives "".
		/// </summary>
		public string getConnectString(int sign)
		{
            // Subkey under HKEY_LOCAL_MACHINE whose InstallDir value is the folder that
            // writeIwgcX2 searches.
            string ICSP_SM_REGISTRY = "SOFTWARE\\Telnoto Corp.\\iCSP\\iCSP SM";
            string iDECL_REGISTRY = "SOFTWARE\\Telnoto Corp.\\iDecl";
            string directoryname = "";
			string ConnectString = "";
			if(sign == 0)
			{   //读取数据库链接字符串，iQS：iCSP SM注册表目录
				ConnectString = readIwgcX1();
				if(ConnectString == null || ConnectString.Trim().Length < 1)
				{
					ConnectString = readIwgcX2();
					if(ConnectString == null || ConnectString.Trim().Length < 1)
					{   
                        // ReadRegistryValue can return null when the value is absent, and that
                        // null is passed on unchanged to writeIwgcX2 and its file search.
                        directoryname = ReadRegistryValue(ICSP_SM_REGISTRY, "InstallDir");
						ConnectString = writeIwgcX2(directoryname);
					}
				}
			} 
			else if(sign == 1)
			{   //读取数据库链接字符串，iDecl：iDECL注册表目录
				ConnectString = readIwgcX3();
				if(ConnectString == null || ConnectString.Trim().Length < 1)
				{
                    directoryname = ReadRegistryValue(iDECL_REGISTRY, "InstallDir");
					ConnectString = writeIwgcX3(directoryname);
				}
			}
			else if(sign == 2)
			{   //iQS独立安装时读取数据库链接字符串，iQS：iCSP SM注册表目录
				ConnectString = readIwgcX4();
				if(ConnectString == null || ConnectString.Trim().Length < 1)
				{
					ConnectString = "";
				}
			}
            else if (sign == 3)
            {   //iEQM读取数据库链接字符串，iEQM：iCSP SM注册表目录
                ConnectString = readIwgcX5();
                if (ConnectString == null || ConnectString.Trim().Length < 1)
                {
                    ConnectString = "";
                }
            }
			return ConnectString;
		}
		//读取iQS数据库链接字符串
		private string readIwgcX1()
		{
            // Rebuilds a SQLOLEDB connection string from the encrypted XML in IwgcX1.dat. It
            // returns "" when the file is missing, when decryption, parsing or lookup throws, or
            // when no service entry yields a non-blank database name. Server, user and password
            // are not part of that test, so a blank server still produces a string.
            string filename = Application.StartupPath + "\\IwgcX1.dat";
			string str_x1 = "";     //加密的字符串
			string str_x2 = "";     //解密的字符串
			string serverName = "";
			string userName = "";
			string password = "";
            string databaseName = "";
			StringBuilder iwgcString = new StringBuilder(1000);
            ClsAppSetting clsAppSetting = new ClsAppSetting();
            // The ProductionName setting gates the lookup: a service entry is considered only when
            // the setting is empty or equals the compared name, so any other setting makes this
            // method return "" even when the file is valid.
            string software = clsAppSetting.ReadAppSetting("ProductionName");

            RC4 rc4 = null;
			XmlDocument doc = null;
			XmlElement root = null;
			XmlNodeList nodeList = null;
			try
			{
				if(!File.Exists(filename))
				{
					return "";
				}
				using(StreamReader reader=new StreamReader(filename))
				{
					str_x1 = reader.ReadToEnd();
				}
				rc4 = new RC4();
                // A file that does not decrypt to well-formed XML makes LoadXml throw; the
                // exception is logged and the method returns "".
                str_x2 = rc4.decrypt(str_x1, SystemInfo.getInstance().SEEDKEY);
				doc = new XmlDocument();
				doc.LoadXml(str_x2);
				// Server, username and password are read from the whole document rather than from
				// one service, so every service in the file shares one set of credentials.
				serverName = commFunction.checkNull(doc.GetElementsByTagName("server"));
				userName = commFunction.checkNull(doc.GetElementsByTagName("username"));
				password = commFunction.checkNull(doc.GetElementsByTagName("password"));

				// GetElementsByTagName searches all descendants, so service elements are found
				// inside the database_names wrapper the writers create; the first match ends the
				// loop.
				nodeList = doc.GetElementsByTagName("service");			//节点
				for(int i=0; i<nodeList.Count; i++)
				{
					root = (XmlElement)nodeList[i];						//查找给定 service_id 节点
					string service_id = commFunction.checkNull(root.GetElementsByTagName("service_id"));
                    if (software.Equals("") || software.Equals("iQS"))
                    {
                        if (service_id.Equals("iQS"))
                        {
                            databaseName = commFunction.checkNull(root.GetElementsByTagName("database_name"));
							break;
						}
					}
				}                
			}
			catch(Exception ex)
			{
				Logger.error(ex);
			}			
			if(databaseName != null && databaseName.Trim().Length > 0)
			{
				// Example: server S, database D, user U, password P gives "Provider=SQLOLEDB;data
				// source=S;database=D;user id=U;password=P".
				iwgcString.Append("Provider=SQLOLEDB;data source=");
				iwgcString.Append(serverName);
				iwgcString.Append(";database=");
				iwgcString.Append(databaseName);
				iwgcString.Append(";user id=");
				iwgcString.Append(userName);
				iwgcString.Append(";password=");
				iwgcString.Append(password);
				return iwgcString.ToString();
			}
			return "";
		}
        //加密 写入iQS X1信息
        public string writeIwgcX1(string searchfolder, string server, string username, string password, string database)
        {
            // Saves a SQL Server configuration as encrypted XML in IwgcX1.dat, but only after a
            // test connection with the same values succeeds. On any failure "" is returned;
            // otherwise the tested connection string is returned. The file lists two services: the
            // first has a fixed database name and the second gets the database argument, which is
            // the entry readIwgcX1 looks for.
            string filename = Application.StartupPath + "\\IwgcX1.dat";       
            bool ret = false;
            OleDbConnection connection = null;
            StringBuilder providerConfig = new StringBuilder(1000);
            RC4 rc4 = null;
            XmlDocument doc = null;
            XmlElement root = null;
            StreamWriter file = null;
            string iwgcXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            try
            {
                // Copies missing supporting files from searchfolder into the startup folder before
                // the OLE DB provider is used.
                LoadFiles(searchfolder);
                providerConfig.Append("Provider=SQLOLEDB;data source=");
                providerConfig.Append(server);
                providerConfig.Append(";database=");
                providerConfig.Append(database);
                providerConfig.Append(";user id=");
                providerConfig.Append(username);
                providerConfig.Append(";password=");
                providerConfig.Append(password);
                connection = new OleDbConnection();
                connection.ConnectionString = providerConfig.ToString();
                // Opening the connection is the validity check. A bad server, database or login
                // throws here, before the old file is deleted, so an existing X1 file survives a
                // failed attempt.
                connection.Open();
                //创建XML文档
                doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                root = doc.CreateElement("database_config");
                XmlElement item = doc.CreateElement("server");
                XmlElement item1 = doc.CreateElement("username");
                XmlElement item2 = doc.CreateElement("password");
                XmlElement item3 = doc.CreateElement("database_names");
                XmlElement item4 = doc.CreateElement("service");
                XmlElement item6 = doc.CreateElement("service");
                XmlElement child = doc.CreateElement("service_id");
                XmlElement child2 = doc.CreateElement("database_name");
                XmlElement child3 = doc.CreateElement("service_id");
                XmlElement child4 = doc.CreateElement("database_name");
                //给服务管理器(回收利用)节点赋值
                item.AppendChild(doc.CreateTextNode(server));
                item1.AppendChild(doc.CreateTextNode(username));
                item2.AppendChild(doc.CreateTextNode(password));
                child.AppendChild(doc.CreateTextNode("iDecl"));
                child2.AppendChild(doc.CreateTextNode("telnoto_iDecl"));
                child3.AppendChild(doc.CreateTextNode("iQS"));
                child4.AppendChild(doc.CreateTextNode(database));
                item4.AppendChild(child);
                item4.AppendChild(child2);
                item6.AppendChild(child3);
                item6.AppendChild(child4);
                item3.AppendChild(item4);
                item3.AppendChild(item6);
                //写XML值
                root.AppendChild(item);
                root.AppendChild(item1);
                root.AppendChild(item2);
                root.AppendChild(item3);
                // The declaration is joined as text in front of the database_config element's
                // markup, and this whole string is what gets encrypted.
                iwgcXml += root.OuterXml;

                if (File.Exists(filename))
                {
                    // Between the delete and CreateText the old file no longer exists, so a
                    // failure while creating or writing leaves no X1 file at all.
                    File.Delete(filename);
                }
                rc4 = new RC4();
                file = File.CreateText(filename);
                file.Write(rc4.encrypt(iwgcXml, SystemInfo.getInstance().SEEDKEY));
                file.Close();
                file = null;
                ret = true;
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            finally
            {
                // The connection is closed on every path, including success, where it was opened
                // only to test the values.
                if (connection != null)
                {
                    connection.Close();
                }
                try
                {
                    // file is set to null after a successful Close, so this second Close runs only
                    // when writing failed midway; its own exceptions are ignored so they cannot
                    // replace the one already logged.
                    if (file != null)
                    {
                        file.Close();
                    }
                }
                catch
                {

                }
            }
            if (ret)
            {
                return providerConfig.ToString();
            }
            return "";
        }
		//解密读取iQS X2信息
		private string readIwgcX2()
		{
            // IwgcX2.dat, like IwgcX3.dat read through the same overload, holds an encrypted plain
            // connection string rather than XML.
            return this.readIwgcX2("IwgcX2.dat");
		}
        /// <summary>
        /// 读取数据库链接字符串iQS X2
        /// </summary>
        private string readIwgcX2(string filename)
        {
            // Decrypts the named file in the startup folder and returns the text as-is, without
            // parsing or checking it. A blank name, a missing file or a caught exception gives "".
            // The name is trimmed before it is joined to the path.
            if (filename == null || filename.Trim().Length < 1)
                return "";
            string strFileTxt = Application.StartupPath + "\\" + filename.Trim();            
            RC4 rc4 = null;
            string iwgcStr = "";
            string iwgcString = "";
            try
            {
                if (!File.Exists(strFileTxt))
                {
                    return "";
                }
                using (StreamReader reader = new StreamReader(strFileTxt))
                {
                    iwgcStr = reader.ReadToEnd();
                }
                rc4 = new RC4();
                iwgcString = rc4.decrypt(iwgcStr, SystemInfo.getInstance().SEEDKEY);
            }
            catch(Exception ex)
            {
                Logger.error(ex);
            }
            return iwgcString;
        }
		//加密 写入iQS X2信息
		public string writeIwgcX2(string searchfolder)
		{            
            // Finds the Jet database file under searchfolder, tests a Jet connection to it, and
            // stores that connection string encrypted in IwgcX2.dat. It returns the string on
            // success and "" otherwise.
            string filename = Application.StartupPath + "\\IwgcX2.dat";
            string retStr = "";
			StringBuilder iwgcstring = new StringBuilder(1000);
			RC4 rc4 = null;
			FileInfo file = null;
			DirectoryInfo directory = null;
			OleDbConnection connection = null;
			StreamWriter sw = null;
			try
			{
				// A null search result means no file was found, so "" is returned before any
				// connection or file change.
				file = commFunction.SearchFile(searchfolder,"telnoto_iQS.mdb");
				if(file == null)
				{
					return "";
				}
				// LoadFiles searches three directory levels above the database's folder. Example:
				// a file at D:\a\b\c\d\x.mdb has DirectoryName D:\a\b\c\d, and three Parent steps
				// give D:\a. If the folder is fewer than three levels deep, Parent yields null,
				// FullName throws, and the method logs the exception and returns "".
				directory = new DirectoryInfo(file.DirectoryName);
				directory = directory.Parent;
				directory = directory.Parent;
				directory = directory.Parent;

				LoadFiles(directory.FullName);
				// The Jet string carries the full path of the file found and an empty database
				// password.
				iwgcstring.Append("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE=");
				iwgcstring.Append(file.FullName);
				iwgcstring.Append(";Jet OLEDB:Database Password=;");
				connection = new OleDbConnection();
				connection.ConnectionString = iwgcstring.ToString();
				connection.Open();

				if(File.Exists(filename))
				{
					File.Delete(filename);
				}
				rc4 = new RC4();
                sw = File.CreateText(filename);
                sw.Write(rc4.encrypt(iwgcstring.ToString(), SystemInfo.getInstance().SEEDKEY));
				sw.Close();				
				sw = null;
				retStr = iwgcstring.ToString();
			}
			catch(Exception ex)
			{
				Logger.error(ex);
			}
			finally
			{
				if(connection != null)
				{
					connection.Close();
				}
				try
				{
					if(sw != null)
					{
						sw.Close();
					}
				}
				catch
				{

				}
			}
			return retStr;
		}
		//解密读取iDecl X3信息
		private string readIwgcX3()
		{
		return this.readIwgcX2("IwgcX3.dat");
		}
		//加密 写入iDecl X3信息
		public string writeIwgcX3(string searchfolder)
		{
            // Builds a connection string for module10\database.mdb beside the found executable,
            // tests it, and stores it encrypted in IwgcX3.dat. If that database file is absent
            // next to the executable, the method returns "" at once.
            string filename = Application.StartupPath + "\\IwgcX3.dat";
			int pos = 0;
			int pos1 = 0;	
			string connectionstring = "";
			string str1 = "";
			string retStr = "";
			StringBuilder iwgcstring = new StringBuilder(1000);
			RC4 rc4 = null;
			FileInfo file = null;
			OleDbConnection connection = null;
			StreamWriter sw = null;
			try
			{
                file = commFunction.SearchFile(searchfolder, "iDecl.exe");
				if(file == null || !File.Exists(file.DirectoryName + "\\module10\\database.mdb"))
				{
					return "";
				}
				LoadFiles(searchfolder);
                
                // When the helper DLL is in the startup folder, its module10 connection string
                // serves as a template, so its provider and other settings are kept and only the
                // data source is replaced.
                if (File.Exists(Application.StartupPath + "\\module0.DataImpExp.dll"))
				{   //通过module0.DataImpExp.dll读数据库链接
					str1 = CallDataImpExpDll();
				}
				// A result of 20 characters or fewer after trimming is treated as unusable, and
				// the fixed Jet string below is used instead.
				if(str1 != null && str1.Trim().Length > 20)
				{
					connectionstring = str1.Trim().ToUpper();
					// The search runs on an upper-cased copy so the key matches in any letter
					// case. Example: "Provider=X;Data Source=C:\old.mdb;Mode=1" gives pos 11.
					// Substring(0, 23) then keeps "Provider=X;Data Source=", the local database
					// path follows, and Substring(pos1) keeps ";Mode=1".
					pos = connectionstring.IndexOf("DATA SOURCE=");
					// If the key is missing, sits at position 0 or has no semicolon after it,
					// nothing is appended and str1 becomes "". Opening a connection with an empty
					// string then throws, so the method returns "".
					if(pos > 0)
					{
						pos1 = connectionstring.IndexOf(";",pos);
						if(pos1 > pos)
						{
							iwgcstring.Append(str1.Substring(0,pos+12));
							iwgcstring.Append(file.DirectoryName + "\\module10\\database.mdb");
							iwgcstring.Append(str1.Substring(pos1));
						}
					}
				}
				else
				{
					iwgcstring.Append("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE=");
					iwgcstring.Append(file.DirectoryName + "\\module10\\database.mdb");
					iwgcstring.Append(";Jet OLEDB:Database Password=<DB_PASSWORD>;");
				}
				str1 = iwgcstring.ToString();
				
				connection = new OleDbConnection();
				connection.ConnectionString = str1;
				// As in the other writers, the test connection must open before the old file is
				// replaced.
				connection.Open();
				
				if(File.Exists(filename))
				{
					File.Delete(filename);
				}
				rc4 = new RC4();
				sw = File.CreateText(filename);
                sw.Write(rc4.encrypt(str1, SystemInfo.getInstance().SEEDKEY));
				sw.Close();				
				sw = null;
				retStr = str1;
			}
			catch(Exception ex)
			{
				Logger.error(ex);
			}
			finally
			{
				if(connection != null)
				{
					connection.Close();
				}
				try
				{
					if(sw != null)
					{
						sw.Close();
					}
				}
				catch
				{

				}
			}
			return retStr;		
		}
		//调用com组件module0.DataImpExp.dll读数据库链接
		private string CallDataImpExpDll()
		{
			// Asks module0.ClsDataBase for the module10 connection string. Any exception from that
			// call is swallowed without logging, and the method returns "".
			string connectString = "";
			try
			{
				//通过module0.DataImpExp.dll读数据库链接
				connectString = module0.ClsDataBase.GetConnectString("module10"); 
			}
			catch
			{
			}
			return connectString;
		}
        //解密读取iQS独立安装时的 iQS X4信息
        private string readIwgcX4()
        {
            // Same decrypt-and-parse as readIwgcX1, applied to IwgcX4.dat but without the
            // product-setting check. The first service whose service_id matches the compared value
            // supplies the database name. writeIwgcX4 puts its own database name into exactly that
            // first entry, so the two methods round-trip.
            string filename = Application.StartupPath + "\\IwgcX4.dat";
            string str_x1 = "";     //加密的字符串
            string str_x2 = "";     //解密的字符串
            string serverName = "";
            string userName = "";
            string password = "";
            string databaseName = "";
            StringBuilder iwgcString = new StringBuilder(1000);
            RC4 rc4 = null;
            XmlDocument doc = null;
            XmlElement root = null;
            XmlNodeList nodeList = null;
            try
            {
                if (!File.Exists(filename))
                {
                    return "";
                }
                using (StreamReader reader = new StreamReader(filename))
                {
                    str_x1 = reader.ReadToEnd();
                }
                rc4 = new RC4();
                str_x2 = rc4.decrypt(str_x1, SystemInfo.getInstance().SEEDKEY);
                doc = new XmlDocument();
                doc.LoadXml(str_x2);
                serverName = commFunction.checkNull(doc.GetElementsByTagName("server"));
                userName = commFunction.checkNull(doc.GetElementsByTagName("username"));
                password = commFunction.checkNull(doc.GetElementsByTagName("password"));

                nodeList = doc.GetElementsByTagName("service");			//节点
                for (int i = 0; i < nodeList.Count; i++)
                {
                    root = (XmlElement)nodeList[i];						//查找给定 service_id 节点
                    string service_id = commFunction.checkNull(root.GetElementsByTagName("service_id"));
                    if (service_id.Equals("iDecl"))
                    {
                        databaseName = commFunction.checkNull(root.GetElementsByTagName("database_name"));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            if (databaseName != null && databaseName.Trim().Length > 0)
            {
                iwgcString.Append("Provider=SQLOLEDB;data source=");
                iwgcString.Append(serverName);
                iwgcString.Append(";database=");
                iwgcString.Append(databaseName);
                iwgcString.Append(";user id=");
                iwgcString.Append(userName);
                iwgcString.Append(";password=");
                iwgcString.Append(password);
                return iwgcString.ToString();
            }
            return "";
        }
        //加密写入iQS独立安装时的 iQS X4信息
        public string writeIwgcX4(string searchfolder, string server, string username, string password, string databasename)
        {
            // Like writeIwgcX1 but writes IwgcX4.dat and has a second source for its settings.
            // server and username must not be null, because Trim is called on them before any
            // check.
            string filename = Application.StartupPath + "\\IwgcX4.dat";          
            string serverName = "";   
            string databaseName = "";
            string userName = "";
            string passWord = "";
            StringBuilder tempStr;
            // If either server or username is blank, all four values come from the [DbInfo]
            // section of DatabaseSetup.ini in searchfolder, and the passed database name and
            // password are ignored. A blank serverName from the file ends the call with "".
            if (server.Trim().Equals("") || username.Trim().Equals(""))	//iie server是enlink服务器
            {
                string inifile = searchfolder + "\\DatabaseSetup.ini";
                tempStr = new StringBuilder(255);
                GetPrivateProfileString("DbInfo", "serverName", "", tempStr, 255, inifile);	//enlink server
                serverName = tempStr.ToString();
                tempStr.Remove(0, tempStr.Length);
                GetPrivateProfileString("DbInfo", "databaseName", "", tempStr, 255, inifile);	//数据库名
                databaseName = tempStr.ToString();
                tempStr.Remove(0, tempStr.Length);
                GetPrivateProfileString("DbInfo", "userName", "", tempStr, 255, inifile);		//连接enlink的用户
                userName = tempStr.ToString();
                tempStr.Remove(0, tempStr.Length);
                GetPrivateProfileString("DbInfo", "passWord", "", tempStr, 255, inifile);		//连接enlink的密码
                passWord = tempStr.ToString();
                if (serverName.Trim().Length < 1)
                {
                    return "";
                }
            }
            else
            {
                serverName = server;
                userName = username;
                databaseName = databasename;
                passWord = password;
            }

            
            bool ret = false;
            OleDbConnection connection = null;
            StringBuilder providerConfig = new StringBuilder(1000);
            RC4 rc4 = null;
            XmlDocument doc = null;
            XmlElement root = null;
            StreamWriter file = null;
            string iwgcXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            try
            {
                // From here the flow matches writeIwgcX1: copy support files, test the connection,
                // then replace and write the encrypted XML.
                LoadFiles(searchfolder);
                providerConfig.Append("Provider=SQLOLEDB;data source=");
                providerConfig.Append(serverName);
                providerConfig.Append(";database=");
                providerConfig.Append(databaseName);
                providerConfig.Append(";user id=");
                providerConfig.Append(userName);
                providerConfig.Append(";password=");
                providerConfig.Append(passWord);
                connection = new OleDbConnection();
                connection.ConnectionString = providerConfig.ToString();
                connection.Open();
                //创建XML文档
                doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                root = doc.CreateElement("database_config");
                XmlElement item = doc.CreateElement("server");
                XmlElement item1 = doc.CreateElement("username");
                XmlElement item2 = doc.CreateElement("password");
                XmlElement item3 = doc.CreateElement("database_names");
                XmlElement item4 = doc.CreateElement("service");
                XmlElement item6 = doc.CreateElement("service");
                XmlElement child = doc.CreateElement("service_id");
                XmlElement child2 = doc.CreateElement("database_name");
                XmlElement child3 = doc.CreateElement("service_id");
                XmlElement child4 = doc.CreateElement("database_name");
                //给服务管理器(回收利用)节点赋值
                item.AppendChild(doc.CreateTextNode(serverName));
                item1.AppendChild(doc.CreateTextNode(userName));
                item2.AppendChild(doc.CreateTextNode(passWord));
                child.AppendChild(doc.CreateTextNode("iDecl"));
                // Unlike writeIwgcX1, the supplied database name goes into the first service entry
                // and the second gets a fixed name, matching what readIwgcX4 reads.
                child2.AppendChild(doc.CreateTextNode(databaseName));
                child3.AppendChild(doc.CreateTextNode("iQS"));
                child4.AppendChild(doc.CreateTextNode("telnoto_iQS"));
                item4.AppendChild(child);
                item4.AppendChild(child2);
                item6.AppendChild(child3);
                item6.AppendChild(child4);
                item3.AppendChild(item4);
                item3.AppendChild(item6);
                //写XML值
                root.AppendChild(item);
                root.AppendChild(item1);
                root.AppendChild(item2);
                root.AppendChild(item3);
                iwgcXml += root.OuterXml;

                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                rc4 = new RC4();
                file = File.CreateText(filename);
                file.Write(rc4.encrypt(iwgcXml, SystemInfo.getInstance().SEEDKEY));
                file.Close();
                file = null;
                ret = true;
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
                try
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
                catch
                {

                }
            }
            if (ret)
            {
                return providerConfig.ToString();
            }
            return "";
        }

        //解密读取iEQM X5信息
        private string readIwgcX5()
        {
            // Reads IwgcX5.dat like readIwgcX1, but takes a database name only when the
            // ProductionName setting equals the compared product name and an entry's service_id
            // matches the compared id; any other setting gives "".
            string filename = Application.StartupPath + "\\IwgcX5.dat";
            string str_x1 = "";     //加密的字符串
            string str_x2 = "";     //解密的字符串
            string serverName = "";
            string userName = "";
            string password = "";
            string databaseName = "";   
            StringBuilder iwgcString = new StringBuilder(1000);
            ClsAppSetting clsAppSetting = new ClsAppSetting();
            string software = clsAppSetting.ReadAppSetting("ProductionName");
            RC4 rc4 = null;
            XmlDocument doc = null;
            XmlElement root = null;
            XmlNodeList nodeList = null;
            try
            {
                if (!File.Exists(filename))
                {
                    return "";
                }
                using (StreamReader reader = new StreamReader(filename))
                {
                    str_x1 = reader.ReadToEnd();
                }
                rc4 = new RC4();
                str_x2 = rc4.decrypt(str_x1, SystemInfo.getInstance().SEEDKEY);
                doc = new XmlDocument();
                doc.LoadXml(str_x2);
                serverName = commFunction.checkNull(doc.GetElementsByTagName("server"));
                userName = commFunction.checkNull(doc.GetElementsByTagName("username"));
                password = commFunction.checkNull(doc.GetElementsByTagName("password"));

                nodeList = doc.GetElementsByTagName("service");			//节点
                for (int i = 0; i < nodeList.Count; i++)
                {
                    root = (XmlElement)nodeList[i];						//查找给定 service_id 节点
                    string service_id = commFunction.checkNull(root.GetElementsByTagName("service_id"));
                    // Both conditions are checked for each entry, so with a non-matching setting
                    // the loop passes over every service and databaseName stays empty.
                    if (software.Equals("iEQM")&&(service_id.Equals("EQM")))
                    {
                        databaseName = commFunction.checkNull(root.GetElementsByTagName("database_name"));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            if (databaseName != null && databaseName.Trim().Length > 0)
            {
                iwgcString.Append("Provider=SQLOLEDB;data source=");
                iwgcString.Append(serverName);
                iwgcString.Append(";database=");
                iwgcString.Append(databaseName);
                iwgcString.Append(";user id=");
                iwgcString.Append(userName);
                iwgcString.Append(";password=");
                iwgcString.Append(password);
                return iwgcString.ToString();
            }
            return "";
        }
        //加密 写入iEQM X5信息
        public string writeIwgcX5(string searchfolder, string server, string username, string password, string database)
        {
            // Same test-then-write sequence as writeIwgcX1, for IwgcX5.dat, with a third service
            // entry. The first two entries keep fixed database names, and only the third receives
            // the database argument, which is the entry readIwgcX5 reads.
            string filename = Application.StartupPath + "\\IwgcX5.dat";
            bool ret = false;
            OleDbConnection connection = null;
            StringBuilder providerConfig = new StringBuilder(1000);
            RC4 rc4 = null;
            XmlDocument doc = null;
            XmlElement root = null;
            StreamWriter file = null;
            string iwgcXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            try
            {
                LoadFiles(searchfolder);
                providerConfig.Append("Provider=SQLOLEDB;data source=");
                providerConfig.Append(server);
                providerConfig.Append(";database=");
                providerConfig.Append(database);
                providerConfig.Append(";user id=");
                providerConfig.Append(username);
                providerConfig.Append(";password=");
                providerConfig.Append(password);
                connection = new OleDbConnection();
                connection.ConnectionString = providerConfig.ToString();
                connection.Open();
                //创建XML文档
                doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                root = doc.CreateElement("database_config");
                XmlElement item = doc.CreateElement("server");
                XmlElement item1 = doc.CreateElement("username");
                XmlElement item2 = doc.CreateElement("password");
                XmlElement item3 = doc.CreateElement("database_names");
                XmlElement item4 = doc.CreateElement("service");
                XmlElement item6 = doc.CreateElement("service");
                XmlElement item9 = doc.CreateElement("service");
                XmlElement child = doc.CreateElement("service_id");
                XmlElement child2 = doc.CreateElement("database_name");
                XmlElement child3 = doc.CreateElement("service_id");
                XmlElement child4 = doc.CreateElement("database_name");
                XmlElement child7 = doc.CreateElement("service_id");
                XmlElement child8 = doc.CreateElement("database_name");
                //给服务管理器(回收利用)节点赋值
                item.AppendChild(doc.CreateTextNode(server));
                item1.AppendChild(doc.CreateTextNode(username));
                item2.AppendChild(doc.CreateTextNode(password));
                child.AppendChild(doc.CreateTextNode("iDecl"));
                child2.AppendChild(doc.CreateTextNode("telnoto_iDecl"));
                child3.AppendChild(doc.CreateTextNode("iQS"));
                child4.AppendChild(doc.CreateTextNode("telnoto_iQS"));
                child7.AppendChild(doc.CreateTextNode("EQM"));
                child8.AppendChild(doc.CreateTextNode(database));//客户端用实体数据库的名称操作
                item4.AppendChild(child);
                item4.AppendChild(child2);
                item6.AppendChild(child3);
                item6.AppendChild(child4);
                item9.AppendChild(child7);
                item9.AppendChild(child8);
                item3.AppendChild(item4);
                item3.AppendChild(item6);
                item3.AppendChild(item9);
                //写XML值
                root.AppendChild(item);
                root.AppendChild(item1);
                root.AppendChild(item2);
                root.AppendChild(item3);
                iwgcXml += root.OuterXml;

                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                rc4 = new RC4();
                file = File.CreateText(filename);
                file.Write(rc4.encrypt(iwgcXml, SystemInfo.getInstance().SEEDKEY));
                file.Close();
                file = null;
                ret = true;
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                }
                try
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                }
                catch
                {

                }
            }
            if (ret)
            {
                return providerConfig.ToString();
            }
            return "";
        }
		/// <summary>
		/// Makes sure each listed file exists in the startup folder. A missing file is searched for
		/// under searchpath and copied in, while files already present are left as they are.
		/// IwgcX1.dat is in the list, so an X1 configuration found under the search path is brought
		/// along too.
		/// </summary>
		private void LoadFiles(string searchpath)
		{
            string localpath = Application.StartupPath + "\\";
			string[] filearray = null;
			FileInfo srcfileinfo = null;
			StringBuilder filename = new StringBuilder(2000);
			ArrayList list = new ArrayList();
            list.Add(new string[] { "iRdexClient.dll", "3.1.2235.23274" });
            list.Add(new string[] { "AElfred.dll", "1.0.1721.27620" });
            list.Add(new string[] { "Interop.ADOX.dll", "2.7.0.0" });
            list.Add(new string[] { "Interop.JRO.dll", "2.6.0.0" });
            list.Add(new string[] { "log4net.dll", "1.2.0.30714" });		//log4net.dll
			list.Add(new string[]{"SAX.dll","0.9.7.1"});                    //SAX.dll
            list.Add(new string[] { "db4o.dll", "4.5.7.0" });				//db4o.dll
			list.Add(new string[]{"module0.DataImpExp.dll","1.0.2253.22764"});
			list.Add(new string[]{"module0.common.dll","1.0.2253.2290"});
			list.Add(new string[]{"IwgcX1.dat",""});
			try
			{
				// The try wraps the whole loop, so an exception on one entry, such as a failed
				// search or copy, is logged and skips all the remaining entries.
				for(int i=0; i<list.Count; i++)
				{
					filearray = (string[])list[i];
					// The builder is cleared and refilled on each pass to form the startup-folder
					// path of the current entry.
					filename.Remove(0,filename.Length);
					filename.Append(localpath);
					filename.Append(filearray[0]);
					if(!File.Exists(filename.ToString()))
					{
						srcfileinfo = commFunction.SearchFile(searchpath,filearray[0]);
						if(srcfileinfo != null)
						{
							// CopyTo is called without an overwrite flag, which matches the
							// branch: it is reached only when the target was just found missing.
							srcfileinfo.CopyTo(filename.ToString());
						}
					}
				}
			}
			catch(Exception ex)
			{
				Logger.error(ex);
			}
		}
        /// <summary>
        /// Reads a string value under HKEY_LOCAL_MACHINE. Blank arguments or a missing key give "",
        /// but a missing value under an existing key gives null, because GetValue returns null and
        /// the cast keeps it. A non-string value makes the cast throw; the exception is logged and
        /// the method returns "".
        /// </summary>
        public static string ReadRegistryValue(string subkey, string valuename)
        {
            if (subkey == null || subkey.Trim().Length < 1 || valuename == null || valuename.Trim().Length < 1)
                return "";
            string retstr = "";
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(subkey);
                if (rk != null)
                {
                    retstr = (string)rk.GetValue(valuename);
                    rk.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            return retstr;
        }
        //读取架构的版本号
        public static string getiQSVersion()
        {
            // Looks up the install folder in the registry and reads Version from the [VersionInfo]
            // section of a Version.ini at a fixed path under that folder's parent. The value is
            // returned trimmed, or "" when the registry value is missing or empty.
            string iQSVersion = "";
            string directoryname = "";
            string ICSP_SM_REGISTRY = "SOFTWARE\\Telnoto Corp.\\iCSP\\iCSP SM";
            directoryname = ReadRegistryValue(ICSP_SM_REGISTRY, "InstallDir");
            if (directoryname != null && directoryname.Length > 0)
            {
                // Dropping the last character removes InstallDir's trailing backslash, and cutting
                // after the last remaining backslash gives the parent. Example: "C:\P\SM\" becomes
                // "C:\P\SM", then "C:\P\", and the fixed relative path is appended to that.
                directoryname = directoryname.Substring(0, directoryname.Length - 1);
                directoryname = directoryname.Substring(0, directoryname.LastIndexOf("\\") + 1) + "iCSP_SB\\telnoto\\iQS\\Version.ini";
                StringBuilder tempStr = new StringBuilder(255);
                // The INI path is not checked for existence; a missing file or key leaves the
                // empty default, so the method returns "".
                GetPrivateProfileString("VersionInfo", "Version", "", tempStr, 255, directoryname);
                iQSVersion = tempStr.ToString();
            }
            return iQSVersion.Trim();
            
        }

	}
}
