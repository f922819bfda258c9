/*
 * Reads and writes key/value settings that are stored as add elements under
 * configuration/appSettings in an XML file in the application folder. Both public methods first
 * call CreateAppSettingFile when the file is missing, so the first read or save writes a default
 * file of fourteen keys and then loads it. Each call reloads the file from disk and matches the
 * key attribute by exact, case-sensitive comparison, stopping at the first match. Neither method
 * adds new keys, so only keys already in the file can be read or changed. Exceptions inside the
 * three methods go to Logger.error and are not rethrown.
 */
using System;
using System.IO;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Xml;

namespace iQSAsst
{
    public class ClsAppSetting
    {
        /// <summary>
        /// Full path of the settings file, fixed at construction; the contents are never cached, so
        /// edits made to the file elsewhere show up on the next call.
        /// </summary>
        private string CONFIG_FILE_NAME;
        
        public ClsAppSetting()
        {
            // BaseDirectory is the application's base folder, so the file is found there whatever
            // the current working directory is.
            CONFIG_FILE_NAME = AppDomain.CurrentDomain.BaseDirectory + "iQSAsst.config";
        }
        
        /// <summary>
        /// Get the value of application setting
        /// </summary>
        /// <param name="settingName">key value of the tag:add</param>
        /// <returns>string value read or empty string if it's not found</returns>
        public string ReadAppSetting(string settingName)
        {
            // Stays empty unless a matching key is found, so a missing key, a failed load or a
            // caught exception all return the empty string.
            string appSettingValue = "";
            XmlDocument configDocument = null;
            XmlNodeList listNode = null;
            XmlAttribute aNode = null;
            
            try
            {            	
                // If the config file is not exists, create it
                if (!File.Exists(CONFIG_FILE_NAME))
                    CreateAppSettingFile();
                
            	//Instanciate XML Document
            	configDocument = new XmlDocument();
            	// With no resolver, Load does not fetch external resources such as a DTD that the
            	// file might reference.
            	configDocument.XmlResolver = null;
            	
               	// Load configuration file into XML document
            	configDocument.Load(CONFIG_FILE_NAME);
               	
               	//get list node
            	listNode = configDocument.GetElementsByTagName("add"); 	

               	// Search for attribute
            	for (int i=0; i<listNode.Count; i++)
            	{
            		// Every element named add is scanned, wherever it sits in the document, and
            		// each is expected to carry a key attribute.
            		aNode = listNode[i].Attributes["key"];

            		// Equals is an ordinal, case-sensitive match, so a lookup of "task" would not
            		// find the default "Task" entry.
            		if (aNode.Value.Equals(settingName))
            		// Get wanted value
            		{
            			// The matching element's value attribute supplies the result.
            			aNode = listNode[i].Attributes["value"];
	            		appSettingValue = aNode.Value;
	            		// If the same key appears twice, only the first add element in document
	            		// order is used.
	            		break; // Exits the loop
            		}
            	}
            }
            catch (Exception ex)
            {
            	// The exception is logged and swallowed, so the caller cannot tell a failure from
            	// a setting whose value is empty.
            	Logger.error(ex);
            }
            return appSettingValue;  
        }
        
        /// <summary>
        /// Save the value of App Setting  into config file
        /// </summary>
        /// <param name="settingName">key name of the tag:add</param>
        /// <param name="settingValue">set new value for key name</param>
        public void SaveAppSetting(string settingName, string settingValue)
        {
            XmlDocument configDocument = null;
            XmlNodeList listNode = null;
            XmlAttribute aNode = null;
            
            try
            {
                // If the config file is not exists, create it
                if (!File.Exists(CONFIG_FILE_NAME))
                    CreateAppSettingFile();
                
            	//Instanciate XML Document
            	configDocument = new XmlDocument();
            	// Same loading steps as ReadAppSetting, so a key is written under the same
            	// matching rules by which it is read.
            	configDocument.XmlResolver = null;
            	
               	// Load configuration file into XML document
            	configDocument.Load(CONFIG_FILE_NAME);
               	
               	//get list node
            	listNode = configDocument.GetElementsByTagName("add"); 	

               	// Search for attribute
            	for (int i=0; i<listNode.Count; i++)
            	{
            		aNode = listNode[i].Attributes["key"];

            		// Same case-sensitive first-match rule as the read path, so a duplicate key
            		// later in the file is left unchanged.
            		if (aNode.Value.Equals(settingName))
            		// Set wanted value
            		{
            			aNode = listNode[i].Attributes["value"];
            			// This changes the attribute in memory only; nothing reaches the disk
            			// until Save runs after the loop.
            			aNode.Value = settingValue;
	            		// A key that is not in the file is not appended: the loop ends with no
	            		// change and Save rewrites the file as it was loaded.
	            		break; // Exits the loop
            		}
            	}
                //Save changes
            	configDocument.Save(CONFIG_FILE_NAME);
            }
            catch (Exception ex)
            {
            	// Any exception, including one from Load or Save, is logged and not rethrown, so
            	// the caller gets no signal that the value was not stored.
            	Logger.error(ex);
            }
        }
        
