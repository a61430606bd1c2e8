// Stand-in for SQL Server and its client (System.Data.SqlClient), which can't run here. It holds
// only the members that TaskManager.DAL.TMData calls and hands the work to MySqlConnector against
// MariaDB, doing on the way what SQL Server does and MariaDB does not: a declared procedure
// parameter that the caller leaves out is sent as NULL, and a text command's T-SQL ([names], the
// [dbo]. prefix, ISNULL) is put into MariaDB's words. SYSOBJECTS comes from sysobjects.sql beside it.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace System.Data.SqlClient
{
    public class SqlConnection : IDisposable
    {
        internal MySqlConnection Inner { get; }

        public SqlConnection(string connectionString)
        {
            Inner = new MySqlConnection(connectionString);
        }

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();
    }

    public class SqlParameter
    {
        internal MySqlParameter Inner { get; }

        public SqlParameter() : this(new MySqlParameter())
        {
        }

        internal SqlParameter(MySqlParameter inner)
        {
            Inner = inner;
        }

        public string ParameterName { get => Inner.ParameterName; set => Inner.ParameterName = value; }
        public ParameterDirection Direction { get => Inner.Direction; set => Inner.Direction = value; }
        public DbType DbType { get => Inner.DbType; set => Inner.DbType = value; }
        public object Value { get => Inner.Value; set => Inner.Value = value; }
    }

    public class SqlParameterCollection
    {
        private readonly MySqlParameterCollection inner;

        internal SqlParameterCollection(MySqlParameterCollection inner)
        {
            this.inner = inner;
        }

        public SqlParameter AddWithValue(string parameterName, object value) => new SqlParameter(inner.AddWithValue(parameterName, value));

        public SqlParameter Add(SqlParameter parameter)
        {
            inner.Add(parameter.Inner);
            return parameter;
        }
    }

    public class SqlCommand : IDisposable
    {
        private readonly MySqlCommand inner = new MySqlCommand();

        public SqlCommand()
        {
            Parameters = new SqlParameterCollection(inner.Parameters);
        }

        public SqlCommand(string commandText, SqlConnection connection) : this()
        {
            CommandText = commandText;
            Connection = connection;
        }

        /// <summary>
        /// An unset CommandText reads as null in this stub, whereas SqlCommand gives an empty
        /// string; ToMariaDb then hands that null to Regex.Replace.
        /// </summary>
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public SqlConnection Connection { get; set; }
        public SqlParameterCollection Parameters { get; }

        public object ExecuteScalar() => ForMariaDb().ExecuteScalar();

        public SqlDataReader ExecuteReader() => new SqlDataReader(ForMariaDb().ExecuteReader());

        public void Dispose() => inner.Dispose();

        internal MySqlCommand ForMariaDb()
        {
            // A command whose Connection was never set fails here with a NullReferenceException
            // from Connection.Inner, whereas SqlCommand throws an InvalidOperationException for an
            // unset connection.
            inner.Connection = Connection.Inner;
            inner.CommandType = CommandType;
            if (CommandType == CommandType.StoredProcedure)
            {
                inner.CommandText = CommandText;
                AddLeftOutParameters();
            }
            else
            {
                inner.CommandText = ToMariaDb(CommandText);
            }
            return inner;
        }

        // SQL Server gives a declared parameter that the call leaves out its default, NULL for
        // these procedures; MariaDB wants every one of them.
        private void AddLeftOutParameters()
        {
            List<string> declared = new List<string>();
            using (MySqlCommand query = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.parameters WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = @name", inner.Connection))
            {
                query.Parameters.AddWithValue("@name", CommandText);
                using (MySqlDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        declared.Add(reader.GetString(0));
                    }
                }
            }
            foreach (string name in declared)
            {
                if (!inner.Parameters.Any(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase)))
                {
                    inner.Parameters.AddWithValue(name, DBNull.Value);
                }
            }
        }

        private static string ToMariaDb(string sql)
        {
            sql = Regex.Replace(sql, @"\[dbo\]\.", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\[([^\]]*)\]", "`$1`");
            return Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        }
    }

    public class SqlDataReader : IDisposable
    {
        private readonly MySqlDataReader inner;

        internal SqlDataReader(MySqlDataReader inner)
        {
            this.inner = inner;
        }

        public bool Read() => inner.Read();

        public void Dispose() => inner.Dispose();
    }

    public class SqlDataAdapter
    {
        private readonly SqlCommand command;

        public SqlDataAdapter(SqlCommand command)
        {
            this.command = command;
        }

        public int Fill(DataSet dataSet)
        {
            using (MySqlDataAdapter adapter = new MySqlDataAdapter(command.ForMariaDb()))
            {
                return adapter.Fill(dataSet);
            }
        }
    }
}
