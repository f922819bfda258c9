// 替代程序集（stand-in）：Mono 未实现 System.Data.OleDb。
// 这里只定义 iQSAsst 调用到的 OleDb 成员，交给 MySqlConnector 在本机 MariaDB 上执行，SQL 原样执行，
// “?” 占位符按参数顺序绑定。
// 连接串：SQLOLEDB 的 data source/database/user id/password 对应 MariaDB 的 server/database/user/password；
// Jet 连接串（*.mdb）对应以该文件名（不含扩展名）命名的 MariaDB 数据库，账号取自环境变量
// OLEDB_MARIADB_SERVER、OLEDB_MARIADB_USER、OLEDB_MARIADB_PASSWORD（默认 localhost、iqs、iqs）。
using System.Collections;
using MySqlConnector;

namespace System.Data.OleDb
{
    /// <summary>
    /// Open builds a MySqlConnection from the translated connection string. OleDbTransaction and
    /// OleDbDataReader hold the inner MySqlConnector objects. OleDbCommand builds a fresh
    /// MySqlCommand on every execute, copying its parameters in order and without names.
    /// </summary>
    public enum OleDbType
    {
        VarChar = 200,
        VarWChar = 202
    }

    public class OleDbConnection
    {
        internal MySqlConnection Inner;

        public string ConnectionString { get; set; }

        public void Open()
        {
            Inner = new MySqlConnection(ToMariaDb(ConnectionString));
            Inner.Open();
        }

        public void Close()
        {
            if (Inner != null)
            {
                Inner.Close();
            }
        }

        /// <summary>
        /// Before Open, Inner is null here, so this gives a NullReferenceException, unlike
        /// System.Data.OleDb, which throws InvalidOperationException for a closed connection.
        /// </summary>
        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(Inner.BeginTransaction());
        }

        static string Setting(string name, string def)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? def : value;
        }

        static string ToMariaDb(string oledb)
        {
            Hashtable parts = new Hashtable();
            foreach (string part in (oledb ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                {
                    parts[part.Substring(0, eq).Trim().ToLowerInvariant()] = part.Substring(eq + 1).Trim();
                }
            }
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            string source = (string)parts["data source"] ?? "";
            if (((string)parts["provider"] ?? "").ToUpperInvariant().StartsWith("MICROSOFT.JET.OLEDB"))
            {
                builder.Server = Setting("OLEDB_MARIADB_SERVER", "localhost");
                builder.UserID = Setting("OLEDB_MARIADB_USER", "iqs");
                builder.Password = Setting("OLEDB_MARIADB_PASSWORD", "iqs");
                builder.Database = IO.Path.GetFileNameWithoutExtension(source.Replace('\\', '/'));
            }
            else
            {
                builder.Server = source;
                builder.Database = (string)parts["database"] ?? "";
                builder.UserID = (string)parts["user id"] ?? "";
                builder.Password = (string)parts["password"] ?? "";
            }
            return builder.ConnectionString;
        }
    }

    public class OleDbTransaction
    {
        internal MySqlTransaction Inner;

        internal OleDbTransaction(MySqlTransaction inner)
        {
            Inner = inner;
        }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }
    }

    public class OleDbParameter
    {
        public object Value { get; set; }
    }

    public class OleDbParameterCollection
    {
        readonly ArrayList list = new ArrayList();

        public int Count
        {
            get { return list.Count; }
        }

        public OleDbParameter this[int index]
        {
            get { return (OleDbParameter)list[index]; }
        }

        /// <summary>
        /// Name and type are dropped here, unlike System.Data.OleDb, which keeps both on the
        /// parameter; with no type set, MySqlConnector infers it from the value.
        /// </summary>
        public OleDbParameter Add(string name, OleDbType type)
        {
            OleDbParameter parameter = new OleDbParameter();
            list.Add(parameter);
            return parameter;
        }

        public OleDbParameter AddWithValue(string name, object value)
        {
            OleDbParameter parameter = Add(name, OleDbType.VarWChar);
            parameter.Value = value;
            return parameter;
        }

        public void Clear()
        {
            list.Clear();
        }
    }

    public class OleDbCommand
    {
        readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbConnection Connection { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public string CommandText { get; set; }

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        MySqlCommand Build()
        {
            MySqlCommand command = new MySqlCommand(CommandText, Connection.Inner);
            if (Transaction != null)
            {
                command.Transaction = Transaction.Inner;
            }
            // 位置参数：不带名称，按加入顺序对应 SQL 中的“?”
            for (int i = 0; i < parameters.Count; i++)
            {
                MySqlParameter parameter = new MySqlParameter();
                parameter.Value = parameters[i].Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public int ExecuteNonQuery()
        {
            using (MySqlCommand command = Build())
            {
                return command.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Build().ExecuteReader());
        }
    }

    public class OleDbDataReader
    {
        readonly MySqlDataReader inner;

        internal OleDbDataReader(MySqlDataReader inner)
        {
            this.inner = inner;
        }

        public bool IsClosed
        {
            get { return inner.IsClosed; }
        }

        public bool Read()
        {
            return inner.Read();
        }

        public object GetValue(int i)
        {
            return inner.GetValue(i);
        }

        public void Close()
        {
            inner.Close();
        }
    }
}