        /// <summary>
        /// Create the application setting file
        /// </summary>
        private void CreateAppSettingFile()
        {
            RC4 code = null;
            XmlDocument configDocument = null;
            XmlNode tagConfig = null;
            XmlNode nTag = null;
            XmlAttribute aNode = null;
            XmlDeclaration xmldeclar = null;   

            try
            {
                // An existing file is left untouched, so the defaults below never overwrite values
                // that were already saved.
                if (File.Exists(CONFIG_FILE_NAME))	//If it's exists then exit
                    return;
                
                // The RC4 instance is used only to produce the stored USER_CODE value.
                code = new RC4();

                // Instanciate XML document
                configDocument = new XmlDocument();

                // The empty standalone argument leaves the standalone attribute out of the
                // declaration.
                xmldeclar = configDocument.CreateXmlDeclaration("1.0", "utf-8", "");

                // Create Main Tag
                tagConfig = configDocument.CreateNode(XmlNodeType.Element, "configuration", "");
                configDocument.AppendChild(tagConfig);
                // The root is appended first and the declaration is then inserted before it, so
                // the declaration becomes the document's first node.
                configDocument.InsertBefore(xmldeclar, tagConfig);

                // Create appSetting Tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "appSettings", "");
                tagConfig.AppendChild(nTag);

                // From here on tagConfig points at appSettings, so each following add element
                // becomes its child rather than a child of configuration.
                tagConfig = nTag;

                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                // Each entry is an add element with a key attribute and a value attribute, the
                // shape that ReadAppSetting and SaveAppSetting search for; most defaults are empty
                // strings.
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "ENT_CODE";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                // Elements are appended in sequence, so the file lists the keys in the order they
                // are created here.
                tagConfig.AppendChild(nTag);


                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "USER_CODE";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                // USER_CODE is the only default passed through encrypt, with the SEEDKEY of the
                // SystemInfo instance, so ReadAppSetting returns that encoded text rather than the
                // plain string.
                aNode.Value = code.encrypt("admin", SystemInfo.getInstance().SEEDKEY);
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);


                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "Task";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                // Values are stored as text, so "3" here and "True" below come back from
                // ReadAppSetting as strings.
                aNode.Value = "3";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);


                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "SaveLogin";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "True";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);

                
                
                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "RegisterNo";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);

                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "ProductionName";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);

                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "ProductionPath";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);
                
                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "UpdateUrl";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);
                
                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                // The WSProxy keys start empty; SaveAppSetting can fill them later only because
                // they are created here.
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "WSProxyUsed";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);

                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "WSProxyHost";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);
                
                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "WSProxyPort";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);
                
                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "WSProxyUser";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);
                
                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "WSProxyPass";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);
                
                // Create tag
                nTag = configDocument.CreateNode(XmlNodeType.Element, "add", "");
                aNode = configDocument.CreateAttribute("key");
                aNode.Value = "WSProxyDomain";
                nTag.Attributes.Append(aNode);      //add attribute
                aNode = configDocument.CreateAttribute("value");
                aNode.Value = "";
                nTag.Attributes.Append(aNode);
                tagConfig.AppendChild(nTag);
                //Save changes
                configDocument.Save(CONFIG_FILE_NAME);
            }
            catch (Exception ex)
            {
            	// If the file was not written, the caller's following Load fails as well and is
            	// logged, and a read then returns the empty string.
            	Logger.error(ex);
            }
        }
    }
}
