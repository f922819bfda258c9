/*
 * Appends log entries to a per-day text file in the working directory. Each static method creates
 * a Logger and writes only when the instance's level is at or below the method's constant. Because
 * level starts at DEBUG (0), messages at all four levels are written.
 */
using System;
using System.IO;
using System.Text;

namespace iQSAsst
{
	public class Logger
	{
		//日志级别如下，DEBUG作为最低级别，用于运行过程中信息的输出
		//    DEBUG<WARNING<ERROR<INFO
		//
		//当level设置为相应级别时，不低于该级别的信息将会打印到日志文件.
		private const int DEBUG = 0;
		private const int WARNING = 1;
		private const int ERROR = 2;
		private const int INFO = 3;

		//通过改变level变量的值决定应用了何种日志等级
		private int level = Logger.DEBUG;

		private Logger()
		{
		}

		//写入信息到日志文件
		private void writelog(string strLog)
		{
			string strFileName = "";
            System.IO.StreamWriter sw = null;	
			try
			{
				// The "u" format gives "yyyy-MM-dd HH:mm:ssZ" from local time without converting
				// it to UTC, so the first 10 characters name the file by date and characters 11 to
				// 18 give the time of day.
				strFileName =  "iQSAsst-" + System.DateTime.Now.ToString("u").Substring(0,10) + ".log";
				// Opens in append mode with the system default encoding, so entries from the same
				// day go into one file.
				sw = new StreamWriter(strFileName,true,System.Text.Encoding.Default);
				sw.WriteLine("[" + SystemInfo.getInstance().SoftVersion + "]" + System.DateTime.Now.ToString("u").Substring(11,8));
				sw.WriteLine(strLog);
				sw.WriteLine();
				sw.Flush();
			}
			catch(Exception ex1)
			{
			}
            finally
            {
                if (sw != null)
                {
                    try
                    {
                        sw.Close();
                    }
                    catch (System.Exception e1)
                    {
                    }
                }
            }
		}

		//////////////////////////////////////////////////////////////
		//往日志文件中写入debug级别的信息，使用此方法
		public static void debug(string strLog)
		{
			Logger log = new Logger();
			// Every call builds a new Logger, so the threshold can only be changed through the
			// level field's initializer.
			if(log.level <= Logger.DEBUG)
			{
				log.writelog("debug: " + strLog);
			}
		}
		//往日志文件中写入error级别的信息，使用此方法
		public static void error(string strLog)
		{
			Logger log = new Logger();
			if(log.level <= Logger.ERROR)
			{
				log.writelog("error: " + strLog);
			}
		}

		public static void error(Exception e)
		{
			Logger log = new Logger();
			if(log.level <= Logger.ERROR)
			{
				// Unlike the other methods, this overload adds no level prefix; it writes the
				// message, source, stack trace and target method, then the full ToString.
				log.writelog(e.Message+"\r\n"+e.Source+"\r\n"+
					e.StackTrace+"\r\n"+e.TargetSite+"\r\n"+e.ToString());
			}
		}
	
		//往日志文件中写入info级别的信息，使用此方法
		public static void info(string strLog)
		{
			Logger log = new Logger();
			if(log.level <= Logger.INFO)
			{
				log.writelog("infor: " + strLog);
			}
		}

		//往日志文件中写入warning级别的信息，使用此方法
		public static void warning(string strLog)
		{
			Logger log = new Logger();
			if(log.level <= Logger.WARNING)
			{
				log.writelog("warning: " + strLog);
			}
		}
	}
}
