using System.Collections.Generic;
using System.Data;
using TaskManager.DAL;

namespace TaskManager.Tests
{
    /// <summary>Writes and reads the tests' own rows through the library's data access.</summary>
    internal static class Db
    {
        public static DataTable Query(string sql, params object[] values)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            for (int i = 0; i < values.Length; i++)
            {
                parameters.Add("@p" + i, values[i]);
            }
            DataSet ds = new TMData().ExecuteQueryCommand(sql, parameters);
            return ds.Tables.Count > 0 ? ds.Tables[0] : null;
        }

        public static long Insert(string sql, params object[] values)
        {
            return System.Convert.ToInt64(Query(sql + "; select LAST_INSERT_ID()", values).Rows[0][0]);
        }
    }
}
