/*
 * Static helpers that read XML and database values, locate files, compare version strings, parse
 * numbers and read the machine's MAC address. Most turn missing or unparsable input into "", 0,
 * null or a caller-given default instead of throwing. SearchFile and getHardwareInfo log
 * exceptions and then return null or "". addChildElement and compareVersion use ChangeNull to
 * treat null strings as empty.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Net.NetworkInformation;
using System.Xml;

namespace iQSAsst
{
    /// <summary>
    /// 公用函数
    /// </summary>
    public class commFunction
    {
        //取子节点的值，没有时为""
        public static string getNodeValue(XmlElement element, string name)
        {
            // GetElementsByTagName matches descendants at any depth, not only direct children, and
            // the first one in document order is used.
            return checkNull(element.GetElementsByTagName(name));
        }

        //取第一个节点的值，没有时为""
        public static string checkNull(XmlNodeList nodeList)
        {
            if (nodeList == null || nodeList.Count < 1)
            {
                return "";
            }
            return nodeList[0].InnerText;
        }

        //在目录及其子目录中查找文件，找不到时返回 null
        public static FileInfo SearchFile(string folder, string name)
        {
            if (folder == null || !Directory.Exists(folder))
            {
                return null;
            }
            try
            {
                // Only the first match is used, and GetFiles does not guarantee its order. A
                // directory that cannot be read throws, which is logged and yields null.
                string[] files = Directory.GetFiles(folder, name, SearchOption.AllDirectories);
                if (files.Length > 0)
                {
                    return new FileInfo(files[0]);
                }
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            return null;
        }

        //取数据库字段的字符串值，DBNull 为""
        public static string getDbString(OleDbDataReader reader, int index)
        {
            object value = reader.GetValue(index);
            if (value == null || value == DBNull.Value)
            {
                return "";
            }
            // Non-null values are trimmed, so padded fixed-width columns come back without
            // trailing spaces.
            return value.ToString().Trim();
        }

        //添加子节点
        public static XmlElement addChildElement(XmlDocument doc, XmlElement parent, string name, string value)
        {
            XmlElement element = doc.CreateElement(name);
            element.InnerText = ChangeNull(value);
            parent.AppendChild(element);
            return element;
        }

        //逐段按数字比较版本号，返回 -1、0、1
        public static int compareVersion(string version1, string version2)
        {
            string[] parts1 = ChangeNull(version1).Split('.');
            string[] parts2 = ChangeNull(version2).Split('.');
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                long part1 = i < parts1.Length ? longParse(parts1[i]) : 0;
                long part2 = i < parts2.Length ? longParse(parts2[i]) : 0;
                if (part1 != part2)
                {
                    return part1 < part2 ? -1 : 1;
                }
            }
            return 0;
        }

        private static long longParse(string value)
        {
            long result;
            return long.TryParse(value.Trim(), out result) ? result : 0;
        }

        public static double doubleParse(string value, double defaultValue)
        {
            double result;
            // Parsing uses the current culture's number format.
            return double.TryParse(value, out result) ? result : defaultValue;
        }

        public static int intParse(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        //本机硬件信息：第一块非回环网卡的 MAC 地址
        public static string getHardwareInfo()
        {
            try
            {
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // PhysicalAddress.ToString gives hex digits without separators. An adapter
                    // with no address gives "" and is skipped, and enumeration order decides which
                    // adapter is returned.
                    string mac = adapter.GetPhysicalAddress().ToString();
                    if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Length > 0)
                    {
                        return mac;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.error(ex);
            }
            return "";
        }

        public static string ChangeNull(string value)
        {
            return value == null ? "" : value;
        }
    }
}
